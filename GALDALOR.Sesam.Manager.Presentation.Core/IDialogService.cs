using System;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    public interface IDialogService
    {
        /// <summary>
        /// Showns a dialog from the given view-model type parameter, after initializing it with the viewModelInitializer
        /// </summary>
        TViewModel ShowDialog<TViewModel>(Action<TViewModel> viewModelInitializer = null) where TViewModel : DialogViewModel;
        /// <summary>
        /// Shows a view model the caller already built, so no initializer is needed and nothing is
        /// returned.
        /// </summary>
        void ShowDialog<TViewModel>(TViewModel viewModel) where TViewModel : DialogViewModel;
    }
}
