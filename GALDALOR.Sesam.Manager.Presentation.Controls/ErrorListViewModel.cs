/*
 * Backs a message list pane that shows the errors, warnings and plain messages cached for the
 * current job, or for JobManager.GlobalId when no job is current. Messages are copied from the
 * message list cache into _messages in reverse order, both on job changes and on list-change
 * messages for the current Id. A CollectionViewSource over that collection filters items by the
 * three Show flags. Any collection change re-raises the three count texts. Clear commands remove
 * one message type from the cache by Id. Activating this pane also empties the Messages list of
 * every activity in the current job.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public sealed class ErrorListViewModel : ToolViewModel
    {
        #region Constructor

        public ErrorListViewModel(
            IViewManager viewManager,
            IJobManager jobManager,
            IEventAggregator eventAggregator,
            IMessageListCache messageListCache)
        {
            _viewManager = viewManager;
            _jobManager = jobManager;
            _eventAggregator = eventAggregator;
            _messageListCache = messageListCache;

            if (_eventAggregator != null)
            {
                _eventAggregator.Subscribe<CurrentJobChangedMessage>(HandleCurrentJobChanged);
                _eventAggregator.Subscribe<MessageListChangedMessage>(HandleMessageListChanged);
                _eventAggregator.Subscribe<ActiveViewChangedMessage>(HandleActiveViewChanged);
            }

            // Filter is hooked and Source is set here, after the field initializers have created
            // both objects. Messages exposes the resulting View.
            _messagesCollectionViewSource.Filter += FilterMessages;
            _messagesCollectionViewSource.Source = _messages;
            // The count texts read _messages, so any change, including ReplaceRange, re-raises all
            // three. They count every message regardless of the Show filters.
            _messages.CollectionChanged += (sender, args) =>
                {
                    RaisePropertyChanged(() => ErrorsCountDescription);
                    RaisePropertyChanged(() => WarningsCountDescription);
                    RaisePropertyChanged(() => MessagesCountDescription);
                };

            Title = "Message List";
        }
        #endregion

        #region Public Properties

        public override string Uid
        {
            get { return "errorList"; }
        }

        /// <summary>
        /// Not initialised here, so it holds Guid.Empty until the first CurrentJobChangedMessage
        /// assigns it.
        /// </summary>
        public Guid Id { get; set; }

        public ICollectionView Messages
        {
            get { return _messagesCollectionViewSource.View; }
        }

        public string ErrorsCountDescription
        {
            get
            {
                // Example: two errors give "2 Errors", with digits formatted independently of the
                // UI culture. There is no singular form, so one error shows as "1 Errors".
                return _messages.Count(x => x.Type == MessageType.Error).ToString(CultureInfo.InvariantCulture) + " Errors";
            }
        }

        public string WarningsCountDescription
        {
            get
            {
                return _messages.Count(x => x.Type == MessageType.Warning).ToString(CultureInfo.InvariantCulture) + " Warnings";
            }
        }

        public string MessagesCountDescription
        {
            get
            {
                return _messages.Count(x => x.Type == MessageType.Message).ToString(CultureInfo.InvariantCulture) + " Messages";
            }
        }

        public bool ShowError
        {
            get { return _showError; }
            set
            {
                // Refresh re-runs FilterMessages over every item. It is skipped when SetValue
                // reports no change, and the same holds for the other two flags.
                if (SetValue(ref _showError, value, () => ShowError))
                {
                    Messages.Refresh();
                }
            }
        }

        public bool ShowWarning
        {
            get { return _showWarning; }
            set
            {
                if (SetValue(ref _showWarning, value, () => ShowWarning))
                {
                    Messages.Refresh();
                }
            }
        }

        public bool ShowMessage
        {
            get { return _showMessage; }
            set
            {
                if (SetValue(ref _showMessage, value, () => ShowMessage))
                {
                    Messages.Refresh();
                }
            }
        }

        public ICommand ClearErrorsCommand => _clearErrorsCommand ?? (_clearErrorsCommand = new DelegateCommand(ClearErrors, CanClearErrors));
        public ICommand ClearWarningsCommand => _clearWarningsCommand ?? (_clearWarningsCommand = new DelegateCommand(ClearWarnings, CanClearWarnings));
        public ICommand ClearMessagesCommand => _clearMessagesCommand ?? (_clearMessagesCommand = new DelegateCommand(ClearMessages, CanClearMessages));
        public ICommand CopyMessageCommand => _copyMessageCommand ?? (_copyMessageCommand = new DelegateCommand(CopyMessage, CanCopyMessage));

        public MessageItem SelectedMessageItem
        {
            get { return _selectedMessageItem; }
            set
            {
                SetValue(ref _selectedMessageItem, value, () => SelectedMessageItem);
            }
        }

        #endregion

        #region Command Implementation

        private bool CanCopyMessage()
        {
            // Copying needs a current job as well as a selection, so nothing can be copied while
            // only the global list is shown.
            return _jobManager.CurrentJob != null &&
                   SelectedMessageItem != null;
        }

        private void CopyMessage()
        {
            if (SelectedMessageItem != null)
            {
                // Produces tab-separated type, description and source, for example "Error", a tab,
                // "File not found", a tab, "Activity1".
                string source = string.Format("{0}\t{1}\t{2}",
                                              SelectedMessageItem.Type,
                                              SelectedMessageItem.Description,
                                              SelectedMessageItem.Source);
                Clipboard.SetText(source);
            }
        }

        private bool CanClearErrors()
        {
            // Enabled only when there is a current job and the loaded list has at least one
            // message of this type. The warning and message variants follow the same rule.
            return _jobManager.CurrentJob != null &&
                   _messages.Any(x => x.Type == MessageType.Error);
        }

        private void ClearErrors()
        {
            // Only the cache is cleared. _messages is reloaded only in HandleMessageListChanged or
            // on a job change.
            _messageListCache.ClearMessage(Id, MessageType.Error);
        }

        private bool CanClearWarnings()
        {
            return _jobManager.CurrentJob != null &&
                   _messages.Any(x => x.Type == MessageType.Warning);
        }

        private void ClearWarnings()
        {
            _messageListCache.ClearMessage(Id, MessageType.Warning);
        }

        private bool CanClearMessages()
        {
            return _jobManager.CurrentJob != null &&
                   _messages.Any(x => x.Type == MessageType.Message);
        }

        private void ClearMessages()
        {
            _messageListCache.ClearMessage(Id, MessageType.Message);
        }
        #endregion

        private void FilterMessages(object sender, FilterEventArgs e)
        {
            // Items that are not a MessageItem keep the default Accepted value.
            var mi = e.Item as MessageItem;

            if (mi != null)
            {
                // Because && binds tighter than ||, each type is shown only when its own flag is
                // set. Any type outside these three is rejected.
                e.Accepted = mi.Type == MessageType.Error && ShowError ||
                             mi.Type == MessageType.Message && ShowMessage ||
                             mi.Type == MessageType.Warning && ShowWarning;
            }
        }

        private void HandleCurrentJobChanged(CurrentJobChangedMessage message)
        {
            Id = message.NewJob == null ? JobManager.GlobalId : message.NewJob.Uid;
            // Reverse puts the cache's last entry first; for example, cached A, B, C is shown as
            // C, B, A.
            _messages.ReplaceRange(_messageListCache.GetMessages(Id).Reverse());
        }

        private void HandleMessageListChanged(MessageListChangedMessage message)
        {
            // Changes for other ids are ignored. They are picked up when that job becomes current,
            // because the handler above reloads from the cache.
            if (message.Id == Id)
            {
                _messages.ReplaceRange(_messageListCache.GetMessages(Id).Reverse());
                if (message.NeedActivate)
                {
                    // NeedActivate brings this pane to the front, found by its Uid.
                    _viewManager.ActivateView(Uid);
                }
            }
        }

        private void HandleActiveViewChanged(ActiveViewChangedMessage message)
        {
            // Runs only when this pane itself is activated while a job is current. Each item
            // yielded for the job is treated as an Activity, and its own Messages list is emptied.
            if (message.ActivatedView is ErrorListViewModel && _jobManager.CurrentJob != null)
            {
                var messageCollection = _jobManager.CurrentJob.GetAllActivityProperties(x => x);
                foreach (Activity activity in messageCollection)
                {
                    activity.Messages.Clear();
                }
            }
        }

        #region Fields

        private readonly IViewManager _viewManager;
        private readonly IJobManager _jobManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IMessageListCache _messageListCache;
        private readonly ObservableRangeCollection<MessageItem> _messages =
            new ObservableRangeCollection<MessageItem>();
        private readonly CollectionViewSource _messagesCollectionViewSource = new CollectionViewSource();
        private ICommand _clearErrorsCommand;
        private ICommand _clearWarningsCommand;
        private ICommand _clearMessagesCommand;
        private ICommand _copyMessageCommand;

        /// <summary>
        /// All three types start visible, so the filter accepts every MessageItem until a flag is
        /// cleared.
        /// </summary>
        private bool _showError = true;
        private bool _showWarning = true;
        private bool _showMessage = true;
        private MessageItem _selectedMessageItem;
        #endregion

    }
}
