/*
 * Tests recent file lists kept per tag by RecentFileManager through XmlRecentFilesDataContext. A
 * fresh Guid tag keeps each test's list apart, and a new data context reads back what was saved.
 */
using System;
using System.IO;
using System.Linq;
using GALDALOR.Sesam.Manager.Common;
using Xunit;

namespace GALDALOR.Sesam.Manager.Tests.Common
{
    // The model's fixture keeps the per-user application data folder (XDG_CONFIG_HOME under Mono) out of the real profile.
    [Collection("Model")]
    public class RecentFileManagerTests
    {
        [Fact]
        public void RecentFilesArePersistedAndReadBackNewestFirstAtMostFive()
        {
            var tag = Guid.NewGuid().ToString();
            var dataContext = new XmlRecentFilesDataContext();
            // earlier uses, whole minutes apart (the file keeps seconds), not added in their order
            foreach (var i in new[] { 3, 1, 5, 2, 6, 4 })
            {
                // Minutes 1 to 6 make job6 the newest and job1 the oldest.
                dataContext.AddRecentFile(tag, new RecentFile("/jobs/job" + i + ".smproj", new DateTime(2020, 1, 1, 12, i, 0)));
            }

            // Same path as job5 but with an upper-case folder; the expected list holds it once,
            // first, in the new casing, so matching ignores case and job1 is dropped to keep five.
            new RecentFileManager(dataContext).AddRecentFile(tag, "/JOBS/job5.smproj");

            var readBack = new RecentFileManager(new XmlRecentFilesDataContext()).GetRecentFiles(tag).Select(f => f.Path);
            Assert.Equal(new[] { "/JOBS/job5.smproj", "/jobs/job6.smproj", "/jobs/job4.smproj", "/jobs/job3.smproj", "/jobs/job2.smproj" }, readBack);
        }

        [Fact]
        public void MostRecentDirectoryFallsBackToTheDefaultWhenItsFolderIsGone()
        {
            var tag = Guid.NewGuid().ToString();
            var manager = new RecentFileManager(new XmlRecentFilesDataContext());
            var defaultDir = Path.GetTempPath();

            var jobDir = Directory.CreateDirectory(Path.Combine(defaultDir, Path.GetRandomFileName())).FullName;
            manager.AddRecentFile(tag, Path.Combine(jobDir, "job.smproj"));
            // The most recent directory is the folder of the last added file.
            Assert.Equal(jobDir, manager.GetMostRecentDirectoryOrDefault(tag, defaultDir));

            Directory.Delete(jobDir);
            Assert.Equal(defaultDir, manager.GetMostRecentDirectoryOrDefault(tag, defaultDir));
            // A tag with no entries gives null, not an empty list.
            Assert.Null(manager.GetRecentFiles(Guid.NewGuid().ToString()));
        }
    }
}
