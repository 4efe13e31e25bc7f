using GALDALOR.Sesam.Manager.Common;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// Asks whether a file that exists at the target is replaced, through OverwriteFileView.
    /// </summary>
    public class OverwriteFileDialogService : IOverwriteFileDialogService
    {
        public KeepDialogResult ShowDialog(string title, string sourceFile, string targetFile)
        {
            return UiThread.Invoke(() =>
            {
                var viewModel = new OverwriteFileViewModel(title, sourceFile, targetFile);
                UiThread.ShowModal(new OverwriteFileView { DataContext = viewModel, Title = title });
                return viewModel.Result;
            });
        }
    }
}
