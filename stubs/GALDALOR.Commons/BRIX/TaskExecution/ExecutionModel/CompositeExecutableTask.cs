// Stands in for the maker's GALDALOR.BRIX CompositeExecutableTask: runs its sub-tasks in sequence (stopping at the first
// failure) or in parallel; a context that is a list with one entry per sub-task hands entry i to sub-task i, any other is shared.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using GALDALOR.BRIX.TaskExecution.TaskProcessing;

namespace GALDALOR.BRIX.TaskExecution.ExecutionModel
{
    public class CompositeExecutableTask : ExecutableTask
    {
        private readonly List<ExecutableTask> _subTasks = new List<ExecutableTask>();

        public CompositeExecutableTask()
        {
            RunSequentially = true;
        }

        public bool RunSequentially { get; set; }

        public void AddSubTask(IExecutableTask task)
        {
            var executable = task as ExecutableTask;
            if (executable == null)
            {
                throw new ArgumentException("The sub-task is not an executable task.", "task");
            }

            _subTasks.Add(executable);
        }

        internal override void Execute(TaskScope scope, object context)
        {
            var tasks = _subTasks.ToArray();
            var contexts = context as IList;
            var progress = new double[tasks.Length];
            Action<int> run = i => tasks[i].Run(scope.Job, contexts != null && contexts.Count == tasks.Length ? contexts[i] : context, s =>
            {
                double total;
                lock (progress)
                {
                    progress[i] = s.Progress;
                    total = progress.Sum() / tasks.Length;
                }

                scope.Relay(total, s.Status, s.State);
            });

            if (RunSequentially)
            {
                for (int i = 0; i < tasks.Length; i++)
                {
                    scope.CheckIfSuspendOrAbort();
                    run(i);
                }

                return;
            }

            var errors = new Exception[tasks.Length];
            var threads = Enumerable.Range(0, tasks.Length).Select(i => new Thread(() =>
            {
                try
                {
                    run(i);
                }
                catch (Exception ex)
                {
                    errors[i] = ex;
                }
            }) { IsBackground = true }).ToList();
            threads.ForEach(t => t.Start());
            threads.ForEach(t => t.Join());
            var error = errors.FirstOrDefault(e => e != null);
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }
    }
}
