/*
 * Holds one job's identity, name, workflow file, workspace, dates, creator and description, and
 * raises PropertyChanged when a setter stores a new value. The identifier is fixed at
 * construction, while every other value can be changed through its setter. Name, WorkflowFile and
 * the two dates compare exactly before storing. CreatedBy, Description and Workspace compare
 * ignoring case, so a change only in letter case is neither stored nor announced.
 */
using System;
using System.ComponentModel;

namespace GALDALOR.Sesam.Manager.Model
{
    public class JobItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by the constructor; Uid exposes it without a setter.
        /// </summary>
        private readonly Guid _id;
        private string _name;
        private string _workflowFile;
        private string _workspace;
        private DateTime _lastModifiedDate;
        private DateTime _createdDate;
        private string _createdBy;
        private string _description;

        public Guid Uid
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // An unchanged value returns early so listeners are not notified of non-changes.
                if (_name == value)
                {
                    return;
                }
                _name = value;
                OnPropertyChanged("Name");
            }
        }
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
            }
        }
        public DateTime LastModifiedDate
        {
            get { return _lastModifiedDate; }
            set
            {
                if (_lastModifiedDate == value)
                {
                    return;
                }
                _lastModifiedDate = value;
                OnPropertyChanged("LastModifiedDate");
            }
        }
        public DateTime CreatedDate
        {
            get { return _createdDate; }
            set
            {
                if (_createdDate == value)
                {
                    return;
                }
                _createdDate = value;
                OnPropertyChanged("CreatedDate");
            }
        }
        public string CreatedBy
        {
            get { return _createdBy; }
            set
            {
                // OrdinalIgnoreCase equality means setting "Admin" over "admin" keeps the old
                // spelling and raises nothing.
                if (string.Compare(_createdBy, value, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return;
                }
                _createdBy = value;
                OnPropertyChanged("CreatedBy");
            }
        }
        public string Description
        {
            get { return _description; }
            set
            {
                if (string.Compare(_description, value, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return;
                }
                _description = value;
                OnPropertyChanged("Description");
            }
        }
        public string Workspace
        {
            get { return _workspace; }
            set
            {
                if (string.Compare(_workspace, value, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return;
                }
                _workspace = value;
                OnPropertyChanged("Workspace");
            }
        }

        /// <summary>
        /// Fields are assigned directly, so construction raises no PropertyChanged events.
        /// </summary>
        public JobItem(Guid id, string name, string workflowFile, string workspace, DateTime lastModifiedDate, DateTime createdDate,
            string createdBy, string description)
        {
            _id = id;
            _name = name;
            _workflowFile = workflowFile;
            _workspace = workspace;
            _lastModifiedDate = lastModifiedDate;
            _createdDate = createdDate;
            _createdBy = createdBy;
            _description = description;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local so a subscriber removed between the null check and
            // the call cannot cause a null invocation. Callers pass the property name as a string,
            // which must match the property for bindings to update.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
