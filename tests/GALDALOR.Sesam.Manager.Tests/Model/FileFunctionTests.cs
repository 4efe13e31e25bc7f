/*
 * Tests the Copy, Move and Delete script functions on files in a job's workspace, each run through
 * CommandWindow.Execute. Write creates files, with any missing folders, under the workspace. Run
 * asserts that a script succeeds, and Files lists a folder's file names sorted. The cases cover
 * relative paths, # and * patterns, a minimum creation time, overwrite prompts answered through
 * the fixture's OverwriteDialog, and a source that does not exist.
 */
using System;
using System.IO;
using System.Linq;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using Xunit;

namespace GALDALOR.Sesam.Manager.Tests.Model
{
    /// <summary>The script functions Copy, Move and Delete (FileManager, a global object of the job's scripting service).</summary>
    [Collection("Model")]
    public class FileFunctionTests
    {
        private readonly ModelFixture _fixture;

        public FileFunctionTests(ModelFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// relativePath is joined to the workspace and its folders are created first; the full path
        /// is returned.
        /// </summary>
        private static string Write(Job job, string relativePath, string text = "x")
        {
            var file = Path.Combine(job.Workspace, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return file;
        }

        private static void Run(Job job, string script)
        {
            string error;
            Assert.True(CommandWindow.Execute(job.Uid, script, out error), error);
        }

        /// <summary>
        /// Sorted so the comparisons do not depend on directory order; Directory.GetFiles throws if
        /// the folder does not exist.
        /// </summary>
        private static string[] Files(Job job, string folder)
        {
            return Directory.GetFiles(Path.Combine(job.Workspace, folder)).Select(Path.GetFileName).OrderBy(x => x).ToArray();
        }

        [Fact]
        public void CopyMoveAndDeleteWithRelativePathsAndWildcards()
        {
            var job = _fixture.CreateJob();
            Write(job, "_repository/T1.FEM");
            Write(job, "_repository/T2.FEM");
            Write(job, "_repository/RT3.FEM");
            Write(job, "_repository/notes.txt");

            // T# to RT# puts the prefix before each name; RT# to T# takes it off
            Run(job, "Copy(@\"_repository\\T#.FEM\", @\"Results\\RT#.FEM\");\r\nCopy(@\"_repository\\RT#.FEM\", @\"Results\\T#.FEM\");\r\nMove(@\"_repository\\notes.txt\", @\"Docs\\readme.txt\");\r\nDelete(@\"_repository\\*.FEM\");");

            // Trace: T#.FEM matches T1 and T2 but not RT3, giving RT1 and RT2, while RT#.FEM
            // matches RT3 and gives T3. The move renames notes.txt into Docs, and *.FEM then
            // deletes all three sources, leaving _repository empty but still present.
            Assert.Equal(new[] { "RT1.FEM", "RT2.FEM", "T3.FEM" }, Files(job, "Results"));
            Assert.Equal(new[] { "readme.txt" }, Files(job, "Docs"));
            Assert.Empty(Files(job, "_repository"));
        }

        [Fact]
        public void AMinimumCreationTimeLeavesOutOlderFiles()
        {
            var job = _fixture.CreateJob();
            var old = Write(job, "in/old.LIS");
            // Both times are set well before the cutoff, so the file counts as old whichever of
            // the two is compared.
            File.SetCreationTime(old, new DateTime(2001, 1, 1));
            File.SetLastWriteTime(old, new DateTime(2001, 1, 1));
            Write(job, "in/new.LIS");

            // Copying the folder with a cutoff takes only files newer than it; Delete with the
            // same cutoff removes only those, so old.LIS remains.
            Run(job, "Copy(\"in\", \"out\", \"2010-01-01 00:00:00\");");
            Assert.Equal(new[] { "new.LIS" }, Files(job, "out"));

            Run(job, "Delete(\"in\", \"2010-01-01 00:00:00\");");
            Assert.Equal(new[] { "old.LIS" }, Files(job, "in"));
        }

        /// <summary>
        /// Two existing targets: Yes and No are asked once per file and YesToAll and Never once for
        /// both; Yes and YesToAll overwrite with new, while No and Never keep old.
        /// </summary>
        [Theory]
        [InlineData(KeepDialogResult.Yes, 2, "new")]
        [InlineData(KeepDialogResult.YesToAll, 1, "new")]
        [InlineData(KeepDialogResult.No, 2, "old")]
        [InlineData(KeepDialogResult.Never, 1, "old")]
        public void AnExistingTargetIsOverwrittenAsTheUserAnswers(KeepDialogResult answer, int prompts, string kept)
        {
            var job = _fixture.CreateJob();
            Write(job, "src/a.SIN", "new");
            Write(job, "src/b.SIN", "new");
            Write(job, "dst/a.SIN", "old");
            Write(job, "dst/b.SIN", "old");
            var dialog = _fixture.OverwriteDialog;
            // Count is reset because the dialog is shared across tests, and Answer is put back to
            // Yes afterwards.
            dialog.Count = 0;
            dialog.Answer = answer;
            try
            {
                Run(job, "Copy(@\"src\\*.SIN\", \"dst\");");
            }
            finally
            {
                dialog.Answer = KeepDialogResult.Yes;
            }

            Assert.Equal(prompts, dialog.Count);
            Assert.Equal(new[] { kept, kept }, new[] { "a", "b" }.Select(x => File.ReadAllText(Path.Combine(job.Workspace, "dst", x + ".SIN"))));
        }

        [Fact]
        public void AMissingSourceIsAnErrorForCopyAndAWarningForDelete()
        {
            var job = _fixture.CreateJob();
            string error;

            // Copy fails and names the file in the error.
            Assert.False(CommandWindow.Execute(job.Uid, "Copy(\"missing.txt\", \"out\");", out error));
            Assert.Contains("missing.txt' is not found", error);

            // Delete of the same file succeeds and only logs a warning, read here as the job's
            // latest message.
            Run(job, "Delete(\"missing.txt\");");
            var warning = _fixture.Resolve<IMessageListCache>().GetMessages(job.Uid).Last();
            Assert.Equal(MessageType.Warning, warning.Type);
            Assert.Contains("missing.txt", warning.Description);
        }
    }
}
