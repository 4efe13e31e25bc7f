/*
 * Tests ArchivingService.Archive into a MemoryStream and reads the result back with Ionic.Zip to
 * check entry names. Each test gets its own temporary folder, deleted with its contents in
 * Dispose.
 */
using System;
using System.IO;
using System.Linq;
using GALDALOR.Sesam.Manager.Common;
using Ionic.Zip;
using Xunit;

namespace GALDALOR.Sesam.Manager.Tests.Common
{
    public class ArchivingServiceTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "SesamArchive" + Path.GetRandomFileName())).FullName;

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ArchiveFilesPlacesThemUnderTheirFolderSkipsMissingOnesAndKeepsEmptyFolders()
        {
            var file = Path.Combine(_dir, "model.T1.FEM");
            File.WriteAllText(file, "FEM");
            // The trailing separator marks this entry as a folder; it is expected as the empty
            // entry "Results/".
            var emptyDir = Path.Combine(_dir, "empty") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(emptyDir);
            var stream = new MemoryStream();

            // The null third argument passes no cancel check; the missing file is expected to be
            // left out without an exception.
            new ArchivingService().Archive(stream, new[]
            {
                new ArchiveFile(file, "Sestra1"),
                new ArchiveFile(Path.Combine(_dir, "missing.txt"), "Sestra1"),
                new ArchiveFile(emptyDir, "Results")
            }, null);

            stream.Position = 0;
            using (var zip = ZipFile.Read(stream))
            {
                Assert.Equal(new[] { "Results/", "Sestra1/model.T1.FEM" }, zip.EntryFileNames.OrderBy(n => n).ToArray());
            }
        }

        [Fact]
        public void ACancelledArchiveDoesNotCancelTheNextOne()
        {
            var file = Path.Combine(_dir, "model.T1.FEM");
            File.WriteAllText(file, "FEM");
            var service = new ArchivingService();
            // This call is cancelled by a check returning true; the next must still write its
            // entry, so cancellation must not carry over in the service.
            service.Archive(new MemoryStream(), new[] { new ArchiveFile(file, "Sestra1") }, () => true);

            var stream = new MemoryStream();
            service.Archive(stream, new[] { new ArchiveFile(file, "Sestra1") }, () => false);

            stream.Position = 0;
            using (var zip = ZipFile.Read(stream))
            {
                Assert.Equal(new[] { "Sestra1/model.T1.FEM" }, zip.EntryFileNames.ToArray());
            }
        }
    }
}
