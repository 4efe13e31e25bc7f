/*
 * Task states with display texts. Hold is 0, and Pending and Running equal NotStarted (1) and
 * Executing (2), so parsing either name of a pair gives the same value.
 */
using System.ComponentModel;

namespace GALDALOR.Sesam.Manager.Model
{
    public enum TaskStatus
    {
        [Description("Hold")]
        Hold,
        [Description("Pending")]
        NotStarted,
        [Description("Running")]
        Executing,
        [Description("Suspended")]
        Suspended,
        [Description("Completed")]
        Completed,
        [Description("Aborted")]
        Aborted,
        [Description("Faulted")]
        Faulted,
        [Description("Pending")]
        Pending = NotStarted,
        [Description("Running")]
        Running = Executing
    }
}
