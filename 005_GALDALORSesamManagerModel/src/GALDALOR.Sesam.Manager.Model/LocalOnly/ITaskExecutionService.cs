using System;
using System.Collections.Generic;
using GALDALOR.BRIX.TaskExecution.ExecutionModel;
using GALDALOR.BRIX.TaskExecution.TaskProcessing;
using GALDALOR.Sesam.Manager.Model.Activities;

namespace GALDALOR.Sesam.Manager.Model
{
    public interface ITaskExecutionService
    {
        int NumberOfProcessors
        {
            get;
            set;
        }

        string EndPoint
        {
            get;
            set;
        }

        BRIX.TaskExecution.TaskProcessing.Task AddPendingTask<T>(Activity owner, IExecutableTask executableTask, T context, IDictionary<Guid, ActivityExecutionData> executionData, string description = null, Action<T> completedAction = null, Action<Exception> faultedAction = null, Action<BRIX.TaskExecution.TaskProcessing.Task> abortedAction = null, Action<BRIX.TaskExecution.TaskProcessing.Task> progressNotification = null, int priority = 1) where T : class;

        void ExecuteTask(BRIX.TaskExecution.TaskProcessing.Task task);

        void DeleteTask(Guid taskId);

        IEnumerable<BRIX.TaskExecution.TaskProcessing.Task> GetTasks();
    }
}
