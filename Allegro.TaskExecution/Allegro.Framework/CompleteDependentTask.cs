/*
 * A task that records a completion type, Failure unless one is given to the constructor or set
 * through Type, and can be made to wait on a whole set of tasks in one call.
 */
using System;
using System.Collections.Generic;
using Allegro.TaskExecution;

namespace Allegro.Framework
{
    public class CompleteDependentTask : Task, ITaskCompletion
    {
        private CompletionType _completionType = CompletionType.Failure;

        public CompleteDependentTask( )
        {
        }

        public CompleteDependentTask(CompletionType completionType)
        {
            _completionType = completionType;
        }


        public CompletionType Type
        {
            get { return _completionType; }
            set { _completionType = value; }
        }

        /// <summary>
        /// Each task is passed to Task.DependsOn, which skips tasks already in the list, so
        /// duplicates are registered once; a null sequence throws in the foreach.
        /// </summary>
        public void DependsOn(IEnumerable<ITask> tasks, IExecutionContext context)
        {
            foreach(ITask task in tasks)
            {
                DependsOn(task);
            }
        }
    }
}
