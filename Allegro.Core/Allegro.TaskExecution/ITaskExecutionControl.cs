/*
 * Job control contract: suspend, resume or abort execution, and add, remove or query breakpoints
 * identified by a task id and a breakpoint id.
 */
using System;
using System.Collections.Generic;

namespace Allegro.TaskExecution
{
    public interface ITaskExecutionControl
    {
        bool IsAborted { get; set; }

        void SuspendTaskExecution();

        void ResumeTaskExecution();

        void AbortTaskExecution();

        void AddBreakpoint(string taskId, string breakpointId);

        void RemoveBreakpoint(string taskId, string breakpointId);

        IList<String> Breakpoints { get; }

        bool BreakpointIsSet(string taskId, string breakpointId);
    }
}
