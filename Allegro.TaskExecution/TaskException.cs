/*
 * Carries the task and execution context in which a failure occurred, alongside the message and
 * inner exception; both are set only by the constructor.
 */
using System;

namespace Allegro.TaskExecution
{
    /// <summary>
    /// Is an exception that occured during execution.
    /// </summary>
    public class TaskException : ApplicationException
    {
        public TaskException(ITask task, IExecutionContext context, string msg, Exception innerException)
            : base(msg, innerException)
        {
            Task = task;
            Context = context;
        }

        public ITask Task { get; private set; }
        public IExecutionContext Context { get; private set; }
    }
}
