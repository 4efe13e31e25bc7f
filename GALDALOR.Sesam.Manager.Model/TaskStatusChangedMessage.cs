/*
 * Message pairing a task Guid with its new TaskStatus. Task.Notify publishes it after each job
 * state change.
 */
using System;

namespace GALDALOR.Sesam.Manager.Model
{
  public class TaskStatusChangedMessage
  {
    public Guid TaskId { get; private set; }

    public TaskStatus NewStatus { get; private set; }

    public TaskStatusChangedMessage(Guid taskId, TaskStatus status)
    {
      TaskId = taskId;
      NewStatus = status;
    }
  }
}
