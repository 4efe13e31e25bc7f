/*
 * Drives scripts the way the command window does and checks the outcome. CommandWindow.Execute
 * sets the job's file manager to keep dialog answers until the action is cancelled. It stores the
 * typed text as the job's script input, runs it through ScriptManager and then clears the input.
 * The tests check that a command updates the job, its script output and its journal, that a
 * failing command is reported and leaves the job unchanged, and that quoted semicolons or slashes
 * stay inside their string.
 */
using System;
using System.IO;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Script;
using Xunit;

namespace GALDALOR.Sesam.Manager.Tests.Model
{
    /// <summary>What the command window's Execute (CommandViewModel) does with the typed text.</summary>
    internal static class CommandWindow
    {
        /// <summary>
        /// Returns ScriptManager's result; errorMessage holds the reason when the result is false.
        /// </summary>
        public static bool Execute(Guid id, string commandText, out string errorMessage)
        {
            var fileManager = ServiceContainer.Current.Resolve<IFileManager>(id);
            // The keep setting is skipped when no file manager is resolved for the id.
            if (fileManager != null)
            {
                fileManager.KeepDialogResult = KeepDialogResult.UntilActionCancelled;
            }

            ScriptManager.SetScriptInput(id, commandText);
            var result = ScriptManager.Execute(id, commandText, out errorMessage, true);
            ScriptManager.SetScriptInput(id, string.Empty);
            return result;
        }
    }

    [Collection("Model")]
    public class CommandWindowTests
    {
        private readonly ModelFixture _fixture;

        public CommandWindowTests(ModelFixture fixture)
        {
            _fixture = fixture;
        }

        private static string Journal(Job job)
        {
            return File.ReadAllText(Path.Combine(job.Workspace, job.Name + ".js"));
        }

        [Fact]
        public void ACommandRunsAgainstTheCurrentJobAndReachesTheOutputAndTheJournal()
        {
            var job = _fixture.CreateJob();
            var output = _fixture.Resolve<IScriptOutputCache>();
            string error;

            Assert.True(CommandWindow.Execute(job.Uid, "this.Description = \"typed\";", out error), error);

            Assert.Equal("typed", job.Description);
            Assert.Contains("this.Description = \"typed\";", output.GetScriptOutput(job.Uid));
            Assert.Contains("this.Description = \"typed\";", Journal(job));
            // The scripting service is no longer running once the command has finished.
            Assert.False(ScriptManager.IsScriptServiceRunning(job.Uid));
        }

        [Fact]
        public void AFailingCommandIsReportedNotThrownAndLeavesTheJobAsItWas()
        {
            var job = _fixture.CreateJob();
            job.Description = "before";
            string error;

            // The first statement would succeed on its own; the second fails, and the test expects
            // the first change to be undone as well.
            Assert.False(CommandWindow.Execute(job.Uid, "this.Description = \"lost\";\r\nNoSuchFunction();", out error));

            Assert.Contains("NoSuchFunction", error);
            Assert.Equal("before", job.Description);
            var output = _fixture.Resolve<IScriptOutputCache>().GetScriptOutput(job.Uid);
            // The output shows the failing line followed by the error as a // comment on the next
            // line; the journal receives the same comment.
            Assert.Contains("NoSuchFunction();\r\n// " + error, output);
            Assert.Contains("// " + error, Journal(job));
            Assert.False(ScriptManager.IsScriptServiceRunning(job.Uid));
        }

        [Fact]
        public void ASemicolonOrTwoSlashesInAStringStayInTheString()
        {
            var job = _fixture.CreateJob();
            string error;

            // The semicolon sits inside a double-quoted string and the // inside a single-quoted
            // one, so neither may end the statement or start a comment.
            Assert.True(CommandWindow.Execute(job.Uid, "this.Description = \"first; second\";\r\nthis.Comments = 'http://example.com';", out error), error);

            Assert.Equal("first; second", job.Description);
            Assert.Equal("http://example.com", job.Comments);
        }
    }
}
