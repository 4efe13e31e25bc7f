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
            var manager = new RecentFileManager(new XmlRecentFilesDataContext());
            for (var i = 1; i <= 6; i++)
            {
                manager.AddRecentFile(tag, "/jobs/job" + i + ".smproj");
            }

            manager.AddRecentFile(tag, "/JOBS/job2.smproj");

            Assert.Equal("/JOBS/job2.smproj", manager.GetMostRecentFile(tag).Path);
            var readBack = new RecentFileManager(new XmlRecentFilesDataContext()).GetRecentFiles(tag).Select(f => f.Path);
            Assert.Equal(new[] { "/JOBS/job2.smproj", "/jobs/job3.smproj", "/jobs/job4.smproj", "/jobs/job5.smproj", "/jobs/job6.smproj" },
                         readBack.OrderBy(p => p.ToLowerInvariant()).ToArray());
        }

        [Fact]
        public void MostRecentDirectoryFallsBackToTheDefaultWhenItsFolderIsGone()
        {
            var tag = Guid.NewGuid().ToString();
            var manager = new RecentFileManager(new XmlRecentFilesDataContext());
            var defaultDir = Path.GetTempPath();

            var jobDir = Directory.CreateDirectory(Path.Combine(defaultDir, Path.GetRandomFileName())).FullName;
            manager.AddRecentFile(tag, Path.Combine(jobDir, "job.smproj"));
            Assert.Equal(jobDir, manager.GetMostRecentDirectoryOrDefault(tag, defaultDir));

            Directory.Delete(jobDir);
            Assert.Equal(defaultDir, manager.GetMostRecentDirectoryOrDefault(tag, defaultDir));
            Assert.Null(manager.GetRecentFiles(Guid.NewGuid().ToString()));
        }
    }
}
