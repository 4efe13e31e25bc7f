using GALDALOR.Sesam.Manager.Common;
using Microsoft.Win32;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    public abstract class FileDialogService<TDialog> where TDialog : FileDialog, new()
    {
        protected readonly TDialog _dialog = new TDialog();

        public string DefaultExtension { set { _dialog.DefaultExt = value; } }

        public string FileName
        {
            get { return _dialog.FileName; }
            set { _dialog.FileName = value; }
        }

        public string Filter { set { _dialog.Filter = value; } }

        public string InitialDirectory
        {
            get { return _dialog.InitialDirectory; }
            set { _dialog.InitialDirectory = value; }
        }

        public string Title
        {
            get { return _dialog.Title; }
            set { _dialog.Title = value; }
        }

        public bool? ShowDialog()
        {
            return UiThread.Invoke(() => _dialog.ShowDialog(UiThread.MainWindow));
        }
    }

    public class OpenFileDialogService : FileDialogService<OpenFileDialog>, IOpenFileDialogService
    {
        public string[] FileNames
        {
            get { return _dialog.FileNames; }
            set { _dialog.FileName = value == null || value.Length == 0 ? string.Empty : value[0]; }
        }

        public bool Multiselect
        {
            get { return _dialog.Multiselect; }
            set { _dialog.Multiselect = value; }
        }
    }

    public class SaveFileDialogService : FileDialogService<SaveFileDialog>, ISaveFileDialogService
    {
    }
}
