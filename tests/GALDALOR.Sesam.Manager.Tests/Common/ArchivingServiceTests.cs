using System.IO;
using System.Linq;
using GALDALOR.Sesam.Manager.Common;
using Ionic.Zip;
using Xunit;

namespace GALDALOR.Sesam.Manager.Tests.Common
{
    public class ArchivingServiceTests
    {
        private static string NewDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "SesamArchive", Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void ExportedWorkspaceUnzipsToTheSameFiles()
        {
            var workspace = NewDir();
            Directory.CreateDirectory(Path.Combine(workspace, "GeniE1"));
            File.WriteAllText(Path.Combine(workspace, "Job.xml"), "<Job/>");
            File.WriteAllText(Path.Combine(workspace, "GeniE1", "input.js"), "GenieRules.Units();");
            var zipFile = Path.Combine(NewDir(), "Job.zip");

            // as ImportExportService.ExportZip and UnzipJob do
            using (var zipStream = new FileStream(zipFile, FileMode.OpenOrCreate))
            {
                new ArchivingService().ArchiveDirectory(zipStream, new[] { new ArchiveFile(workspace, null) }, () => false);
            }

            var target = NewDir();
            using (var zip = ZipFile.Read(zipFile))
            {
                foreach (var entry in zip.Entries)
                {
                    entry.Extract(target, ExtractExistingFileAction.OverwriteSilently);
                }
            }

            Assert.Equal("<Job/>", File.ReadAllText(Path.Combine(target, "Job.xml")));
            Assert.Equal("GenieRules.Units();", File.ReadAllText(Path.Combine(target, "GeniE1", "input.js")));
        }

        [Fact]
        public void ArchiveFilesPlacesThemUnderTheirFolderSkipsMissingOnesAndKeepsEmptyFolders()
        {
            var dir = NewDir();
            var file = Path.Combine(dir, "model.T1.FEM");
            File.WriteAllText(file, "FEM");
            var emptyDir = Path.Combine(dir, "empty") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(emptyDir);
            var stream = new MemoryStream();

            new ArchivingService().Archive(stream, new[]
            {
                new ArchiveFile(file, "Sestra1"),
                new ArchiveFile(Path.Combine(dir, "missing.txt"), "Sestra1"),
                new ArchiveFile(emptyDir, "Results")
            }, null);

            stream.Position = 0;
            using (var zip = ZipFile.Read(stream))
            {
                Assert.Equal(new[] { "Results/", "Sestra1/model.T1.FEM" }, zip.EntryFileNames.OrderBy(n => n).ToArray());
            }
        }
    }
}
