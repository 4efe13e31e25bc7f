namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// Archive Files class
    /// </summary>
    public class ArchiveFile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ArchiveFile"/> class.
        /// </summary>
        /// <param name="source">File source</param>
        /// <param name="directoryPathInArchive">Directory Path In Archive (optional)</param>
        public ArchiveFile(string source, string directoryPathInArchive = null)
        {
            this.Source = source;
            // directoryPathInArchive is null when the caller omits it. Neither value is checked
            // here, so Source may name a file that does not exist.
            this.DirectoryPathInArchive = directoryPathInArchive;            
        }

        /// <summary>
        /// Gets or sets full file path.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets relative directory path.
        /// </summary>
        public string DirectoryPathInArchive { get; set; }
    }
}
