/*
 * Tracks work items, as Task objects keyed by job id, and runs them on the shared TaskProcessor
 * pool through an in-process client. AddPendingTask wraps a work task in a TaskExecutionJob and a
 * Task, wires the optional callbacks, stores the task and publishes TaskAddedMessage. ExecuteTask
 * then queues the job, and the client's events come back through ClientNotification to the
 * matching Task. The processor count comes from the options and drives the static TaskProcessor.
 * Handlers attached in the constructor refuse to close a job document or exit while work is
 * active, and terminate the client and processors on exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALDALOR.BRIX.TaskExecution;
using GALDALOR.BRIX.TaskExecution.ExecutionModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Model
{
    public class TaskExecutionService : ITaskExecutionService
    {
        private readonly IOptionsService _optionsService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMessageBoxService _messageBoxService;
        private readonly ITaskExecutionMonitorAndControl _inprocClient;
        /// <summary>
        /// Keyed by TaskExecutionJob.JobId; entries stay after a task finishes and are removed only
        /// by DeleteTask.
        /// </summary>
        private readonly Dictionary<Guid, Task> _tasks = new Dictionary<Guid, Task>();
        private int _numberOfProcessors;

        public TaskExecutionService(IApplicationService applicationService, IOptionsService optionsService,
            IViewManager viewManager, IEventAggregator eventAggregator, IMessageBoxService messageBoxService)
        {
            _optionsService = optionsService;
            _eventAggregator = eventAggregator;
            _messageBoxService = messageBoxService;

            viewManager.DocumentClosing += HandleDocumentClosing;
            applicationService.ApplicationExiting += HandleApplicationExiting;
            applicationService.ApplicationExit += HandleApplicationExit;
            _inprocClient = new TaskExecutionClient(ClientNotification);
            // Assigning through the property sets TaskProcessor.Count and starts the processors;
            // since the field starts at 0, a configured count of 0 changes nothing.
            NumberOfProcessors = _optionsService.Retrieve().NumberOfProcessors;
        }

        /// <summary>
        /// Counts processors currently holding a job, not entries in _tasks.
        /// </summary>
        public int CountJobs()
        {
            return TaskProcessor.Processors.Count(p => p.CurrentJob != null);
        }

        /// <summary>
        /// TaskProcessor is static, so this count is shared process-wide; an unchanged value is
        /// ignored, and a value of 0 updates the count without starting processors.
        /// </summary>
        public int NumberOfProcessors
        {
            get { return _numberOfProcessors; }
            set
            {
                if (_numberOfProcessors == value)
                    return;

                _numberOfProcessors = value;
                TaskProcessor.Count = _numberOfProcessors;
                StartProcessors();
            }
        }

        public string EndPoint { get; set; }

        /// <summary>
        /// Only registers the task; nothing runs until ExecuteTask queues it. A null context
        /// throws, and a repeated JobId makes Dictionary.Add throw ArgumentException before any
        /// message is published.
        /// </summary>
        public Task AddPendingTask<T>(Activity owner, IExecutableTask workTask, T context,
            IDictionary<Guid, ActivityExecutionData> executionData, string description = null,
            Action<T> completedAction = null, Action<Exception> faultedAction = null, Action<Task> abortedAction = null,
            Action<Task> progressNotification = null, int priority = 1)
            where T : class
        {
            if (context == null)
            {
                throw new ArgumentNullException("context", "A context must be specified.");
            }

            TaskExecutionJob job = new TaskExecutionJob(workTask, context, priority)
            {
                PublishTaskStatus = true
            };

            Task task = new Task(job, workTask, context, owner, executionData, description);

            IExecutableTaskMonitorAndControl monitored = workTask as IExecutableTaskMonitorAndControl;
            if (monitored != null)
            {
                // The task's fields are updated before progressNotification runs, so the callback
                // sees the new progress, message and state.
                monitored.NotifyProgress((t, c, type, progress, message, state) =>
                {
                    task.Progress = progress;
                    task.Message = message;
                    task.CurrentState = state;

                    if (progressNotification != null)
                        progressNotification(task);
                });
            }

            if (completedAction != null)
            {
                // completedAction receives the original context object rather than the event
                // arguments.
                task.Completed += (s, e) => completedAction(context);
            }

            if (faultedAction != null)
            {
                task.Faulted += (s, e) => faultedAction(e.Exception);
            }

            if (abortedAction != null)
            {
                task.Aborted += (s, e) => abortedAction((Task)s);
            }

            _tasks.Add(job.JobId, task);
            _eventAggregator.Publish(new TaskAddedMessage(task));
            return task;
        }

        public void ExecuteTask(Task task)
        {
            var client = GetClient();
            // Only a task in Executing is rejected; a task in any other status is marked queued
            // and queued again.
            if (task.Status == TaskStatus.Executing)
                throw new InvalidOperationException("The task is already running.");

            task.IsQueued = true;
            client.QueueJob(task.Job, false);
        }

        /// <summary>
        /// Unknown ids are ignored, and TaskDeletedMessage is published only when an entry is
        /// actually removed.
        /// </summary>
        public void DeleteTask(Guid taskId)
        {
            if (!_tasks.ContainsKey(taskId))
                return;

            Task task = _tasks[taskId];
            if (task.Status == TaskStatus.Executing)
                throw new InvalidOperationException("Cannot delete a running task.");

            _tasks.Remove(taskId);
            _eventAggregator.Publish(new TaskDeletedMessage(taskId));
        }

        public IEnumerable<Task> GetTasks()
        {
            // Returns the live value collection, so calling AddPendingTask or DeleteTask while
            // enumerating it makes the enumerator throw InvalidOperationException.
            return _tasks.Values;
        }

        /// <summary>
        /// Events for job ids no longer in _tasks, such as deleted tasks, are dropped.
        /// </summary>
        private void ClientNotification(TaskExecutionEvent e)
        {
            Task task;
            if (!_tasks.TryGetValue(e.JobId, out task))
                return;

            task.Notify(e);
        }

        private ITaskExecutionMonitorAndControl GetClient()
        {
            var client = _inprocClient;
            return client;
        }

        private void StartProcessors()
        {
            if (NumberOfProcessors == 0)
                return;

            TaskProcessor.Start();
        }

        /// <summary>
        /// Documents that are not job hosts close freely. A job's close is cancelled when any of
        /// its activities owns a task that is NotStarted, Suspended, Executing or Hold, using
        /// Intersect's default equality.
        /// </summary>
        private void HandleDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            var jobHost = e.Document as IJobHost;
            if (jobHost == null)
                return;

            Job job = jobHost.Job;
            var allActivities = job.GetAllActivityProperties(x => x);
            var activitiesToAbort =
                _tasks.Values.Where(
                    t =>
                        t.Status == TaskStatus.NotStarted || t.Status == TaskStatus.Suspended ||
                        t.Status == TaskStatus.Executing || t.Status == TaskStatus.Hold).Select(t => t.Owner);

            if (allActivities.Intersect(activitiesToAbort).Any())
            {
                _messageBoxService.Show(
                    String.Format(
                        "Some activities of job '{0}' are still running or hold. \r\nPlease abort or delete them first in the Activity Run Manager.",
                        job.Name), "Close job", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                e.Cancel = true;
            }
        }

        /// <summary>
        /// Exit is blocked by processor occupancy alone; task statuses in _tasks are not consulted
        /// here.
        /// </summary>
        private void HandleApplicationExiting(object sender, ApplicationExitingEventArgs e)
        {
            if (CountJobs() > 0)
            {
                _messageBoxService.Show("There are activities running.", "Sesam Manager",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                e.Cancel = true;
            }
        }

        private void HandleApplicationExit(object sender, ApplicationExitEventArgs e)
        {
            _inprocClient.Terminate();
            // After the client is terminated, TaskProcessor.Terminate is called once for each unit
            // of TaskProcessor.Count.
            for (int i = 0; i < TaskProcessor.Count; ++i)
            {
                TaskProcessor.Terminate();
            }
        }
    }
}
