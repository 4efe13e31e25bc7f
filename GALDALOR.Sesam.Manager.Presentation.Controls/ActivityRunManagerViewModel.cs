/*
 * Backs a tool pane that lists the tasks held by the task execution service. It lets the user
 * abort the selected running task, delete a task that is not running, and choose how many
 * processors the service uses. The task list is copied from the service at construction. It is
 * recopied in full whenever a task-added or task-deleted message arrives through the event
 * aggregator. Status-change messages only refresh the running flag, the icon and command
 * availability. A processor count change is written both to the service and to the options saved
 * through the options service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    using Task = GALDALOR.Sesam.Manager.Model.Task;

    public sealed class ActivityRunManagerViewModel : ToolViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IOptionsService _optionsService;
        private readonly ITaskExecutionService _taskExecutionService;
        private readonly ObservableRangeCollection<Task> _tasks;

        private ICommand _abortCommand;
        private ICommand _deleteCommand;

        private Task _selectedTask;

        public ActivityRunManagerViewModel(
            ITaskExecutionService taskExecutionService,
            IOptionsService optionsService,
            IEventAggregator eventAggregator)
        {
            _taskExecutionService = taskExecutionService;
            _optionsService = optionsService;
            _eventAggregator = eventAggregator;

            // Seeded from the service. This class afterwards only replaces its contents wholesale,
            // in the message handlers, so it mirrors the service's task list.
            _tasks = new ObservableRangeCollection<Task>(_taskExecutionService.GetTasks());

            // Without an aggregator nothing subscribes, and the list is never reloaded after
            // construction.
            if (_eventAggregator != null)
            {
                _eventAggregator.Subscribe<TaskAddedMessage>(HandleTaskAdded);
                _eventAggregator.Subscribe<TaskDeletedMessage>(HandleTaskDeleted);
                _eventAggregator.Subscribe<TaskStatusChangedMessage>(HandleTaskStatusChanged);
            }

            Title = "Activity Run Manager";
        }

        public bool HasTaskRunning
        {
            // Recomputed on every read. Bindings are told to re-read it only from
            // HandleTaskStatusChanged.
            get { return _tasks.Any(t => t.Status == TaskStatus.Running); }
        }

        public override ImageSource Icon
        {
            // Uses the gray variant when no task is running. Because it depends on HasTaskRunning,
            // it is re-raised together with it on status changes.
            get { return IconProvider.GetIcon("GALDALOR.Sesam.Manager.Presentation.Controls", HasTaskRunning ? "ActivityRunManagerView" : "ActivityRunManagerView_gray"); }
        }

        public int NumberOfProcessors
        {
            get { return _taskExecutionService.NumberOfProcessors; }
            set
            {
                // Setting the same value returns early, so the options are read and saved only on
                // a real change.
                if (_taskExecutionService.NumberOfProcessors == value)
                {
                    return;
                }

                _taskExecutionService.NumberOfProcessors = value;

                // Reads the whole options object, changes one field and saves it back, so the
                // other saved settings are kept as retrieved.
                Options options = _optionsService.Retrieve();
                options.NumberOfProcessors = value;
                _optionsService.Save(options);
            }
        }

        public IEnumerable<int> PossibleProcessorCounts
        {
            // Range takes a start and a count, so this yields 1 through 5, not 1 through 6.
            get { return Enumerable.Range(1, 5); }
        }

        /// <summary>
        /// Each command is created on first read and cached, so every binding sees the same
        /// instance.
        /// </summary>
        public ICommand AbortCommand => _abortCommand ?? (_abortCommand = new DelegateCommand(Abort, CanAbort));
        public ICommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new DelegateCommand(Delete, CanDelete));

        public Task SelectedTask
        {
            get { return _selectedTask; }
            set { SetValue(ref _selectedTask, value, () => SelectedTask); }
        }

        public ObservableRangeCollection<Task> Tasks
        {
            get { return _tasks; }
        }

        public override string Uid
        {
            get { return "activityRunManager"; }
        }

        private void Abort()
        {
            if (_selectedTask == null)
            {
                return;
            }

            _selectedTask.Abort();
        }

        /// <summary>
        /// Abort and delete exclude each other for a selected task: abort is allowed only while it
        /// is Running, delete only when it is not.
        /// </summary>
        private bool CanAbort()
        {
            return _selectedTask != null && _selectedTask.Status == TaskStatus.Running;
        }

        private bool CanDelete()
        {
            return _selectedTask != null && _selectedTask.Status != TaskStatus.Running;
        }

        private void Delete()
        {
            if (_selectedTask == null)
            {
                return;
            }

            // The list here is not touched. It changes only in HandleTaskDeleted, when a
            // TaskDeletedMessage arrives.
            _taskExecutionService.DeleteTask(_selectedTask.Id);
        }

        private void HandleTaskAdded(TaskAddedMessage message)
        {
            _tasks.ReplaceRange(_taskExecutionService.GetTasks());

            // The newly added task becomes the selection, so Abort and Delete act on it straight
            // away.
            SelectedTask = message.Task;
        }

        private void HandleTaskDeleted(TaskDeletedMessage message)
        {
            _tasks.ReplaceRange(_taskExecutionService.GetTasks());

            // Falls back to the first task, or to null when the list is now empty, which disables
            // both commands.
            SelectedTask = _tasks.FirstOrDefault();
        }

        private void HandleTaskStatusChanged(TaskStatusChangedMessage message)
        {
            RaisePropertyChanged(() => HasTaskRunning);
            RaisePropertyChanged(() => Icon);

            if (SelectedTask != null)
            {
                if (message.TaskId == SelectedTask.Id)
                {
                    // Both commands depend on the selected task's status, so WPF is asked to
                    // re-query CanExecute only when that task changed.
                    CommandManager.InvalidateRequerySuggested();
                }
            }
        }
    }
}
