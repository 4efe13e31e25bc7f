/*
 * Carries the state handed to thread-pool callbacks. A record pairs one task with its context, and
 * a batch adds the items, the variable name and a completion event that waiters block on.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Allegro.TaskExecution {
    public class TaskExecutionRecord {
        public IExecutionContext Context { get; internal set; }
        public ITask Task { get; internal set; }
    }

    public class TaskExecutionBatch {
        public TaskExecutionBatch() {
            BatchCompletionEvent = new ManualResetEvent(false);
        }
        public EventWaitHandle BatchCompletionEvent { get; private set; }
        public IExecutionContext Context { get; internal set; }
        public ITask Task { get; internal set; }
        public IEnumerable<Object> Items { get; set; }
        public String ItemVarName { get; set; }
    }
}
