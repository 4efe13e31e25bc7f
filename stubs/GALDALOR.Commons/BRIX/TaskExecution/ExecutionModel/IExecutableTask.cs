// Stands in for the maker's GALDALOR.BRIX.TaskExecution.ExecutionModel contracts: the task marker, progress callback, event types and scope.
namespace GALDALOR.BRIX.TaskExecution.ExecutionModel
{
    public interface IExecutableTask
    {
    }

    public enum TaskProgressEventType
    {
        ProgressStarted,
        ProgressChanged,
        ProgressCompleted,
        ProgressFailed,
        Exception,
        Aborted
    }

    public delegate void TaskProgressNotification(object task, object context, TaskProgressEventType eventType, double progress, string message, object state);

    public interface IExecutableTaskMonitorAndControl
    {
        void NotifyProgress(TaskProgressNotification callback);
    }

    /// <summary>
    /// The scope a task runs in: its status, progress and state, reported by Update; CheckIfSuspendOrAbort blocks
    /// while the job is suspended and throws an OperationCanceledException when it is aborted.
    /// </summary>
    public interface IScope
    {
        string Status { get; set; }

        double Progress { get; set; }

        object State { get; set; }

        void Update();

        void CheckIfSuspendOrAbort();
    }
}
