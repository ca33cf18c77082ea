/*
 * Checks the file-job calls against the database with both helpers: file number reservation, job
 * naming, the running state between start and end, the file log with its processed status, and
 * moving staged rows. Names come from Db.Unique so leftovers from other runs cannot change an
 * outcome, and processors that cannot connect show what each call returns on failure.
 */
using MileVio;
using Xunit;

namespace MileVio.Tests
{
    public class FileJobTests
    {
        [Fact]
        public void FlagPicksTheHelper()
        {
            Assert.IsType<DBProcessorNoODAC>(Db.Processor(true).localDB);
            Assert.IsType<DBProcessor>(Db.Processor(false).localDB);
        }

        [Theory, InlineData(true), InlineData(false)]
        public void FileNumbersRise(bool noOdac)
        {
            var processor = Db.Processor(noOdac);
            int first = processor.GetNextFileID();
            Assert.True(first > 0);
            Assert.True(processor.GetNextFileID() > first);
            // With no connection the next file number comes back as 0, below any real one.
            Assert.Equal(0, Db.Unreachable(noOdac).GetNextFileID());
        }

        [Fact]
        public void JobNameFollowsSchemeAndAction()
        {
            var processor = Db.Processor(true);
            // The scheme is matched without regard to case but the action is not, so "load" gives
            // Unknown_Job.
            Assert.Equal("DSN_Outward", processor.GetJobName("diners", "Generate"));
            Assert.Equal("DSN_Inward", processor.GetJobName("Diners", "Load"));
            Assert.Equal("Unknown_Job", processor.GetJobName("Diners", "load"));
        }

        [Theory, InlineData(true), InlineData(false)]
        public void StartedJobRunsUntilEnded(bool noOdac)
        {
            var processor = Db.Processor(noOdac);
            string job = Db.Unique("job_");
            Assert.False(processor.CheckIfJobRunning(job));
            // A failed check reports the job as running, so a caller like the example stops
            // instead of starting it.
            Assert.True(Db.Unreachable(noOdac).CheckIfJobRunning(job));
            Assert.True(processor.StartApplicationJob("2026-12-13", "file.txt", job));
            Assert.True(processor.CheckIfJobRunning(job));
            Assert.True(processor.EndApplicationJob("COMPLETED", job));
            Assert.False(processor.CheckIfJobRunning(job));
        }

        [Theory, InlineData(true), InlineData(false)]
        public void FileIsProcessedOnceLoggedWithStatus002(bool noOdac)
        {
            var processor = Db.Processor(noOdac);
            // The single quote in FILE_ID makes insert, update and lookup carry a quote as data.
            var log = new file_process_log { FILE_TYPE = "DSN_Inward", FILE_ID = Db.Unique("f'"), FILE_NAME = "in.txt", FILE_NUMBER = 7 };
            Assert.True(processor.Insert_File_Process_Log(log));
            // Insert fills START_TIME on the object passed in.
            Assert.NotNull(log.START_TIME);
            Assert.False(processor.CheckFileProcessed(log.FILE_ID));

            log.PROCESSING_STATUS = "002";
            log.NUM_RECORDS = 12;
            Assert.True(processor.Upate_File_Process_Log(log));
            Assert.True(processor.CheckFileProcessed(log.FILE_ID));
            // Here a failed connection gives false, unlike CheckIfJobRunning, which gives true.
            Assert.False(Db.Unreachable(noOdac).CheckFileProcessed(log.FILE_ID));
        }

        [Theory, InlineData(true), InlineData(false)]
        public void StagedRowsMoveAndTempIsTruncated(bool noOdac)
        {
            var processor = Db.Processor(noOdac);
            string temp = Db.Unique("tmp_"), main = Db.Unique("main_");
            int n;
            Assert.True(processor.localDB.ExecuteNonQuery("create table " + temp + " (id NUMBER, name VARCHAR2(20))", null, null, out n));
            Assert.True(processor.localDB.ExecuteNonQuery("create table " + main + " (id NUMBER, name VARCHAR2(20))", null, null, out n));
            Assert.True(processor.localDB.ExecuteNonQuery("insert into " + temp + " values (1, 'a'), (2, 'b')", null, null, out n));

            // Both rows are copied to main, then temp is emptied; the counts 2 and 0 below confirm
            // each step.
            Assert.True(processor.PopulateTableFromTemp(temp, main));
            Assert.True(processor.TruncateAnyTable(temp));

            Assert.Equal(2, processor.localDB.GetDataTableAgainstQuery("select * from " + main).Rows.Count);
            Assert.Equal(0, processor.localDB.GetDataTableAgainstQuery("select * from " + temp).Rows.Count);
        }
    }
}
