using System;

namespace Allegro.TaskExecution
{
    /// <summary>
    /// Thrown by an execution context when the job it runs has been aborted.
    /// </summary>
    public class AbortedTaskExecutionException : ApplicationException
    {
        /// <summary>
        /// Derives from ApplicationException, so handlers catching ApplicationException also catch
        /// aborts.
        /// </summary>
        public AbortedTaskExecutionException(string msg)
            : base(msg)
        {
        }
    }
}
