/*
 * Callback receiving a task's progress events, with the context, value and message.
 */
namespace Allegro.TaskExecution
{
    public delegate void TaskExecutionProgressNotification(ITask task, IExecutionContext context, ProgressEventType eventType, double progress, string message);
}
