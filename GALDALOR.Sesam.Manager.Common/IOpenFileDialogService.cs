namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// Service interface for the open file dialog
    /// </summary>
    public interface IOpenFileDialogService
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
        /// Gets the file names of all selected files in the dialog box.
        /// </summary>
        string[] FileNames { get; set; }

        /// <summary>
        /// Gets or sets the filter to be used
        /// </summary>
        string Filter { set; }

        /// <summary>
        /// Gets or sets the initial directory to be displayed in the dialog
        /// </summary>
        string InitialDirectory { get; set; }

        /// <summary>
        /// Gets or sets the title of the dialog
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Gets or sets if multi select is allowed 
        /// </summary>
        bool Multiselect { get; set; }

        /// <summary>
        /// Displays a open file dialog window.
        /// </summary>
        /// <returns>window result</returns>
        bool? ShowDialog();
    }
}
