/*
 * Derives execution contexts, either by forking or as new contexts bound to a self object,
 * optionally with an index, and keeps them in a map keyed by object that FindTaskExecutionContext
 * searches.
 */
using System.Collections.Generic;

namespace Allegro.TaskExecution
{
    public interface ITaskContextDerivation
    {
        IExecutionContext Fork();

        IExecutionContext New(object self);
        
        IExecutionContext New(object index, object self);

        IExecutionContext OuterContext { get; }
        
        IExecutionContext RootContext { get; }

        IDictionary<object, IExecutionContext> DerivedTaskContexts { get; }

        IExecutionContext FindTaskExecutionContext(object contextKey);
    }
}
