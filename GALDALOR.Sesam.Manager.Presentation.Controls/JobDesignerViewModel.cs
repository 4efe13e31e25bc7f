/*
 * Presents one job as a document tab. The job is wrapped in a single root ActivityViewModel tree,
 * and the job's Name and IsDirty are kept in step with the tab Title, which is also published as a
 * JobTitleChangedMessage. Services are resolved from ServiceContainer.Current in the constructor
 * rather than passed in. CanClose decides whether the tab may close: it blocks while processes for
 * the job still run, and it asks the user to save or discard a dirty job. OnClosed then frees the
 * caches, script state and service lifetime scope kept under the job's Uid. The open-folder and
 * rename commands act on the tree node that the Find extension locates as selected.
 */
using System;
using System.Linq;
using System.Windows.Input;

using GALDALOR.Commons.ComponentModel;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Model.JobComment;
using GALDALOR.Sesam.Manager.Model.Script;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Uid comes from the job's ViewUid, while every cleanup call in OnClosed is keyed by the job's
    /// Uid instead.
    /// </summary>
    public class JobDesignerViewModel : DocumentViewModel, IJobHost
    {
        #region Fields

        private readonly Job _job;
        private readonly IJobManager _jobManager;
        private readonly IMessageBoxService _messageBoxService;
        private readonly IScriptOutputCache _scriptOutputCache;
        private readonly IOptionsService _optionsService;
        private readonly IMessageListCache _messageListCache;
        private readonly ActivityViewModel _rootNode;
        private readonly IJobCommentCache _jobCommentCache;
        private ICommand _renameCommand;
        private string _jobViewStyleString;
        private ICommand _openFolderCommand;

        #endregion

        #region Constructors

        public JobDesignerViewModel(Job job,
            IEventAggregator eventAggregator) : base(eventAggregator)
        {
            _job = job;
            _jobManager = ServiceContainer.Current.Resolve<IJobManager>();
            _messageBoxService = ServiceContainer.Current.Resolve<IMessageBoxService>();
            _scriptOutputCache = ServiceContainer.Current.Resolve<IScriptOutputCache>();
            _optionsService = ServiceContainer.Current.Resolve<IOptionsService>();
            _jobCommentCache = ServiceContainer.Current.Resolve<IJobCommentCache>();
            _messageListCache = ServiceContainer.Current.Resolve<IMessageListCache>();
            // Title is built from Name and IsDirty, so a change to either one raises Title and
            // then publishes the new text with the job's Uid. Changes to any other property are
            // ignored.
            _job.PropertyChanged += (o, e) =>
            {
                if (e.PropertyName == "Name" || e.PropertyName == "IsDirty")
                {
                    RaisePropertyChanged(() => Title);

                    _eventAggregator.Publish(new JobTitleChangedMessage(_job.Uid, Title));
                }
            };

            // The root starts out selected, so SelectedItem and SelectedActivity return it right
            // after construction. While it stays selected, Find returns it before looking at any
            // child.
            _rootNode = new ActivityViewModel(_job) { IsSelected = true, Parent = null };
            // A JobViewStyle of Simple picks "seSimpleTreeViewStyle"; any other value picks
            // "seTreeViewStyle", which is the only value for which IsFlowChartView is true.
            _jobViewStyleString = _optionsService.Retrieve().JobViewStyle == JobViewStyle.Simple
                ? "seSimpleTreeViewStyle"
                : "seTreeViewStyle";
        }

        #endregion

        #region Overridden members

        #region Properties

        public override string Uid
        {
            get { return _job.ViewUid; }
        }

        public override string Title
        {
            // For a job named Pump with unsaved changes, this gives "Pump*"; once saved it gives
            // "Pump".
            get { return _job.IsDirty ? _job.Name + "*" : _job.Name; }
        }

        public override string FileName
        {
            get { return _job.WorkflowFile; }
        }

        #endregion Overridden members

        #endregion

        #region IJobHost Members

        public Job Job
        {
            get { return _job; }
        }

        public Activity SelectedActivity
        {
            // Returns null when no node in the tree is selected, because of the null-conditional
            // access.
            get { return RootNode.Find(x => x.IsSelected)?.Activity; }
        }

        #endregion

        #region Methods

        private void OpenFolder()
        {
            if (SelectedItem != null)
            {
                SelectedItem.OpenFolder();
            }
        }
        public override bool CanClose()
        {
            // Closing is refused while ProcessHelper counts any process for this job's Uid; the
            // user has to end those first.
            if (ProcessHelper.ProcessCount(_job.Uid) > 0)
            {
                _messageBoxService.Show("Xtract is still running, please close it before closing the job.", "Close",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
                return false;
            }
            // A clean job closes without a prompt. For a dirty job, Yes saves, No discards and
            // Cancel keeps the tab open.
            if (_job.IsDirty)
            {
                DialogResult result = _messageBoxService.Show(string.Format("Do you want to save the changes in job '{0}'?", _job.Name),
                        "Save changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, false);
                if (result == DialogResult.Yes)
                {
                    // Choosing Yes does not save a job that has validation errors or warnings; the
                    // tab stays open so they can be fixed.
                    if (_job.HasError || _job.HasWarning)
                    {
                        _messageBoxService.Show("Please fix the validation errors or warnings before saving the job.", "Save job",
                            MessageBoxButtons.OK, MessageBoxIcon.Error, false);
                        return false;
                    }
                    try
                    {
                        _jobManager.SaveJob(_job);
                    }
                    catch (Exception ex)
                    {
                        // A failed save shows the exception message and keeps the tab open, so the
                        // unsaved changes are not lost by closing.
                        _messageBoxService.Show(string.Format("Cannot save {0}.\r\n\r\nDetails:\r\n {1}", _job.Name, ex.Message), "Save Job",
                            MessageBoxButtons.OK, MessageBoxIcon.Error, false);
                        return false;
                    }
                }
                else if (result == DialogResult.No)
                {
                    try
                    {
                        // Errors while discarding are swallowed so that the close still goes ahead
                        // after the user chose No.
                        _jobManager.UnsaveJob(_job);
                    }
                    catch
                    {
                        // Ignore errors
                    }
                }
                else
                {
                    // Cancel, or any other result, keeps the tab open.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Releases everything held under the job's Uid (script output, comment cache, message
        /// list, script input, running log and the service lifetime scope) before the base close
        /// logic runs.
        /// </summary>
        public override void OnClosed()
        {
            _scriptOutputCache.CloseScriptOutput(_job.Uid);
            _jobCommentCache.RemoveCommentCache(_job.Uid);
            _messageListCache.ClearMessage(_job.Uid);
            ScriptManager.CloseScriptInput(_job.Uid);
            ScriptManager.RemoveRunningLog(_job.Uid);
            ServiceContainer.Current.ReleaseServiceLifeTimeScope(_job.Uid);
            base.OnClosed();
        }

        #endregion Methods

        #region Commands

        /// <summary>
        /// Created on first access and then reused; whether it can execute is re-evaluated through
        /// SelectedItem, which searches the tree on every query.
        /// </summary>
        public ICommand OpenFolderCommand => _openFolderCommand ?? (_openFolderCommand = new DelegateCommand(OpenFolder, () => SelectedItem != null));

        public ICommand RenameCommand
        {
            get
            {
                // Created lazily on first access. The command parameter is ignored by both the
                // execute and the can-execute delegates.
                _renameCommand = _renameCommand ?? new DelegateCommand(x => Rename(), x => CanRename());

                return _renameCommand;
            }
        }

        private void Rename()
        {
            if (SelectedItem != null)
            {
                SelectedItem.Rename();
            }
        }

        private bool CanRename()
        {
            return SelectedItem != null && SelectedItem.CanRename();
        }
        #endregion


        /// <summary>
        /// Each get builds a new one-item list around the same root, so the tree binding and Find
        /// both start from the root node.
        /// </summary>
        public System.Collections.Generic.IList<ActivityViewModel> RootNode
        {
            get
            {
                return new System.Collections.Generic.List<ActivityViewModel>() { _rootNode };
            }
        }

        public ActivityViewModel SelectedItem
        {
            // Not cached: every access searches the tree level by level, so the result follows the
            // current IsSelected flags.
            get { return RootNode.Find(x => x.IsSelected); }
        }

        public bool IsFlowChartView
        {
            get { return JobViewStyleString == "seTreeViewStyle"; }
        }

        public string JobViewStyleString
        {
            get { return _jobViewStyleString; }
            set
            {
                // IsFlowChartView is derived from this string, so its change notification is
                // raised only when SetValue reports that the value actually changed.
                if (SetValue(ref _jobViewStyleString, value, () => JobViewStyleString))
                {
                    RaisePropertyChanged(() => IsFlowChartView);
                }
            }
        }

    }

    #region Extension

     public static class ActivityViewModelExtension
    {
        /// <summary>
        /// Searches level by level. It first looks at the nodes in source, and only if none matches
        /// does it recurse into all their children flattened into one sequence. For example, with
        /// root R unselected and children A and B where B is selected: the first level misses, the
        /// second level [A, B] returns B.
        /// </summary>
        public static ActivityViewModel Find(this System.Collections.Generic.IEnumerable<ActivityViewModel> source,
                                             Func<ActivityViewModel, bool> predicate)
        {
            // A null source throws. An empty source returns null, because FirstOrDefault finds
            // nothing and the Any guard stops the recursion.
            if (source == null) throw new ArgumentNullException("source");
            ActivityViewModel result = source.FirstOrDefault(predicate);
            // The Any check ends the recursion once a level has no nodes; without it, an empty
            // level would keep recursing into another empty level.
            if (result == null && source.Any())
                result = source.SelectMany(x => x.Children).Find(predicate);
            return result;
        }
    }

    #endregion
}
