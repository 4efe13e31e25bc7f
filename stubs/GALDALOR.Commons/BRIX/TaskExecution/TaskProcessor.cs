// Stands in for the maker's GALDALOR.BRIX.TaskExecution worker pool: Count worker threads take the queued jobs (highest
// priority first), run their task trees and report the job's state and progress back to the job's client.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using GALDALOR.BRIX.TaskExecution.ExecutionModel;
using log4net;

namespace GALDALOR.BRIX.TaskExecution
{
    public class TaskProcessor
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly object Sync = new object();
        private static readonly List<TaskExecutionJob> Queue = new List<TaskExecutionJob>();
        private static readonly List<TaskProcessor> Pool = new List<TaskProcessor>();
        private bool _terminated;

        public static int Count { get; set; }

        public static IEnumerable<TaskProcessor> Processors
        {
            get
            {
                lock (Sync)
                {
                    return Pool.ToArray();
                }
            }
        }

        public TaskExecutionJob CurrentJob { get; private set; }

        /// <summary>
        /// Brings the pool to Count workers: starts the missing ones, stops the extra ones once their job is done.
        /// </summary>
        public static void Start()
        {
            lock (Sync)
            {
                while (Pool.Count < Count)
                {
                    var processor = new TaskProcessor();
                    Pool.Add(processor);
                    new Thread(processor.Work) { IsBackground = true, Name = "TaskProcessor" }.Start();
                }

                while (Pool.Count > Math.Max(Count, 0))
                {
                    StopLast();
                }
            }
        }

        /// <summary>
        /// Stops one worker once its job is done.
        /// </summary>
        public static void Terminate()
        {
            lock (Sync)
            {
                if (Pool.Count > 0)
                {
                    StopLast();
                }
            }
        }

        internal static void Enqueue(TaskExecutionJob job)
        {
            lock (Sync)
            {
                int index = Queue.FindIndex(j => j.Priority < job.Priority);
                Queue.Insert(index < 0 ? Queue.Count : index, job);
                Monitor.PulseAll(Sync);
            }
        }

        internal static bool Dequeue(TaskExecutionJob job)
        {
            lock (Sync)
            {
                return Queue.Remove(job);
            }
        }

        private static void StopLast()
        {
            Pool[Pool.Count - 1]._terminated = true;
            Pool.RemoveAt(Pool.Count - 1);
            Monitor.PulseAll(Sync);
        }

        private static void Execute(TaskExecutionJob job)
        {
            var client = job.Client;
            lock (job)
            {
                job.State = job.AbortRequested ? TaskExecutionJobState.AbortRequested : TaskExecutionJobState.Executing;
            }

            client.Publish(job, TaskExecutionEventType.StateChanged, null);
            TaskExecutionErrorInfo errorInfo = null;
            TaskExecutionJobState state = TaskExecutionJobState.Completed;
            try
            {
                var task = job.Task as ExecutableTask;
                if (task == null)
                {
                    throw new InvalidOperationException("The job's task is not an executable task.");
                }

                task.Run(job, job.Context, s => client.Publish(job, TaskExecutionEventType.ProgressChanged, null));
            }
            catch (Exception ex)
            {
                if (job.AbortRequested)
                {
                    state = TaskExecutionJobState.Aborted;
                }
                else
                {
                    Logger.Error("Task execution job failed.", ex);
                    state = TaskExecutionJobState.Faulted;
                    errorInfo = new TaskExecutionErrorInfo(ex);
                }
            }

            lock (job)
            {
                job.State = state;
            }

            if (errorInfo != null)
            {
                client.Publish(job, TaskExecutionEventType.Error, errorInfo);
            }

            client.Publish(job, TaskExecutionEventType.StateChanged, errorInfo);
            job.End();
        }

        private void Work()
        {
            while (true)
            {
                lock (Sync)
                {
                    while (!_terminated && Queue.Count == 0)
                    {
                        Monitor.Wait(Sync);
                    }

                    if (_terminated)
                    {
                        return;
                    }

                    CurrentJob = Queue[0];
                    Queue.RemoveAt(0);
                }

                try
                {
                    Execute(CurrentJob);
                }
                catch (Exception ex)
                {
                    Logger.Error("A task execution notification failed.", ex);
                }
                finally
                {
                    CurrentJob = null;
                }
            }
        }
    }
}
