/*
 * Offers the same connection wrapper through System.Data.OracleClient instead of ODP.NET, plus a
 * stored-procedure read that also hands back its data adapter. The constructor stores the
 * connection string and creates the logger. Each data method creates a command, opens the shared
 * connection, executes and closes the connection in finally. Errors are logged or reported through
 * ResponseMessage and turn into null or false rather than exceptions. Empty input values become
 * typed database nulls through GetOracleNullType. The shared connection and command fields mean
 * calls on one instance must not overlap.
 */
using System;
using System.Data;
using System.Data.OracleClient;

namespace MileVio
{
    public class DBProcessorNoODAC
    {
        /// <summary>
        /// Receives errors from the open, query and non-query methods; the stored-procedure reads
        /// report through ResponseMessage and the console instead.
        /// </summary>
        private Writer objLogger;


        /// <summary>
        /// Shared by every method and opened only for the length of a call.
        /// </summary>
        private OracleConnection oraCon = new OracleConnection();
        /// <summary>
        /// Overwritten per call by most methods so the catch blocks can log the SQL that failed.
        /// </summary>
        private OracleCommand oraCom = new OracleCommand();
        private OracleDataAdapter oraDa = new OracleDataAdapter();


        /// <summary>
        /// Stores the connection string and log settings; no connection is made here.
        /// </summary>
        public DBProcessorNoODAC(string strLogLocationIN, string Ora_Con_String ,  string sCallerName)
        {

            oraCon.ConnectionString = Ora_Con_String;
            objLogger = new Writer(strLogLocationIN , sCallerName);
        }

        /// <summary>
        /// Opens only when the state is not Open and logs nothing on success. A failure is logged
        /// and returned as false, and none of the callers below check it.
        /// </summary>
        public bool OpenConnection()
        {
            try
            {
                if (oraCon.State != ConnectionState.Open)
                {
                    oraCon.Open();
                }
                return true;
            }
            catch (Exception ex)
            {
                objLogger.LogMsg("Error Code DB01: Funciton OpenConnection: , ex Source: " + ex.Source + ", Message: " + ex.Message);
                return false;
            }

        }

        /// <summary>
        /// The Closed check lets the catch and the finally both call this safely; the second call
        /// does nothing.
        /// </summary>
        public void CloseConnection()
        {
            if (oraCon.State != ConnectionState.Closed)
            {
                oraCon.Close();
            }
        }

        /// <summary>
        /// Returns all rows of the SQL text, or null on any error, so callers must check for null
        /// before reading rows.
        /// </summary>
        public DataTable GetDataTableAgainstQuery(string SQL)
        {
            try
            {
                OpenConnection();

                // A new command on each call means no parameters are inherited from earlier calls.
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
                // Runs on both the success and the null path, so the connection is closed after
                // every query.
                CloseConnection();
            }
        }


        /// <summary>
        /// Parameters entries are {name, value} pairs bound as string inputs. A non-blank
        /// outParameterName adds an Int32 output that is read back into outParameterValue after
        /// execution; with a blank name the value is 0. Example: {{":code","A1"}} with
        /// outParameterName ":rows" binds both, and ":rows" comes back parsed as an int.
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
                        // Each inner array needs at least two elements; a shorter one throws and
                        // the method returns false.
                        oraCom.Parameters.Add(new OracleParameter(subList[0], subList[1]));
                    }
                }
                if (!(String.IsNullOrWhiteSpace(outParameterName)))
                {
                    // Added after the inputs, so the output is the last parameter in the
                    // collection.
                    oraCom.Parameters.Add(new OracleParameter
                                        {
                                            ParameterName = outParameterName,
                                            OracleType = OracleType.Int32,
                                            Direction = System.Data.ParameterDirection.Output
                                        });
                }
                // The connection is opened only once the command is complete, after any parameter
                // errors would already have been thrown.
                OpenConnection();
                oraCom.ExecuteNonQuery();

                if (!string.IsNullOrWhiteSpace(outParameterName))
                {
                    // Parsed from the value's text; anything that is not integer text throws into
                    // the catch, which returns false after the statement has run.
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
                // Closed here directly; CloseConnection in finally then sees Closed and skips.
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
        /// Executes procName as a stored procedure with name/value string inputs and reports only
        /// success or failure; no outputs are read.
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
                        // As in ExecuteNonQuery, a short inner array throws and leads to false.
                        oraCom.Parameters.Add(new OracleParameter(subList[0], subList[1]));
                    }
                }

                OpenConnection();
                oraCom.ExecuteNonQuery();

                return true;
            }
            catch (Exception ex)
            {
                // The procedure name is logged on its own line before the exception details.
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
        /// Case-insensitive: NUMBER → Number, VARCHAR → VarChar, CURSOR → Cursor, CLOB → Clob, and
        /// any other name falls back to VarChar.
        /// </summary>
        public OracleType GetOracleType(string type)
        {
            if (type.ToUpper() == "NUMBER")
                return OracleType.Number;
            else if (type.ToUpper() == "VARCHAR")
                return OracleType.VarChar;
            else if (type.ToUpper() == "CURSOR")
                return OracleType.Cursor;
            else if (type.ToUpper() == "CLOB")
                return OracleType.Clob;
            else
                return OracleType.VarChar;

        }
        /// <summary>
        /// Typed nulls: NUMBER, in any letter case, gives OracleNumber.Null, and every other type,
        /// CURSOR and CLOB included, gives OracleString.Null.
        /// </summary>
        public Object GetOracleNullType(string type)
        {
            if (type.ToUpper() == "NUMBER")
                return OracleNumber.Null;
            else
                return OracleString.Null;

        }

        /// <summary>
        /// Rows are {name, type, value} for inputs and {name, type, result slot} for outputs. The
        /// table comes from Fill. VARCHAR and NUMBER output values are written into column 2 of the
        /// caller's outParameters. ResponseMessage becomes "Successful" or the exception text, with
        /// null returned on error.
        /// </summary>
        public DataTable GetDataTableFromSP(string procName, string[,] inParameters, string[,] outParameters, out string ResponseMessage)
        {
            try
            {
                // Local, so it shadows the field; the field is left untouched by this method.
                OracleCommand oraCom = new OracleCommand();
                OpenConnection();
                oraCom.Connection = oraCon;

                oraCom.CommandText = procName;
                oraCom.CommandType = System.Data.CommandType.StoredProcedure;

                if (inParameters != null)
                {
                    for (int i = 0; i < inParameters.GetLength(0); i++)
                    {
                        // An empty input value is replaced by the typed null for its declared
                        // type, so "" with NUMBER is sent as OracleNumber.Null.
                        oraCom.Parameters.Add(new OracleParameter
                        {
                            ParameterName = inParameters[i, 0],
                            OracleType = GetOracleType(inParameters[i, 1]),
                            Value = inParameters[i, 2] == "" ? GetOracleNullType(inParameters[i, 1]) : inParameters[i, 2],
                            Direction = System.Data.ParameterDirection.Input
                        });
                    }
                }
                if (outParameters != null)
                {
                    for (int i = 0; i < outParameters.GetLength(0); i++)
                    {
                        // VARCHAR outputs get a 2500 size so the provider has a buffer for the
                        // string; the other outputs are left unsized.
                        if (outParameters[i, 1].ToUpper() == "VarChar".ToUpper())
                        {
                            oraCom.Parameters.Add(new OracleParameter
                            {
                                ParameterName = outParameters[i, 0],
                                OracleType = GetOracleType(outParameters[i, 1]),
                                Size = 2500,
                                Direction = System.Data.ParameterDirection.Output
                            });
                        }
                        else
                        {
                            oraCom.Parameters.Add(new OracleParameter
                            {
                                ParameterName = outParameters[i, 0],
                                OracleType = GetOracleType(outParameters[i, 1]),
                                Direction = System.Data.ParameterDirection.Output
                            });

                        }
                    }
                }

                DataTable dtResult = new DataTable();
                OracleDataAdapter dA = new OracleDataAdapter(oraCom);
                // Fill runs the procedure; its rows, such as from a CURSOR output, fill dtResult,
                // and the outputs are set once it returns.
                dA.Fill(dtResult);

                if (outParameters != null)
                {
                    // Example: {"p_cnt","NUMBER",""} has p_cnt's value as text in column 2
                    // afterwards, while a CURSOR row keeps its original slot.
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
                // Printed and returned instead of logged.
                Console.WriteLine(ex.Message);
                ResponseMessage = ex.Message;
                return null;
            }
            finally
            {
                CloseConnection();
            }
        }

        /// <summary>
        /// Same as GetDataTableFromSP, but also returns the adapter built around the procedure
        /// command through oDa, or null on error.
        /// </summary>
        public DataTable GetDataTableAndAdapterFromSP(string procName, string[,] inParameters, string[,] outParameters, out OracleDataAdapter oDa, out string ResponseMessage)
        {
            try
            {
                OracleCommand oraCom = new OracleCommand();
                OpenConnection();
                oraCom.Connection = oraCon;

                oraCom.CommandText = procName;
                oraCom.CommandType = System.Data.CommandType.StoredProcedure;

                if (inParameters != null)
                {
                    for (int i = 0; i < inParameters.GetLength(0); i++)
                    {
                        oraCom.Parameters.Add(new OracleParameter
                        {
                            ParameterName = inParameters[i, 0],
                            OracleType = GetOracleType(inParameters[i, 1]),
                            Value = inParameters[i, 2] == "" ? GetOracleNullType(inParameters[i, 1]) : inParameters[i, 2],
                            Direction = System.Data.ParameterDirection.Input
                        });
                    }
                }
                if (outParameters != null)
                {
                    for (int i = 0; i < outParameters.GetLength(0); i++)
                    {
                        if (outParameters[i, 1].ToUpper() == "VarChar".ToUpper())
                        {
                            oraCom.Parameters.Add(new OracleParameter
                            {
                                ParameterName = outParameters[i, 0],
                                OracleType = GetOracleType(outParameters[i, 1]),
                                Size = 2500,
                                Direction = System.Data.ParameterDirection.Output
                            });
                        }
                        else
                        {
                            oraCom.Parameters.Add(new OracleParameter
                            {
                                ParameterName = outParameters[i, 0],
                                OracleType = GetOracleType(outParameters[i, 1]),
                                Direction = System.Data.ParameterDirection.Output
                            });

                        }
                    }
                }

                DataTable dtResult = new DataTable();
                OracleDataAdapter dA = new OracleDataAdapter(oraCom);
                // Set before Fill so a successful call always returns the adapter; the catch sets
                // oDa to null on any failure.
                oDa = dA;

                // Executes the procedure and loads the returned rows into dtResult.
                dA.Fill(dtResult);

                if (outParameters != null)
                {
                    for (int i = 0; i < outParameters.GetLength(0); i++)
                    {
                        // Writes VARCHAR and NUMBER output values back into the caller's array, as
                        // in GetDataTableFromSP.
                        if (outParameters[i, 1].ToUpper() == "VarChar".ToUpper() || outParameters[i, 1].ToUpper() == "Number".ToUpper())
                            outParameters[i, 2] = oraCom.Parameters[outParameters[i, 0]].Value.ToString();
                    }
                }

                ResponseMessage = "Successful";

                return dtResult;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                ResponseMessage = ex.Message;
                // Both out parameters must be assigned on every path, so the error path returns
                // null for the adapter too.
                oDa = null;
                return null;
            }
            finally
            {
                // The connection is closed on return, including the one that the returned
                // adapter's command still refers to.
                CloseConnection();
            }
        }
    }
}
