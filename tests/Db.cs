/*
 * Builds processors for the tests from the MILEVIO_CONNECTION setting or a local default, with
 * caller name "tests" and, unless one is given, a new folder under the temp path. A fresh folder
 * means the log read back by Log holds only that processor's lines.
 */
using System;
using System.IO;
using MileVio;

namespace MileVio.Tests
{
    /// <summary>The connection string setting and a fresh log folder for each processor.</summary>
    static class Db
    {
        public static readonly string ConString = Environment.GetEnvironmentVariable("MILEVIO_CONNECTION")
            ?? "Server=localhost;Database=milevio;User ID=milevio;Password=milevio";

        public static string NewLogDir() => Path.Combine(Path.GetTempPath(), "milevio-tests", Guid.NewGuid().ToString("N"));

        /// <summary>
        /// blnDBNoODAC true gives the DBProcessorNoODAC helper, false gives DBProcessor.
        /// </summary>
        public static CSFileJobProcessor Processor(bool blnDBNoODAC, string logDir = null, string conString = null) =>
            new CSFileJobProcessor(logDir ?? NewLogDir(), conString ?? ConString, "tests", blnDBNoODAC);

        /// <summary>A processor whose connection cannot open: the password is wrong.</summary>
        public static CSFileJobProcessor Unreachable(bool blnDBNoODAC, string logDir = null) =>
            Processor(blnDBNoODAC, logDir, ConString + ";Password=wrong");

        /// <summary>
        /// The file name follows from the caller name "tests" given above, since Writer names each
        /// log after its caller.
        /// </summary>
        public static string Log(string logDir) => File.ReadAllText(Path.Combine(logDir, "tests.log"));

        /// <summary>
        /// Eight hex characters of a new Guid keep job, file and table names from clashing across
        /// runs.
        /// </summary>
        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
    }
}
