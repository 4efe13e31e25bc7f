namespace Allegro.TaskExecution
{
    public enum ProgressEventType 
    { 
        TaskStarted, 
        TaskProgress, 
        TaskCompleted, 
        TaskAborted,
        TaskSuspended,
        TaskResumed,
        TaskBreaked
    }
}
