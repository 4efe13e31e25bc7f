namespace Allegro.TaskExecution
{
    /// <summary>
    /// Marker interface. Executing tasks find behaviour by casting to richer interfaces such as
    /// IAtomicTaskActivity.
    /// </summary>
    public interface ITaskActivity
    {
    }
}
