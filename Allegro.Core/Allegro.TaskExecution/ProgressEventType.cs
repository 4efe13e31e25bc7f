/*
 * Kinds of event passed to TaskExecutionProgressNotification callbacks.
 */
namespace Allegro.TaskExecution
{
    public enum ProgressEventType 
    { 
        Start, 
        Progress, 
        Completed, 
        TaskAborted,
        TaskSuspended,
        TaskResumed,
        BreakpointHit,
        BreakpointResume
    }
}
