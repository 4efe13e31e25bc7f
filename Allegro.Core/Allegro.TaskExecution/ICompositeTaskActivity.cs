/*
 * Activity contract for composite tasks, with hooks named for before and after the whole run and
 * for each child task; the per-child hooks receive both the current and the child's context.
 */
namespace Allegro.TaskExecution
{
    public interface ICompositeTaskActivity : ITaskActivity
    {
        void BeforeExecute(ITask spawningTask, IExecutionContext context);

        void AfterExecute(ITask spawningTask, IExecutionContext context);

        void PreProcessChildTask(ITask spawningTask, ITask childTask, IExecutionContext currentActivityContext, IExecutionContext childActivityContext);

        void PostProcessChildTask(ITask spawningTask, ITask childTask, IExecutionContext currentActivityContext, IExecutionContext childActivityContext);
    }
}
