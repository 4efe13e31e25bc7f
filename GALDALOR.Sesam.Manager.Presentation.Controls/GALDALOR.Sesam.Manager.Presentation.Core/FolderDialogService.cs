using GALDALOR.Sesam.Manager.Common;
using Forms = System.Windows.Forms;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    public class FolderDialogService : IFolderDialogService
    {
        public string Description { get; set; }

        public string SelectedPath { get; set; }

        public bool ShowNewFolderButton { get; set; }

        public bool? ShowDialog()
        {
            return UiThread.Invoke(() =>
            {
                using (var dialog = new Forms.FolderBrowserDialog
                {
                    Description = Description ?? string.Empty,
                    SelectedPath = SelectedPath ?? string.Empty,
                    ShowNewFolderButton = ShowNewFolderButton
                })
                {
                    if (dialog.ShowDialog() != Forms.DialogResult.OK)
                    {
                        return (bool?)false;
                    }

                    SelectedPath = dialog.SelectedPath;
                    return true;
                }
            });
        }
    }
}
