/*
 * Task owning child tasks, each with an estimated duration that AddTask can set and
 * GetEstimatedDuration reads.
 */
namespace Allegro.TaskExecution
{
    public interface ICompositeTask : ITask, ICompositeItem<ITask>
    {
        TaskCollection Tasks { get; }

        ICompositeTask AddTask(ITask item);

        ICompositeTask AddTask(ITask item, double elapsedTimeEstimateInSeconds);

        double GetEstimatedDuration(ITask childTask);
    }
}
