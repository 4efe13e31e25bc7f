/*
 * Contract for managing documents and tools in the shell. It tracks the active content and
 * document, opens, closes and lists documents and tools, and saves or restores the docking layout
 * to a stream. It also keeps a registry of default views keyed by uid that can be activated by
 * name. Its events report activation changes and the document life cycle, and DocumentClosing lets
 * handlers cancel a close.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ActiproSoftware.Windows.Controls.Docking;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    public interface IViewManager
    {
        event EventHandler<ContentEventArgs> ActiveContentChanged;
        event EventHandler<DocumentEventArgs> ActiveDocumentChanged;
        event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        event EventHandler<DocumentEventArgs> DocumentClosed;
        event EventHandler<DocumentEventArgs> DocumentOpened;
        
        bool IsFullScreen { get; set; }

        IContentViewModel ActiveContent { get; set; }
        IDocumentViewModel ActiveDocument { get; set; }

        bool CanCloseDocument(IDocumentViewModel document);
        void CloseDocument(IDocumentViewModel document);
        IEnumerable<IDocumentViewModel> GetDocuments();
        IEnumerable<IToolViewModel> GetTools();
        void OpenDocument(IDocumentViewModel document);
        void RestoreLayout(Stream s);
        void SaveLayout(Stream s);
        T ShowTool<T>() where T : IToolViewModel;

        IEnumerable<IContentViewModel> GetDefaultViews();
        /// <summary>
        /// In ViewManager, registering a uid that is already present is ignored.
        /// </summary>
        void RegisterDefaultView(string uid, Type viewModelType);
        void ActivateView(string name);

        bool ContainsDocument(string uid);
        void ActivateDocument(string uid);
    }
}
