/*
 * Exposes a list of breakpoint names as strings.
 */
using System;
using System.Collections.Generic;

namespace Allegro.TaskExecution
{
    public interface ITaskDebug
    {
        IList<String> BreakPoints { get; }
    }
}
