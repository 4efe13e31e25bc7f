/*
 * Message carrying a newly added Task, set once at construction.
 */
namespace GALDALOR.Sesam.Manager.Model
{
  public class TaskAddedMessage
  {
    public Task Task { get; private set; }

    public TaskAddedMessage(Task task)
    {
      Task = task;
    }
  }
}
