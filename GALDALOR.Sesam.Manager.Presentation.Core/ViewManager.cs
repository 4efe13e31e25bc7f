/*
 * Keeps the open documents and tools in observable collections. Changes to the document collection
 * become DocumentOpened and DocumentClosed events plus matching aggregator messages. Closing runs
 * a two-stage veto: first the DocumentClosing event, then a DocumentClosingMessage that documents
 * themselves may cancel, with IsClosing guarding against re-entry. Default views are registered by
 * uid with their view-model type, created through the view-model factory, and recreated on
 * activation if their document window is gone. DockSite must be assigned before documents are
 * opened, tools shown or views activated, because those methods index into its window collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.IO;
using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Controls.Docking.Serialization;
using GALDALOR.Sesam.Manager.Common;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    public class ViewManager : Observable, IViewManager
    {
        private readonly IViewModelFactory _viewModelFactory;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// True only while RestoreLayout runs, so a SaveLayout call made during loading writes
        /// nothing.
        /// </summary>
        private bool _isLoadingLayout;
        private bool _isFullScreen;
        /// <summary>
        /// Maps each registered uid to its view-model type. It is used to recreate a view on
        /// activation and to pick default views out of the open ones.
        /// </summary>
        private readonly IDictionary<string, Type> _defaultViews;
        private readonly ObservableCollection<IDocumentViewModel> _documents;
        private readonly ObservableCollection<IToolViewModel> _tools;
        private IContentViewModel _activeContent;
        private IDocumentViewModel _activeDocument;
        
        // Public Events

        /// <summary>
        /// Occurs when the active content is changed.
        /// </summary>
        public event EventHandler<ContentEventArgs> ActiveContentChanged;

        /// <summary>
        /// Occurs when the active document is changed.
        /// </summary>
        public event EventHandler<DocumentEventArgs> ActiveDocumentChanged;

        /// <summary>
        /// Occurs when a document is in the process of closing.
        /// </summary>
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;

        /// <summary>
        /// Occurs when a document has closed.
        /// </summary>
        public event EventHandler<DocumentEventArgs> DocumentClosed;

        /// <summary>
        /// Occurs when a new document has opened.
        /// </summary>
        public event EventHandler<DocumentEventArgs> DocumentOpened;

        public ViewManager(IViewModelFactory viewModelFactory, IEventAggregator eventAggregator)
        {
            _viewModelFactory = viewModelFactory;
            _eventAggregator = eventAggregator;
            _defaultViews = new Dictionary<string, Type>();
            _documents = new ObservableCollection<IDocumentViewModel>();
            _tools = new ObservableCollection<IToolViewModel>();
            // Opened and closed notifications come only from this handler, so any add to or remove
            // from Documents, by any caller, raises them.
            _documents.CollectionChanged += DocumentsCollectionChanged;
        }

        public bool IsFullScreen
        {
            get { return _isFullScreen; }
            set { SetValue(ref _isFullScreen, value, () => IsFullScreen); }
        }

        public DockSite DockSite { get; set; }

        public IContentViewModel ActiveContent
        {
            get { return _activeContent; }
            set
            {
                // The old value is captured before SetValue overwrites the field, so the message
                // can name the view being deactivated. Nothing is raised unless SetValue reports a
                // change.
                var currView = _activeContent;

                if (SetValue(ref _activeContent, value, () => ActiveContent))
                {
                    OnActiveContentChanged(value, currView);
                }
            }
        }

        public IDocumentViewModel ActiveDocument
        {
            get { return _activeDocument; }
            set
            {
                if (SetValue(ref _activeDocument, value, () => ActiveDocument))
                {
                    OnActiveDocumentChanged(value);
                }
            }
        }

        public IList<IDocumentViewModel> Documents
        {
            get { return _documents; }
        }

        public IList<IToolViewModel> Tools
        {
            get { return _tools; }
        }

        public bool CanCloseDocument(IDocumentViewModel document)
        {
            // A call made while this document's close is already under way passes straight
            // through, so the closing events are not raised a second time.
            if (document.IsClosing)
            {
                return true;
            }

            // This is set before any handler runs, so handlers that call back into this method see
            // the close as under way. It is reset on every veto and stays true when the close is
            // allowed.
            document.IsClosing = true;

            var args = new DocumentClosingEventArgs { Document = document };
            if (DocumentClosing != null)
            {
                DocumentClosing(this, args);
            }

            if (args.Cancel)
            {
                document.IsClosing = false;
                return false;
            }

            // Second stage: DocumentViewModel handlers set Cancel when their CanClose returns
            // false. The message is published only if no event handler vetoed first.
            var msg = new DocumentClosingMessage(document);
            _eventAggregator.Publish(msg);

            if (msg.Cancel)
            {
                document.IsClosing = false;
                return false;
            }

            return true;
        }

        public void CloseDocument(IDocumentViewModel document)
        {
            // Removing the document triggers DocumentsCollectionChanged, which raises
            // DocumentClosed and publishes DocumentClosedMessage. That message makes the document
            // call OnClosed.
            if (CanCloseDocument(document))
                Documents.Remove(document);
        }

        public IEnumerable<IDocumentViewModel> GetDocuments()
        {
            return _documents;
        }

        public IEnumerable<IToolViewModel> GetTools()
        {
            return _tools;
        }

        public void OpenDocument(IDocumentViewModel document)
        {
            Documents.Add(document);

            // Expects the dock site to have a document window keyed by the document's Uid right
            // after the add; the indexer is used without a Contains check.
            var view = DockSite.DocumentWindows[document.Uid];
            view.Activate();
        }

        public void RestoreLayout(Stream s)
        {
            _isLoadingLayout = true;

            try
            {
                // Tool windows are loaded lazily during deserialization. The flag is cleared in
                // finally, so a failed load does not block later saves.
                var layout = new DockSiteLayoutSerializer { ToolWindowDeserializationBehavior = DockingWindowDeserializationBehavior.LazyLoad };
                layout.LoadFromStream(s, DockSite);
            }
            finally
            {
                _isLoadingLayout = false;
            }
        }

        public void SaveLayout(Stream s)
        {
            if (_isLoadingLayout)
            {
                return;
            }

            var layout = new DockSiteLayoutSerializer { SerializationBehavior = DockSiteSerializationBehavior.All };
            layout.SaveToStream(s, DockSite);
        }

        public T ShowTool<T>() where T : IToolViewModel
        {
            // Reuses the first tool already of type T, otherwise creates one through the factory
            // and adds it, so repeated calls return the same instance.
            var inst = _tools.OfType<T>().FirstOrDefault();
            if (inst == null)
            {
                inst = (T)_viewModelFactory.CreateViewModel(typeof(T));
                Tools.Add(inst);
            }

            // A tool that has no window under its Uid yet is returned without being activated.
            if (DockSite.ToolWindows.Contains(inst.Uid))
                DockSite.ToolWindows[inst.Uid].Activate();

            return inst;
        }

        public IEnumerable<IContentViewModel> GetDefaultViews()
        {
            var allViews = new List<IContentViewModel>();
            // Only open documents and tools whose Uid matches a registered key are returned,
            // documents before tools. A registered view that has been closed is not listed.
            allViews.AddRange(Documents.Where(x => _defaultViews.ContainsKey(x.Uid)));
            allViews.AddRange(Tools.Where(x => _defaultViews.ContainsKey(x.Uid)));

            return allViews;
        }

        /// <summary>
        /// Stores id and ViewModel type of a view that should be kept open.
        /// </summary>
        /// <param name="uid">A unique identifier for this view/document.</param>
        /// <param name="viewModelType">The type of the ViewModel being registered.</param>
        public void RegisterDefaultView(string uid, Type viewModelType)
        {
            // Duplicate uids are ignored, and the factory is not called again for them.
            if (_defaultViews.ContainsKey(uid))
                return;

            // The instance goes into Tools or Documents according to its base class. A type
            // deriving from neither is created but kept in neither collection, though its uid is
            // still registered.
            var docOrTool = _viewModelFactory.CreateViewModel(viewModelType);

            var toolModel = docOrTool as ToolViewModel;
            if (toolModel != null)
                Tools.Add(toolModel);

            var docModel = docOrTool as DocumentViewModel;
            if (docModel != null)
                Documents.Add(docModel);

            _defaultViews.Add(uid, viewModelType);
        }

        /// <summary>
        /// Called to cause an attached document window to be activated, i.e. put in focus.
        /// </summary>
        /// <param name="name">The Uid of the document or tool view.</param>
        public void ActivateView(string name)
        {
            // Names that are not registered do nothing. A tool window found by the name is
            // activated, and then the document windows are checked as well.
            if (_defaultViews.ContainsKey(name))
            {
                if (DockSite.ToolWindows.Contains(name))
                    DockSite.ToolWindows[name].Activate();

                // An existing document window is activated and the method stops; otherwise the
                // document is recreated below.
                if (DockSite.DocumentWindows.Contains(name))
                {
                    DockSite.DocumentWindows[name].Activate();
                    return;
                }

                // Recreates a closed default document from its registered type; if the type is not
                // a document view model, nothing is added. The window is then looked up by name,
                // so the new document's Uid must equal the registered name.
                var docModel = _viewModelFactory.CreateViewModel(_defaultViews[name]) as IDocumentViewModel;

                if (docModel != null)
                {
                    Documents.Add(docModel);
                    DockSite.DocumentWindows[name].Activate();
                }
            }
        }

        public bool ContainsDocument(string uid)
        {
            // string.Equals(string) compares ordinally, so matching is case-sensitive.
            return Documents.Any(x => x.Uid.Equals(uid));
        }

        public void ActivateDocument(string uid)
        {
            // Unknown uids are ignored instead of letting the indexer throw.
            if (!DockSite.DocumentWindows.Contains(uid))
                return;

            DockSite.DocumentWindows[uid].Activate();
        }

        private void DocumentsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // ObservableCollection.Clear raises Reset with no OldItems, so clearing raises no
            // DocumentClosed events; only Remove with old items does.
            if ((e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Reset) && e.OldItems != null)
            {
                foreach (var doc in e.OldItems.OfType<IDocumentViewModel>())
                {
                    OnDocumentClosed(doc);
                }
            }

            // Only Add raises opened notifications; Replace and Move raise neither opened nor
            // closed ones.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var doc in e.NewItems.OfType<IDocumentViewModel>())
                {
                    OnDocumentOpened(doc);
                }
            }
        }

        /// <summary>
        /// Each notification goes out twice: first the .NET event for direct subscribers, then an
        /// aggregator message.
        /// </summary>
        private void OnActiveContentChanged(IContentViewModel activatedView, IContentViewModel deactivatedView)
        {
            var handler = ActiveContentChanged;
            if (handler != null)
            {
                handler(this, new ContentEventArgs { Content = activatedView });
            }

            // Only the message carries the deactivated view; ContentEventArgs holds just the new
            // content.
            _eventAggregator.Publish(new ActiveViewChangedMessage { ActivatedView = activatedView, DeactivatedView = deactivatedView });
        }

        private void OnActiveDocumentChanged(IDocumentViewModel doc)
        {
            var handler = ActiveDocumentChanged;
            if (handler != null)
            {
                handler(this, new DocumentEventArgs { Document = doc });
            }

            _eventAggregator.Publish(new ActiveDocumentChangedMessage(doc));
        }

        /// <summary>
        /// The DocumentClosedMessage published here is what DocumentViewModel waits for before
        /// running OnClosed.
        /// </summary>
        private void OnDocumentClosed(IDocumentViewModel doc)
        {
            var handler = DocumentClosed;
            if (handler != null)
            {
                handler(this, new DocumentEventArgs { Document = doc });
            }

            _eventAggregator.Publish(new DocumentClosedMessage(doc));
        }

        private void OnDocumentOpened(IDocumentViewModel doc)
        {
            var handler = DocumentOpened;
            if (handler != null)
            {
                handler(this, new DocumentEventArgs { Document = doc });
            }

            _eventAggregator.Publish(new DocumentOpenedMessage(doc));
        }
    }
}
