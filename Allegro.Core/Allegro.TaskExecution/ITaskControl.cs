/*
 * Per-task hooks run against a coordinating context around execution, plus a completion wait
 * handle and progress computation.
 */
using System.Threading;

namespace Allegro.TaskExecution
{
    public interface ITaskControl
    {
        EventWaitHandle CompletionEvent(ITaskContextCoordination context);

        void PreExecute(ITaskContextCoordination context);

        void PostExecute(ITaskContextCoordination context);

        void ComputeProgress(IExecutionContext context);
    }
}
