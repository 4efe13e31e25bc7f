namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// Factory for View Instances
    /// </summary>
    public interface IViewFactory
    {
        /// <summary>
        /// Create the View for the given ViewModel type
        /// </summary>
        object CreateWindow<TViewModel>() where TViewModel : ViewModelBase;

        /// <summary>
        /// Create the View for the ViewModel instance
        /// </summary>
        object CreateWindow(ViewModelBase viewModel);
    }
}
