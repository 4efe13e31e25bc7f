/*
 * Message classes and event-args carry the document or content view model affected by a change in
 * open, closing, closed or active documents or views. The DocumentMessage subclasses only pass
 * their argument to the base constructor. The closing message and closing event args add a
 * settable Cancel flag that any holder of the same instance can change.
 */
namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    using System;
    using GALDALOR.Sesam.Manager.Common;

    public abstract class DocumentMessage
    {
        protected DocumentMessage(IDocumentViewModel document)
        {
            Document = document;
        }

        /// <summary>
        /// The private setter means the document is fixed once the constructor has run.
        /// </summary>
        public IDocumentViewModel Document { get; private set; }
    }

    public class DocumentOpenedMessage : DocumentMessage
    {
        public DocumentOpenedMessage(IDocumentViewModel doc)
            : base(doc)
        { }
    }

    public class DocumentClosingMessage : DocumentMessage
    {
        public DocumentClosingMessage(IDocumentViewModel document) : base(document)
        { }

        /// <summary>
        /// Starts false, so closing is not cancelled unless some holder of this instance sets it.
        /// </summary>
        public bool Cancel { get; set; }
    }

    public class DocumentClosedMessage : DocumentMessage
    {
        public DocumentClosedMessage(IDocumentViewModel doc)
            : base(doc)
        { }
    }

    public class ActiveDocumentChangedMessage : DocumentMessage
    {
        public ActiveDocumentChangedMessage(IDocumentViewModel doc)
            : base(doc)
        { }
    }

    /// <summary>
    /// Not derived from DocumentMessage; both views are settable and stay null unless assigned.
    /// </summary>
    public class ActiveViewChangedMessage 
    { 
     public IContentViewModel ActivatedView  { get; set; }
     public IContentViewModel DeactivatedView { get; set; }
    }

    public class DocumentEventArgs : EventArgs
    {
        public IDocumentViewModel Document { get; set; }
    }

    public class DocumentClosingEventArgs : DocumentEventArgs
    {
        public bool Cancel { get; set; }
    }

    public class ContentEventArgs : EventArgs
    {
        public IContentViewModel Content { get; set; }
    }
}
