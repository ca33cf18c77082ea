/*
 * Wraps one Oracle connection, through the ODP.NET client, for running SQL text, non-query
 * statements and stored procedures. The constructor stores the connection string and creates the
 * logger. Each data method builds a command, opens the connection, runs the command and closes the
 * connection in its finally block. Errors are caught rather than thrown: they are logged, or
 * printed and returned through ResponseMessage, and the caller sees null or false. Calls on one
 * instance share the connection and the command field, so they must not overlap.
 */
using System;
using System.Data;

using Oracle.DataAccess.Client;

namespace MileVio
{
    public class DBProcessor
    {
        /// <summary>
        /// Created in the constructor; every caught error except those in GetDataTableFromSP is
        /// written here.
        /// </summary>
        private Writer objLogger;


        /// <summary>
        /// The single connection used by every method, opened and closed on each call rather than
        /// held open between calls.
        /// </summary>
        OracleConnection oraCon = new OracleConnection();
        /// <summary>
        /// Replaced by a new command at the start of most data methods; the catch blocks read its
        /// CommandText so the failing SQL is logged.
        /// </summary>
        OracleCommand oraCom = new OracleCommand();
        OracleDataAdapter oraDa = new OracleDataAdapter();


        /// <summary>
        /// Only stores the connection string; nothing connects until the first data call.
        /// </summary>
        public DBProcessor(string strLogLocationIN, string Ora_Con_String , string sCallerName)
        {

            oraCon.ConnectionString = Ora_Con_String;
            objLogger = new Writer(strLogLocationIN, sCallerName);
        }

        /// <summary>
        /// Opens only when the state is not Open, so repeated calls are harmless. On failure it
        /// logs and returns false instead of throwing, and the methods below do not check that
        /// result.
        /// </summary>
        public bool OpenConnection()
        {
            try
            {
                if (oraCon.State != ConnectionState.Open)
                {
                    oraCon.Open();
                }

                // Logged on every successful call, including when the connection was already open.
                objLogger.LogMsg("Successfully Connected to DB");
                
                return true;
            }
            catch (Exception ex)
            {
                objLogger.LogMsg("Error Code DB01: Funciton OpenConnection: , ex Source: " + ex.Source + ", Message: " + ex.Message);
                return false;
            }
        
        }

        /// <summary>
        /// Comparing against Closed makes a second call a no-op, which matters because the catch
        /// and finally blocks can both call it.
        /// </summary>
        public void CloseConnection()
        {
            if (oraCon.State != ConnectionState.Closed)
            {
                oraCon.Close();
            }
        }

        /// <summary>
        /// Runs the SQL text unchanged and returns every row. Any error returns null rather than an
        /// empty table, so a caller tells failure from "no rows" by checking for null.
        /// </summary>
        public DataTable GetDataTableAgainstQuery(string SQL)
        {
            try
            {
                OpenConnection();

                // A new command on each call keeps parameters from an earlier call off this one.
                oraCom = new OracleCommand();
                oraCom.CommandText = SQL;
                oraCom.Connection = oraCon;

                DataTable dt = new DataTable();
                OracleDataAdapter oraDA = new OracleDataAdapter(oraCom);
                oraDA.Fill(dt);
                return dt;
            }
            catch (Exception ex)
            {
                objLogger.LogMsg("Error Code DB02: Function:  GetNextFileID Code 001, Source:  " + ex.Source + " , Message:" + ex.Message + ", SQL: " + oraCom.CommandText);
                return null;
            }
            finally
            {
                // Runs after both the table and the null return, so the connection is closed
                // either way.
                CloseConnection();
            }
        }


        /// <summary>
        /// Each Parameters entry is {name, value} and is bound as an input with a string value. A
        /// non-blank outParameterName adds an Int32 output whose value comes back in
        /// outParameterValue; otherwise that is 0. Example: Parameters {{":id","42"}} and
        /// outParameterName ":n" bind two parameters, and after execution ":n" is parsed into
        /// outParameterValue.
        /// </summary>
        public bool ExecuteNonQuery(string sqlStatement, string[][] Parameters, string outParameterName, out int outParameterValue)
        {

            try
            {
                 oraCom = new OracleCommand();
                oraCom.Connection = oraCon;


                oraCom.CommandText = sqlStatement;

                if (Parameters != null)
                {
                    foreach (string[] subList in Parameters)
                    {

                        // An entry with fewer than two elements throws here, and the catch logs it
                        // and returns false.
                        oraCom.Parameters.Add(new OracleParameter(subList[0], subList[1]));

                    }
                }
                if (!(String.IsNullOrWhiteSpace(outParameterName)))
                {


                    oraCom.Parameters.Add(new OracleParameter { ParameterName = outParameterName, OracleDbType = OracleDbType.Int32, Direction = ParameterDirection.Output });
                }
                // Opened only after the command is fully built, so a bad parameter list never
                // opens the connection.
                OpenConnection();
                oraCom.ExecuteNonQuery();

                if (!string.IsNullOrWhiteSpace(outParameterName))
                {
                    // The output value is turned into text and parsed. Text that is not an integer
                    // throws into the catch, which returns false even though the statement has
                    // already run.
                    outParameterValue = Convert.ToInt32(oraCom.Parameters[outParameterName].Value.ToString());
                }
                else
                {
                    outParameterValue = 0;
                }

                return true;
            }
            catch (Exception ex)
            {
                objLogger.LogMsg("Error Code DB03: Function:  ExecuteNonQueryProcedure Code 015, Source:  " + ex.Source + " , Message:" + ex.Message + ", SQL: " + oraCom.CommandText);
                // Closes directly; the finally's CloseConnection then finds the state Closed and
                // does nothing.
                oraCon.Close();
                outParameterValue = 0;
                return false;
            }
            finally
            {
                CloseConnection();
            }

        }

        /// <summary>
        /// Same flow as ExecuteNonQuery, but with StoredProcedure as the command type, so procName
        /// is a procedure name and no output value is read back.
        /// </summary>
        public bool ExecuteNonQueryProcedure(string procName, string[][] Parameters)
        {

            try
            {
                 oraCom = new OracleCommand();
                oraCom.CommandType = System.Data.CommandType.StoredProcedure;
                oraCom.Connection = oraCon;

                oraCom.CommandText = procName;

                if (Parameters != null)
                {
                    foreach (string[] subList in Parameters)
                    {

                        oraCom.Parameters.Add(new OracleParameter(subList[0], subList[1]));

                    }
                }

                OpenConnection();
                oraCom.ExecuteNonQuery();

                return true;
            }
            catch (Exception ex)
            {
                // Two log entries: the procedure name first, then the exception details and
                // command text.
                objLogger.LogMsg("Error Code DB04: Function:  ExecuteNonQueryProcedure" + procName + "");
                objLogger.LogMsg("Error Code DB05: Function:  ExecuteNonQueryProcedure Code 015, Source:  " + ex.Source + " , Message:" + ex.Message + ", SQL: " + oraCom.CommandText);
                CloseConnection();
                return false;
            }
            finally
            {
                CloseConnection();
            }

        }


        /// <summary>
        /// Case-insensitive mapping. NUMBER becomes a 32-bit integer, and any unrecognised name,
        /// such as VARCHAR2, falls back to Varchar2.
        /// </summary>
        public OracleDbType GetOracleType(string type)
        {
            if (type.ToUpper() == "NUMBER")
                return OracleDbType.Int32;
            else if (type.ToUpper() == "VARCHAR")
                return OracleDbType.Varchar2;
            else if (type.ToUpper() == "CURSOR")
                return OracleDbType.RefCursor;
            else if (type.ToUpper() == "CLOB")
                return OracleDbType.Clob;
            else
                return OracleDbType.Varchar2;

        }
        /// <summary>
        /// Ignores its argument and returns the database null for every type.
        /// </summary>
        public Object GetOracleNullType(string type)
        {

            return DBNull.Value;

        }

        /// <summary>
        /// inParameters rows are {name, type, value}; outParameters rows are {name, type, result
        /// slot}. Rows for the table come from Fill. After it, VARCHAR and NUMBER outputs are
        /// copied into column 2 of the caller's outParameters array. ResponseMessage is
        /// "Successful" or the exception message, and the table is null on error.
        /// </summary>
        public DataTable GetDataTableFromSP(string procName, string[,] inParameters, string[,] outParameters, out string ResponseMessage)
        {
            try
            {
                // This local command shadows the field, so the field keeps whatever command an
                // earlier call left in it.
                OracleCommand oraCom = new OracleCommand();
                OpenConnection();
                oraCom.Connection = oraCon;

                oraCom.CommandText = procName;
                oraCom.CommandType = CommandType.StoredProcedure;

                if (inParameters != null)
                {
                    for (int i = 0; i < inParameters.GetLength(0); i++)
                    {
                        // An empty value is sent as the database null instead of an empty string.
                        // The type text selects the provider type through GetOracleType.
                        oraCom.Parameters.Add(new OracleParameter
                        {
                            ParameterName = inParameters[i, 0],
                            OracleDbType = GetOracleType(inParameters[i, 1]),
                            Value = inParameters[i, 2] == "" ? GetOracleNullType(inParameters[i, 1]) : inParameters[i, 2],
                            Direction = ParameterDirection.Input
                        });
                    }
                }
                if (outParameters != null)
                {
                    for (int i = 0; i < outParameters.GetLength(0); i++)
                    {
                        // Only VARCHAR outputs get a 2500 buffer, since string outputs need a size
                        // the provider can fill; the other types use their fixed width.
                        if (outParameters[i, 1].ToUpper() == "VarChar".ToUpper())
                        {
                            oraCom.Parameters.Add(new OracleParameter
                            {
                                ParameterName = outParameters[i, 0],
                                OracleDbType = GetOracleType(outParameters[i, 1]),
                                Size = 2500,
                                Direction = ParameterDirection.Output
                            });
                        }
                        else
                        {
                            oraCom.Parameters.Add(new OracleParameter
                            {
                                ParameterName = outParameters[i, 0],
                                OracleDbType = GetOracleType(outParameters[i, 1]),
                                Direction = ParameterDirection.Output
                            });

                        }
                    }
                }

                DataTable dtResult = new DataTable();
                OracleDataAdapter dA = new OracleDataAdapter(oraCom);
                // Fill executes the procedure and loads the rows it returns, such as from a CURSOR
                // output; the output parameters hold their values once it returns.
                dA.Fill(dtResult);

                if (outParameters != null)
                {
                    // Example: the row {"p_msg","VARCHAR",""} receives p_msg's text in column 2,
                    // while CURSOR and CLOB rows are left unchanged.
                    for (int i = 0; i < outParameters.GetLength(0); i++)
                    {
                        if (outParameters[i, 1].ToUpper() == "VarChar".ToUpper() || outParameters[i, 1].ToUpper() == "Number".ToUpper())
                            outParameters[i, 2] = oraCom.Parameters[outParameters[i, 0]].Value.ToString();
                    }
                }

                ResponseMessage = "Successful";

                return dtResult;
            }
            catch (Exception ex)
            {
                // Errors in this method go to the console and ResponseMessage, not to the logger.
                Console.WriteLine(ex.Message);
                ResponseMessage = ex.Message;
                return null;
            }
            finally
            {
                CloseConnection();
            }
        }
    }
}
