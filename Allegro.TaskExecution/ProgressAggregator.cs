using System.Collections.Generic;

namespace Allegro.TaskExecution
{
    /// <summary>
    /// Holds the last progress and status reported for each item of an execution.
    /// </summary>
    public class ProgressAggregator : IExecutionProgressAggregator
    {
        /// <summary>
        /// Items are keyed by their Equals/GetHashCode; a null item makes Dictionary throw
        /// ArgumentNullException.
        /// </summary>
        private readonly Dictionary<object, double> _progress = new Dictionary<object, double>();
        private readonly Dictionary<object, string> _status = new Dictionary<object, string>();

        public string ProgressMessage { get; private set; }

        public object LastUpdatedItem { get; private set; }

        public void Reset()
        {
            // The _progress dictionary is the single lock for both dictionaries and both
            // properties.
            lock (_progress)
            {
                _progress.Clear();
                _status.Clear();
                ProgressMessage = null;
                LastUpdatedItem = null;
            }
        }

        public void UpdateProgress(object item, double progress, string message)
        {
            lock (_progress)
            {
                _progress[item] = progress;
                // UpdateStatus takes the same lock again; Monitor locks are reentrant, so this
                // nested call does not deadlock.
                UpdateStatus(item, message);
            }
        }

        public void UpdateProgress(object item, double progress)
        {
            lock (_progress)
            {
                // This overload leaves the item's status and ProgressMessage untouched.
                _progress[item] = progress;
                LastUpdatedItem = item;
            }
        }

        public void UpdateStatus(object item, string message)
        {
            lock (_progress)
            {
                _status[item] = message;
                ProgressMessage = message;
                LastUpdatedItem = item;
            }
        }

        public double GetProgress(object item)
        {
            lock (_progress)
            {
                double progress;
                // An item never reported reads as 0, and GetStatus returns null for it.
                return _progress.TryGetValue(item, out progress) ? progress : 0;
            }
        }

        public string GetStatus(object item)
        {
            lock (_progress)
            {
                string status;
                return _status.TryGetValue(item, out status) ? status : null;
            }
        }
    }
}
