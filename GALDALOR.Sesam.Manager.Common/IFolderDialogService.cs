namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// Service interface FilerFileDialog
    /// </summary>
    public interface IFolderDialogService
    {
        /// <summary>
        /// Gets or sets the description to display above the tree view control in the dialog box.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Gets or sets the directory of the dialog box when it was first displayed.
        /// </summary>
        string SelectedPath { get; set; }

        /// <summary>
        /// Gets or sets a value indicates whether the New Folder button is shown
        /// </summary>
        bool ShowNewFolderButton { get; set; }

        /// <summary>
        /// Displays a FilerFileDialog window.
        /// </summary>
        /// <returns>window result</returns>
        bool? ShowDialog();
    }
}
