/*
 * Supplies the execution contexts the Allegro tests hand to tasks. JobContext keeps a lock-guarded
 * variable store, one ManualResetEvent per task for completion waits, a single event gating
 * suspend and resume, an abort flag, and breakpoints as strings. DerivingJobContext adds a lookup
 * of per-task contexts filled by the test. ItemScope stores no variables and only derives a fresh
 * JobContext per item, recording each under its index.
 */
using System.Collections.Generic;
using System.Threading;
using Allegro.TaskExecution;

namespace GALDALOR.Sesam.Manager.Tests.Allegro
{
    /// <summary>
    /// The execution context a caller of Allegro hands in (the library ships none): variables, completion
    /// events per task, suspend/abort and breakpoints.
    /// </summary>
    public class JobContext : ITaskContextCoordination, ITaskExecutionControl
    {
        private readonly Dictionary<string, object> _vars = new Dictionary<string, object>();
        /// <summary>
        /// Events are created lazily by CompletionEvent, and a task keeps the same event for the
        /// context's lifetime.
        /// </summary>
        private readonly Dictionary<ITask, ManualResetEvent> _done = new Dictionary<ITask, ManualResetEvent>();
        /// <summary>
        /// Starts signaled so WaitIfJobIsSuspended passes until SuspendTaskExecution resets it.
        /// </summary>
        private readonly ManualResetEvent _running = new ManualResetEvent(true);
        /// <summary>
        /// Entries have the form taskId/breakpointId; duplicates are kept, and RemoveBreakpoint
        /// removes only the first match.
        /// </summary>
        private readonly List<string> _breakpoints = new List<string>();

        public object this[string varName]
        {
            // A missing variable reads as null, so only HasVariable tells an unset name from one
            // set to null.
            get { lock (_vars) { object v; return _vars.TryGetValue(varName, out v) ? v : null; } }
            set { lock (_vars) { _vars[varName] = value; } }
        }

        /// <summary>
        /// Returns a new empty list on each call, unrelated to the variables held in _vars.
        /// </summary>
        public IList<IContextVariable> Variables => new List<IContextVariable>();
        public bool HasVariable(string varName) { lock (_vars) { return _vars.ContainsKey(varName); } }
        public IExecutionProgressAggregator ProgressAggregator { get; set; }
        public object This => null;
        public IExecutionContext OuterContext => null;
        public IExecutionContext RootContext => this;
        public bool IsExecuting => false;
        public void Clear() { lock (_vars) { _vars.Clear(); } }

        /// <summary>
        /// Throws NullReferenceException if ProgressAggregator is unassigned; otherwise it records
        /// the progress, then asks the task to recompute progress against this context.
        /// </summary>
        public void SetProgressAndCompute(ITask task, double progress, string msg)
        {
            ProgressAggregator.UpdateProgress(task, progress, msg);
            ((ITaskControl)task).ComputeProgress(this);
        }

        /// <summary>
        /// Abort is checked first, so an aborted job throws instead of blocking; an abort set while
        /// waiting for resume is not rechecked here.
        /// </summary>
        public void CheckIfSuspendOrAbort() { ExitIfJobIsAborted(); WaitIfJobIsSuspended(); }

        public EventWaitHandle CompletionEvent(ITask task)
        {
            lock (_done)
            {
                ManualResetEvent e;
                // Created unsignaled, so waiting on a task that was never completed blocks until
                // Complete is called for it.
                if (!_done.TryGetValue(task, out e)) _done[task] = e = new ManualResetEvent(false);
                return e;
            }
        }

        /// <summary>
        /// Reset rearms the task's event, so after a new registration waits block until the next
        /// Complete.
        /// </summary>
        public void RegisterTaskInContext(ITask task) { CompletionEvent(task).Reset(); }
        public void WaitOnTaskCompletion(ITask task) { CompletionEvent(task).WaitOne(); }
        public void Complete(ITask task) { CompletionEvent(task).Set(); }
        public void WaitIfJobIsSuspended() { _running.WaitOne(); }

        public void ExitIfJobIsAborted()
        {
            if (IsAborted) throw new AbortedTaskExecutionException("job aborted");
        }

        public bool IsAborted { get; set; }
        public void SuspendTaskExecution() { _running.Reset(); }
        public void ResumeTaskExecution() { _running.Set(); }
        public void AbortTaskExecution() { IsAborted = true; }
        public IList<string> Breakpoints => _breakpoints;
        public void AddBreakpoint(string taskId, string breakpointId) { _breakpoints.Add(taskId + "/" + breakpointId); }
        public void RemoveBreakpoint(string taskId, string breakpointId) { _breakpoints.Remove(taskId + "/" + breakpointId); }
        public bool BreakpointIsSet(string taskId, string breakpointId) { return _breakpoints.Contains(taskId + "/" + breakpointId); }
    }

    /// <summary>A JobContext that hands each task the context kept for it, as a caller deriving contexts does.</summary>
    public class DerivingJobContext : JobContext, ITaskContextDerivation
    {
        /// <summary>
        /// FindTaskExecutionContext throws KeyNotFoundException for a key that was never added
        /// here.
        /// </summary>
        public IDictionary<object, IExecutionContext> DerivedTaskContexts { get; } = new Dictionary<object, IExecutionContext>();
        /// <summary>
        /// Fork and both New overloads return fresh JobContexts that share no variables with this
        /// one.
        /// </summary>
        public IExecutionContext Fork() => new JobContext();
        public IExecutionContext New(object self) => new JobContext();
        public IExecutionContext New(object index, object self) => new JobContext();
        public IExecutionContext FindTaskExecutionContext(object contextKey) => DerivedTaskContexts[contextKey];
    }

    /// <summary>A context that only derives one JobContext per item and coordinates nothing itself.</summary>
    public class ItemScope : IExecutionContext, ITaskContextDerivation
    {
        /// <summary>
        /// Reads always give null and writes are dropped, so variables set through this scope are
        /// lost.
        /// </summary>
        public object this[string varName] { get { return null; } set { } }
        public IList<IContextVariable> Variables => new List<IContextVariable>();
        public bool HasVariable(string varName) => false;
        public IExecutionProgressAggregator ProgressAggregator { get; set; }
        public object This => null;
        public void SetProgressAndCompute(ITask task, double progress, string msg) { }
        public void CheckIfSuspendOrAbort() { }
        public IExecutionContext OuterContext => null;
        public IExecutionContext RootContext => this;
        public bool IsExecuting => false;
        public void Clear() { }
        public IDictionary<object, IExecutionContext> DerivedTaskContexts { get; } = new Dictionary<object, IExecutionContext>();
        public IExecutionContext Fork() => new JobContext();
        public IExecutionContext New(object self) => new JobContext();
        /// <summary>
        /// Stores the new JobContext under the index, replacing any earlier one for that index, and
        /// returns it so FindTaskExecutionContext finds it later.
        /// </summary>
        public IExecutionContext New(object index, object self) => DerivedTaskContexts[index] = new JobContext();
        public IExecutionContext FindTaskExecutionContext(object contextKey) => DerivedTaskContexts[contextKey];
    }
}
