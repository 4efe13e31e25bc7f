using System;
using GALDALOR.Sesam.Manager.Presentation.Core.ViewModels;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// Shows ProgressBarDialogView modally until Dismiss is called (or the progress completes).
    /// </summary>
    public class ProgressBarService : IProgressBarService
    {
        private ProgressBarDialogView _view;
        private ProgressBarDialogViewModel _viewModel;
        private bool _autoDismiss;

        public void Show(string message, Action cancelAction, bool isIndeterminate, bool autoDismissUponComplete)
        {
            UiThread.Invoke(() =>
            {
                _autoDismiss = autoDismissUponComplete;
                _viewModel = new ProgressBarDialogViewModel
                {
                    Title = message,
                    Message = message,
                    CancelAction = cancelAction,
                    IsIndeterminate = isIndeterminate,
                    CancelCommand = new DelegateCommand(() => cancelAction(), () => cancelAction != null)
                };
                _view = new ProgressBarDialogView { DataContext = _viewModel, Title = message };
                UiThread.ShowModal(_view);
                return true;
            });
        }

        public void Dismiss()
        {
            UiThread.Invoke(() =>
            {
                var view = _view;
                _view = null;
                _viewModel = null;
                if (view != null)
                {
                    view.Close();
                }
                return true;
            });
        }

        public void UpdateProgress(double progress)
        {
            UiThread.Invoke(() =>
            {
                if (_viewModel != null)
                {
                    _viewModel.Progress = progress;
                    if (_autoDismiss && progress >= 100.0)
                    {
                        Dismiss();
                    }
                }
                return true;
            });
        }
    }
}
