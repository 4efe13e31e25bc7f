/*
 * Task variant whose Execute takes a typed execution context.
 */
namespace Allegro.TaskExecution
{
    public interface ITask<TData> : ITask
        where TData : IExecutionContext
    {
        void Execute(TData data);
    }
}
