/*
 * Completion rule, chosen by Type, applied to a set of tasks within a context.
 */
using System;
using System.Collections.Generic;

namespace Allegro.TaskExecution
{
    public interface ITaskCompletion
    {
        CompletionType Type { get; set; }

        void DependsOn(IEnumerable<ITask> tasks, IExecutionContext context);
    }
}
