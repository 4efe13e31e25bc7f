/*
 * Round-trips jobs through the import/export service and the command line. CreateSourceJob builds
 * a fixed job: a sequence holding a GeniE activity, then a Sestra activity. Each test exports it
 * to a .js, .xml or .zip file under the fixture's Exports folder, imports that file into a freshly
 * created job and compares the two with Shape. Other cases cover a script that imports itself,
 * running a script through CmdLineArgsHelper, a second import whose names clash, and zips that
 * hold no job or only chosen files.
 */
using System;
using System.IO;
using System.Linq;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Model.Utilities;
using Ionic.Zip;
using Xunit;

namespace GALDALOR.Sesam.Manager.Tests.Model
{
    [Collection("Model")]
    public class ImportExportTests
    {
        private readonly ModelFixture _fixture;
        private readonly IImportExportService _service;

        public ImportExportTests(ModelFixture fixture)
        {
            _fixture = fixture;
            _service = fixture.Resolve<IImportExportService>();
        }

        /// <summary>A job with a sequence holding a GeniE activity and a Sestra activity after it.</summary>
        private Job CreateSourceJob()
        {
            var job = _fixture.CreateJob("Src");
            job.Description = "source job";
            var sequence = _fixture.AddActivity<CompositeActivity>(job, "Sequence1");
            // The sequence and the GeniE activity both get descriptions, so Shape shows whether
            // descriptions survive the round trip.
            sequence.Description = "steps";
            var genie = _fixture.AddActivity<GeniEActivity>(sequence, "GeniEActivity1");
            genie.Description = "model";
            _fixture.AddActivity<SestraActivity>(job, "SestraActivity1");
            return job;
        }

        /// <summary>
        /// Joins type, name and description of each entry after the first; the remaining three are
        /// the activities, matching the Count - 1 of 3 in the command-line test. Order counts, so
        /// nesting and position must match as well.
        /// </summary>
        private static string Shape(Job job)
        {
            return string.Join("|", job.GetAllActivityProperties(a => a.GetType().Name + ":" + a.Name + ":" + a.Description).Skip(1));
        }

        private string TempFile(string extension)
        {
            // A GUID name under Exports keeps files from different tests and runs apart.
            return Path.Combine(Directory.CreateDirectory(Path.Combine(_fixture.Root, "Exports")).FullName, Guid.NewGuid().ToString("N") + extension);
        }

        [Fact]
        public void AScriptThatImportsItselfIsRefusedInsteadOfRecursing()
        {
            var job = _fixture.CreateJob("SelfJs");
            var file = TempFile(".js");
            // The script's only statement imports the very file it is in.
            File.WriteAllText(file, "ImportJs(@\"" + file + "\");\r\n");

            // ImportJs throws rather than importing the file again and again.
            var ex = Assert.Throws<InvalidOperationException>(() => _service.ImportJs(file, job));

            Assert.Contains("is already being imported", ex.Message);
        }

        [Fact]
        public void ExportedJsImportedIntoANewJobGivesTheSameActivitiesAndProperties()
        {
            var source = CreateSourceJob();
            var sestra = source.GetAllActivityProperties(a => a).OfType<SestraActivity>().Single();
            sestra.AnalysisType = SestraAnalysisType.UserDefined;
            // An absolute path inside the source workspace.
            sestra.CmdInputFile = Path.Combine(source.Workspace, "sestra.inp");
            var file = TempFile(".js");
            _service.ExportJs(file, source);
            // Exported scripts begin with a header comment line.
            Assert.StartsWith("// Exported using: Sesam Manager V", File.ReadAllText(file));

            var target = _fixture.CreateJob("Dst");
            _service.ImportJs(file, target);

            Assert.Equal(Shape(source), Shape(target));
            Assert.Equal("source job", target.Description);
            // The nested GeniE activity's folder is created under Sequence1 in the target.
            Assert.Equal(Path.Combine(target.Workspace, "Sequence1", "GeniEActivity1"),
                         target.GetAllActivityProperties(a => a).OfType<GeniEActivity>().Single().Workspace.TrimEnd(Path.DirectorySeparatorChar));
            var imported = target.GetAllActivityProperties(a => a).OfType<SestraActivity>().Single();
            // After import the path names the same file under the target workspace, so it is
            // rebased onto the new job.
            Assert.Equal(new object[] { SestraAnalysisType.UserDefined, Path.Combine(target.Workspace, "sestra.inp") }, new object[] { imported.AnalysisType, imported.CmdInputFile });
        }

        [Fact]
        public void CommandLineCreatesTheNamedJobAndRunsTheScriptInIt()
        {
            var file = TempFile(".js");
            _service.ExportJs(file, CreateSourceJob());
            // A random suffix gives a name not already taken by a saved job.
            var name = "Cmd" + Guid.NewGuid().ToString("N").Substring(0, 8);

            // The first argument is the job name and the second the script to run in it.
            Assert.True(CmdLineArgsHelper.RunCmdLineArgs(name, "/com=" + file));

            var job = _fixture.JobManager.CurrentJob;
            Assert.Equal(name, job.Name);
            Assert.Equal("source job", job.Description);
            // The three activities from the exported job, plus the first entry that Count
            // includes.
            Assert.Equal(3, job.GetAllActivityProperties(a => a).Count - 1);
        }

        [Fact]
        public void CommandLineWithATakenJobNameAsksAndOpensItOrRefusesAMissingScript()
        {
            var job = _fixture.CreateJob();
            // Saved and closed, so its name is taken while the job itself is not open.
            _fixture.JobManager.SaveJob(job);
            _fixture.JobManager.CloseJob(job.Uid);
            var file = TempFile(".js");
            File.WriteAllText(file, "this.Description = \"by command line\";");

            // Yes agrees to opening the existing job; the answer is set back to Ok right after.
            _fixture.MessageBox.Answer = DialogResult.Yes;
            Assert.True(CmdLineArgsHelper.RunCmdLineArgs(job.Name, "/com=" + file));
            _fixture.MessageBox.Answer = DialogResult.Ok;
            // The reopened job keeps its Uid, and the script ran in it.
            Assert.Equal(job.Uid, _fixture.JobManager.CurrentJob.Uid);
            Assert.Equal("by command line", _fixture.JobManager.CurrentJob.Description);

            // Given only a script argument pointing to no file, the call returns false and a
            // message box reports it.
            Assert.False(CmdLineArgsHelper.RunCmdLineArgs("/com=" + file + ".missing.js"));
            Assert.Contains("doesn't exist", _fixture.MessageBox.Shown.Last());
        }

        [Fact]
        public void ExportedXmlImportedIntoANewJobGivesTheSameActivitiesAndProperties()
        {
            var source = CreateSourceJob();
            var file = TempFile(".xml");
            _service.ExportXml(file, source);
            Assert.Contains("<!--Exported using: Sesam Manager V", File.ReadAllText(file));

            var target = _fixture.CreateJob("Dst");
            _service.ImportXml(file, target);

            Assert.Equal(Shape(source), Shape(target));
            Assert.Equal("source job", target.Description);
            // Import registers scripting variables for the imported activities.
            Assert.True(target.ScriptingService.HasVariable("GeniEActivity1"));
            // Importing the same file again into the target fails because those names already
            // exist there.
            Assert.Contains("already exist", Assert.ThrowsAny<Exception>(() => _service.ImportXml(file, target)).Message);
        }

        [Fact]
        public void ExportedZipOfTheWorkspaceImportedIntoANewJobBringsItsFiles()
        {
            var source = CreateSourceJob();
            var genie = source.GetAllActivityProperties(a => a).OfType<GeniEActivity>().Single();
            File.WriteAllText(Path.Combine(genie.Workspace, "model.js"), "// model");
            // Saving first writes the job's files into the workspace before they are zipped.
            _fixture.JobManager.SaveJob(source);
            var zip = TempFile(".zip");
            _service.ExportZip(zip, source, null);

            var target = _fixture.CreateJob("Dst");
            _service.ImportZip(zip, target);

            Assert.Equal(Shape(source), Shape(target));
            Assert.Equal("// model", File.ReadAllText(Path.Combine(target.Workspace, "Sequence1", "GeniEActivity1", "model.js")));
            // The source's job definition file is not left in the target under the source's name.
            Assert.False(File.Exists(Path.Combine(target.Workspace, source.Name + ".xml")));

            var noJob = TempFile(".zip");
            // An archive holding only a text file has no job definition, so the import is refused.
            using (var archive = new ZipFile())
            {
                archive.AddEntry("readme.txt", "no job");
                archive.Save(noJob);
            }
            Assert.Contains("Can not find any job definition", Assert.Throws<InvalidOperationException>(() => _service.ImportZip(noJob, target)).Message);
        }

        [Fact]
        public void ExportedZipOfSelectedFilesKeepsTheirFoldersInTheWorkspace()
        {
            var source = CreateSourceJob();
            var genie = source.GetAllActivityProperties(a => a).OfType<GeniEActivity>().Single();
            var model = Path.Combine(genie.Workspace, "model.js");
            File.WriteAllText(model, "// model");
            File.WriteAllText(Path.Combine(genie.Workspace, "other.js"), "// other");
            _fixture.JobManager.SaveJob(source);
            var xml = Path.Combine(source.Workspace, source.Name + ".xml");
            var zip = TempFile(".zip");

            // Only the job file and model.js are exported; each tuple uses the same absolute path
            // for both of its members.
            _service.ExportZip(zip, source, new[] { xml, model }.Select(x => new FilePathTuple { PathInWorkspace = x, ActualPath = x }), null);

            using (var archive = ZipFile.Read(zip))
            {
                // Directory entries are left out, entry names are relative to the workspace with /
                // separators, and the file entries are compared in order of name length.
                Assert.Equal(new[] { source.Name + ".xml", "Sequence1/GeniEActivity1/model.js" },
                             archive.Entries.Where(e => !e.IsDirectory).Select(e => e.FileName).OrderBy(x => x.Length));
            }

            var target = _fixture.CreateJob("Dst");
            _service.ImportZip(zip, target);
            Assert.Equal(Shape(source), Shape(target));
            Assert.True(File.Exists(Path.Combine(target.Workspace, "Sequence1", "GeniEActivity1", "model.js")));
            // other.js was not selected for export, so the import does not bring it.
            Assert.False(File.Exists(Path.Combine(target.Workspace, "Sequence1", "GeniEActivity1", "other.js")));
        }
    }
}
