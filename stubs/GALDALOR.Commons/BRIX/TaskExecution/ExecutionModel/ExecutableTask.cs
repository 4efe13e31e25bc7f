// Stands in for the maker's GALDALOR.BRIX.TaskExecution.ExecutionModel task bases: a task runs in its own scope and reports
// started / progress / completed / failed / aborted to the callbacks given to NotifyProgress.
using System;
using System.Collections.Generic;
using GALDALOR.BRIX.TaskExecution.TaskProcessing;

namespace GALDALOR.BRIX.TaskExecution.ExecutionModel
{
    public abstract class ExecutableTask : IExecutableTask, IExecutableTaskMonitorAndControl
    {
        private readonly List<KeyValuePair<TaskProgressNotification, bool>> _listeners = new List<KeyValuePair<TaskProgressNotification, bool>>();

        public void NotifyProgress(TaskProgressNotification callback)
        {
            NotifyProgress(callback, true);
        }

        /// <param name="includeSubTaskProgress">Whether the progress reported by the sub-tasks of a composite reaches the callback too.</param>
        public void NotifyProgress(TaskProgressNotification callback, bool includeSubTaskProgress)
        {
            lock (_listeners)
            {
                _listeners.Add(new KeyValuePair<TaskProgressNotification, bool>(callback, includeSubTaskProgress));
            }
        }

        internal void Run(TaskExecutionJob job, object context, Action<TaskScope> progressed)
        {
            var scope = new TaskScope(job, (s, relayed) =>
            {
                Notify(context, TaskProgressEventType.ProgressChanged, s, s.Status, relayed);
                progressed(s);
            });
            try
            {
                scope.CheckIfSuspendOrAbort();
                Notify(context, TaskProgressEventType.ProgressStarted, scope, scope.Status, false);
                Execute(scope, context);
            }
            catch (Exception ex)
            {
                var type = job.AbortRequested ? TaskProgressEventType.Aborted
                    : this is CompositeExecutableTask ? TaskProgressEventType.ProgressFailed : TaskProgressEventType.Exception;
                Notify(context, type, scope, ex.Message, false);
                throw;
            }

            scope.Progress = 1;
            progressed(scope);
            Notify(context, TaskProgressEventType.ProgressCompleted, scope, scope.Status, false);
        }

        internal abstract void Execute(TaskScope scope, object context);

        private void Notify(object context, TaskProgressEventType type, TaskScope scope, string message, bool relayed)
        {
            KeyValuePair<TaskProgressNotification, bool>[] listeners;
            lock (_listeners)
            {
                listeners = _listeners.ToArray();
            }

            foreach (var listener in listeners)
            {
                if (!relayed || listener.Value)
                {
                    listener.Key(this, context, type, scope.Progress, message, scope.State);
                }
            }
        }
    }

    public abstract class ExecutableTask<TContext> : ExecutableTask
    {
        internal override void Execute(TaskScope scope, object context)
        {
            ExecuteTask(scope, (TContext)context);
        }

        protected abstract void ExecuteTask(IScope scope, TContext context);
    }

    public class ExecuteActionTask<T> : ExecutableTask<T>
    {
        private readonly Action<IScope, T> _action;

        public ExecuteActionTask(Action<IScope, T> action)
        {
            _action = action;
        }

        protected override void ExecuteTask(IScope scope, T context)
        {
            _action(scope, context);
        }
    }
}
