#region Using Directives

using System.Windows.Media;

#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// ViewModel for FileActionViewModel
    /// </summary>
    public class FileActionViewModel : ViewModelBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FileActionViewModel"/> class.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="description">The description.</param>
        /// <param name="fileNameWithExtension">Name of the file name with extension.</param>
        /// <param name="fileNameWithoutExtension">Name of the file name without extension.</param>
        /// <param name="folder">The folder.</param>
        /// <param name="size">The size.</param>
        /// <param name="modifiedDate">The modified date.</param>
        /// <param name="fileIcon">The file icon.</param>
        public FileActionViewModel(
            string action,
            string description,
            string fileNameWithExtension,
            string fileNameWithoutExtension,
            string folder,
            string size,
            string modifiedDate,
            ImageSource fileIcon)
        {
            // Every value is already formatted text for display. Size and ModifiedDate are
            // strings, so any unit or date formatting must be done before construction.
            Action = action;
            Description = description;
            FileNameWithExtension = fileNameWithExtension;
            FileNameWithoutExtension = fileNameWithoutExtension;
            Folder = folder;
            Size = size;
            ModifiedDate = modifiedDate;
            // FileIcon may be null. Callers that build it from IconProvider.GetFileIcon get null
            // for missing files or unreadable icons.
            FileIcon = fileIcon;

        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the action.
        /// </summary>
        /// <value>The action.</value>
        public string Action { get; private set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; private set; }

        /// <summary>
        /// Gets or sets the name of the file name with extension.
        /// </summary>
        /// <value>The name of the file name with extension.</value>
        public string FileNameWithExtension { get; private set; }

        /// <summary>
        /// Gets or sets the name of the file name without extension.
        /// </summary>
        /// <value>The name of the file name without extension.</value>
        public string FileNameWithoutExtension { get; private set; }

        /// <summary>
        /// Gets or sets the folder.
        /// </summary>
        /// <value>The folder.</value>
        public string Folder { get; private set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        public string Size { get; private set; }

        /// <summary>
        /// Gets or sets the modified date.
        /// </summary>
        /// <value>The modified date.</value>
        public string ModifiedDate { get; private set; }

        /// <summary>
        /// Gets or sets the file icon.
        /// </summary>
        /// <value>The file icon.</value>
        public ImageSource FileIcon { get; private set; }
        #endregion
    }
}
