using System;
using System.IO;
using GALDALOR.Sesam.Manager.Task.Util;
using Xunit;

namespace GALDALOR.Sesam.Manager.Tests.Task
{
    public class LogFileHelperTests
    {
        private static string WriteLog(params string[] lines)
        {
            var dir = Path.Combine(Path.GetTempPath(), "SesamLog", Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, "SESTRA.LIS");
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void AnErrorLineIsReportedWithTheLogName()
        {
            var log = WriteLog("*** SESTRA STARTED ***", " *** Error  Element 12 has zero volume", "*** SESTRA ENDED ***");

            var ex = Assert.Throws<InvalidOperationException>(() => LogFileHelper.ReportErrors(log));
            Assert.Contains("SESTRA.LIS", ex.Message);
        }

        [Fact]
        public void ErrorCountsAndAMissingLogAreNoErrors()
        {
            LogFileHelper.ReportErrors(WriteLog("0 ERRORS, 2 WARNINGS", "ERROR-free run"));
            LogFileHelper.ReportErrors(Path.Combine(Path.GetTempPath(), "SesamLog", Path.GetRandomFileName(), "SESTRA.LIS"));
        }
    }
}
