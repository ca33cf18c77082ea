/*
 * Runs the data helper in localDB through both of its forms, picked by the noOdac flag: plain
 * queries into a DataTable, statements with bound inputs and an integer output, and stored
 * procedures with inputs, outputs and a cursor. Failures are checked by return values and by the
 * Error Code lines that land in tests.log inside a fresh log folder.
 */
using System.Data;
using System.Data.OracleClient;
using MileVio;
using Xunit;

namespace MileVio.Tests
{
    /// <summary>The data helpers' own calls, through the helper that each flag picks.</summary>
    public class DataHelperTests
    {
        // Empty name reads 'null' only when it arrives as NULL; the SELECT is the cursor's rows.
        const string Procedure =
            "CREATE OR REPLACE PROCEDURE test_echo(p_name IN VARCHAR2, p_amount IN NUMBER, p_text OUT VARCHAR2, p_double OUT NUMBER) AS " +
            "BEGIN " +
            "  p_text := NVL(p_name, 'null'); " +
            "  p_double := p_amount * 2; " +
            "  SELECT p_text AS text_col, p_double AS double_col FROM dual; " +
            "END;";

        /// <summary>
        /// Each InlineData runs the same checks once per helper.
        /// </summary>
        [Theory, InlineData(true), InlineData(false)]
        public void QueryFillsTableAndBadSqlGivesNullAndDB02(bool noOdac)
        {
            string logDir = Db.NewLogDir();
            var db = Db.Processor(noOdac, logDir).localDB;
            DataTable dt = db.GetDataTableAgainstQuery("select 1 as one, 'x' as two from dual");
            Assert.Equal("x", dt.Rows[0]["two"]);

            // A query that fails gives null instead of throwing, and leaves a DB02 line in the
            // log.
            Assert.Null(db.GetDataTableAgainstQuery("select nonsense from no_such_table"));
            Assert.Contains("Error Code DB02", Db.Log(logDir));
        }

        [Theory, InlineData(true), InlineData(false)]
        public void StatementBindsInputsAndReturnsIntegerOutput(bool noOdac)
        {
            var processor = Db.Processor(noOdac);
            string fileId = Db.Unique("n_");
            // Two rows share one unique FILE_ID, so the count must be exactly 2 whatever earlier
            // runs left in the table.
            processor.Insert_File_Process_Log(new file_process_log { FILE_ID = fileId, FILE_NUMBER = 1 });
            processor.Insert_File_Process_Log(new file_process_log { FILE_ID = fileId, FILE_NUMBER = 2 });

            // Each input is a name and value pair; the name matches :f in the text without its
            // colon, and "n" names the output whose value lands in count.
            string[][] inputs = { new[] { "f", fileId } };
            int count;
            Assert.True(processor.localDB.ExecuteNonQuery("BEGIN SELECT count(*) INTO :n FROM file_process_log WHERE file_id = :f; END;", inputs, "n", out count));
            Assert.Equal(2, count);
        }

        [Theory, InlineData(true), InlineData(false)]
        public void FailingProcedureGivesFalseAndDB04DB05(bool noOdac)
        {
            string logDir = Db.NewLogDir();
            var db = Db.Processor(noOdac, logDir).localDB;
            // A missing procedure returns false and logs two lines: DB04, whose text runs the
            // method name straight into the procedure name, and DB05.
            Assert.False(db.ExecuteNonQueryProcedure("no_such_procedure", new[] { new[] { "p", "1" } }));
            string log = Db.Log(logDir);
            Assert.Contains("Error Code DB04: Function:  ExecuteNonQueryProcedureno_such_procedure", log);
            Assert.Contains("Error Code DB05", log);
        }

        /// <summary>
        /// The adapter form is run only with the noOdac helper.
        /// </summary>
        [Theory, InlineData(true, false), InlineData(false, false), InlineData(true, true)]
        public void ProcedureFillsTableAndOutputs(bool noOdac, bool withAdapter)
        {
            var db = Db.Processor(noOdac).localDB;
            int n;
            // CREATE OR REPLACE lets reruns succeed; null inputs and a null output name are
            // allowed for plain statements.
            Assert.True(db.ExecuteNonQuery(Procedure, null, null, out n));

            // Each row is name, type and value. The empty p_name must come back as 'null', so an
            // empty value reaches the procedure as NULL; p_amount 21 gives p_double 42.
            string[,] inputs = { { "p_name", "VarChar", "" }, { "p_amount", "Number", "21" } };
            // Output values are written into the third column of this array after the call; the
            // Cursor row takes no argument and supplies the table's rows.
            string[,] outputs = { { "p_text", "VarChar", "" }, { "p_double", "Number", "" }, { "p_rows", "Cursor", "" } };
            string message;
            OracleDataAdapter adapter = null;
            DataTable dt = withAdapter
                ? db.GetDataTableAndAdapterFromSP("test_echo", inputs, outputs, out adapter, out message)
                : db.GetDataTableFromSP("test_echo", inputs, outputs, out message);

            Assert.Equal("Successful", message);
            Assert.Equal("null", outputs[0, 2]);
            Assert.Equal("42", outputs[1, 2]);
            Assert.Equal("null", dt.Rows[0]["text_col"].ToString());
            Assert.Equal(withAdapter, adapter != null);

            // An unknown procedure gives a null table and a message that names it.
            Assert.Null(db.GetDataTableFromSP("no_such_procedure", inputs, outputs, out message));
            Assert.Contains("no_such_procedure", message);
        }

        [Theory, InlineData(true), InlineData(false)]
        public void ConnectionThatCannotOpenGivesFalseAndDB01(bool noOdac)
        {
            string logDir = Db.NewLogDir();
            var db = Db.Unreachable(noOdac, logDir).localDB;
            Assert.False(db.OpenConnection());
            Assert.Contains("Error Code DB01", Db.Log(logDir));
        }

        /// <summary>
        /// Only the ODP helper (flag false) is checked for a log line on every open.
        /// </summary>
        [Fact]
        public void OdpHelperLogsEachOpen()
        {
            string logDir = Db.NewLogDir();
            var processor = Db.Processor(false, logDir);
            processor.GetNextFileID();
            Assert.True(processor.localDB.OpenConnection());
            processor.localDB.CloseConnection();
            // GetNextFileID opens once and OpenConnection once more, so two lines are expected;
            // splitting on the phrase yields one more piece than it has matches.
            Assert.Equal(2, Db.Log(logDir).Split("Successfully Connected to DB").Length - 1);
        }
    }
}
