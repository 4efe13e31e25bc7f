/*
 * Holds the state a progress dialog binds to. Only Progress raises change notification; Message,
 * CancelAction, IsIndeterminate and CancelCommand are plain auto-properties, so later changes to
 * them are not announced.
 */
using System;
using System.Windows.Input;
using GALDALOR.Sesam.Manager.Common;

namespace GALDALOR.Sesam.Manager.Presentation.Core.ViewModels
{
    public class ProgressBarDialogViewModel : ViewModelBase
    {
        private double _progress;

        public string Message { get; set; }
        public Action CancelAction { get; set; }
        public bool IsIndeterminate { get; set; }

        public double Progress
        {
            get { return _progress; }
            set { SetValue(ref _progress, value, () => Progress); }
        }

        public ICommand CancelCommand { get; set; }
    }
}
