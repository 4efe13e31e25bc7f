namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// Service interface for the save file dialog
    /// </summary>
    public interface ISaveFileDialogService
    {
        /// <summary>
        /// Gets or sets the default file extension.
        /// </summary>
        string DefaultExtension { set; }

        /// <summary>
        /// Gets or sets the file name
        /// </summary>
        string FileName { get; set; }

        /// <summary>
        /// Gets or sets the filter
        /// </summary>
        string Filter { set; }

        /// <summary>
        /// Gets or sets the initial directory to be display in the dialog
        /// </summary>
        string InitialDirectory { get; set; }

        /// <summary>
        /// Gets or sets the title of the dialog
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Displays a save file dialog window.
        /// </summary>
        /// <returns>window result</returns>
        bool? ShowDialog();
    }
}
