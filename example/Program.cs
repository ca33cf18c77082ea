// Example: runs one file job through CSFileJobProcessor, as a caller would.
// Usage: dotnet run --project example -- <scheme> <action> <file>, e.g. Diners Load in.txt
using System;
using System.IO;
using MileVio;

// Any argument count other than three prints the usage line and ends with exit code 1 before a
// processor or connection is made.
if (args.Length != 3)
{
    Console.WriteLine("usage: <scheme> <action> <file>");
    return 1;
}
string fileName = Path.GetFileName(args[2]);
// Every line counts as a record, blank ones included, and the whole file is read into memory just
// to count them; only the bare name from the line above is stored.
int lineCount = File.ReadAllLines(args[2]).Length;
string conString = Environment.GetEnvironmentVariable("MILEVIO_CONNECTION")
    ?? "Server=localhost;Database=milevio;User ID=milevio;Password=milevio";
// The last argument true picks the DBProcessorNoODAC helper, as FlagPicksTheHelper checks.
var processor = new CSFileJobProcessor(Path.Combine(AppContext.BaseDirectory, "logs"), conString, "Example", true);

string jobName = processor.GetJobName(args[0], args[1]);
Console.WriteLine("Job: " + jobName);
// A job already running ends the run with code 1, so nothing is started or logged for it.
if (processor.CheckIfJobRunning(jobName))
{
    Console.WriteLine(jobName + " is running already");
    return 1;
}
Console.WriteLine("Job started: " + processor.StartApplicationJob(DateTime.Today.ToString("yyyy-MM-dd"), fileName, jobName));
// The one reserved number serves as FILE_NUMBER and, as text, as FILE_ID.
int fileNumber = processor.GetNextFileID();
Console.WriteLine("File number reserved: " + fileNumber);

var log = new file_process_log { FILE_TYPE = jobName, FILE_ID = fileNumber.ToString(), FILE_NAME = fileName, FILE_NUMBER = fileNumber };
Console.WriteLine("File logged: " + processor.Insert_File_Process_Log(log));
// Status 002 is the value after which CheckFileProcessed reports the file as processed.
log.PROCESSING_STATUS = "002";
log.NUM_RECORDS = lineCount;
Console.WriteLine("Log updated with " + lineCount + " records: " + processor.Upate_File_Process_Log(log));
Console.WriteLine("File processed: " + processor.CheckFileProcessed(log.FILE_ID));
Console.WriteLine("Job ended: " + processor.EndApplicationJob("COMPLETED", jobName));
return 0;
