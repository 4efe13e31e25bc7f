/*
 * Gives task data a settable execution context.
 */
namespace Allegro.TaskExecution
{
    public interface ITaskData
    {
        IExecutionContext TaskContext { get; set; }
    }
}
