/*
 * Holds a named file group: a backslash path that places it in the activity tree, a folder used
 * for files added by name, and its SesamFile list. Flags mark groups that JobFileProject generates
 * and may clear (IsLogical) and groups shown as read-only. Adding or removing by name builds a
 * SesamFile in the group's Folder, and group identity is its Path.
 */
namespace GALDALOR.Sesam.Manager.Model
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class SesamFileGroup
    {
        /// <summary>
        /// Needed by XmlSerializer; the path and folder start empty, and the file list is created
        /// rather than left null.
        /// </summary>
        public SesamFileGroup()
            : this(string.Empty, string.Empty)
        {
        }

        public SesamFileGroup(string path, string folder = null)
        {
            this.Path = path;
            this.Folder = folder;
            this.Files = new List<SesamFile>();
            this.IsReadOnly = false;
            this.IsLogical = false;
        }

        [XmlAttribute("Path")]
        public string Path { get; set; }

        [XmlAttribute("Folder")]
        public string Folder { get; set; }

        [XmlAttribute("IsReadOnly")]
        public bool IsReadOnly { get; set; }

        [XmlAttribute("IsLogical")]
        public bool IsLogical { get; set; }

        [XmlElement("SesamFile")]
        public List<SesamFile> Files { get; set; }

        /// <summary>
        /// Unlike Add(SesamFile), this overload does not check for an existing entry, so the same
        /// name can be listed twice.
        /// </summary>
        public void Add(string name)
        {
            this.Files.Add(new SesamFile(name, this.Folder));
        }

        public void Add(SesamFile sesamFile)
        {
            if (!this.Files.Contains(sesamFile))
            {
                this.Files.Add(sesamFile);
            }
        }

        public void Remove(string name)
        {
            // The probe takes the group's Folder, so it only removes a file whose combined folder
            // and name match it.
            this.Remove(new SesamFile(name, this.Folder));
        }

        public void Remove(SesamFile sesamFile)
        {
            this.Files.Remove(sesamFile);
        }

        /// <summary>
        /// Replaces the list instead of clearing it, so a reference obtained earlier keeps the old
        /// entries.
        /// </summary>
        public void DeleteFiles()
        {
            this.Files = new List<SesamFile>();
        }

        public void DeleteFile(SesamFile file)
        {
            if (this.Files != null)
            {
                this.Files.Remove(file);
            }
        }

        /// <summary>
        /// Removes files whose name ends with one of the extensions, ignoring case; read-only files
        /// are kept.
        /// </summary>
        public void CleanFiles(string[] extensions)
        {
            if (this.Files != null)
            {
                this.Files.RemoveAll(file => JobFileProject.Cleanable(file.Name, extensions) && !file.IsReadonly);
            }
        }

        /// <summary>
        /// Removes every file that is not read-only, regardless of extension.
        /// </summary>
        public void CleanFilesLogically()
        {
            if (this.Files != null)
            {
                this.Files.RemoveAll(file => !file.IsReadonly);
            }
        }

        public override bool Equals(object obj)
        {
            if (!(obj is SesamFileGroup))
            {
                return false;
            }

            var that = (SesamFileGroup)obj;

            // Exact, case-sensitive path match, unlike the case-insensitive lookups in
            // JobFileProject.
            return this.Path == that.Path;
        }

        public override int GetHashCode()
        {
            return this.Path.GetHashCode();
        }
    }
}
