/*
 * Names one file in a job project by folder and name, with flags that the project uses to keep
 * generated entries (not Excludable, IsReadonly) apart from files that clean and delete operations
 * may remove.
 */
namespace GALDALOR.Sesam.Manager.Model
{
    using System;
    using System.IO;
    using System.Xml.Serialization;

    public class SesamFile
    {
        public SesamFile()
        {
        }

        /// <summary>
        /// Defaults describe a file a user added: excludable, writable and not logical. Generated
        /// entries override these with object initializers.
        /// </summary>
        public SesamFile(string name, string folder = null)
        {
            this.Name = name;
            this.Folder = folder;
            this.Excludable = true;
            this.IsReadonly = false;
            this.IsLogical = false;
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Folder { get; set; }

        [XmlAttribute]
        public bool Excludable { get; set; }

        [XmlAttribute]
        public bool IsReadonly { get; set; }

        [XmlAttribute]
        public bool IsLogical { get; set; }

        /// <summary>
        /// Two entries are equal when Path.Combine of folder and name match ignoring case, so a
        /// null folder or name counts as empty. Example: ("a.js", "C:\W") equals ("A.JS", "c:\w").
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is SesamFile))
            {
                return false;
            }

            var that = (SesamFile)obj;

            return string.Compare(Path.Combine(this.Folder ?? string.Empty, this.Name ?? string.Empty),
                                  Path.Combine(that.Folder ?? string.Empty, that.Name ?? string.Empty),
                                  StringComparison.OrdinalIgnoreCase) == 0;
        }

        public override int GetHashCode()
        {
            return Path.Combine(this.Folder ?? string.Empty, this.Name ?? string.Empty).GetHashCode();
        }
    }
}
