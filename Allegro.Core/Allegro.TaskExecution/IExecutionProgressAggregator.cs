/*
 * Tracks a progress value and a status message for each item, keyed by any object, and exposes the
 * latest message and the last updated item.
 */
namespace Allegro.TaskExecution
{
    public interface IExecutionProgressAggregator
    {
        void Reset();

        void UpdateProgress(object item, double progress, string message);

        void UpdateProgress(object item, double progress);

        void UpdateStatus(object item, string message);

        double GetProgress(object item);

        string GetStatus(object item);

        string ProgressMessage { get; }

        object LastUpdatedItem { get; }
    }
}
