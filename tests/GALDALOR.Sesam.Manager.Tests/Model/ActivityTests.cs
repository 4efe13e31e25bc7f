/*
 * Exercises activity handling on jobs built by the shared ModelFixture. Each test creates its own
 * job and adds activities, either through the fixture or through the job's IObjectFactory followed
 * by InsertBefore or InsertAfter. It then checks the resulting order, the workspace folders, the
 * scripting variables, undo/redo and the job's .js journal. Script-driven steps go through
 * ScriptManager.Execute with the job's Uid. Fixture state such as MessageBox.Answer is changed
 * only around the call that needs it and set back afterwards, because the fixture outlives a
 * single test.
 */
using System.IO;
using System.Linq;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Commons.ObservableModel.UndoRedo;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Model.Script;
using GALDALOR.Sesam.Manager.Model.Utilities;
using Xunit;

namespace GALDALOR.Sesam.Manager.Tests.Model
{
    /// <summary>
    /// xUnit does not run classes of one collection in parallel, so answers one test sets on the
    /// shared fixture are not seen by another test mid-run.
    /// </summary>
    [Collection("Model")]
    public class ActivityTests
    {
        private readonly ModelFixture _fixture;

        public ActivityTests(ModelFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Returns only the direct children of the parent, in list order, so position changes after
        /// insert, move and remove show up in the comparison.
        /// </summary>
        private static string[] Names(CompositeActivity parent)
        {
            return parent.Activities.Select(x => x.Name).ToArray();
        }

        /// <summary>
        /// Workspace may end with a directory separator; trimming it lets the value equal a plain
        /// Path.Combine result such as the job workspace joined with GeniEActivity1.
        /// </summary>
        private static string Folder(Activity activity)
        {
            return activity.Workspace.TrimEnd(Path.DirectorySeparatorChar);
        }

        [Fact]
        public void AddInsertMoveAndDeleteActivitiesWithTheirWorkspaceFolders()
        {
            var job = _fixture.CreateJob();
            var sequence = _fixture.AddActivity<CompositeActivity>(job, "Sequence1");
            var genie = _fixture.AddActivity<GeniEActivity>(job, "GeniEActivity1");
            var factory = job.GetService<IObjectFactory>();
            var sestra = factory.CreateObject<SestraActivity>("SestraActivity1");
            // Starting from [Sequence1, GeniEActivity1], inserting before the GeniE activity gives
            // [Sequence1, SestraActivity1, GeniEActivity1], and inserting after it appends
            // PrepostActivity1, which is the order asserted below.
            job.InsertBefore(sestra, genie);
            var prepost = factory.CreateObject<PrepostActivity>("PrepostActivity1");
            job.InsertAfter(prepost, genie);

            Assert.Equal(new[] { "Sequence1", "SestraActivity1", "GeniEActivity1", "PrepostActivity1" }, Names(job));
            Assert.Equal(Path.Combine(job.Workspace, "GeniEActivity1"), Folder(genie));
            // Activities inserted through the factory get their workspace folder created on disk,
            // just like ones added through the fixture.
            Assert.True(Directory.Exists(sestra.Workspace) && Directory.Exists(prepost.Workspace));

            // Index 0 makes the GeniE activity the first child of Sequence1 and takes it out of
            // the job's own list.
            genie.MoveTo(0, sequence);
            Assert.Equal(new[] { "Sequence1", "SestraActivity1", "PrepostActivity1" }, Names(job));
            Assert.Same(sequence, genie.GetRelationalParent<CompositeActivity>());
            // After the move the folder is still directly under the job workspace; moving does not
            // nest it under Sequence1.
            Assert.Equal(Path.Combine(job.Workspace, "GeniEActivity1"), Folder(genie));

            job.Remove(prepost);
            Assert.Equal(new[] { "Sequence1", "SestraActivity1" }, Names(job));
            // The scripting variable is gone as soon as Remove returns, while the folder's absence
            // is only checked after SaveJob.
            Assert.False(job.ScriptingService.HasVariable("PrepostActivity1"));
            _fixture.JobManager.SaveJob(job);
            Assert.False(Directory.Exists(prepost.Workspace));
        }

        [Fact]
        public void ScriptRenameMovesTheWorkspaceAndKeepsItsFilesWhenTheUserAgrees()
        {
            var job = _fixture.CreateJob();
            var genie = _fixture.AddActivity<GeniEActivity>(job, "GeniEActivity1");
            // A file in the workspace shows whether renaming carries the folder's contents along.
            File.WriteAllText(Path.Combine(genie.Workspace, "model.js"), "//");
            string error;

            // With the answer No the script still reports success, but the name is left unchanged.
            _fixture.MessageBox.Answer = DialogResult.No;
            Assert.True(ScriptManager.Execute(job.Uid, "Rename(GeniEActivity1, \"Kept\")", out error), error);
            Assert.Equal("GeniEActivity1", genie.Name);

            _fixture.MessageBox.Answer = DialogResult.Yes;
            Assert.True(ScriptManager.Execute(job.Uid, "Rename(GeniEActivity1, \"Model\")", out error), error);
            // Set back to Ok straight away so later tests on the shared fixture do not inherit
            // Yes.
            _fixture.MessageBox.Answer = DialogResult.Ok;
            Assert.Equal("Model", genie.Name);
            // The workspace becomes the job workspace joined with Model, model.js moves with it,
            // and the scripting variable is renamed to match.
            Assert.Equal(Path.Combine(job.Workspace, "Model"), Folder(genie));
            Assert.True(File.Exists(Path.Combine(genie.Workspace, "model.js")));
            Assert.True(job.ScriptingService.HasVariable("Model"));
            Assert.False(job.ScriptingService.HasVariable("GeniEActivity1"));

            // A name containing a space is refused: Execute returns false and the reason is in
            // error.
            Assert.False(ScriptManager.Execute(job.Uid, "Rename(Model, \"Sestra Activity\")", out error));
            Assert.Contains("invalid characters", error);
        }

        [Fact]
        public void UndoAndRedoOfAddingAnActivity()
        {
            var job = _fixture.CreateJob();
            var undoRedo = job.GetService<IUndoRedoService>();
            var genie = _fixture.AddActivity<GeniEActivity>(job, "GeniEActivity1");

            // Undo removes both the activity and its variable; Redo brings back the same instance
            // rather than a new one.
            undoRedo.Undo();
            Assert.Empty(job.Activities);
            Assert.False(job.ScriptingService.HasVariable("GeniEActivity1"));
            undoRedo.Redo();
            Assert.Same(genie, job.Activities.Single());
            Assert.True(job.ScriptingService.HasVariable("GeniEActivity1"));
        }

        [Fact]
        public void UndoAndRedoOfAScriptEditReachTheJobJournal()
        {
            var job = _fixture.CreateJob();
            var undoRedo = job.GetService<IUndoRedoService>();
            var before = job.Description;
            string error;

            Assert.True(ScriptManager.Execute(job.Uid, "this.Description = \"edited\";", out error), error);
            Assert.Equal("edited", job.Description);
            undoRedo.Undo();
            Assert.Equal(before, job.Description);
            undoRedo.Redo();
            Assert.Equal("edited", job.Description);

            // The journal is the job name plus .js in the job workspace; lines are trimmed so
            // indentation inside the undo block does not affect the match.
            var journal = File.ReadAllText(Path.Combine(job.Workspace, job.Name + ".js"));
            var lines = journal.Split('\n').Select(x => x.Trim()).ToList();
            // The five lines taken from one before the undo marker are: the original edit, the
            // undo block opening, the statement being undone, its closing brace, and the redo
            // written as the plain statement again.
            var undo = lines.IndexOf("Undo the action {");
            Assert.Equal(new[] { "this.Description = \"edited\";", "Undo the action {", "this.Description = \"edited\";", "}", "this.Description = \"edited\";" },
                         lines.Skip(undo - 1).Take(5));
        }

        /// <summary>
        /// Runs once per solver, because the shift is written into the input for both the
        /// MultifrontLanczos and the Subspace eigenvalue solver.
        /// </summary>
        [Theory]
        [InlineData(EigenvalueSolver.MultifrontLanczos)]
        [InlineData(EigenvalueSolver.Subspace)]
        public void AnEigenvalueShiftWithADecimalFractionIsWrittenAsItIs(EigenvalueSolver solver)
        {
            var sestra = _fixture.AddActivity<SestraActivity>(_fixture.CreateJob(), "SestraActivity1");
            sestra.AnalysisType = SestraAnalysisType.Eigenvalue;
            sestra.EigenvalueSolver = solver;
            sestra.Shift = "0.5";

            var content = SestraHelper.GetDefaultCmdInputFileContent(sestra);

            // The shift must appear exactly as given after the padding spaces, with no extra
            // decimal point appended after it.
            Assert.Contains("       0.5", content);
            Assert.DoesNotContain("0.5.", content);
        }

        [Fact]
        public void AMissingCmdInputFileIsTakenByAnActivityNotYetInAJob()
        {
            var factory = _fixture.CreateJob().GetService<IObjectFactory>();
            // The factory creates activities without inserting them, so CmdInputFile is set while
            // the activity has no job; both paths name no existing file and are still kept exactly
            // as written.
            var sestra = factory.CreateObject<SestraActivity>("SestraActivity1");
            sestra.AnalysisType = SestraAnalysisType.UserDefined;
            var genie = factory.CreateObject<GeniEActivity>("GeniEActivity1");

            sestra.CmdInputFile = "missing.inp";
            genie.CmdInputFile = "missing.js";

            Assert.Equal(new[] { "missing.inp", "missing.js" }, new[] { sestra.CmdInputFile, genie.CmdInputFile });
        }
    }
}
