using System;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using MelneRa.Logger;
using Xunit;

namespace Common.Tests
{
    // The logger is one per process: every test here shares it, so they run one at a time.
    [Collection("VLLogger")]
    public class LoggerTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so CreateLoggerInstance runs once per test and
        /// every call gets the same process-wide logger.
        /// </summary>
        private readonly VLLogger logger = VLLogger.CreateLoggerInstance("CommonTests");

        private static string LogText()
        {
            // The log file is that of the first FileAppender in log4net's repository.
            // FileShare.ReadWrite is needed because the appender still holds the file open for
            // writing.
            string file = LogManager.GetRepository().GetAppenders().OfType<FileAppender>().First().File;
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        [Fact]
        public void WritesEachLevelToTheLogFileAndDropsThoseUnderTheThreshold()
        {
            // A fresh id per run, so lines left in the shared log file by earlier tests or runs
            // cannot satisfy or break the asserts.
            string id = Guid.NewGuid().ToString("N");
            Assert.Equal(0, logger.SetLoggingLevel(LogLevel.WARN));

            logger.LogMessage("debug " + id, LogLevel.VERBOSE);
            // With no level given, the message is formatted and logged at a level the asserts
            // expect to be dropped under WARN.
            logger.LogMessage("info {0}", id);
            Assert.Equal(0, logger.LogMessage("warn " + id, LogLevel.Warning));
            Assert.Equal(0, logger.LogMessage("error " + id, LogLevel.EXCEPTION));
            Assert.Equal(0, logger.LogMessage("fatal " + id, LogLevel.Fatal));

            string log = LogText();
            Assert.DoesNotContain("debug " + id, log);
            Assert.DoesNotContain("info " + id, log);
            Assert.Contains("WARN - warn " + id, log);
            Assert.Contains("ERROR - error " + id, log);
            Assert.Contains("FATAL - fatal " + id, log);
        }

        [Fact]
        public void SetLoggingLevelChangesTheLevelReadBackAndWhatIsWritten()
        {
            string id = Guid.NewGuid().ToString("N");
            logger.SetLoggingLevel(LogLevel.ERROR);
            Assert.Equal(LogLevel.ERROR, logger.GetLoggingLevel("VLLogger"));
            logger.LogMessage("hidden {0}", id);

            logger.SetLoggingLevel(LogLevel.Normal);
            // Normal reads back as INFO: both names give the same level.
            Assert.Equal(LogLevel.INFO, logger.GetLoggingLevel("VLLogger"));
            logger.LogMessage("shown {0} {1}", id, 2);

            string log = LogText();
            Assert.DoesNotContain("hidden " + id, log);
            Assert.Contains("INFO - shown " + id + " 2", log);
        }
    }
}
