using System;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// A model of a recently accessed file.
    /// </summary>
    public class RecentFile : IEquatable<RecentFile>
    {
        /// <summary>
        /// Initializes a new instance of the RecentFile class.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        public RecentFile(string path)
            : this(path, DateTime.Now)
        {
        }

        /// <summary>
        /// Initializes a new instance of the RecentFile class.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        /// <param name="dateTime">
        /// The date and time the file was last accessed.
        /// </param>
        public RecentFile(string path, DateTime dateTime)
        {
            this.Path = path;
            this.DateTime = dateTime;
        }

        /// <summary>
        /// Gets the date and time the file was last accessed.
        /// </summary>
        public DateTime DateTime { get; private set; }

        /// <summary>
        /// Gets the file path.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="other">An object to evaluate against this instance.</param>
        /// <returns>
        /// True if the specified object has the same path as this instance;
        /// otherwise, False.
        /// </returns>
        public bool Equals(RecentFile other)
        {
            // Identity is the path alone, compared case-insensitively. The access time is ignored,
            // so reopening a file matches its earlier entry.
            return other != null &&
                   this.Path.Equals(other.Path, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="obj">An object to evaluate against this instance.</param>
        /// <returns>
        /// True if the specified object has the same path as this instance;
        /// otherwise, False.
        /// </returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as RecentFile);
        }

        /// <summary>
        /// Returns the hash code of this instance.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // Upper-casing keeps paths that differ only in case on the same hash, as Equals
            // requires. Path must be non-null for both hashing and equality.
            return this.Path.ToUpper().GetHashCode();
        }
    }
}
