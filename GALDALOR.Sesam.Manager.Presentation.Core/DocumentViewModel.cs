/*
 * Base for document view models that take part in the close protocol through the event aggregator.
 * It subscribes to closing and closed messages when constructed and ignores messages about other
 * documents. It vetoes a close when CanClose returns false, and calls OnClosed once the closed
 * message for itself arrives.
 */
using System;
using GALDALOR.Sesam.Manager.Common;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    public abstract class DocumentViewModel : ContentViewModel, IDocumentViewModel
    {
        protected readonly IEventAggregator _eventAggregator;
        private string _fileName;
        private bool _canEditTitle;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the DocumentViewModel class.
        /// </summary>
        protected DocumentViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;

            // A null aggregator is accepted. Such a document never receives closing or closed
            // messages, so OnClosed is not called through this path.
            if (_eventAggregator != null)
            {
                _eventAggregator.Subscribe<DocumentClosingMessage>(HandleDocumentClosing);
                _eventAggregator.Subscribe<DocumentClosedMessage>(HandleDocumentClosed);
            }
        }

        #endregion

        public override bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// ViewManager.CanCloseDocument sets this while a close is in progress, so repeated checks
        /// pass without raising the closing events again.
        /// </summary>
        public bool IsClosing { get; set; }

        public virtual string FileName
        {
            get { return _fileName; }
            set { SetValue(ref _fileName, value, () => FileName); }
        }

        public bool CanEditTitle
        {
            get { return _canEditTitle; }
            set { SetValue(ref _canEditTitle, value, () => CanEditTitle); }
        }

        #region AttachedCommand Event Handlers

        private void HandleDocumentClosing(DocumentClosingMessage msg)
        {
            // Every document subscribes to the same message types, so this reference check makes
            // each document react only to its own close.
            if (msg.Document != this)
            {
                return;
            }

            if (!CanClose())
            {
                msg.Cancel = true;
            }
        }

        private void HandleDocumentClosed(DocumentClosedMessage msg)
        {
            if (msg.Document != this)
            {
                return;
            }

            OnClosed();
        }

        #endregion
    }
}
