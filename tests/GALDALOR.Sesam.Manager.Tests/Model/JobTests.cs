/*
 * Exercises the job lifecycle through the shared ModelFixture container. It covers creating jobs
 * by call and by script, name checks, a save, close and reopen round trip, opening a copied job
 * folder, deleting a job and pruning file groups. Each test makes its own uniquely named job under
 * the fixture's root workspace, so the tests share one container and workspace but no job.
 */
using System;
using System.IO;
using System.Linq;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Model.Script;
using Xunit;

namespace GALDALOR.Sesam.Manager.Tests.Model
{
    /// <summary>
    /// The "Model" collection makes xUnit give every test class in it the same ModelFixture and run
    /// them one after another, since they share JobManager state such as CurrentJob and OpenedJobs.
    /// </summary>
    [Collection("Model")]
    public class JobTests
    {
        private readonly ModelFixture _fixture;

        public JobTests(ModelFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void CreateJobMakesTheJobFolderRepositoryAndJournalAndOpensIt()
        {
            var job = _fixture.CreateJob();

            var folder = Path.Combine(_fixture.Workspace, job.Name);
            // The job's Workspace may end with a directory separator, so it is trimmed before
            // being compared with the combined folder path.
            Assert.Equal(folder, job.Workspace.TrimEnd(Path.DirectorySeparatorChar));
            Assert.True(Directory.Exists(Path.Combine(folder, "_repository")));
            // The script file is named after the job, and its first line must be the header the
            // job writer emits.
            Assert.StartsWith("// Sesam Manager V", File.ReadAllText(Path.Combine(folder, job.Name + ".js")));
            Assert.Same(job, _fixture.JobManager.CurrentJob);
            Assert.Contains(job, _fixture.JobManager.OpenedJobs);
        }

        [Fact]
        public void ScriptCreateJobTakesTheNextFreeJobNumberAndRunsTheRestInTheNewJob()
        {
            string error;
            // Taking Job1 first means the script's CreateJob() with no name has to pick Job2 as
            // the next free number.
            _fixture.JobManager.CreateJob("Job1");

            // The script runs in the global scope; the next statement's `this` must be the new
            // job, which is how its Description gets set. Execute's error text becomes the
            // assertion message on failure.
            Assert.True(ScriptManager.Execute(JobManager.GlobalId, "CreateJob();\r\nthis.Description = \"from script\";", out error), error);

            var job = _fixture.JobManager.CurrentJob;
            Assert.Equal("Job2", job.Name);
            Assert.Equal("from script", job.Description);
            Assert.True(File.Exists(Path.Combine(job.Workspace, "Job2.js")));
        }

        [Fact]
        public void CreateJobRefusesAnInvalidOrTakenName()
        {
            // A name starting with a digit or holding a space fails on its characters, an activity
            // type name fails as a keyword, and an existing job's name fails as a duplicate. The
            // last assertion checks that a refused name leaves no folder behind.
            Assert.Contains("invalid characters", Assert.ThrowsAny<Exception>(() => _fixture.JobManager.CreateJob("1 bad")).Message);
            Assert.Contains("reserved keyword", Assert.ThrowsAny<Exception>(() => _fixture.JobManager.CreateJob("GeniEActivity")).Message);
            var job = _fixture.CreateJob();
            Assert.Contains("already exists", Assert.ThrowsAny<Exception>(() => _fixture.JobManager.CreateJob(job.Name)).Message);
            Assert.False(Directory.Exists(Path.Combine(_fixture.Workspace, "1 bad")));
        }

        [Fact]
        public void SavedJobClosesAndOpensAgainWithItsActivitiesAndProperties()
        {
            var jobManager = _fixture.JobManager;
            var job = _fixture.CreateJob();
            job.Description = "saved description";
            var genie = _fixture.AddActivity<GeniEActivity>(job, "GeniEActivity1");
            genie.Description = "model";
            var sestra = _fixture.AddActivity<SestraActivity>(job, "Solve1");
            // The input file is written inside the activity's own workspace, so its saved path can
            // be expressed under the job folder.
            var input = Path.Combine(sestra.Workspace, "solve.inp");
            File.WriteAllText(input, "");
            sestra.AnalysisType = SestraAnalysisType.UserDefined;
            sestra.CmdInputFile = input;
            jobManager.SaveJob(job);
            var workflowFile = Path.Combine(_fixture.Workspace, job.Name, job.Name + ".xml");
            // Activity paths are stored relative to the job folder in the workflow XML. For
            // example, the input becomes "Solve1" plus a separator plus "solve.inp". They are
            // expanded back to absolute paths on open, as checked below.
            Assert.Contains("<Workspace>GeniEActivity1" + Path.DirectorySeparatorChar + "</Workspace>", File.ReadAllText(workflowFile));
            Assert.Contains("<CmdInputFile>Solve1" + Path.DirectorySeparatorChar + "solve.inp</CmdInputFile>", File.ReadAllText(workflowFile));
            Assert.False(job.IsDirty);

            // Closing removes the job from OpenedJobs, so OpenJob by name must load it from disk
            // and returns a new object with the same Uid.
            jobManager.CloseJob(job.Uid);
            Assert.DoesNotContain(job, jobManager.OpenedJobs);

            var opened = jobManager.OpenJob(job.Name);
            Assert.NotSame(job, opened);
            Assert.Equal(job.Uid, opened.Uid);
            Assert.Equal("saved description", opened.Description);
            var activity = Assert.IsType<GeniEActivity>(opened.Activities.First());
            Assert.Equal(new[] { "GeniEActivity1", "model" }, new[] { activity.Name, activity.Description });
            Assert.Equal(Path.Combine(opened.Workspace, "GeniEActivity1"), activity.Workspace.TrimEnd(Path.DirectorySeparatorChar));
            Assert.Equal(input, Assert.IsType<SestraActivity>(opened.Activities.Last()).CmdInputFile);
            // Loading the saved job must not post any message for it.
            Assert.Empty(_fixture.Resolve<IMessageListCache>().GetMessages(opened.Uid));
            Assert.Same(opened, jobManager.CurrentJob);
        }

        [Fact]
        public void CopiedJobFolderOpensWithANewUidAndJobsAreListedAndDeleted()
        {
            var jobManager = _fixture.JobManager;
            var job = _fixture.CreateJob();
            jobManager.SaveJob(job);
            SesamFileProjectSerializer.Serialize(new JobFileProject(job));
            jobManager.CloseJob(job.Uid);

            var copyName = job.Name + "C";
            var copyFolder = Directory.CreateDirectory(Path.Combine(_fixture.Workspace, copyName)).FullName;
            foreach (var file in Directory.GetFiles(job.Workspace))
            {
                // Only files at the top of the job folder are copied, and the job's name in each
                // file name is replaced by the copy's: X.xml becomes XC.xml. Subfolders such as
                // _repository are not copied.
                File.Copy(file, Path.Combine(copyFolder, Path.GetFileName(file).Replace(job.Name, copyName)));
            }

            // Opening the copy by its full workflow-file path must give it a Uid different from
            // the original's, so both appear as separate items in the listing below.
            var copy = jobManager.OpenJob(Path.Combine(copyFolder, copyName + ".xml"));
            Assert.NotEqual(job.Uid, copy.Uid);
            Assert.Equal(copyFolder, copy.Workspace.TrimEnd(Path.DirectorySeparatorChar));

            var items = DataAccessUtility.LoadJobItems(_fixture.Workspace, true).ToList();
            Assert.Contains(items, x => x.Uid == job.Uid && x.Name == job.Name);
            Assert.Contains(items, x => x.Uid == copy.Uid);

            jobManager.CloseJob(copy.Uid);
            // Deleting removes the original's folder and must also drop it from the listing and
            // from the recent jobs.
            _fixture.Resolve<IDataContext>().DeleteJob(job.Uid, job.Workspace);
            Assert.False(Directory.Exists(job.Workspace));
            Assert.DoesNotContain(DataAccessUtility.LoadJobItems(_fixture.Workspace, true), x => x.Uid == job.Uid);
            Assert.Null(_fixture.Resolve<IRecentJobsProvider>().GetRecentJob(job.Uid));
        }

        [Fact]
        public void FileGroupsOfRemovedActivitiesAreDroppedAndThoseOfExistingOnesKept()
        {
            var job = _fixture.CreateJob();
            // Only Solve10 exists, so the Solve and Solve1 groups must be dropped even though they
            // share its prefix. Solve10's Results group is kept next to its Input and Output
            // groups.
            _fixture.AddActivity<SestraActivity>(job, "Solve10");
            var project = new JobFileProject(job);
            project.AddGroup(@"Solve\Input");
            project.AddGroup(@"Solve1\Input");
            project.AddGroup(@"Solve10\Results");
            SesamFileProjectSerializer.Serialize(project);

            // A new JobFileProject reads the serialized groups back, and sorting makes the
            // comparison independent of order.
            var groups = new JobFileProject(job).FileGroups.Select(g => g.Path).OrderBy(p => p);

            Assert.Equal(new[] { @"Solve10\Input", @"Solve10\Output", @"Solve10\Results" }, groups);
        }
    }
}
