/*
 * Wraps an Activity from the model so a WPF tree can show it. It mirrors the activity's child
 * activities as a tree of child view models, and keeps that tree in step by listening for adds and
 * removes on the composite's Activities list. It exposes display state (icon, errors, messages,
 * expand and select flags, spacing flags) and lazily built commands that run, delete, rename,
 * reset or bulk-edit the activity and its descendants. Static Move methods rearrange activities
 * for drag-and-drop. Insert methods build new activities from templates inside an undo scope.
 * Services come from ServiceContainer.Current when each instance is built.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Commons.ObservableModel.Extensions;
using GALDALOR.Commons.Util;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Model.Utilities;
using GALDALOR.Sesam.Manager.Presentation.Core;
using System.Collections.Generic;
using GALDALOR.BRIX.Explorer;
using System.Windows.Controls;
using System.Windows;
using GALDALOR.ApplicationVersionManager.Core;
using TreeView = System.Windows.Controls.TreeView;
using TreeViewItem = System.Windows.Controls.TreeViewItem;
using InputMode = GALDALOR.Sesam.Manager.Model.InputMode;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public partial class ActivityViewModel : Observable, IEditableObject
    {
        #region Fields
        /// <summary>
        /// Each command is created on first access by its property and then cached here, so one
        /// instance is reused per view model.
        /// </summary>
        private ICommand _runCommand;
        private ICommand _openFolderCommand;
        private ICommand _renameCommand;
        private ICommand _deleteCommand;
        private ICommand _showPropertiesCommand;
     
        private ICommand _resetRunningStatusCommand;
        private ICommand _inverseActiveStatusCommand;
        private ICommand _setDatabaseStatusNewCommand;
        private ICommand _setInputModeBackgroundCommand;
        private ICommand _setInputModeInteractiveCommand;
        private ICommand _setProgramVersionDefaultCommand;
        private ICommand _setProgramVersionLatestCommand;
        private ICommand _setProgramVersionToSpecificCommand;



        private ICommand _collapseAllCommand;
        private ICommand _expandAllCommand;


        private readonly Activity _activity;
        private readonly IEventAggregator _eventAggregator;
        private readonly IViewManager _viewManager;
        /// <summary>
        /// Child view models, in the same order as the composite's Activities list; kept in sync by
        /// OnActivitiesCollectionChanged.
        /// </summary>
        private readonly ObservableCollection<ActivityViewModel> _children = new ObservableCollection<ActivityViewModel>();
        private readonly IMessageBoxService _messageBoxService;
        private readonly IModalDialogs _modalDialogs;
        /// <summary>
        /// Parent node in the view-model tree; null for the root, which FindJobViewModel relies on
        /// to stop climbing.
        /// </summary>
        private ActivityViewModel _parent;
        private bool _isEditing;
        private bool _isExpanded;
        private bool _isSelected;
        /// <summary>
        /// Set on a parent when its first child is collapsed; ChangeGapBetweenActivities maintains
        /// it.
        /// </summary>
        private bool _reduceContainerGap;
        /// <summary>
        /// Set on a node when it is collapsed and the next sibling is also collapsed, or it is the
        /// last child; ChangeGapBetweenActivities maintains it.
        /// </summary>
        private bool _reduceGap;
        #endregion

        /// <summary>
        /// Outcome of the delete dialog: None means cancelled, and the other two values choose
        /// whether the workspace folder is removed as well.
        /// </summary>
        private enum DeleteDialogResult { None, DeleteActivityOnly, DeleteActivityAndFolder };
         
        #region Constructors

        /// <summary>
        /// Builds the whole subtree at once, recursively creating a view model for every descendant
        /// of a composite activity.
        /// </summary>
        public ActivityViewModel(Activity activity)
        {
            if (activity == null)
            {
                throw new ArgumentNullException("activity");
            }
           

            // Any property change on the activity may change its error state, so both
            // error-related properties are re-announced on every change.
            _activity = activity; 
            this._activity.PropertyChanged += (o, e) =>
                                                  {
                                                      RaisePropertyChanged(() => this.HasErrorOrWarning);
                                                      RaisePropertyChanged(() => this.ErrorsOrWarnings);
                                                  };

            this._activity.Messages.CollectionChanged += (sender, args) => this.RaisePropertyChanged(() => HasMessage);

            // TryResolve may give null when a service is not registered; IsSelected checks the
            // aggregator for null before publishing.
            _eventAggregator = ServiceContainer.Current.TryResolve<IEventAggregator>();
            _viewManager = ServiceContainer.Current.TryResolve<IViewManager>();
            _messageBoxService = ServiceContainer.Current.TryResolve<IMessageBoxService>();
            _modalDialogs = ServiceContainer.Current.TryResolve<IModalDialogs>();

            if (activity is CompositeActivity)
            {
                ((CompositeActivity)activity).Activities.CollectionChanged += this.OnActivitiesCollectionChanged;

                // The object initializer sets Parent only after the child's constructor has
                // finished. So the IsExpanded setter inside that constructor sees a null Parent
                // and skips the gap calculation.
                foreach (var child in ((CompositeActivity)activity).Activities)
                {
                    var childViewModel = new ActivityViewModel(child) { Parent = this };
                    _children.Add(childViewModel);
                }
            }

            // Nodes start expanded. Parent is still null at this point, so
            // ChangeGapBetweenActivities returns at once and the gap flags are set explicitly
            // below.
            IsExpanded = true;
            ReduceGap = false;
            ReduceContainerGap = false;
        }

        #endregion

        public Activity Activity
        {
            get
            {
                return _activity;
            }
        }

        public ActivityViewModel Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                SetValue(ref _parent, value, () => this.Parent);
            }
        }

        public bool ReduceGap
        {
            get
            {
                return _reduceGap;
            }
            set
            {
                SetValue(ref _reduceGap, value, () => this.ReduceGap);
            }
        }

        public bool ReduceContainerGap
        {
            get
            {
                return _reduceContainerGap;
            }
            set
            {
                SetValue(ref _reduceContainerGap, value, () => this.ReduceContainerGap);
            }
        }

        public ObservableCollection<ActivityViewModel> Children
        {
            get
            {
                return _children;
            }
        }

        public bool IsEditing
        {
            get
            {
                return _isEditing;
            }
            set
            {
                SetValue(ref _isEditing, value, () => this.IsEditing);
            }
        }

        /// <summary>
        /// True when the activity reports an error or a warning. For composites this flag can be
        /// set while their own lists are empty, which ErrorsOrWarnings handles.
        /// </summary>
        public bool HasErrorOrWarning
        {
            get
            {
                return this._activity.HasError || this._activity.HasWarning;
            }
        }

        public IEnumerable<string> ErrorsOrWarnings
        {
            get
            {
                // Errors come first, then warnings, each reduced to its Content text.
                var combinedErrorsOrWarnings = this._activity.Errors.Select(x => x.Content)
                                               .Concat(this._activity.Warnings.Select(x => x.Content));

                if (this._activity is CompositeActivity && this.HasErrorOrWarning)
                {
                    // A composite flagged with a problem but with no entries of its own yields the
                    // single generic line. For example, zero own errors and zero own warnings give
                    // exactly one string.
                    return combinedErrorsOrWarnings.DefaultIfEmpty("One or more children have validation errors or warnings.");
                }

                return combinedErrorsOrWarnings;
            }
        }

        public bool HasMessage
        {
            get
            {
                return this._activity.Messages.Any();
            }
        }

        public ObservableCollection<string> Messages
        {
            get
            {
                return this._activity.Messages;
            }
        }

        /// <summary>
        /// Always black, whatever the state of the activity.
        /// </summary>
        public Brush FontColor
        {
            get
            {
                return Brushes.Black;
            }
        }

        public ImageSource Icon
        {
            get
            {
                // The checks run in order and the first matching type wins. An activity that
                // matches none of them gets a null icon.
                ImageSource icon = null;

                if (_activity is CompositeActivity)
                {
                    icon = SesamIconProvider.GetSesamApplicationIcon(SesamApplication.CompositeActivity);
                }
                else if (_activity is GeneralActivity)
                {
                    icon = SesamIconProvider.GetSesamApplicationIcon(SesamApplication.GeneralActivity);
                }
                else if (_activity is JsImportActivity)
                { 
                    icon = SesamIconProvider.GetSesamApplicationIcon(SesamApplication.JsImport);
                } 
                else if ((_activity is SesamActivity))
                {
                    var appName = ((SesamActivity)_activity).ApplicationName;
                    // The application name must match a SesamApplication member name exactly.
                    // Enum.Parse throws an ArgumentException otherwise.
                    icon = SesamIconProvider.GetSesamApplicationIcon((SesamApplication)Enum.Parse(typeof(SesamApplication), appName));
                }

                return icon;
            }
        }

        public bool IsContainer
        {
            get
            {
                return _activity is CompositeActivity;
            }
        }

        public bool IsJob
        {
            get
            {
                return _activity is Job;
            }
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                // The gap flags of this node and its neighbours are recalculated on every set,
                // even when the value is unchanged.
                SetValue(ref _isExpanded, value, () => this.IsExpanded);
                this.ChangeGapBetweenActivities(value);
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                SetValue(ref _isSelected, value, () => this.IsSelected);
                // Publishes each time the value is set to true, whether or not it changed.
                // Deselection publishes nothing.
                if (value && _eventAggregator != null)
                {
                    _eventAggregator.Publish<SelectedActivityChangedMessage>(new SelectedActivityChangedMessage(this.Activity));
                }
            }
        }


        #region Commands

        public ICommand RunCommand => _runCommand ?? (_runCommand = new DelegateCommand(Run, CanRun));
        /// <summary>
        /// Enabled only while the workspace directory exists on disk; OpenFolder checks again
        /// before starting the process.
        /// </summary>
        public ICommand OpenFolderCommand => _openFolderCommand ?? (_openFolderCommand = new DelegateCommand(OpenFolder, () => Directory.Exists(Activity.Workspace)));
        public ICommand RenameCommand => _renameCommand ?? (_renameCommand = new DelegateCommand(Rename, CanRename));
        public ICommand DeleteCommand => _deleteCommand ?? (_deleteCommand = new DelegateCommand(Delete, CanDelete));
        public ICommand ShowPropertiesCommand => _showPropertiesCommand ?? (_showPropertiesCommand = new DelegateCommand(ShowProperties));
        public ICommand ResetRunningStatusCommand => _resetRunningStatusCommand ?? (_resetRunningStatusCommand = new DelegateCommand(ResetStatus, CanResetStatus));
        public ICommand InverseActiveStatusCommand => _inverseActiveStatusCommand ?? (_inverseActiveStatusCommand = new DelegateCommand(InvertActiveStatus, CanInvertActiveStatus));
        public ICommand SetDatabaseStatusNewCommand => _setDatabaseStatusNewCommand ?? (_setDatabaseStatusNewCommand = new DelegateCommand(SetDatabaseStatusNew, CanSetDatabaseStatusNew));
        /// <summary>
        /// Switching to background is enabled only when some descendant Sesam activity is currently
        /// interactive. The interactive command below is the mirror case.
        /// </summary>
        public ICommand SetInputModeBackgroundCommand => _setInputModeBackgroundCommand ?? (_setInputModeBackgroundCommand = new DelegateCommand(SetInputModeBackground, () => SubActivitiesHasInputMode(_activity, InputMode.Interactive)));
        public ICommand SetInputModeInteractiveCommand => _setInputModeInteractiveCommand ?? (_setInputModeInteractiveCommand = new DelegateCommand(SetInputModeInteractive, () => SubActivitiesHasInputMode(_activity, InputMode.Background)));
        public ICommand SetProgramVersionDefaultCommand => _setProgramVersionDefaultCommand ?? (_setProgramVersionDefaultCommand = new DelegateCommand(SetProgramVersionDefault, CanSetProgramVersionDefault));
        public ICommand SetProgramVersionLatestCommand => _setProgramVersionLatestCommand ?? (_setProgramVersionLatestCommand = new DelegateCommand(SetProgramVersionLatest, CanSetProgramVersionLatest));
        public ICommand SetProgramVersionToSpecificCommand => _setProgramVersionToSpecificCommand ?? (_setProgramVersionToSpecificCommand = new DelegateCommand(SetProgramVersionToSpecific, CanSetProgramVersionToSpecific));
        public ICommand CollapseAllCommand => _collapseAllCommand ?? (_collapseAllCommand = new DelegateCommand(CollapseAll));
        public ICommand ExpandAllCommand => _expandAllCommand ?? (_expandAllCommand = new DelegateCommand(ExpandAll));

        #endregion

        /// <summary>
        /// Only switches IsEditing on. It does not call BeginEdit, so the model is not told that an
        /// edit started.
        /// </summary>
        public void Rename()
        {
            IsEditing = true;
        }

        public bool CanRename()
        {
            // Renaming is allowed only when the activity's workspace is enabled.
            return this.Activity.IsWorkspaceEnabled;
        }

        /// <summary>
        /// CanDelete excludes jobs, so this assumes the activity sits under a composite parent and
        /// that FindJob finds an enclosing job.
        /// </summary>
        public void Delete()
        {
            Job job = this.Activity.FindJob();

            // Collects the names of other activities in the job whose workspace is the same path
            // (ignoring case). The dialog receives them because deleting the folder would also
            // remove their workspace.
            string[] siblingActivityNames = job.GetAllActivityProperties(x => x).Where(
                x =>
                x.Name != Activity.Name &&
                x.Workspace.Equals(Activity.Workspace, StringComparison.OrdinalIgnoreCase)).Select(x => x.Name).ToArray();
            // Case-insensitive prefix test: a workspace that does not start with the job's
            // workspace path counts as lying outside it.
            bool parentActivityOutOfWorkspace = !Activity.Workspace.StartsWith(job.Workspace, StringComparison.OrdinalIgnoreCase);

            var parentActivity = (CompositeActivity)this.Parent.Activity;

            var result = ShowDeleteActivityDialog("Delete Activity", Activity.Name, parentActivityOutOfWorkspace, siblingActivityNames);
            switch (result)
            {
                case DeleteDialogResult.DeleteActivityOnly:
                    parentActivity.Remove(Activity);
                    break;

                // The activity is removed from its parent first and then its workspace directory
                // is deleted from disk.
                case DeleteDialogResult.DeleteActivityAndFolder:
                    parentActivity.Remove(Activity);
                    IOHelper.DeleteDir(Activity.Workspace);
                    break;
            }
        }

        /// <summary>
        /// A cancelled or closed dialog gives None. Otherwise the dialog's DeleteFolder choice
        /// picks between the two delete results.
        /// </summary>
        private DeleteDialogResult ShowDeleteActivityDialog(string title, string activityName, bool isWorkspaceOutside, string[] sharedActivityNames)
        {
            var viewModel = new DeleteActivityViewModel(title, activityName, isWorkspaceOutside, sharedActivityNames);
            if (!_modalDialogs.ShowDialog(title, viewModel, new DeleteActivityView()))
            {
                return DeleteDialogResult.None;
            }

            return viewModel.DeleteFolder ? DeleteDialogResult.DeleteActivityAndFolder : DeleteDialogResult.DeleteActivityOnly;
        }

        public bool CanDelete()
        {
            // Not allow to delete job in explorer view
            if (this.Activity is Job)
            {
                return false;
            }

            // Non-job activities can be deleted under the same condition that allows them to run.
            return Activity.CanRun();
        }

        #region Expand or collapse all activities in treeview


        public void ExpandAll()
        {
            // Climbs to the root first, so the command affects the whole tree whichever node
            // invoked it.
            var jobViewModel = this.FindJobViewModel(); //Find job
            ApplyActionOn(jobViewModel, x => x.IsExpanded = true);
        }

        public void CollapseAll()
        {
            var jobViewModel = this.FindJobViewModel(); //Find job
            // Only leaf nodes are collapsed. Containers stay expanded so their children stay
            // visible.
            ApplyActionOn(jobViewModel, x =>
            {
                if (!x.IsContainer)
                {
                    x.IsExpanded = false;
                }
            });
        }

        /// <summary>
        /// Pre-order recursion: the action runs on a node before any of its children, down to every
        /// descendant.
        /// </summary>
        public void ApplyActionOn(ActivityViewModel activityViewModel, Action<ActivityViewModel> action)
        {
            action.Invoke(activityViewModel);
            foreach (var child in activityViewModel.Children)
            {
                this.ApplyActionOn(child, action);
            }
        }

        #endregion


        public void OpenFolder()
        {
            if (Directory.Exists(this.Activity.Workspace))
            {
                // Process.Start on a directory path lets the shell open it, normally in a file
                // browser window.
                Process.Start(this.Activity.Workspace);
            }
        }

     
        #region SetRunningStatus


        /// <summary>
        /// True when any Sesam activity under a composite uses input mode, has input mode enabled
        /// and is set to the given mode.
        /// </summary>
        static bool SubActivitiesHasInputMode(Activity activity, InputMode mode)
        {
            return CanApplyActionOn(activity,
                                    sesamActivity =>
                                    sesamActivity.HasInputMode() && sesamActivity.IsInputModeEnabled &&
                                    sesamActivity.InputMode == mode);
        }

        /// <summary>
        /// A leaf node always gives false. For a composite, the condition is tested on each
        /// activity that GetAllActivityProperties yields, and any single match gives true;
        /// non-Sesam activities count as false.
        /// </summary>
        static bool CanApplyActionOn(Activity node, Func<SesamActivity, bool> checkCondition)
        {
            if (!(node is CompositeActivity))
            {
                return false;
            }

            var results = node.GetAllActivityProperties(activity =>
                                                        {
                                                            var sesamActivity = activity as SesamActivity;
                                                            return sesamActivity != null && checkCondition(sesamActivity);
                                                        });
            return results.Any(x => x);
        }

        private void Run()
        {
            RunActivityHelper.Run(Activity);
        }

        private bool CanRun()
        {
            return Activity.CanRun();
        }

        private void ShowProperties()
        {
            // Shows the shared properties view by its registered name; the selection message
            // published by IsSelected determines which activity it displays.
            _viewManager.ActivateView("activityProperties");
        }

        private void ResetStatus()
        {
            // Resets this activity with the true argument, then ResetRunningStatus resets this
            // node and each composite ancestor with false. The output-file question comes only
            // after the status is already reset.
            _activity.ResetStatus(true);
            ResetRunningStatus();

            if (_messageBoxService.Show(string.Format(@"Do you want to delete all the output files of {0} at the same time?", _activity.Name), 
                "Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, false) == DialogResult.Yes)
            {
                _activity.RemoveOutputFiles();
            }
        }

        private bool CanResetStatus()
        {
            var results = _activity.GetAllActivityProperties(x => x);
            // Enabled when any yielded activity has finished, with or without warnings.
            return results.Any(x => x.Status == RunningStatus.Finished || x.Status == RunningStatus.Warning);
        }

        private bool CanSetDatabaseStatusNew()
        {
            // Uses ActivityHelper, not the local static CanApplyActionOn, to test for a Sesam
            // activity with input mode whose database is not already new.
            return ActivityHelper.CanApplyActionOn(
                this._activity,
                sesamActivity =>
                sesamActivity.HasInputMode() && !sesamActivity.IsDatabaseNew);
        }

        private void SetDatabaseStatusNew()
        {
            // Repeats the test of the can-execute check, so activities already new or without
            // input mode are left alone.
            ActivityHelper.ApplyActionOn<SesamActivity>(
                this._activity,
                sesamActivity =>
                    {
                        if (sesamActivity.HasInputMode() && !sesamActivity.IsDatabaseNew)
                        {
                            sesamActivity.DatabaseStatus = DatabaseStatus.New;
                        }
                    });
        }
        private void SetInputModeBackground()
        {
            SetInputMode(InputMode.Background);
        }
        private void SetInputModeInteractive()
        {
            SetInputMode(InputMode.Interactive);
        }

        /// <summary>
        /// Only activities whose mode differs, that support input mode and have it enabled are
        /// changed, so setting a property to its current value is avoided.
        /// </summary>
        private void SetInputMode(InputMode inputMode)
        {
            ActivityHelper.ApplyActionOn<SesamActivity>(
                this._activity,
                sesamActivity =>
                    {
                        if (sesamActivity.InputMode != inputMode && sesamActivity.HasInputMode() && sesamActivity.IsInputModeEnabled)
                        {
                            sesamActivity.InputMode = inputMode;
                        }
                    });
        }

        private bool CanSetProgramVersionDefault()
        {
            // Enabled when any Sesam activity under this one has a version type other than
            // Default.
            return ActivityHelper.CanApplyActionOn(
                this._activity,
                sesamActivity => sesamActivity.ProgramVersion.Type != VersionType.Default);
        }

        private void SetProgramVersionDefault()
        {
            ActivityHelper.ApplyActionOn<SesamActivity>(
                this._activity,
                sesamActivity =>
                    {
                        if (sesamActivity.ProgramVersion.Type != VersionType.Default)
                        {
                            // Replaces the whole Version object rather than changing its type in
                            // place.
                            sesamActivity.ProgramVersion = new Model.Version(VersionType.Default);
                        }
                    });
        }

        private bool CanSetProgramVersionLatest()
        {
            return ActivityHelper.CanApplyActionOn(
                this._activity,
                sesamActivity => sesamActivity.ProgramVersion.Type != VersionType.Latest);
        }

        private void SetProgramVersionLatest()
        {
            ActivityHelper.ApplyActionOn<SesamActivity>(
                this._activity,
                sesamActivity =>
                    {
                        if (sesamActivity.ProgramVersion.Type != VersionType.Latest)
                        {
                            sesamActivity.ProgramVersion = new Model.Version(VersionType.Latest);
                        }
                    });
        }

        /// <summary>
        /// Always enabled; activities already Specific are simply left unchanged by the action.
        /// </summary>
        private bool CanSetProgramVersionToSpecific()
        {
            return true;
        }


        /// <summary>
        /// 1. When it's latest, translate to specific version number which is currently latest. 
        /// 2. When it's default, translate to specific version number which is current default version.
        /// </summary>
        private void SetProgramVersionToSpecific()
        {
            // Resolve, unlike the TryResolve calls in the constructor, expects the service to be
            // registered.
            var manager = ServiceContainer.Current.Resolve<ISesamApplicationService>();
            ActivityHelper.ApplyActionOn<SesamActivity>(  
                this._activity,
                sesamActivity =>
                    {
                        if (sesamActivity.ProgramVersion.Type == VersionType.Latest)
                        {
                            // Freezes the version that is latest right now as a fixed number and
                            // platform, so later releases no longer change what this activity
                            // uses.
                            var currentLatest = manager.GetLatestApplication(sesamActivity.ApplicationName);
                            sesamActivity.ProgramVersion = new Model.Version(VersionType.Specific,currentLatest.VersionNumber,currentLatest.Platform);
                        }
                        else if (sesamActivity.ProgramVersion.Type == VersionType.Default)
                        {
                            var currentDefault = manager.GetDefaultApplication(sesamActivity.ApplicationName);
                            sesamActivity.ProgramVersion = new Model.Version(VersionType.Specific, currentDefault.VersionNumber, currentDefault.Platform);
                        }
                    });
        }

        #endregion

        private void InvertActiveStatus()
        {
            // Toggles the flag. The can-execute check blocks this while the activity is running or
            // on hold.
            this._activity.IsActive = !this._activity.IsActive;
        }

        private bool CanInvertActiveStatus()
        {
            return !this.Activity.IsRunningOrHold();
        }

        /// <summary>
        /// Follows Parent links up to the node with no parent, which is the root of this view-model
        /// tree.
        /// </summary>
        private ActivityViewModel FindJobViewModel()
        {
            //Find top Job
            ActivityViewModel jobViewModel = this;
            while (jobViewModel.Parent != null)
            {
                jobViewModel = jobViewModel.Parent;
            }
            return jobViewModel;
        }

        #region Common Functions

        /// <summary>
        /// The IEditableObject calls forward to the model and keep IsEditing in step. The
        /// constructor rejects a null activity, so the null checks always pass.
        /// </summary>
        public void BeginEdit()
        {
            if (this.Activity != null)
            {
                this.Activity.BeginEdit();
                this.IsEditing = true;
            }
        }

        public void EndEdit()
        {
            if (this.Activity != null)
            {
                this.Activity.EndEdit();
                this.IsEditing = false;
            }
        }

        public void CancelEdit()
        {
            if (this.Activity != null)
            {
                this.Activity.CancelEdit();
                this.IsEditing = false;
            }
        }
        /// <summary>
        /// Moves source to sit just after destination, possibly under a different parent. The
        /// guards reject a missing parent, a drop onto itself, and a drop onto or under the
        /// source's own children level.
        /// </summary>
        public static void MoveAfter(ActivityViewModel source, ActivityViewModel destination)
        {
            if (source == null || destination == null)
            {
                return;
            }

            var destinationActivity = destination.Activity;
            var destinationParentActvity = destinationActivity.GetRelationalParent<CompositeActivity>();

            var sourceActivity = source.Activity;
            var sourceParentActvity = sourceActivity.GetRelationalParent<CompositeActivity>();

            if (sourceActivity == null || destinationActivity == null || sourceParentActvity == null || destinationParentActvity == null ||
                    destinationActivity == sourceActivity || sourceParentActvity == sourceActivity
                    || destinationParentActvity == sourceActivity ||
                    source.Parent == null || source.Parent.Children == null)
            {
                return;
            }


            // Same parent and source already at destination index + 1 means it already follows the
            // destination, so nothing moves.
            if (sourceParentActvity == destinationParentActvity &&
                  sourceParentActvity.IndexOf(sourceActivity) == destinationParentActvity.IndexOf(destinationActivity) + 1)
            {
                return; //can not move, already at same position
            }



            var startIndex = destinationParentActvity.IndexOf(destinationActivity);
            var endIndex = sourceParentActvity.IndexOf(sourceActivity);

            if (destinationParentActvity == sourceParentActvity)
            {
                if (startIndex == endIndex || startIndex + 1 == endIndex)
                {
                    return; //can not move, already at same position
                }
            }
            // Same parent: one is added only when the source lies after the destination. For
            // example, destination 2 and source 5 give MoveTo(3), while destination 2 and source 0
            // give MoveTo(2).
            if (destinationParentActvity == sourceParentActvity)
            {
                startIndex += (endIndex > startIndex ? 1 : 0);
            }
            else
            {
                // Different parents: the source is inserted right after the destination, at
                // destination index + 1.
                startIndex = startIndex + 1;
            }

            sourceActivity.MoveTo(startIndex, destinationParentActvity);

        }

        /// <summary>
        /// Mirror of MoveAfter: places source just before destination, with the same guard
        /// conditions.
        /// </summary>
        public static void MoveBefore(ActivityViewModel source, ActivityViewModel destination)
        {
            if (source == null || destination == null)
            {
                return;
            }

            var destinationActivity = destination.Activity;

            var sourceActivity = source.Activity;
            if (sourceActivity == null || destinationActivity == null)
            {
                return;
            }

            var destinationParentActvity = destinationActivity.GetRelationalParent<CompositeActivity>();
            var sourceParentActvity = sourceActivity.GetRelationalParent<CompositeActivity>();

            if (sourceParentActvity == null || destinationParentActvity == null || destinationActivity == sourceActivity
                || sourceParentActvity == sourceActivity || destinationParentActvity == sourceActivity ||
                source.Parent == null || source.Parent.Children == null)
            {
                return;
            }



            var startIndex = destinationParentActvity.IndexOf(destinationActivity);
            var endIndex = sourceParentActvity.IndexOf(sourceActivity);

            if (destinationParentActvity == sourceParentActvity)
            {
                // Same parent and destination index equal to source index + 1 means the source
                // already sits right before it.
                if (startIndex == endIndex || startIndex == endIndex + 1)
                {
                    return; //can not move, already at same position
                }
            }

            if (destinationParentActvity == sourceParentActvity)
            {
                // Same parent: one is subtracted only when the source lies before the destination.
                // For example, destination 4 and source 1 give MoveTo(3), while destination 1 and
                // source 4 give MoveTo(1). Across parents the destination index is used as is.
                startIndex -= (endIndex < startIndex ? 1 : 0);
            }

            sourceActivity.MoveTo(startIndex, destinationParentActvity);

        }


        /// <summary>
        /// Moves source to become the first child of destination, which must be a composite.
        /// </summary>
        public static void MoveIntoFirst(ActivityViewModel source, ActivityViewModel destination)
        {
            if (source == null || destination == null)
            {
                return;
            }

            var destinationActivity = destination.Activity;
            if (!(destinationActivity is CompositeActivity))
            {
                return;
            }

            var sourceActivity = source.Activity;
            var sourceParentActvity = sourceActivity.GetRelationalParent<CompositeActivity>();

            if (sourceActivity == null || destinationActivity == null || sourceParentActvity == null ||
                destinationActivity == sourceActivity ||
                 sourceParentActvity == sourceActivity ||
                 source.Parent == null || source.Parent.Children == null)
            {
                return;
            }

            // Already the first child of the destination, judged by the view-model list; the model
            // index is checked again just below.
            if (sourceParentActvity == destination.Activity && source.Parent.Children.IndexOf(source) == 0)
            {
                return; //can not move, already at same position
            }

            var newParent = destinationActivity as CompositeActivity;
             var oldIndex = sourceParentActvity.IndexOf(sourceActivity);
            if (newParent == sourceParentActvity && oldIndex == 0)
            {
                return;
            }


            // Index 0 inserts at the front of the destination's Activities.
            sourceActivity.MoveTo(0, destinationActivity as CompositeActivity);
        }
           

        /// <summary>
        /// Moves source to become the last child of destination, which must be a composite.
        /// </summary>
        public static void MoveIntoLast(ActivityViewModel source, ActivityViewModel destination)
        {
            if (source == null || destination == null)
            {
                return;
            }

            var destinationActivity = destination.Activity;
            var sourceActivity = source.Activity;
            if (destinationActivity == null || sourceActivity == null)
            {
                return;
            }

            if (!(destinationActivity is CompositeActivity))
            {
                return;
            }

            var sourceParentActvity = sourceActivity.GetRelationalParent<CompositeActivity>();
            if (sourceParentActvity == null || destinationActivity == sourceActivity ||
                sourceParentActvity == sourceActivity ||
                source.Parent == null || source.Parent.Children == null)
            {
                return;
            }
            var destinationComp = destinationActivity as CompositeActivity;
            // Count is taken before the move. For example, with 4 children and the source already
            // at index 3, nothing moves.
            var count = destinationComp.Activities.Count;

            if (sourceParentActvity == destinationActivity
                && sourceParentActvity.IndexOf(sourceActivity) == count - 1)
            {
                return; //can not move, already at same position
            }


            // When the source already lives in the destination, the count includes it and so is
            // reduced by one. With 4 children and the source at index 1, this gives MoveTo(3).
            if (sourceParentActvity == destinationActivity)
            {
                count--;
            }

            sourceActivity.MoveTo(count, destinationComp);
        }

        /// <summary>
        /// Creates an activity from a template right after this one in its parent. The whole
        /// creation forms one undo step, and the status of this node and its ancestors is reset
        /// afterwards.
        /// </summary>
        public void InsertAfter(object data)
        {
            var parentActivity = this._activity.GetRelationalParent<CompositeActivity>();

            using (var undo = this._activity.BeginUndoScope(null, "Add activity"))
            {
                CreateActivity(data, ((a) => parentActivity.InsertAfter(a, this._activity)));
                // CreateActivity catches its own exceptions, so Complete is reached even when
                // creation failed and nothing was added.
                undo.Complete();
            }

            ResetRunningStatus();
        }

        /// <summary>
        /// Same as InsertAfter, but the new activity goes directly before this one.
        /// </summary>
        public void InsertBefore(object data)
        {
            var parentActivity = this._activity.GetRelationalParent<CompositeActivity>();

            using (var undo = this._activity.BeginUndoScope(null, "Add activity"))
            {
                CreateActivity(data, ((a) => parentActivity.InsertBefore(a, this._activity)));
                undo.Complete();
            }

            ResetRunningStatus();
        }

        /// <summary>
        /// Adds a new activity at the end of this composite; on a leaf it does nothing.
        /// </summary>
        public void InsertIntoLast(object data)
        {
            var compositeActivity = this._activity as CompositeActivity;
            if (compositeActivity == null)
            {
                return;
            }

            using (var undo = this._activity.BeginUndoScope(null, "Add activity"))
            {
                CreateActivity(data, ((a) => compositeActivity.AddChild(a, true)));
                undo.Complete();
            }

            ResetRunningStatus();
        }

        public void InsertIntoFirst(object data)
        {
            var compositeActivity = this._activity as CompositeActivity;
            if (compositeActivity == null)
            {
                return;
            }

            using (var undo = this._activity.BeginUndoScope(null, "Add activity"))
            {
                CreateActivity(data, ((a) =>
                {
                    // An empty composite has no first child to insert before, so the activity is
                    // added instead.
                    if (compositeActivity.Activities.Count == 0)
                    {
                        compositeActivity.AddChild(a, true);
                    }
                    else
                    {
                        compositeActivity.InsertBefore(a, compositeActivity.Activities[0]);
                    }
                }));
                undo.Complete();
            }

            ResetRunningStatus();
        }

        #region Private Methods
        /// <summary>
        /// Keeps the spacing flags consistent when this node expands or collapses. It needs a
        /// parent, because the flags depend on the node's position among its siblings.
        /// </summary>
        private void ChangeGapBetweenActivities(bool isExpanded)
        {
            if (this.Parent == null)
            {
                return;
            }

            var index = this.Parent.Children.IndexOf(this);
            if (isExpanded)
            {
                // Expanding the first child clears the parent's reduced container gap; expanding
                // any later child clears the reduced gap of the sibling before it.
                if (index == 0)
                {
                    this.Parent.ReduceContainerGap = false;
                }
                else if (index >= 1)
                {
                    this.Parent.Children[index - 1].ReduceGap = false;
                }

                this.ReduceGap = false;
            }
            else
            {
                if (index == 0)
                {
                    // Collapsing the first child reduces the parent's container gap.
                    this.Parent.ReduceContainerGap = true;
                }
                else if (index >= 1)
                {
                    var previous = this.Parent.Children[index - 1];
                    // The previous sibling's gap shrinks only if that sibling is also collapsed.
                    // For example, collapsing index 2 while index 1 is collapsed sets ReduceGap on
                    // index 1.
                    if (!previous.IsExpanded)
                    {
                        previous.ReduceGap = true;
                    }
                }

                // This node's own gap shrinks when the next sibling is collapsed, or always when
                // this node is the last child.
                if (index < this.Parent.Children.Count - 1)
                {
                    var next = this.Parent.Children[index + 1];
                    if (!next.IsExpanded)
                    {
                        this.ReduceGap = true;
                    }
                }
                else if (index == this.Parent.Children.Count - 1)
                {
                    this.ReduceGap = true;
                }
            }
        }

        private void OnActivitiesCollectionChanged(Object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only changes raised by a RelationalList are handled, and only Add and Remove; moves
            // and replacements leave the view-model list as it is.
            if (sender is RelationalList<Activity>)
            {
                switch (e.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        // Only the first new item is handled, inserted at NewStartingIndex so the
                        // view-model order matches the model order.
                        if (e.NewItems == null || e.NewItems.Count == 0 || !(e.NewItems[0] is Activity))
                        {
                            return;
                        }

                        var addedActivity = e.NewItems[0] as Activity;
                        var addIndex = e.NewStartingIndex;

                        var childViewModel = new ActivityViewModel(addedActivity);
                        Children.Insert(addIndex, childViewModel);
                        // Parent is set only after the insert. The new node is then selected,
                        // which publishes a selection message, and its gaps are calculated now
                        // that it has a parent.
                        childViewModel.Parent = this;
                        childViewModel.IsSelected = true;
                        childViewModel.ChangeGapBetweenActivities(childViewModel.IsExpanded);
                        break;

                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        if (e.OldItems == null || e.OldItems.Count == 0 || !(e.OldItems[0] is Activity))
                        {
                            return;
                        }

                        var removeAtIndex = e.OldStartingIndex;
                        // Removes the view model at the old index, relying on the two lists having
                        // the same order.
                        Children.Remove(Children[removeAtIndex]);
                        break;
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// The user-defined template is tested first so that it gets its script handling. Data of
        /// any other type adds nothing. Any exception is shown in an error message box instead of
        /// being passed to the caller.
        /// </summary>
        private void CreateActivity(object data, Action<Activity> addAction)
        {
            try
            {
                var template2 = data as UserDefinedActivityTemplate;
                if (template2 != null)
                {
                    CreateActivityWithUserDefinedTemplate(template2, addAction);
                }
                else
                {
                    var template1 = data as ActivityTemplate;
                    if (template1 != null)
                    {
                        CreateActivityWithTemplate(template1, addAction);
                    }
                }
            }
            catch (Exception ex)
            {
                this._messageBoxService.Show(
                    "Error occurs when creating activity.\r\n\r\nDetails:\r\n" + ex.Message,
                    "Create Activity",
                    MessageBoxButtons.OK, MessageBoxIcon.Error, false);
            }
        }

        private void CreateActivityWithTemplate(ActivityTemplate template, Action<Activity> addToParentAction)
        {
            var factory = _activity.GetService<IObjectFactory>();
            // Builds a type name by swapping the class name in GeniEActivity's assembly-qualified
            // name for the template's BaseType. The new type must therefore live in the same
            // namespace and assembly.
            string fullTypeName = typeof(GeniEActivity).AssemblyQualifiedName;
            string instanceName = GetNewActivityName(template.NewInstanceName);

            // Type.GetType returns null for an unknown name, and then nothing is created.
            Type type = Type.GetType(fullTypeName.Replace("GeniEActivity", template.BaseType));
            if (type != null)
            {
                var newActivity = factory.CreateObject(type, instanceName) as Activity;
                if (newActivity != null)
                {
                    // The activity is added to its parent before its workspace is enabled.
                    addToParentAction(newActivity);
                    newActivity.IsWorkspaceEnabled = true;
                }
            }
        }

        private void CreateActivityWithUserDefinedTemplate(UserDefinedActivityTemplate template, Action<Activity> addToParentAction)
        {
            var factory = _activity.GetService<IObjectFactory>();
            string fullTypeName = typeof(GeniEActivity).AssemblyQualifiedName;
            string instanceName = GetNewActivityName(template.NewInstanceName);

            // An unknown BaseType leaves nothing created.
            Type type = Type.GetType(fullTypeName.Replace("GeniEActivity", template.BaseType));
            if (type == null)
            {
                return;
            }
            var newActivity = factory.CreateObject(type, instanceName) as Activity;
            if (newActivity != null)
            {
                addToParentAction(newActivity);
                newActivity.IsWorkspaceEnabled = true;

                var scriptingService = _activity.GetService<GALDALOR.Commons.ObservableModel.Scripting.IScriptingService>();
                // Every %Name% in the creation script is replaced by the new activity's generated
                // name. The script runs only when scripting is available and the script is not
                // blank.
                string creationScript = template.CreationScript.Replace("%Name%", newActivity.Name);
                if (scriptingService != null && !string.IsNullOrWhiteSpace(creationScript))
                {
                    scriptingService.Execute(creationScript);
                }

                if (!string.IsNullOrWhiteSpace(template.PreExecuteScript))
                {
                    // Writes the pre-execute script as <Name>_pre.js into the new workspace and
                    // stores that file path on the activity. This cast requires the created type
                    // to be a LeafActivity.
                    string preJsFileName = Path.Combine(newActivity.Workspace, newActivity.Name + "_pre.js");
                    File.WriteAllText(preJsFileName, template.PreExecuteScript);
                    ((LeafActivity)newActivity).PreExecuteScript = preJsFileName;
                }

                if (!string.IsNullOrWhiteSpace(template.PostExecuteScript))
                {
                    // Same as the pre-execute script, written to <Name>_post.js.
                    string postJsFileName = Path.Combine(newActivity.Workspace, newActivity.Name + "_post.js");
                    File.WriteAllText(postJsFileName, template.PostExecuteScript);
                    ((LeafActivity)newActivity).PostExecuteScript = postJsFileName;
                }
            }
        }

        /// <summary>
        /// Appends the smallest number from 1 upward that is not already a script variable. For
        /// example, prefix Step with Step1 and Step2 taken gives Step3. The result always carries a
        /// number, even when the bare prefix is free.
        /// </summary>
        private string GetNewActivityName(string newInstanceName)
        {
            var scriptService = _activity.GetService<GALDALOR.Commons.ObservableModel.Scripting.IScriptingService>();
            int index = 1;
            while (scriptService.HasVariable(newInstanceName + index))
            {
                index++;
            }

            return newInstanceName + index;
        }

        /// <summary>
        /// Resets this node when it is a composite, then walks up and resets every composite
        /// ancestor up to the root, all with the false argument.
        /// </summary>
        private void ResetRunningStatus()
        {

            if ((_activity ) is CompositeActivity)
            {
                _activity.ResetStatus(false);
            }

            var parentActivity = _activity.GetRelationalParent<CompositeActivity>();
            while (parentActivity != null)
            {
                parentActivity.ResetStatus(false);
                parentActivity = parentActivity.GetRelationalParent<CompositeActivity>();
            }
        }

        #endregion Private Methods
        #endregion Common functions
    }
}
