/*
 * Runs a job-control and file-logging cycle against an Oracle database. The constructor picks one
 * of two database processor classes, and every other method sends SQL text or stored procedure
 * calls through that shared instance. A caller would reserve a file number, check that no job of
 * the same name is running, begin the job, log the file, move staged rows into a main table,
 * update the log and end the job. The class itself enforces none of this order.
 */
using System;
using System.Linq;

namespace MileVio
{
    public class CSFileJobProcessor
    {
        /// <summary>
        /// Declared dynamic so either processor class fits. Calls bind at run time, so both classes
        /// need matching GetDataTableAgainstQuery, ExecuteNonQueryProcedure and ExecuteNonQuery
        /// members, or the call throws.
        /// </summary>
        public dynamic localDB;
                
        public CSFileJobProcessor(string strLogLocationIN, 
                                  string Ora_Con_String,
                                  string sCallerName,
                                  bool   blnDBNoODAC)
        {
            // Only the flag chooses the processor. The other three arguments pass through
            // unchanged to either one.
            if (blnDBNoODAC)
                localDB = new DBProcessorNoODAC(strLogLocationIN, Ora_Con_String, sCallerName);
            else
                localDB = new DBProcessor(strLogLocationIN, Ora_Con_String,sCallerName);
        }

        #region " File Job Processing common functions..."
        public int GetNextFileID()
        {
            string sQuery = " Select  DNS_FILE_NO_SEQ.nextval from dual";
            var output = localDB.GetDataTableAgainstQuery(sQuery);
            // If the sequence query fails or returns no row, 0 is returned, so callers should treat
            // 0 as no number reserved.
            if (output != null && output.Rows.Count >= 1)
                return Convert.ToInt32(output.Rows[0][0]);
            else
                return 0;
        }

        public string GetJobName(string sCSName, string sAction)
        {
            // The scheme name ignores case but the action must match exactly: ("diners",
            // "Generate") gives DSN_Outward, while ("Diners", "load") gives Unknown_Job.
            if (sCSName.ToUpper().Equals("DINERS") && sAction.Equals("Generate"))
                return "DSN_Outward";
            else if (sCSName.ToUpper().Equals("DINERS") && sAction.Equals("Load"))
                return "DSN_Inward";
            else
                return "Unknown_Job";
        }

        public bool StartApplicationJob(string file_date,string strFileName, string jobName)
        {
            string SP_NAME = "job_util.begin_job_processing";
            // Each inner array holds a parameter name and its value, all as strings. The user id
            // is fixed at 0 and both return code fields go in empty.
            string[][] parameters = {
                    new string[] { "p_current_uid", "0" },
                    new string[] { "p_job_name", jobName},
                    new string[] { "p_file_name", strFileName },
                    new string[] { "p_rc_code", "" },
                    new string[] { "p_re_code", "" },
                    new string[] { "p_recon_date", file_date },
                    new string[] { "p_start_method", "Scheduled" }
            };
            return localDB.ExecuteNonQueryProcedure(SP_NAME, parameters);
        }

        public bool CheckIfJobRunning(string strJobName)
        {
            try
            {
                string sQuery = " SELECT j.status  FROM application_jobs j     WHERE j.job_name = '" + EscapeSql(strJobName) + "' and j.status in ('STARTED','RUNNING') ";
                var output = localDB.GetDataTableAgainstQuery(sQuery);
                // A null result table throws on Rows inside the try, so it also reads as running.
                if (output.Rows.Count >= 1)
                    return true;
                else
                    return false;

            }
            catch (Exception)
            {
                // Any query failure reads as running, so callers start no second job while the
                // database is unreachable.
                return true;
            }
        }

        public bool EndApplicationJob(string strStatus, string jobName)
        {
            string SP_NAME = "job_util.end_job_processing";
            string[][] parameters = {
                    new string[] { "p_job_name", jobName},
                    new string[] { "p_response", strStatus },
            };
            return localDB.ExecuteNonQueryProcedure(SP_NAME, parameters);
        }

        public bool CheckFileProcessed(string strFileID)
        {
            // Only rows whose status has been set to '002', normally by Upate_File_Process_Log,
            // count as processed.
            string sQuery = "Select FILE_ID from file_process_log Where FILE_ID = '" + EscapeSql(strFileID) + "'  and PROCESSING_STATUS ='002'";
            var output = localDB.GetDataTableAgainstQuery(sQuery);
            if (output != null && output.Rows.Count >= 1)
                return true;
            else
                return false;
        }

        public bool Insert_File_Process_Log(file_process_log f_Proc_Log)
        {
            // Also sets START_TIME on the caller's object, as a clock time with no date. The load
            // date comes from the database's sysdate.
            f_Proc_Log.START_TIME = DateTime.Now.ToString("HH:mm:ss");
            // New rows start with zero records and status '001', which CheckFileProcessed does not
            // count.
            string strQuery = "insert into file_process_log (LOAD_DATE, FILE_TYPE, FILE_ID, FILE_NAME, FILE_NUMBER, START_TIME,  NUM_RECORDS, PROCESSING_STATUS) " +
                            "VALUES(sysdate, '" + EscapeSql(f_Proc_Log.FILE_TYPE) + "', '" + EscapeSql(f_Proc_Log.FILE_ID) + "', '" + EscapeSql(f_Proc_Log.FILE_NAME) + "', '" + EscapeSql(f_Proc_Log.FILE_NUMBER) + "','" + f_Proc_Log.START_TIME + "',0,'001')";
            int num;
            return localDB.ExecuteNonQuery(strQuery, null, null, out num);
        }

        public bool Upate_File_Process_Log(file_process_log f_Proc_Log)
        {
            string sTime = DateTime.Now.ToString("HH:mm:ss");
            // The update matches on both FILE_ID and FILE_NUMBER, so these must equal the values
            // used at insert or no row changes.
            string strQuery = "Update file_process_log Set END_TIME ='" + sTime +
                                    "',PROCESSING_STATUS = '" + EscapeSql(f_Proc_Log.PROCESSING_STATUS) + "', NUM_RECORDS ='" + EscapeSql(f_Proc_Log.NUM_RECORDS) + 
                                    "' Where file_id ='" + EscapeSql(f_Proc_Log.FILE_ID) + "' and file_number='" + EscapeSql(f_Proc_Log.FILE_NUMBER) + "'";
            int num;

            return localDB.ExecuteNonQuery(strQuery, null, null, out num);
        }


        public bool PopulateTableFromTemp(string strTempTableName, string strMainTableName)
        {
            // Copies columns by position through select *, so the staging and main tables need the
            // same column order and compatible types.
            string query = "Insert Into " + strMainTableName + " (select * from " + strTempTableName + ")";
            int num;
            return localDB.ExecuteNonQuery(query, null, "", out num);
        }

        public bool TruncateAnyTable(string strTempTableName)
        {
            // In Oracle a truncate is DDL and commits on its own, so it cannot be undone along
            // with the caller's other work.
            string query = "truncate table " + strTempTableName;
            int num;
            return localDB.ExecuteNonQuery(query, null, "", out num);
        }

        private static string EscapeSql(object value)
        {
            // Doubles each single quote so a value stays inside its literal, for example it's
            // becomes it''s. A null value concatenates as an empty string, giving ''.
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        #endregion
    }
}
