/*
 * Tests ImportJnl, which reads a text journal of RUN and SET commands and adds matching activities
 * to a job. The first test checks the activity types and names, the input file location, the
 * database status and the result prefix taken from the lines. The second checks that a journal
 * failing part way leaves the job as it was before.
 */
using System;
using System.IO;
using System.Linq;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using Xunit;

namespace GALDALOR.Sesam.Manager.Tests.Model
{
    [Collection("Model")]
    public class ImportJnlTests
    {
        private readonly ModelFixture _fixture;

        public ImportJnlTests(ModelFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// A GUID file name keeps each test's journal separate.
        /// </summary>
        private string WriteJournal(string text)
        {
            var file = Path.Combine(_fixture.Root, Guid.NewGuid().ToString("N") + ".jnl");
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void ImportJnlAddsTheJournalsRunsAsActivitiesOfTheCurrentJob()
        {
            var job = _fixture.CreateJob();
            // DATABASE-STATUS and its short form DAT-STA both apply to the RUN that follows them;
            // RESULT-PREFIX R becomes the Sestra activity's output prefix.
            var jnl = WriteJournal("PROJECT OPEN Other\r\nSET DATABASE-STATUS NEW\r\nRUN GENIE model.js\r\nSET DAT-STA OLD\r\nSET RESULT-PREFIX R\r\nRUN SESTRA sestra.inp\r\nPROJECT CLOSE\r\n");

            _fixture.Resolve<IImportExportService>().ImportJnl(jnl, _fixture.JobManager.CurrentJob);

            var genie = Assert.IsType<GeniEActivity>(job.Activities[0]);
            var sestra = Assert.IsType<SestraActivity>(job.Activities[1]);
            Assert.Equal(2, job.Activities.Count);
            Assert.Equal(new[] { "GeniEActivity1", "SestraActivity1" }, new[] { genie.Name, sestra.Name });
            // The input file named in the journal is expected under _repository in the job
            // workspace.
            Assert.Equal(Path.Combine(job.Workspace, "_repository", "model.js"), genie.CmdInputFile);
            Assert.Equal(DatabaseStatus.New, genie.DatabaseStatus);
            Assert.Equal(DatabaseStatus.Old, sestra.DatabaseStatus);
            Assert.Equal("R", sestra.OutputFilePrefix);
            Assert.True(Directory.Exists(sestra.Workspace));
            // The import itself is recorded in the job's .js journal as an ImportJnl call.
            Assert.Contains("ImportJnl(@\"" + jnl + "\");", File.ReadAllText(Path.Combine(job.Workspace, job.Name + ".js")));
        }

        [Fact]
        public void AJournalThatFailsPartWayIsRolledBackAndReported()
        {
            var job = _fixture.CreateJob();
            var importExport = _fixture.Resolve<IImportExportService>();
            importExport.ImportJnl(WriteJournal("RUN PRESEL b.inp\r\n"), job);

            // SESTRA is added first, then PRESEL clashes with PreselActivity1 from the earlier
            // import, so the whole journal fails.
            var ex = Assert.Throws<InvalidOperationException>(() => importExport.ImportJnl(WriteJournal("RUN SESTRA a.inp\r\nRUN PRESEL b.inp\r\n"), job));

            Assert.StartsWith("The activity 'PreselActivity1' already ex", ex.Message);
            // Only the earlier activity remains and the Sestra variable is gone, so nothing from
            // the failed journal is kept.
            Assert.Equal(new[] { "PreselActivity1" }, job.Activities.Select(x => x.Name).ToArray());
            Assert.False(job.ScriptingService.HasVariable("SestraActivity1"));
        }
    }
}
