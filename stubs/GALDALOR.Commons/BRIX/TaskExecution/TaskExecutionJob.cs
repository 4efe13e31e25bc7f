// Stands in for the maker's GALDALOR.BRIX.TaskExecution job: a task with its context and priority, its state, and the
// suspend / abort requests that its scopes obey.
using System;
using System.Threading;
using GALDALOR.BRIX.TaskExecution.ExecutionModel;

namespace GALDALOR.BRIX.TaskExecution
{
    public enum TaskExecutionJobState
    {
        NotStarted, // a new job's state (the default): QueueJob queues only a job that is not queued or running
        Queued,
        Executing,
        Suspended,
        Completed,
        Faulted,
        FaultRequested,
        Aborted,
        AbortRequested
    }

    public class TaskExecutionJob
    {
        private readonly ManualResetEvent _resumed = new ManualResetEvent(true);
        private readonly ManualResetEvent _ended = new ManualResetEvent(false);

        public TaskExecutionJob(IExecutableTask task, object context, int priority)
        {
            JobId = Guid.NewGuid();
            Task = task;
            Context = context;
            Priority = priority;
        }

        public Guid JobId { get; private set; }

        public bool PublishTaskStatus { get; set; }

        public TaskExecutionJobState State { get; internal set; }

        public ITaskExecutionMonitorAndControl Connection
        {
            get { return Client; }
        }

        internal TaskExecutionClient Client { get; set; }

        internal SynchronizationContext SynchronizationContext { get; set; }

        internal IExecutableTask Task { get; private set; }

        internal object Context { get; private set; }

        internal int Priority { get; private set; }

        internal bool AbortRequested { get; private set; }

        internal void Reset()
        {
            AbortRequested = false;
            _resumed.Set();
            _ended.Reset();
        }

        internal void RequestAbort()
        {
            AbortRequested = true;
            _resumed.Set();
        }

        internal void SetSuspended(bool suspended)
        {
            if (suspended)
            {
                _resumed.Reset();
            }
            else
            {
                _resumed.Set();
            }
        }

        internal void CheckIfSuspendOrAbort()
        {
            _resumed.WaitOne();
            if (AbortRequested)
            {
                throw new OperationCanceledException("The task was aborted.");
            }
        }

        internal void End()
        {
            _ended.Set();
        }

        internal void WaitForEnd()
        {
            _ended.WaitOne();
        }
    }
}
