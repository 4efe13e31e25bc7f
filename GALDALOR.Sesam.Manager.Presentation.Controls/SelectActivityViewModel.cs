/*
 * Shows a composite activity as a checkable tree so the user can choose which of its activities to
 * run now or to queue as a pending task. The tree is built once from the activity. With no initial
 * task the whole tree starts checked; otherwise only the leaves recorded in that task's execution
 * data are checked. Run and Hold both close the view, delete the initial task when one was given,
 * and pass the checked and partly checked nodes as execution data together with Description. Run
 * does this only after the run-option dialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    using Task = GALDALOR.Sesam.Manager.Model.Task;

    public class SelectActivityViewModel : ViewModelBase
    {
        private readonly CompositeActivity _activity;
        private readonly Task _initialTask;
        /// <summary>
        /// The constructor of TriStateActivityTreeItem builds the whole child tree recursively from
        /// this root.
        /// </summary>
        private readonly TriStateActivityTreeItem _rootNode;
        private ICommand _runCommand;
        private ICommand _holdCommand;
        private ICommand _cancelCommand;
        private string _description;

        public event EventHandler RequestClose;

        public SelectActivityViewModel( CompositeActivity activity, Task initialTask = null )
        {
            _activity = activity;
            _initialTask = initialTask;
            _rootNode = new TriStateActivityTreeItem(null, _activity);
            Initialize( initialTask );
        }

        public override string Title
        {
            get { return "Select activities"; }
        }

        /// <summary>
        /// Each command is created on first read and reused afterwards.
        /// </summary>
        public ICommand RunCommand => _runCommand ?? (_runCommand = new DelegateCommand(Run, CanRun));
        public ICommand HoldCommand => _holdCommand ?? (_holdCommand = new DelegateCommand(Hold, CanHold));
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(Cancel, CanCancel));

        public IList<TriStateActivityTreeItem> RootNodes
        {
            // Returns a new one-item list on each read, holding only the root.
            get { return new List<TriStateActivityTreeItem> {_rootNode}; }
        }

        public string Description
        {
            get { return _description; }
            set { SetValue( ref _description, value, ()=>Description ); }
        }

        private bool CanRun()
        {
            // Null means partly checked, so some descendant is selected. Only a fully unchecked
            // root disables Run and Hold.
            bool? isChecked = _rootNode.IsChecked;
            return isChecked == true || isChecked == null;
        }

        private void Run()
        {
            // The view closes before the run-option dialog, so declining that dialog does not
            // return to this selection.
            Close();
            if ( !RunActivityHelper.ShowRunOptionDialog(_activity) )
            {
                return;
            }
            if ( _initialTask != null )
            {
                var taskService = ServiceContainer.Current.Resolve<ITaskExecutionService>();
                // The task being edited is deleted before its replacement is started.
                taskService.DeleteTask(_initialTask.Id);
            }
            _activity.RunInternal(true, PrepareExecutionData(), Description);
        }

        private bool CanHold()
        {
            bool? isChecked = _rootNode.IsChecked;
            return isChecked == true || isChecked == null;
        }

        private void Hold()
        {
            Close();
            if ( _initialTask != null )
            {
                var taskService = ServiceContainer.Current.Resolve<ITaskExecutionService>();
                taskService.DeleteTask(_initialTask.Id);
            }
            _activity.CreatePendingTask(true, PrepareExecutionData(), Description);
        }

        private bool CanCancel()
        {
            return true;
        }

        private void Cancel()
        {
            Close();
        }

        private void Close()
        {
            if (RequestClose != null)
            {
                RequestClose( this, EventArgs.Empty );
            }
        }

        private void Initialize( Task initialTask )
        {
            // The description comes from the task when one is edited, and from the activity
            // otherwise.
            _description = initialTask == null ? _activity.Description : initialTask.Description;
            if ( initialTask == null )
            {
                // Checking the root cascades to every enabled descendant.
                _rootNode.IsChecked = true;
                return;
            }
            // Only leaves are checked here. Each leaf's setter then moves its ancestors to true or
            // null as needed, and disabled leaves ignore the check.
            var leafNodes = _rootNode.AsDepthFirstEnumerable(x => x.Children)
                                     .Where(x => x.Activity is LeafActivity);
            foreach ( TriStateActivityTreeItem node in leafNodes )
            {
                if ( initialTask.ExecutionData.ContainsKey( node.Activity.Uid ) )
                {
                    node.IsChecked = true;
                }
            }
        }

        private IDictionary<Guid, ActivityExecutionData> PrepareExecutionData()
        {
            // Composite nodes are included when they are checked or partly checked. Entries are
            // keyed by activity Uid, and ToDictionary throws if two nodes share a Uid.
            var data = _rootNode.AsDepthFirstEnumerable(x => x.Children)
                                .Where(x => x.IsChecked == true || x.IsChecked == null)
                                .ToDictionary(node => node.Activity.Uid,
                                              node => new ActivityExecutionData( node.Activity.Uid ) {
                                                IsLoggingCommands = node.IsChecked == true && (node.Parent == null || node.Parent.IsChecked != true)
                                            });
            return data;
        }
    }
}
