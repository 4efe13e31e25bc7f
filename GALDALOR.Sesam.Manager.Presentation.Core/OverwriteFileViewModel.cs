#region Using Directives

using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GALDALOR.Sesam.Manager.Common;

#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// ViewModel for OverwriteFileView
    /// </summary>
    public sealed class OverwriteFileViewModel : ViewModelBase
    {
        #region Public Properties
        public event EventHandler RequestClose;
        public FileActionViewModel SourceFileActionViewModel { get; private set; }
        public FileActionViewModel TargetFileActionViewModel { get; private set; }
        /// <summary>
        /// Stays Keep until Copy or Keep is chosen.
        /// </summary>
        private KeepDialogResult _result = KeepDialogResult.Keep;

        public KeepDialogResult Result
        {
            get { return _result; }
            private set { _result = value; }
        }

        private bool _isDoForAllChecked;
        public bool IsDoForAllChecked
        {
            get { return _isDoForAllChecked; }
            set { SetValue(ref _isDoForAllChecked, value, () => IsDoForAllChecked); }
        }
        #endregion

        #region private

        /// <summary>
        /// Each command is created on first get and reused afterwards.
        /// </summary>
        private ICommand _copyCommand;
        private ICommand _keepCommand;
        #endregion

        public ICommand CopyCommand => _copyCommand ?? (_copyCommand = new DelegateCommand(Copy));
        public ICommand KeepCommand => _keepCommand ?? (_keepCommand = new DelegateCommand(Keep));

        #region public methods

        /// <summary>
        /// Both files must exist, because reading FileInfo.Length of a missing file throws.
        /// </summary>
        public OverwriteFileViewModel(string title, string sourceFile, string targetFile)
        {
            Title = title;
            // Only the exact, case-sensitive title "Copy File" gives copy wording. Any other title
            // gives move wording.
            var isCopy = title.Equals("Copy File");

          
            var sourceFileInfo = new FileInfo(sourceFile);
            var targetFileInfo = new FileInfo(targetFile);

            var sourceFileSize = "Size: " + ByteCountToString(sourceFileInfo.Length);
            var targetFileSize = "Size: " + ByteCountToString(targetFileInfo.Length);
            // Only the source row gets "(larger)" or "(smaller)", judged against the target. Equal
            // sizes get no note.
            if (sourceFileInfo.Length > targetFileInfo.Length)
            {
                sourceFileSize += " (larger)";
            }
            else if (sourceFileInfo.Length < targetFileInfo.Length)
            {
                sourceFileSize += " (smaller)";
            }

            // Invariant culture gives the same month/day/year format on every machine.
            var sourceDateModified = "Date modified: " + sourceFileInfo.LastWriteTime.ToString(CultureInfo.InvariantCulture);
            var targetDateModified = "Date modified: " + targetFileInfo.LastWriteTime.ToString(CultureInfo.InvariantCulture);
            if (sourceFileInfo.LastWriteTime > targetFileInfo.LastWriteTime)
            {
                sourceDateModified += " (newer)";
            }
            else if (sourceFileInfo.LastWriteTime < targetFileInfo.LastWriteTime)
            {
                sourceDateModified += " (older)";
            }

            // The source file's icon is shown on both rows.
            var icon = GetFileIcon(sourceFile);
            var fileName = Path.GetFileName(sourceFile);
            var fileName2 = Path.GetFileName(targetFile);
            SourceFileActionViewModel = new FileActionViewModel(
                isCopy ? "Copy and Replace" : "Move and Replace",
                "Replace the file in the destination folder with the file you are " +
                                (isCopy ? "copying:" : "moving:"),
                String.Compare(fileName, fileName2, StringComparison.OrdinalIgnoreCase) == 0
                    ? fileName
                    : fileName + " (To be renamed to " + fileName2 + ")",
                Path.GetFileNameWithoutExtension(sourceFile),
                 string.Format("({0})",Path.GetDirectoryName(sourceFile)),
                sourceFileSize,
                sourceDateModified,
                icon);

            TargetFileActionViewModel = new FileActionViewModel(
                isCopy ? "Don't Copy" : "Don't Move",
                "No files will be changed. Leave this file in the destination folder:",
                fileName2,
                Path.GetFileNameWithoutExtension(targetFile),
                string.Format("({0})",Path.GetDirectoryName(targetFile)),
                targetFileSize,
                targetDateModified,
                icon);
        }

        /// <summary>
        /// Chooses to copy the file and closes the dialog.
        /// </summary>
        private void Copy()
        {
            // With "do for all" checked, Copy becomes CopyAlways and Keep becomes Never.
            this.Result = IsDoForAllChecked ? KeepDialogResult.CopyAlways : KeepDialogResult.Copy;
            Close();
        }


        /// <summary>
        /// Chooses to keep the existing file and closes the dialog.
        /// </summary>
        private void Keep()
        {
            this.Result = IsDoForAllChecked ? KeepDialogResult.Never : KeepDialogResult.Keep;
            Close();
        }
        #endregion
        #region private methods

        /// <summary>
        /// Closes this instance.
        /// </summary>
        private void Close()
        {
            // Only raises RequestClose. With no subscriber, nothing closes.
            if (this.RequestClose != null)
            {
                this.RequestClose(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Divides by 1024 until under 1024 or at TB, then formats to at most two decimals. For
        /// example, 1536 gives "1.5 KB", 5000000 gives "4.77 MB", and 2048 TB stays "2048 TB".
        /// </summary>
        private static string ByteCountToString(double byteCount)
        {
            string[] suf = { "bytes", "KB", "MB", "GB", "TB" }; //Longs run out around EB
            int place = 0;
            //The place, or index, in our string array, of suffix string we want for the file size

            // While there is at least one thousand KB's/bytes in our byteCount, and we have at least two more entries in our suffix array...
            for (; byteCount >= 1024 && place + 1 < suf.Length; place++, byteCount /= 1024)
            {
                //we increase our suffix placement (to get the next suffix - ex. (B=0, KB=1, etc..)) 
                //and divide the filesize by 1024 (to get the next filesize - ex. (byte = 1024 KB, KB = 1024 MB etc...))
            }

            // We then want our byte count to be equal to itself, formatted with two places to the right of it's decimal point.
            //We then take the suffix entry that we are up to, by using our place which was increased by for loop to get 
            //the next index in the array and then return it.
            return string.Format("{0:0.##} {1}", byteCount, suf[place]);
        }

        #region Private Methods

        /// <summary>
        /// http://stackoverflow.com/questions/354116/in-wpf-is-image-a-resource-when-what-do-i-set-the-image-source-to
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static ImageSource GetFileIcon(string path)
        {
            // Null when the file is missing or has no associated icon. Otherwise a 32x32 bitmap.
            ImageSource icon = null;
            if (File.Exists(path))
            {
                using (var icoForext = Icon.ExtractAssociatedIcon(path))
                {
                    if (icoForext != null)
                    {
                        icon = Imaging.CreateBitmapSourceFromHIcon(
                          icoForext.Handle,
                          Int32Rect.Empty,
                          BitmapSizeOptions.FromWidthAndHeight(32, 32));
      
                    }
                }
                
            
            }
            return icon;
        }

        #endregion
        #endregion
    }
}
