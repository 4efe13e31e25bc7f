/*
 * Code-behind for a folder-selection control. Folder holds the chosen path, and a browse handler
 * fills it from a folder dialog service resolved through ServiceContainer.Current. The text box is
 * scrolled to its end on resize so long paths show their last part.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Common;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    [ExcludeFromCodeCoverage]
    public partial class FolderPicker
    {
        public bool FolderPickerIsEnabled
        {
            get { return (bool) GetValue(FolderPickerIsEnabledProperty); }
            set { SetValue(FolderPickerIsEnabledProperty, value); }
        }

        #region DepedencyProperties

        public static readonly DependencyProperty FolderProperty = DependencyProperty.Register("Folder",
            typeof(string), typeof(FolderPicker), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty FolderPickerIsEnabledProperty =
            DependencyProperty.Register("FolderPickerIsEnabled", typeof (bool), typeof (FolderPicker), new PropertyMetadata(true));
        #endregion

        public FolderPicker()
        {
            InitializeComponent();
        }

        public string Folder
        {
            get { return (string)GetValue(FolderProperty); }
            set { SetValue(FolderProperty, value); }
        }


        #region Commands
        #region BrowserFolder

        /// <summary>
        /// Returns silently when no folder dialog service is registered. The dialog starts at the
        /// current Folder, and only a confirmed choice updates Folder and writes the same path
        /// straight into FolderTextBox.
        /// </summary>
        private void BrowserFolderCommand(object sender, RoutedEventArgs e)
        {
            var folderDialog = ServiceContainer.Current.TryResolve<IFolderDialogService>();
            if (folderDialog == null)
            {
                return;
            }
            folderDialog.Description = "Please select a folder.";
            folderDialog.ShowNewFolderButton = false;
            folderDialog.SelectedPath = Folder;
            folderDialog.ShowNewFolderButton = true;
            if (folderDialog.ShowDialog().GetValueOrDefault())
            {
                Folder = folderDialog.SelectedPath;
                FolderTextBox.Text = Folder;
            }
        }

        #endregion
        #endregion

        /// <summary>
        /// The sender is cast to TextBox, so this handler only works when attached to a text box's
        /// SizeChanged.
        /// </summary>
        private void FolderPickerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var box = (System.Windows.Controls.TextBox) sender;
            box.ScrollToHorizontalOffset(int.MaxValue);
        }
    }


}
