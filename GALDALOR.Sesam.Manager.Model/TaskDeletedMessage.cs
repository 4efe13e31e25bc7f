/*
 * Message carrying the Guid of a deleted task, set at construction.
 */
using System;

namespace GALDALOR.Sesam.Manager.Model
{
  public class TaskDeletedMessage
  {
    public Guid TaskId { get; private set; }

    public TaskDeletedMessage(Guid taskId)
    {
      TaskId = taskId;
    }
  }
}
