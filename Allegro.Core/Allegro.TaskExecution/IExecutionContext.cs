/*
 * Execution state shared by tasks: named variables read and written through the indexer, a
 * progress aggregator, links to the outer and root contexts, and a suspend or abort check.
 */
using System.Collections.Generic;

namespace Allegro.TaskExecution
{
    public interface IExecutionContext
    {
        object this[string varName] { get; set; }

        IList<IContextVariable> Variables { get; }

        bool HasVariable(string varName);

        IExecutionProgressAggregator ProgressAggregator { get; set; }

        object This { get; }

        void SetProgressAndCompute(ITask task, double progress, string msg);

        void CheckIfSuspendOrAbort();

    	IExecutionContext OuterContext { get; }
    	IExecutionContext RootContext { get; }

        bool IsExecuting { get; }
        void Clear();
    }
}
