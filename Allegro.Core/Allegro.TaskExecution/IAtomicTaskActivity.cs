/*
 * Single-step activity contract: a CanExecute check and an Execute call for the spawning task.
 */
namespace Allegro.TaskExecution
{
    public interface IAtomicTaskActivity : ITaskActivity
    {
        bool CanExecute(IExecutionContext context);

        void Execute(ITask spawningTask, IExecutionContext context);
    }
}
