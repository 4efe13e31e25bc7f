/*
 * Node in a task tree: it links to its parent and root, checks and runs itself against a context,
 * delegates to an activity, records dependencies, reports progress and keeps task variables.
 */
namespace Allegro.TaskExecution
{
    public interface ITask : IIdentity
    {
        ITask RootTask { get; }
        ITask ParentTask { get; set; }

        bool CanExecute(IExecutionContext context);

        void Execute(IExecutionContext context);

        ITaskActivity Activity { get; set;  }

        void DependsOn(ITask task);

        void NotifyProgress(TaskExecutionProgressNotification callback, IExecutionContext context);

        bool HasTaskVariable(string varName);
        
        object GetTaskVariable(string varName);
        
        void SetTaskVariable(string varName, object value);

        string GetTaskInformation();
    }
}
