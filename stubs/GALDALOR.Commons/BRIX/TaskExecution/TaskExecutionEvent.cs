// Stands in for the maker's GALDALOR.BRIX.TaskExecution events and control contract: what a client is told about its jobs.
using System;

namespace GALDALOR.BRIX.TaskExecution
{
    public enum TaskExecutionEventType
    {
        Information,
        Warning,
        Error,
        ProgressChanged,
        StateChanged
    }

    public class TaskExecutionErrorInfo
    {
        public TaskExecutionErrorInfo(Exception exception)
        {
            Exception = exception;
            Message = exception.Message;
        }

        public string Message { get; private set; }

        public Exception Exception { get; private set; }
    }

    public class TaskExecutionEvent
    {
        public TaskExecutionEvent(Guid jobId, TaskExecutionEventType eventType, TaskExecutionJobState jobState, TaskExecutionErrorInfo errorInfo)
        {
            JobId = jobId;
            EventType = eventType;
            JobState = jobState;
            ErrorInfo = errorInfo;
        }

        public Guid JobId { get; private set; }

        public TaskExecutionEventType EventType { get; private set; }

        public TaskExecutionJobState JobState { get; private set; }

        public TaskExecutionErrorInfo ErrorInfo { get; private set; }
    }

    public interface ITaskExecutionMonitorAndControl
    {
        void QueueJob(TaskExecutionJob job, bool waitForCompletion);

        void Abort(Guid jobId);

        void Suspend(Guid jobId);

        void Resume(Guid jobId);

        void Terminate();
    }
}
