/*
 * Contracts for dockable content. Every tool and document has a Uid, icon, title and description.
 * Documents add a file name, an editable-title flag, and the close members that ViewManager and
 * DocumentViewModel use while closing.
 */
using ActiproSoftware.Windows.Controls.Docking;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    public interface IContentViewModel 
    {
        string Uid { get; }
        System.Windows.Media.ImageSource Icon { get; }
        string Title { get; set; }
        string Description { get; set; }
    }

    public interface IToolViewModel : IContentViewModel
    {
    }

    public interface IDocumentViewModel : IContentViewModel
    {
        bool CanEditTitle { get; set; }
        bool CanClose();
        bool IsClosing { get; set; }
        void OnClosed();
        string FileName { get; set; }
    }
}
