/*
 * Execution context that also coordinates tasks: registering them, waiting on and signalling
 * completion through wait handles, and suspend and abort checks.
 */
using System.Threading;

namespace Allegro.TaskExecution
{
    public interface ITaskContextCoordination : IExecutionContext
    {
        void RegisterTaskInContext(ITask task);

        void WaitOnTaskCompletion(ITask task);

        void Complete(ITask task);

        EventWaitHandle CompletionEvent(ITask task);

        void WaitIfJobIsSuspended();

        void ExitIfJobIsAborted();
    }
}
