using System;
using System.IO;

namespace MileVio
{
    /// <summary>
    /// Appends time-stamped lines to the caller's log file, named after the caller, in the log folder.
    /// </summary>
    public class Writer
    {
        private readonly string strLogLocation;
        private readonly string strLogFile;

        public Writer(string strLogLocationIN, string sCallerName)
        {
            strLogLocation = strLogLocationIN;
            strLogFile = Path.Combine(strLogLocationIN, sCallerName + ".log");
        }

        public void LogMsg(string strMsg)
        {
            Directory.CreateDirectory(strLogLocation);
            File.AppendAllText(strLogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + strMsg + Environment.NewLine);
        }
    }
}
