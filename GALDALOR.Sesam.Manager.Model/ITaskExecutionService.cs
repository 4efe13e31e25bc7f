/*
 * Queues an activity's work as a task, then runs, deletes or lists the tasks. It also holds a
 * settable processor count and endpoint.
 */
using System;
using System.Collections.Generic;
using GALDALOR.BRIX.TaskExecution.ExecutionModel;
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

        /// <summary>
        /// T must be a reference type. completedAction takes a T, faultedAction an Exception, and
        /// the abort and progress callbacks a Task. All callbacks are optional, and priority
        /// defaults to 1.
        /// </summary>
        Task AddPendingTask<T>(Activity owner, IExecutableTask executableTask, T context, IDictionary<Guid, ActivityExecutionData> executionData, string description = null, Action<T> completedAction = null, Action<Exception> faultedAction = null, Action<Task> abortedAction = null, Action<Task> progressNotification = null, int priority = 1) where T : class;

        void ExecuteTask(Task task);

        void DeleteTask(Guid taskId);

        IEnumerable<Task> GetTasks();
    }
}
