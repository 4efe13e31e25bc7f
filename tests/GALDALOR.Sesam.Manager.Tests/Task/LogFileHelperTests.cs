/*
 * Checks that LogFileHelper.ReportErrors throws InvalidOperationException naming the log when a
 * line reports an error. It stays silent for error counts, for words that merely begin with ERROR,
 * and for a log that does not exist. Each test gets its own temp folder, removed in Dispose.
 */
using System;
using System.IO;
using GALDALOR.Sesam.Manager.Task.Util;
using Xunit;

namespace GALDALOR.Sesam.Manager.Tests.Task
{
    public class LogFileHelperTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets a fresh randomly named folder.
        /// </summary>
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SesamLog" + Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string WriteLog(params string[] lines)
        {
            // The fixed name is what the error message is expected to contain.
            var path = Path.Combine(_dir, "SESTRA.LIS");
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void AnErrorLineIsReportedWithTheLogName()
        {
            // The error line has a leading space and mixed case.
            var log = WriteLog("*** SESTRA STARTED ***", " *** Error  Element 12 has zero volume", "*** SESTRA ENDED ***");

            var ex = Assert.Throws<InvalidOperationException>(() => LogFileHelper.ReportErrors(log));
            Assert.Contains("SESTRA.LIS", ex.Message);
        }

        [Fact]
        public void ErrorCountsAndAMissingLogAreNoErrors()
        {
            // Neither "0 ERRORS" nor "ERROR-free" may count as an error.
            var log = WriteLog("0 ERRORS, 2 WARNINGS", "ERROR-free run");

            Assert.Null(Record.Exception(() => LogFileHelper.ReportErrors(log)));
            // The parent folder does not exist either.
            Assert.Null(Record.Exception(() => LogFileHelper.ReportErrors(Path.Combine(_dir, "missing", "SESTRA.LIS"))));
        }
    }
}
