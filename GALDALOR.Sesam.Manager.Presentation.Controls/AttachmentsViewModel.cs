/*
 * Tool pane model that lists the attachments of the current activity and lets the user add, delete
 * and copy them into a workspace. The current activity lives in the job manager; messages about a
 * new current activity or a changed attachments collection, and every add or delete made here, end
 * in SyncAttachments, which rebuilds the whole list from the activity model. Each listed item
 * keeps its owning activity, so its own Delete and CopyToLocal act on the right collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Presentation.Core;
using System.Windows.Media;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public sealed class AttachmentsViewModel : ToolViewModel
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IMessageBoxService _messageBoxService;
        private readonly IOpenFileDialogService _openFileDialogService;
        private readonly IOptionsService _optionsService;
        private readonly IJobManager _jobManager;
        private System.Windows.Input.ICommand _addAttachmentCommand;
        private System.Windows.Input.ICommand _deleteAttachmentCommand;
        private System.Windows.Input.ICommand _copyToLocalAttachmentCommand;
        private AttachmentViewModel _currentAttachment;
        private readonly ObservableRangeCollection<AttachmentViewModel> _attachments = new ObservableRangeCollection<AttachmentViewModel>();

        public AttachmentsViewModel(IEventAggregator eventAggregator, IOpenFileDialogService openFileDialogService, IOptionsService optionsService, IMessageBoxService messageBoxService, IJobManager jobManager)
        {
            Title = "Attachments";
            _eventAggregator = eventAggregator;
            _openFileDialogService = openFileDialogService;
            _optionsService = optionsService;
            _messageBoxService = messageBoxService;
            _jobManager = jobManager;
            // Without an aggregator no messages arrive, and the list refreshes only through calls
            // made on this object.
            if (_eventAggregator != null)
            {
                _eventAggregator.Subscribe<CurrentActivityChangedMessage>(HandleCurrentActivityChanged);
                _eventAggregator.Subscribe<AttachmentsCollectionChangedMessage>(HandleAttachmentsCollectionChanged);
            }
        }

        public override string Uid
        {
            get
            {
                return "attachments";
            }
        }

        public ObservableRangeCollection<AttachmentViewModel> Attachments
        {
            get
            {
                return _attachments;
            }
        }

        public AttachmentViewModel CurrentAttachment
        {
            get
            {
                return _currentAttachment;
            }
            set
            {
                SetValue(ref _currentAttachment, value, () => CurrentAttachment);
            }
        }

        /// <summary>
        /// Commands are created on first read and cached; they require a current activity, a
        /// selected attachment, or a selected attachment that is not yet local.
        /// </summary>
        public System.Windows.Input.ICommand AddAttachmentCommand => _addAttachmentCommand ?? (_addAttachmentCommand = new DelegateCommand(AddAttachment, () => CurrentActivity != null));
        public System.Windows.Input.ICommand DeleteAttachmentCommand => _deleteAttachmentCommand ?? (_deleteAttachmentCommand = new DelegateCommand(DeleteAttachment, HasSelectedAttachment));
        public System.Windows.Input.ICommand CopyToLocalAttachmentCommand => _copyToLocalAttachmentCommand ?? (_copyToLocalAttachmentCommand = new DelegateCommand(CopyToLocalAttachment, () => CurrentAttachment != null && !CurrentAttachment.IsLocal));

        public bool HasSelectedAttachment()
        {
            return CurrentAttachment != null;
        }

        /// <summary>
        /// Reads and writes go straight to the job manager, so setting this changes the current
        /// activity for every user of that manager.
        /// </summary>
        public Activity CurrentActivity
        {
            get
            {
                return _jobManager.CurrentActivity;
            }
            set
            {
                _jobManager.CurrentActivity = value;
            }
        }

        /// <summary>
        /// Shows a distinct icon while the list holds any attachment; SyncAttachments raises the
        /// change so the pane header follows the count.
        /// </summary>
        public override System.Windows.Media.ImageSource Icon
        {
            get
            {
                if (_attachments.Count == 0)
                {
                    return base.Icon;
                }
                return IconProvider.GetIcon("GALDALOR.Sesam.Manager.Presentation.Controls", "AttachmentsViewHasAttachments");
            }
        }

        /// <summary>
        /// result != true treats both a cancelled (false) and an unset (null) result as no
        /// selection. Multi-select is switched back off on the injected service right after the
        /// dialog closes, before FileNames is read.
        /// </summary>
        public void AddAttachment()
        {
            var openFileDialog = _openFileDialogService;
            openFileDialog.Title = "Add attachment";
            openFileDialog.Filter = "All files (*.*)|*.*";
            openFileDialog.Multiselect = true;
            openFileDialog.InitialDirectory = _optionsService.Retrieve().RootWorkspace;
            var result = openFileDialog.ShowDialog();
            openFileDialog.Multiselect = false;
            if (result != true)
            {
                return;
            }
            var files = openFileDialog.FileNames;
            AddAttachments(files);
        }

        /// <summary>
        /// Does nothing without a current activity. A job receives the files directly; for any
        /// other activity Yes keeps that activity and No uses its job, and if no job is found
        /// nothing is added. The list is rebuilt once after the whole batch.
        /// </summary>
        public void AddAttachments(string[] files)
        {
            if(CurrentActivity != null)
            {
                var host = CurrentActivity;
                if(!(CurrentActivity is Job))
                {
                    var result = _messageBoxService.Show("Do you want to add attachment(s) to the selected activity? \r\nClick \"Yes\" add to selected activity.\r\nClick \"No\" add to the job.", "Add attachment", MessageBoxButtons.YesNo, MessageBoxIcon.Question, true);
                    if (result == DialogResult.No)
                    {
                        host = CurrentActivity.FindJob();
                    }
                }
                if(host != null)
                {
                    foreach (var file in files)
                    {
                        AddAttachment(host, file);
                    }
                    SyncAttachments();
                }
            }
        }

        /// <summary>
        /// A path the host already holds, as judged by its Attachments.Contains, is skipped with a
        /// warning while the rest of the batch continues.
        /// </summary>
        public void AddAttachment(Activity host, string path)
        {
            if (host.Attachments.Contains(path))
            {
                _messageBoxService.Show(string.Format("The file: {0} has been already added as attachments.", path), "Add attachment", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            host.Attachments.Add(path);
        }

        public void DeleteAttachment()
        {
            if(CurrentAttachment == null)
            {
                return;
            }
            CurrentAttachment.Delete();
            SyncAttachments();
        }

        /// <summary>
        /// With a null activity SyncAttachments returns early, so the attachments shown before stay
        /// in the list.
        /// </summary>
        public void SetCurrentActivity(Activity activity)
        {
            CurrentActivity = activity;
            SyncAttachments();
        }

        /// <summary>
        /// Repeats the command's guard for direct calls; the item updates its own path and IsLocal,
        /// so the list is not rebuilt here.
        /// </summary>
        private void CopyToLocalAttachment()
        {
            if(CurrentAttachment == null || CurrentAttachment.IsLocal)
            {
                return;
            }
            CurrentAttachment.CopyToLocal();
        }

        private void HandleCurrentActivityChanged(CurrentActivityChangedMessage message)
        {
            SetCurrentActivity(message.Activity);
        }

        private void SyncAttachments()
        {
            if(CurrentActivity == null)
            {
                return;
            }
            var attachments = GetAttachmentsFromActivity(CurrentActivity);
            _attachments.ReplaceRange(attachments);
            RaisePropertyChanged(() => Icon);
        }

        /// <summary>
        /// Each owner and path-list pair from GetAllActivityProperties becomes items tied to that
        /// owner, in owner order then path order, so attachments of several activities share one
        /// list.
        /// </summary>
        private IEnumerable<AttachmentViewModel> GetAttachmentsFromActivity(Activity activity)
        {
            var owners = activity.GetAllActivityProperties(x => new { Owner = x, x.Attachments });
            var attachments = new List<AttachmentViewModel>();
            foreach(var tempObj in owners)
            {
                attachments.AddRange(tempObj.Attachments.Select(path => new AttachmentViewModel(path, tempObj.Owner)));
            }
            return attachments; 
        }

        private void HandleAttachmentsCollectionChanged(AttachmentsCollectionChangedMessage obj)
        {
            SyncAttachments();
        }
    }
}
