namespace GALDALOR.Sesam.Manager.Model
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using GALDALOR.BRIX.TaskExecution;
  using GALDALOR.BRIX.TaskExecution.ExecutionModel;
  using GALDALOR.Commons.ComponentModel;
  using GALDALOR.Sesam.Manager.Common;
  using GALDALOR.Sesam.Manager.Model.Activities;

  /// <summary>
  /// Represents a task. It is the view model class of the task queue entity.
  /// </summary>
  public class Task : Observable, ITask
  {
    private string _description;
    private readonly IDictionary<Guid, ActivityExecutionData> _executionData;
    private object _currentState;
    private string _message;
    private double _progress;
    private DateTime? _startTime;
    private DateTime? _endTime;
    private readonly IEventAggregator _eventAggregator;
    private bool _isPostCallbackExecuted = false;

    /// <summary>
    /// Raised when the task is aborted.
    /// </summary>
    public event EventHandler Aborted;

    /// <summary>
    /// Raised when the task is completed successfully.
    /// </summary>
    public event EventHandler Completed;

    /// <summary>
    /// Raised when the task is faulted.
    /// </summary>
    public event EventHandler<FaultedEventArgs> Faulted;

    /// <summary>
    /// Initializes a new instance of the <see cref="Task"/> class.
    /// </summary>
    /// <param name="job">
    /// The job.
    /// </param>
    /// <param name="executableTask">
    /// The underlying executable task.
    /// </param>
    /// <param name="context">
    /// The execution context.
    /// </param>
    /// <param name="owner">
    /// The activity that this task is created upon
    /// </param>
    /// <param name="executionData">
    /// The execution data.
    /// </param>
    /// <param name="description">
    /// The description.
    /// </param>
    public Task(
      TaskExecutionJob job,
      IExecutableTask executableTask,
      object context,
      Activity owner,
      IDictionary<Guid, ActivityExecutionData> executionData,
      string description)
    {
      Job = job;
      ExecutableTask = executableTask;
      Context = context;
      Owner = owner;
      _executionData = executionData;
      _description = description ?? owner.Description;
      _eventAggregator = ServiceContainer.Current.Resolve<IEventAggregator>();
    }

    /// <summary>
    /// Retrieves the unique id.
    /// </summary>
    /// <value>
    /// The unique id of this task.
    /// </value>
    public Guid Id
    {
      get
      {
        return Job.JobId;
      }
    }

    /// <summary>
    /// Gets or sets the description.
    /// </summary>
    /// <value>
    /// The description.
    /// </value>
    public string Description
    {
      get
      {
        return _description;
      }

      set
      {
        SetValue(ref _description, value, () => Description);
      }
    }

    /// <summary>
    /// Gets the context.
    /// </summary>
    /// <value>
    /// The context.
    /// </value>
    public object Context { get; private set; }

    /// <summary>
    /// Gets the underlying executable task.
    /// </summary>
    /// <value>
    /// The executable task.
    /// </value>
    public IExecutableTask ExecutableTask { get; private set; }

    /// <summary>
    /// Gets or sets the current state.
    /// </summary>
    /// <value>
    /// The current state.
    /// </value>
    public object CurrentState
    {
      get
      {
        return _currentState;
      }

      set
      {
        SetValue(ref _currentState, value, () => CurrentState);
      }
    }

    /// <summary>
    /// Returns the currently running leaf activity
    /// </summary>
    public string CurrentRunning
    {
      get
      {
        if (Status != TaskStatus.Executing)
        {
          return string.Empty;
        }

        var activity = Owner.GetAllActivityProperties(x => x)
          .FirstOrDefault(x => _executionData.ContainsKey(x.Uid) && x.IsRunning && x is LeafActivity);

        if (activity != null)
        {
          return activity.Name;
        }
        
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the task is stopped.
    /// </summary>
    public bool IsStopped 
    {
      get { return (Status == TaskStatus.Completed || Status == TaskStatus.Faulted || Status == TaskStatus.Aborted) && _isPostCallbackExecuted; }
    }

    /// <summary>
    /// Gets a value indicating whether the task has been submitted to run
    /// </summary>
    public bool IsQueued { get; set; }

    /// <summary>
    /// Gets or sets the message.
    /// </summary>
    /// <value>
    /// The message.
    /// </value>
    public string Message
    {
      get
      {
        return _message;
      }

      set
      {
        SetValue(ref _message, value, () => Message);
      }
    }

    /// <summary>
    /// Gets the owner.
    /// </summary>
    /// <value>
    /// The owner.
    /// </value>
    public Activity Owner { get; private set; }

    /// <summary>
    /// Gets the execution data.
    /// </summary>
    /// <value>
    /// The execution data.
    /// </value>
    public IDictionary<Guid, ActivityExecutionData> ExecutionData 
    {
      get { return _executionData; }
    }

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string Name
    {
      get
      {
        return Owner.Name;
      }
    }

    /// <summary>
    /// Gets the job name.
    /// </summary>
    /// <value>
    /// The job name.
    /// </value>
    public string JobName
    {
      get
      {
        Job job = Owner.FindJob();
        if (job != null)
        {
          return job.Name;
        }
        else
        {
          return string.Empty;
        }
      }
    }

    /// <summary>
    /// Gets or sets the progress.
    /// </summary>
    /// <value>
    /// The progress.
    /// </value>
    public double Progress
    {
      get
      {
        return _progress;
      }

      set
      {
        SetValue(ref _progress, value, () => Progress);
      }
    }

    /// <summary>
    /// Gets the status.
    /// </summary>
    /// <value>
    /// The status.
    /// </value>
    public TaskStatus Status
    {
      get
      {
        if (!IsQueued)
        {
          return TaskStatus.Hold;
        }

        switch (Job.State)
        {
          case TaskExecutionJobState.Aborted:
          case TaskExecutionJobState.AbortRequested:
            return TaskStatus.Aborted;
          case TaskExecutionJobState.Completed:
            return TaskStatus.Completed;
          case TaskExecutionJobState.Executing:
            return TaskStatus.Executing;
          case TaskExecutionJobState.Faulted:
          case TaskExecutionJobState.FaultRequested:
            return TaskStatus.Faulted;
          case TaskExecutionJobState.Suspended:
            return TaskStatus.Suspended;
          default:
            return TaskStatus.NotStarted;
        }
      }
    }

    /// <summary>
    /// Gets the start time.
    /// </summary>
    /// <value>
    /// The start time.
    /// </value>
    public DateTime? StartTime
    {
      get
      {
        return _startTime;
      }

      private set
      {
        SetValue(ref _startTime, value, () => StartTime);
      }
    }

    /// <summary>
    /// Gets the end time.
    /// </summary>
    /// <value>
    /// The end time.
    /// </value>
    public DateTime? EndTime
    {
      get
      {
        return _endTime;
      }

      private set
      {
        SetValue(ref _endTime, value, () => EndTime);
      }
    }
    /// <summary>
    /// Gets the underlying task execution job.
    /// </summary>
    protected internal TaskExecutionJob Job { get; private set; }

    /// <summary>
    /// Executes this instance.
    /// </summary>
    public void Execute()
    {
      if (Status == TaskStatus.NotStarted)
      {
        Job.Connection.QueueJob(Job, false);
      }
    }

    /// <summary>
    /// Aborts this instance.
    /// </summary>
    public void Abort()
    {
      if (Status == TaskStatus.Suspended)
      {
        Job.Connection.Resume(Job.JobId);
      }
      
      if (Status == TaskStatus.Executing)
      {
        Job.Connection.Abort(Job.JobId);
      }
    }

    /// <summary>
    /// Waits this instance.
    /// </summary>
    public void Await()
    {
      while (!IsStopped)
      {
        System.Threading.Thread.Sleep(1000);
      }
    }

    /// <summary>
    /// Resumes this instance.
    /// </summary>
    public void Resume()
    {
      if (Status == TaskStatus.Suspended)
      {
        Job.Connection.Resume(Job.JobId);
      }
    }

    /// <summary>
    /// Suspends this instance.
    /// </summary>
    public void Suspend()
    {
      if (Status == TaskStatus.Executing)
      {
        Job.Connection.Suspend(Job.JobId);
      }
    }

    /// <summary>
    /// Notifies the specified task execution event.
    /// </summary>
    /// <param name="e">
    /// The task execution event.
    /// </param>
    internal void Notify(TaskExecutionEvent e)
    {
      switch (e.EventType)
      {
        case TaskExecutionEventType.Information:
        case TaskExecutionEventType.Warning:
        case TaskExecutionEventType.Error:
          RaisePropertyChanged(() => Message);
          break;
        case TaskExecutionEventType.ProgressChanged:
          RaisePropertyChanged(() => Progress);
          RaisePropertyChanged(() => CurrentRunning);
          break;
        case TaskExecutionEventType.StateChanged:
          switch (e.JobState)
          {
            case TaskExecutionJobState.Executing:
              StartTime = DateTime.Now;
              break;
            case TaskExecutionJobState.Completed:
              EndTime = DateTime.Now;
              OnCompleted();
              break;
            case TaskExecutionJobState.Faulted:
              EndTime = DateTime.Now;
              Message = e.ErrorInfo.Message;
              OnFaulted(e.ErrorInfo.Exception);
              break;
            case TaskExecutionJobState.Aborted:
              EndTime = DateTime.Now;
              Message = "Task aborted by user.";
              OnAborted();
              break;
          }

          RaisePropertyChanged(() => Status);
          _eventAggregator.Publish(new TaskStatusChangedMessage(Id, Status));
          RaisePropertyChanged(() => CurrentRunning);
          RaisePropertyChanged(() => IsStopped);
          break;
      }
    }

    private void OnAborted()
    {
      if (Aborted != null)
      {
        Aborted(this, new EventArgs());
      }

      _isPostCallbackExecuted = true;
    }

    private void OnCompleted()
    {
      if (Completed != null)
      {
        Completed(this, new EventArgs());
      }

      _isPostCallbackExecuted = true;
    }

    private void OnFaulted(Exception exception)
    {
      if (Faulted != null)
      {
        Faulted(this, new FaultedEventArgs() { Exception = exception });
      }

      _isPostCallbackExecuted = true;
    }

    /// <summary>
    /// Represents the faulted event argument.
    /// </summary>
    public class FaultedEventArgs : EventArgs
    {
      /// <summary>
      /// Gets or sets the exception.
      /// </summary>
      /// <value>
      /// The exception.
      /// </value>
      public Exception Exception { get; set; }
    }
  }
}
