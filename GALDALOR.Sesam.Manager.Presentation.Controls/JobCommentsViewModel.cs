/*
 * Shows the current job's comment text and lets the user edit it. Submit writes Comments to the
 * job, Cancel restores it from the job, and both drop the job's cache entry. While editing, text
 * is cached under the job's Uid, so switching jobs mid-edit keeps the draft, and returning to a
 * job with a cached entry reopens editing with that draft. Comment-change messages refresh the
 * text only for the job currently shown.
 */
using System;
using System.Windows.Input;
using GALDALOR.BRIX.Explorer;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Model.JobComment;
using GALDALOR.Sesam.Manager.Model.Messages;
using GALDALOR.Sesam.Manager.Presentation.Core;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Represents the a ToolViewModel which displays
    /// the comments of a Job in a <see cref="SesamEditorViewModelBase"/>
    /// </summary>
    public sealed class JobCommentsViewModel : ToolViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IModalDialogs _modalDialogs;
        private readonly IJobCommentCache _jobCommentCache;
        
        private Job _job;
        private string _comments;
        private bool _isEditing;
        private bool _editable;

        public JobCommentsViewModel(IEventAggregator eventAggregator, IModalDialogs modalDialogs, IJobCommentCache jobCommentCache)
        {
            _eventAggregator = eventAggregator;
            _modalDialogs = modalDialogs;
            _jobCommentCache = jobCommentCache;
            Title = "Job Comments";
            // Edit runs only while editable and not editing, Submit and Cancel only during an
            // edit, and PopUp whenever editable.
            EditCommand = new DelegateCommand(Edit, () => Editable && !IsEditing);
            SubmitCommand = new DelegateCommand(Submit, () => IsEditing);
            CancelCommand = new DelegateCommand(Cancel, () => IsEditing);
            PopUpCommand = new DelegateCommand(PopUp, () => Editable);
            if (_eventAggregator != null)
            {
                _eventAggregator.Subscribe<CurrentJobChangedMessage>(HandleCurrentJobChanged);
                _eventAggregator.Subscribe<JobCommentsChangedMessage>(HandleJobCommentsChanged);
            }
        }

        public override string Uid {
            get {
                return "jobComments";
            }
        }

        public ICommand EditCommand { get; set; }

        public ICommand SubmitCommand { get; set; }

        public ICommand CancelCommand { get; set; }

        public ICommand PopUpCommand { get; set; }

        /// <summary>
        /// The current comments of this job.
        /// They can either come from the job itself (i.e. first load,
        /// after save) or from <see cref="_jobCommentCache"/> if there
        /// is any job comment cache.
        /// </summary>
        public string Comments 
        {
            get { return _comments; }
            set { SetValue(ref _comments, value, () => Comments); }
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set
            {
                // IsViewing is raised only when SetValue reports a change, which keeps the two
                // flags' notifications in step.
                if (SetValue(ref _isEditing, value, () => IsEditing))
                {
                    RaisePropertyChanged(() => IsViewing);
                }
            }
        }

        public bool IsViewing
        {
            get { return !_isEditing; }
        }

        public bool Editable
        {
            get { return _editable; }
            set { SetValue(ref _editable, value, () => Editable); }
        }

        private void Edit()
        {
            IsEditing = true;
            // The text is cached when the edit starts; later typing reaches the cache only when
            // the job is switched mid-edit.
            _jobCommentCache.UpdateCommentCache(_job.Uid, Comments);
        }

        private void Submit()
        {
            if (_job != null)
            {
                _job.Comments = Comments;
                _jobCommentCache.RemoveCommentCache(_job.Uid);
            }

            IsEditing = false;
        }

        private void Cancel()
        {
            if (_job != null)
            {
                Comments = _job.Comments;
                _jobCommentCache.RemoveCommentCache(_job.Uid);
            }

            IsEditing = false;
        }
        
        private void PopUp()
        {
            // Nothing happens if the dialog is not confirmed or the text is unchanged. Otherwise
            // the new text is submitted straight to the job, even outside edit mode.
            var viewModel = new TextEditorViewModel(Comments);
            if (!_modalDialogs.ShowDialog("Job Comments", viewModel, new TextEditorView()) || !viewModel.HasChanges())
            {
                return;
            }

            Comments = viewModel.Text;
            Submit();
        }

        #region Event handlers

        private void HandleCurrentJobChanged(CurrentJobChangedMessage message)
        {
            // The draft is saved only when leaving a different job while an edit is open.
            if (_job != null && !_job.Equals(message.NewJob) && IsEditing)
            {
                _jobCommentCache.UpdateCommentCache(_job.Uid, Comments);
            }

            if (message.NewJob == null)
            {
                _job = null;
                IsEditing = false;
                Comments = string.Empty;
                Editable = false;
                return;
            }

            // Editing and text come from the cache if it holds this job's Uid, otherwise from the
            // job; _job is set last.
            IsEditing = _jobCommentCache.HasCachedComment(message.NewJob.Uid);
            Comments = IsEditing
                ? _jobCommentCache.GetCommentCache(message.NewJob.Uid)
                : message.NewJob.Comments;
            Editable = true;
            _job = message.NewJob;
        }

        private void HandleJobCommentsChanged(JobCommentsChangedMessage obj)
        {
            // Messages for other jobs, or arriving while no job is shown, are ignored.
            if (obj == null || obj.Job == null || _job == null || obj.Job.Uid != _job.Uid) 
                return;

            Comments = obj.Job.Comments;
        }

        #endregion

    }
}
