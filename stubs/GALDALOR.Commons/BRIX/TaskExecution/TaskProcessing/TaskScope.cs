// Stands in for the maker's GALDALOR.BRIX.TaskExecution.TaskProcessing scope: the IScope a task runs in within its job.
using System;
using GALDALOR.BRIX.TaskExecution.ExecutionModel;

namespace GALDALOR.BRIX.TaskExecution.TaskProcessing
{
    public class TaskScope : IScope
    {
        private readonly Action<TaskScope, bool> _updated;

        internal TaskScope(TaskExecutionJob job, Action<TaskScope, bool> updated)
        {
            Job = job;
            _updated = updated;
        }

        public string Status { get; set; }

        public double Progress { get; set; }

        public object State { get; set; }

        internal TaskExecutionJob Job { get; private set; }

        public void Update()
        {
            _updated(this, false);
        }

        public void CheckIfSuspendOrAbort()
        {
            Job.CheckIfSuspendOrAbort();
        }

        internal void Relay(double progress, string status, object state)
        {
            Progress = progress;
            Status = status ?? Status;
            State = state;
            _updated(this, true);
        }
    }
}
