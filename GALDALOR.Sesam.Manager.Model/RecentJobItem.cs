using System;
using System.ComponentModel;
using GALDALOR.Commons.ObservableModel;

namespace GALDALOR.Sesam.Manager.Model
{
    /// <summary>
    /// Item representing a recently accessed job.
    /// </summary>
    public class RecentJobItem : INotifyPropertyChanged
    {
        /// <summary>
        /// The id is fixed at construction and has no setter, so it never raises PropertyChanged.
        /// </summary>
        private readonly Guid _id;
        private string _name;
        private string _workspace;
        private string _workflowFile;
        private DateTime _lastAccessedDate;
        private bool _isPinned;

        /// <summary>
        /// Create an instance of RecentJobItem.
        /// </summary>
        /// <param name="id">The ID of RecentJobItem.</param>
        /// <param name="name">The name of RecentJobItem.</param>
        /// <param name="workspace">The workspace of RecentJobItem.</param>
        /// <param name="workflowFile">The workflow file of RecentJobItem.</param>
        /// <param name="lastAccessedDate">The last accessing date of RecentJobItem.</param>
        /// <param name="isPinned">Indicates if the RecentJobItem is pinned.</param>
        public RecentJobItem(Guid id, string name, string workspace, string workflowFile, DateTime lastAccessedDate, bool isPinned)
        {
            _id = id;
            _name = name;
            _workspace = workspace;
            _workflowFile = workflowFile;
            _lastAccessedDate = lastAccessedDate;
            _isPinned = isPinned;
        }

        /// <summary>
        /// The id of the item.
        /// </summary>
        public Guid Id
        {
            get { return _id; }
        }

        /// <summary>
        /// The name of the item.
        /// </summary>
        public string Name
        {
            get { return _name; }
            
            set
            {
                // Assigning an equal value (ordinal string equality) raises no event.
                if (_name == value)
                {
                    return;
                }

                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// The workspace of the item.
        /// </summary>
        public string Workspace
        {
            get { return _workspace; }

            set
            {
                if (_workspace == value)
                {
                    return;
                }

                _workspace = value;
                OnPropertyChanged("Workspace");
            }
        }

        /// <summary>
        /// The workflow file of the item.
        /// </summary>
        public string WorkflowFile
        {
            get { return _workflowFile; }

            set
            {
                if (_workflowFile == value)
                {
                    return;
                }

                _workflowFile = value;
                OnPropertyChanged("WorkflowFile");
                // Tooltip is derived from WorkflowFile and LastAccessedDate, so each of them also
                // raises Tooltip. Name and Workspace do not.
                OnPropertyChanged("Tooltip");
            }
        }

        /// <summary>
        /// The last accessing date of the item.
        /// </summary>
        public DateTime LastAccessedDate
        {
            get { return _lastAccessedDate; }

            set
            {
                if (_lastAccessedDate == value)
                {
                    return;
                }

                _lastAccessedDate = value;
                OnPropertyChanged("LastAccessedDate");
                OnPropertyChanged("Tooltip");
            }
        }

        /// <summary>
        /// The tooltip of the item.
        /// </summary>
        public string Tooltip
        {
            get
            {
                // Example: "Job.xml" on the first line, then "Last access time: " followed by the
                // date in the current culture's default format.
                var tooltip = string.Format("{0}\r\nLast access time: {1}", WorkflowFile, LastAccessedDate);
                return tooltip;
            }
        }

        /// <summary>
        /// Indicates if the item is pinned.
        /// </summary>
        public bool IsPinned
        {
            get { return _isPinned; }

            set
            {
                if (_isPinned == value)
                {
                    return;
                }

                _isPinned = value;
                OnPropertyChanged("IsPinned");
            }
        }

        #region INotifyPropertyChanged implementation

        /// <summary>
        /// INotifyPropertyChanged member
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// OnPropertyChanged member
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // A local copy keeps a handler removed between the null check and the call from
            // causing a NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
