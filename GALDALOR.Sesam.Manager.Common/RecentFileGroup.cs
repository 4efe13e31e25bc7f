using System.Collections.Generic;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// Represents a collection of files that were opened in Sesam Manager 
    /// with a particular extension.
    /// </summary>
    public class RecentFileGroup
    {
        /// <summary>
        /// Initializes a new instance of the RecentFileGroup class.
        /// </summary>
        public RecentFileGroup()
            : this("Default", string.Empty, new HashSet<RecentFile>())
        {
        }

        /// <summary>
        /// Initializes a new instance of the RecentFileGroup class.
        /// </summary>
        /// <param name="tag">The file type tag.</param>
        public RecentFileGroup(string tag)
            : this(tag, string.Empty, new HashSet<RecentFile>())
        {
        }

        /// <summary>
        /// Initializes a new instance of the RecentFileGroup class.
        /// </summary>
        /// <param name="tag">The file type tag.</param>
        /// <param name="description">The file group description.</param>
        public RecentFileGroup(string tag, string description)
            : this(tag, description, new HashSet<RecentFile>())
        {
        }

        /// <summary>
        /// Initializes a new instance of the RecentFileGroup class.
        /// </summary>
        /// <param name="tag">The file type tag.</param>
        /// <param name="description">The file group description.</param>
        /// <param name="files">The collection of file models.</param>
        public RecentFileGroup(string tag, string description, HashSet<RecentFile> files)
        {
            this.Tag = tag;
            this.Description = description;
            // The set is stored as given, so changes made through either reference are seen by
            // both.
            this.Files = files;
        }

        /// <summary>
        /// Gets the file type tag. This is the identifier 
        /// for the recent file group.
        /// </summary>
        public string Tag { get; private set; }

        /// <summary>
        /// Gets the file group description.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Gets or sets the collection of files for this recent
        /// file group.
        /// </summary>
        public HashSet<RecentFile> Files { get; set; }

        /// <summary>
        /// Add the specified recent file to the recent file group.
        /// </summary>
        /// <param name="file">The recent file to add.</param>
        public void Add(RecentFile file)
        {
            // HashSet.Add keeps the existing element when an equal one is present, so the old
            // entry is removed first. This lets the new timestamp replace the old one.
            if (this.Files.Contains(file))
            {
                this.Files.Remove(file);
            }

            // Example: adding "C:\a.xml" at 10:05 over an entry for "c:\A.XML" at 09:00 leaves one
            // entry, dated 10:05, with the new casing.
            this.Files.Add(file);
        }

        /// <summary>
        /// Remove the specified recent file from the recent file group.
        /// </summary>
        /// <param name="file">The recent file to remove.</param>
        public void Remove(RecentFile file)
        {
            if (this.Files.Contains(file))
            {
                this.Files.Remove(file);
            }
        }
    }
}
