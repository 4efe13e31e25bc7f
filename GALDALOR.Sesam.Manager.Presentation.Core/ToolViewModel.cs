/*
 * Marker base for tool-window view models; it adds nothing to ContentViewModel.
 */
namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    public abstract class ToolViewModel : ContentViewModel, IToolViewModel
    {
    }
}
