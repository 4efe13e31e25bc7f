// Stands in for the maker's GALDALOR.BRIX.TaskExecution in-process client: queues jobs on the TaskProcessor pool, controls
// them by id, and hands their events (state, progress, errors) to the notification it was made with, in order, through the
// synchronization context of the thread that queued the job (the program's UI thread), or directly where there is none.
using System;
using System.Collections.Generic;
using System.Threading;

namespace GALDALOR.BRIX.TaskExecution
{
    public class TaskExecutionClient : ITaskExecutionMonitorAndControl
    {
        private readonly Action<TaskExecutionEvent> _notify;
        private readonly Dictionary<Guid, TaskExecutionJob> _jobs = new Dictionary<Guid, TaskExecutionJob>();
        private bool _terminated;

        public TaskExecutionClient(Action<TaskExecutionEvent> notify)
        {
            _notify = notify;
        }

        public void QueueJob(TaskExecutionJob job, bool waitForCompletion)
        {
            lock (_jobs)
            {
                if (_terminated)
                {
                    throw new InvalidOperationException("The task execution client is terminated.");
                }

                if (job.State == TaskExecutionJobState.Queued || job.State == TaskExecutionJobState.Executing || job.State == TaskExecutionJobState.Suspended)
                {
                    return;
                }

                _jobs[job.JobId] = job;
            }

            job.Client = this;
            job.SynchronizationContext = SynchronizationContext.Current;
            job.Reset();
            job.State = TaskExecutionJobState.Queued;
            Publish(job, TaskExecutionEventType.StateChanged, null);
            TaskProcessor.Enqueue(job);
            if (waitForCompletion)
            {
                job.WaitForEnd();
            }
        }

        public void Abort(Guid jobId)
        {
            var job = Find(jobId);
            if (job == null)
            {
                return;
            }

            lock (job)
            {
                if (job.State != TaskExecutionJobState.Queued && job.State != TaskExecutionJobState.Executing && job.State != TaskExecutionJobState.Suspended)
                {
                    return;
                }

                job.RequestAbort();
                job.State = TaskProcessor.Dequeue(job) ? TaskExecutionJobState.Aborted : TaskExecutionJobState.AbortRequested;
            }

            Publish(job, TaskExecutionEventType.StateChanged, null);
            if (job.State == TaskExecutionJobState.Aborted)
            {
                job.End();
            }
        }

        public void Suspend(Guid jobId)
        {
            SetSuspended(jobId, TaskExecutionJobState.Executing, TaskExecutionJobState.Suspended);
        }

        public void Resume(Guid jobId)
        {
            SetSuspended(jobId, TaskExecutionJobState.Suspended, TaskExecutionJobState.Executing);
        }

        public void Terminate()
        {
            TaskExecutionJob[] jobs;
            lock (_jobs)
            {
                _terminated = true;
                jobs = new List<TaskExecutionJob>(_jobs.Values).ToArray();
            }

            foreach (var job in jobs)
            {
                TaskProcessor.Dequeue(job);
            }
        }

        internal void Publish(TaskExecutionJob job, TaskExecutionEventType type, TaskExecutionErrorInfo errorInfo)
        {
            if (job.PublishTaskStatus && !_terminated)
            {
                var executionEvent = new TaskExecutionEvent(job.JobId, type, job.State, errorInfo);
                if (job.SynchronizationContext == null)
                {
                    _notify(executionEvent);
                }
                else
                {
                    job.SynchronizationContext.Post(e => _notify((TaskExecutionEvent)e), executionEvent);
                }
            }
        }

        private TaskExecutionJob Find(Guid jobId)
        {
            TaskExecutionJob job;
            lock (_jobs)
            {
                _jobs.TryGetValue(jobId, out job);
            }

            return job;
        }

        private void SetSuspended(Guid jobId, TaskExecutionJobState from, TaskExecutionJobState to)
        {
            var job = Find(jobId);
            if (job == null)
            {
                return;
            }

            lock (job)
            {
                if (job.State != from)
                {
                    return;
                }

                job.State = to;
                job.SetSuspended(to == TaskExecutionJobState.Suspended);
            }

            Publish(job, TaskExecutionEventType.StateChanged, null);
        }
    }
}
