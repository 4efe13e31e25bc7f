/*
 * Runs Sesam activities end to end through the task execution service and checks task status,
 * activity status, workspace files and the job's message list. AddSestra writes a command input
 * file and adds a SestraActivity to a fixture-created job inside an undo scope. Run builds
 * execution data for the activity's subtree, creates and queues the task on a separate thread,
 * then polls until Task.IsStopped. Because IsStopped also needs the Completed, Faulted or Aborted
 * callback to have run, each test goes on only after the task's end notification was handled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using Xunit;

namespace GALDALOR.Sesam.Manager.Tests.Model
{
    using Task = GALDALOR.Sesam.Manager.Model.Task;

    /// <summary>
    /// Runs through the calls Activity.RunInternal makes (RunActivityHelper.Run → Activity.Run): CreatePendingTask, then
    /// ITaskExecutionService.ExecuteTask; the test waits on the task instead of RunInternal's WPF dispatcher loop.
    /// </summary>
    [Collection("Model")]
    public class RunTests
    {
        private readonly ModelFixture _fixture;

        public RunTests(ModelFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void SestraRunCopiesInputsRunsTheProgramAndCopiesResultsBack()
        {
            var job = _fixture.CreateJob("Run");
            var sestra = AddSestra(job, "Sestra1", "WRITE R1.SIN");
            // T1.FEM in the job's _repository is expected in the activity's own workspace after
            // the run, and the R1.SIN the program writes is expected back in _repository.
            File.WriteAllText(Path.Combine(job.Workspace, "_repository", "T1.FEM"), "model");

            var task = Run(sestra);

            Assert.Equal(TaskStatus.Completed, task.Status);
            Assert.Equal(RunningStatus.Completed, sestra.Status);
            Assert.True(File.Exists(Path.Combine(sestra.Workspace, "T1.FEM")));
            Assert.Contains("*** SESTRA ENDED - OK ***", File.ReadAllText(Path.Combine(sestra.Workspace, "SESTRA.LIS")));
            Assert.True(File.Exists(Path.Combine(job.Workspace, "_repository", "R1.SIN")));
        }

        [Fact]
        public void RunAddedWithoutCallbacksStillStops()
        {
            var job = _fixture.CreateJob("Run");
            var sestra = AddSestra(job, "Sestra1", "WRITE R1.SIN");

            // Builds the task through AddPendingTask, with an executable task and context made
            // from the same activity ids, instead of CreatePendingTask, and expects it still to
            // reach IsStopped as Completed.
            var task = Run(sestra, null, (a, data) => _fixture.Resolve<ITaskExecutionService>().AddPendingTask(
                a, a.CreateExecutableTask(true, data.Keys.ToList()), a.CreateContext(data.Keys.ToList()), data));

            Assert.Equal(TaskStatus.Completed, task.Status);
        }

        [Fact]
        public void ProgramThatReportsAnErrorFailsTheRunWithAnErrorListMessage()
        {
            var job = _fixture.CreateJob("Run");
            var sestra = AddSestra(job, "Sestra1", "ERROR singular stiffness matrix");

            var task = Run(sestra);

            Assert.Equal(TaskStatus.Faulted, task.Status);
            Assert.Equal(RunningStatus.Failed, sestra.Status);
            // The exit-code text is expected both in the task's Message, which Task sets from the
            // fault's error info, and in the last message-list entry, with the activity name as
            // its source.
            Assert.Contains("exit code 1", task.Message);
            var message = _fixture.Resolve<IMessageListCache>().GetMessages(job.Uid).Last();
            Assert.Equal(MessageType.Error, message.Type);
            Assert.Equal("Sestra1", message.Source);
            Assert.Contains("exit code 1", message.Description);
        }

        [Fact]
        public void AbortStopsTheRunningProgram()
        {
            var job = _fixture.CreateJob("Run");
            var sestra = AddSestra(job, "Sestra1", "WRITE started.txt", "WAIT 3");

            // aborted once the program runs (it has written started.txt and waits)
            var task = Run(sestra, t =>
            {
                // Runs on every 100 ms poll, so once started.txt exists Abort is called on each
                // poll until the task stops; Task.Abort does nothing unless Status is Executing or
                // Suspended.
                if (File.Exists(Path.Combine(sestra.Workspace, "started.txt")))
                {
                    t.Abort();
                }
            });

            Assert.Equal(TaskStatus.Aborted, task.Status);
            Assert.Equal(RunningStatus.Failed, sestra.Status);
            Assert.Equal("The activity run is aborted.", _fixture.Resolve<IMessageListCache>().GetMessages(job.Uid).Last().Description);
            // a program left running would write its listing when its WAIT ends
            Thread.Sleep(TimeSpan.FromSeconds(4));
            Assert.False(File.Exists(Path.Combine(sestra.Workspace, "SESTRA.LIS")));
        }

        [Fact]
        public void JobRunRunsItsActivitiesInTurn()
        {
            var job = _fixture.CreateJob("Run");
            var first = AddSestra(job, "Sestra1", "WRITE R1.SIN");
            var second = AddSestra(job, "Sestra2", "ITOP 2", "WRITE R2.SIN");
            var started = new List<string>();
            foreach (var activity in new[] { first, second })
            {
                // Records an activity's name when its Status turns Running, so the list shows the
                // order in which the job started them.
                activity.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "Status" && ((Activity)s).Status == RunningStatus.Running)
                    {
                        started.Add(((Activity)s).Name);
                    }
                };
            }

            var task = Run(job);

            Assert.Equal(TaskStatus.Completed, task.Status);
            Assert.Equal(new[] { "Sestra1", "Sestra2" }, started);
            Assert.Equal(RunningStatus.Completed, first.Status);
            Assert.Equal(RunningStatus.Completed, second.Status);
            Assert.True(File.Exists(Path.Combine(job.Workspace, "_repository", "R1.SIN")));
            Assert.True(File.Exists(Path.Combine(job.Workspace, "_repository", "R2.SIN")));
            // A successful job run is expected to end with an ordinary Message entry rather than
            // an Error.
            Assert.Equal(MessageType.Message, _fixture.Resolve<IMessageListCache>().GetMessages(job.Uid).Last().Type);
        }

        private SestraActivity AddSestra(Job job, string name, params string[] commands)
        {
            var input = Path.Combine(job.Workspace, name + ".inp");
            File.WriteAllLines(input, commands);
            // The object factory is resolved per job, keyed by the job's Uid.
            var factory = _fixture.Container.Resolve<IObjectFactory>(job.Uid);
            SestraActivity activity;
            // The activity is created and added inside an undo scope that Complete commits;
            // AnalysisType and CmdInputFile are set after the scope closes.
            using (var undo = job.BeginUndoScope(null, "Add activity"))
            {
                activity = factory.CreateObject<SestraActivity>(name);
                job.AddChild(activity, true);
                undo.Complete();
            }

            activity.AnalysisType = SestraAnalysisType.UserDefined;
            activity.CmdInputFile = input;
            return activity;
        }

        private Task Run(Activity activity, Action<Task> whileRunning = null, Func<Activity, Dictionary<Guid, ActivityExecutionData>, Task> create = null)
        {
            // One ActivityExecutionData per activity in the subtree, keyed by Uid; for a job this
            // includes each Sestra activity added to it.
            var executionData = activity.GetAllActivityProperties(x => x.Uid).ToDictionary(x => x, x => new ActivityExecutionData(x));
            // started and queued off the UI thread (no synchronization context: the events come on the worker), as a script host does
            Task task = null;
            var starter = new Thread(() =>
            {
                task = create != null ? create(activity, executionData) : activity.CreatePendingTask(true, executionData);
                _fixture.Resolve<ITaskExecutionService>().ExecuteTask(task);
            });
            starter.Start();
            // Join ensures task is assigned before the polling loop reads it.
            starter.Join();
            var watch = Stopwatch.StartNew();
            // Polls every 100 ms for at most 60 s, handing the task to whileRunning on each poll
            // before the sleep.
            while (!task.IsStopped && watch.Elapsed < TimeSpan.FromSeconds(60))
            {
                if (whileRunning != null)
                {
                    whileRunning(task);
                }

                Thread.Sleep(100);
            }

            // Fails with the last status and message if the minute ran out before the task
            // stopped.
            Assert.True(task.IsStopped, "The run did not end within a minute: " + task.Status + " " + task.Message);
            return task;
        }
    }
}
