namespace Allegro.TaskExecution
{
    /// <summary>
    /// A method that perform a activity immediately before executing a child task.
    /// </summary>
    /// <param name="childTask">The child task to be executed.</param>
    /// <param name="currentActivityContext">The current activity execution context.</param>
    /// <param name="childActivityContext">The child activity execution context.</param>
    public delegate void PreProcessChildActivity(ITask childTask, IExecutionContext currentActivityContext, IExecutionContext childActivityContext);

    /// <summary>
    /// A method that perform a activity immediately after executing a child task.
    /// </summary>
    /// <param name="childTask">The child task to be executed.</param>
    /// <param name="currentActivityContext">The current activity execution context.</param>
    /// <param name="childActivityContext">The child activity execution context.</param>
    public delegate void PostProcessChildActivity(ITask childTask, IExecutionContext currentActivityContext, IExecutionContext childActivityContext);
}
