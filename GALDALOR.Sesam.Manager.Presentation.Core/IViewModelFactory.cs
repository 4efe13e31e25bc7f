using System;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// Represents a view-model factory
    /// </summary>
    public interface IViewModelFactory
    {
        /// <summary>
        /// Creates a new TViewModel
        /// </summary>
        TViewModel CreateViewModel<TViewModel>() where TViewModel : ViewModelBase;

        /// <summary>
        /// Creates a new ViewModel for the given type
        /// </summary>
        object CreateViewModel(Type type);
    }
}
