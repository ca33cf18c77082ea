// Stand-in for the Oracle clients that src/ uses, ODP.NET (Oracle.DataAccess.Client) and
// System.Data.OracleClient, with only the members that src/ calls. Neither client nor an Oracle
// server can be had here, so every call is handed on to MySqlConnector and a MariaDB server whose
// sessions run in sql_mode=ORACLE. The logic is written once in OracleStub; the two namespaces
// differ only in their type enums and null values.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;

namespace OracleStub
{
    public abstract class StubConnection
    {
        internal MySqlConnection Inner;

        public string ConnectionString { get; set; }

        public ConnectionState State => Inner?.State ?? ConnectionState.Closed;

        public void Open()
        {
            var builder = new MySqlConnectionStringBuilder(ConnectionString) { AllowUserVariables = true };
            Inner = new MySqlConnection(builder.ConnectionString);
            Inner.Open();
            new MySqlCommand("SET SESSION sql_mode=ORACLE", Inner).ExecuteNonQuery();
        }

        public void Close() => Inner?.Close();
    }

    public abstract class StubParameter
    {
        protected StubParameter() { }

        protected StubParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public string ParameterName { get; set; }
        public object Value { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public int Size { get; set; }

        /// <summary>A cursor output has no argument: the procedure's own SELECT is its rows.</summary>
        protected internal abstract bool IsCursor { get; }
    }

    public class StubParameterCollection : List<StubParameter>
    {
        public StubParameter this[string name] => Find(p => p.ParameterName == name);
    }

    public abstract class StubCommand
    {
        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public StubConnection Connection { get; set; }
        public StubParameterCollection Parameters { get; } = new StubParameterCollection();

        public int ExecuteNonQuery() => Run(command => command.ExecuteNonQuery());

        /// <summary>
        /// Inputs are bound as @name; outputs stay user variables @name and are read back after the run.
        /// </summary>
        internal T Run<T>(Func<MySqlCommand, T> execute)
        {
            var command = new MySqlCommand(ServerText(), Connection.Inner);
            foreach (var p in Parameters.Where(p => p.Direction == ParameterDirection.Input))
                command.Parameters.AddWithValue("@" + p.ParameterName, p.Value is INullable n && n.IsNull ? DBNull.Value : p.Value);
            T result = execute(command);

            var outputs = Parameters.Where(p => p.Direction != ParameterDirection.Input && !p.IsCursor).ToList();
            if (outputs.Count > 0)
            {
                var read = new MySqlCommand("SELECT " + string.Join(", ", outputs.Select(p => "@" + p.ParameterName)), Connection.Inner);
                using var reader = read.ExecuteReader();
                reader.Read();
                for (int i = 0; i < outputs.Count; i++)
                    outputs[i].Value = reader.GetValue(i);
            }
            return result;
        }

        private string ServerText()
        {
            if (CommandType == CommandType.StoredProcedure)
                return "CALL " + CommandText + "(" + string.Join(", ", Parameters.Where(p => !p.IsCursor).Select(p => "@" + p.ParameterName)) + ")";
            return Parameters.Aggregate(CommandText, (text, p) =>
                Regex.Replace(text, ":" + Regex.Escape(p.ParameterName) + @"\b", "@" + p.ParameterName, RegexOptions.IgnoreCase));
        }
    }

    public abstract class StubDataAdapter
    {
        private readonly StubCommand command;

        protected StubDataAdapter(StubCommand command) => this.command = command;

        /// <summary>Runs the command and loads its first result set.</summary>
        public int Fill(DataTable dataTable) => command.Run(c => new MySqlDataAdapter(c).Fill(dataTable));
    }
}

namespace Oracle.DataAccess.Client
{
    using OracleStub;

    public enum OracleDbType { Int32, Varchar2, RefCursor, Clob }

    public class OracleConnection : StubConnection { }

    public class OracleCommand : StubCommand { }

    public class OracleDataAdapter : StubDataAdapter
    {
        public OracleDataAdapter() : base(null) { }
        public OracleDataAdapter(OracleCommand command) : base(command) { }
    }

    public class OracleParameter : StubParameter
    {
        public OracleParameter() { }
        public OracleParameter(string name, object value) : base(name, value) { }

        public OracleDbType OracleDbType { get; set; }
        protected internal override bool IsCursor => OracleDbType == OracleDbType.RefCursor;
    }
}

namespace System.Data.OracleClient
{
    using OracleStub;

    public enum OracleType { Int32, Number, VarChar, Cursor, Clob }

    /// <summary>Only its Null is made here; it reaches the server as NULL.</summary>
    public struct OracleNumber : INullable
    {
        public static readonly OracleNumber Null = new OracleNumber();
        public bool IsNull => true;
    }

    /// <summary>Only its Null is made here; it reaches the server as NULL.</summary>
    public struct OracleString : INullable
    {
        public static readonly OracleString Null = new OracleString();
        public bool IsNull => true;
    }

    public class OracleConnection : StubConnection { }

    public class OracleCommand : StubCommand { }

    public class OracleDataAdapter : StubDataAdapter
    {
        public OracleDataAdapter() : base(null) { }
        public OracleDataAdapter(OracleCommand command) : base(command) { }
    }

    public class OracleParameter : StubParameter
    {
        public OracleParameter() { }
        public OracleParameter(string name, object value) : base(name, value) { }

        public OracleType OracleType { get; set; }
        protected internal override bool IsCursor => OracleType == OracleType.Cursor;
    }
}
