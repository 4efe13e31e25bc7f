/*
 * Holds recent-file groups in a tag-keyed dictionary that is filled once from XML at construction
 * and rewritten in full after each AddRecentFile. The XML comes either from the file at Uri or
 * from a string passed to the constructor; in the string case, Save replaces that string instead
 * of writing a file. Reads return files newest first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// Xml implementation of <see cref="IRecentFilesDataContext"/>.
    /// </summary>
    public class XmlRecentFilesDataContext : IRecentFilesDataContext
    {
        /// <summary>
        /// This is the trim point for AddRecentFile only; Load keeps every valid entry, so a group
        /// listing seven files loads all seven.
        /// </summary>
        private const int Capacity = 5;
        /// <summary>
        /// Used both to write and to parse dates, so only whole seconds survive a save and reload.
        /// </summary>
        private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        private const string RootElementName = "SesamManagerRecentFiles";
        private const string FileGroupElementName = "RecentFileGroup";
        private const string FileElementName = "RecentFile";
        private const string VersionAttributeName = "Version";
        private const string TagAttributeName = "Tag";
        private const string DescriptionAttributeName = "Description";
        private const string DateTimeAttributeName = "DateTime";
        private const string PathAttributeName = "Path";
        /// <summary>
        /// Null means file mode using Uri; otherwise it holds the XML text, which each Save
        /// replaces.
        /// </summary>
        private string _content;

        public string Uri
        {
            get; 
            private set; 
        }

        public XmlRecentFilesDataContext(string content)
        {
            this._content = content;
            this.RecentFileGroups = new Dictionary<string, RecentFileGroup>();
            this.Load();
        }

        /// <summary>
        /// Keyed by tag with the default case-sensitive comparer, so "ImportJs" and "importjs" are
        /// separate groups.
        /// </summary>
        private IDictionary<string, RecentFileGroup> RecentFileGroups
        {
            get; 
            set; 
        }

        /// <summary>
        /// Initializes a new instance of the Xml recent files data context class.
        /// </summary>
        public XmlRecentFilesDataContext()
        {
            // CheckRecentFilesDocument creates an empty root document when none exists, so Load
            // has a file to read.
            this.Uri = DataFileBuilder.GetRecentFilesDocumentPath();

            CheckRecentFilesDocument(this.Uri);

            this.RecentFileGroups = new Dictionary<string, RecentFileGroup>();
            this.Load();
        }

        /// <summary>
        /// Load recent files data context from xml file.
        /// </summary>
        private void Load()
        {
            // DTDs are refused and no external resources are resolved; a document that contains a
            // DTD makes reading throw.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            XDocument doc;
            using (var reader = this._content == null ? XmlReader.Create(this.Uri, settings) : XmlReader.Create(new StringReader(this._content), settings))
            {
                doc = XDocument.Load(reader);
            }

            if (doc.Root == null)
            {
                return;
            }

            foreach (var element in doc.Root.Elements(FileGroupElementName))
            {
                var tag = GetAttributeValue(element, TagAttributeName);
                var description = GetAttributeValue(element, DescriptionAttributeName);

                // A group without a Tag attribute is skipped together with all its files.
                if (tag != null)
                {
                    // Several elements with the same tag merge into one group, which keeps the
                    // first element's description.
                    if (!this.RecentFileGroups.ContainsKey(tag))
                    {
                        var recentFileGroup = new RecentFileGroup(tag, description ?? string.Empty);
                        this.RecentFileGroups.Add(tag, recentFileGroup);
                    }

                    foreach (var fileElement in element.Elements(FileElementName))
                    {
                        var path = GetAttributeValue(fileElement, PathAttributeName);
                        var dateTimeString = GetAttributeValue(fileElement, DateTimeAttributeName);

                        DateTime dateTime;
                        // Entries with a missing or malformed DateTime are dropped; parsing uses
                        // the current culture because the provider is null.
                        if (DateTime.TryParseExact(dateTimeString, DateTimeFormat, null, DateTimeStyles.AllowWhiteSpaces, out dateTime))
                        {
                            // RecentFileGroup.Add replaces an entry with the same path, ignoring
                            // case, so among duplicates the last one in the document wins.
                            this.RecentFileGroups[tag].Add(new RecentFile(path, dateTime));
                        }
                    }
                }
            }
        }

        private void Save()
        {
            // The whole document is rebuilt from memory, so any content that Load ignored is lost.
            var root = new XElement(RootElementName);
            root.Add(new XAttribute(VersionAttributeName, VersionHelper.GetMajorMinorVersionNumber()));
            foreach (var key in this.RecentFileGroups.Keys)
            {
                var groupElement = new XElement(
                    FileGroupElementName,
                    new XAttribute(TagAttributeName, this.RecentFileGroups[key].Tag),
                    new XAttribute(DescriptionAttributeName, this.RecentFileGroups[key].Description));
                var files = this.RecentFileGroups[key].Files.OrderByDescending(f => f.DateTime);
                foreach (var file in files)
                {
                    groupElement.Add(new XElement(
                        FileElementName,
                        new XAttribute(DateTimeAttributeName, file.DateTime.ToString(DateTimeFormat)),
                        new XAttribute(PathAttributeName, file.Path)));
                }

                root.Add(groupElement);
            }

            if (this._content == null)
                root.Save(this.Uri);
            else
                this._content = root.ToString();
        }

        /// <summary>
        /// Check XML based recent files document existing.
        /// </summary>
        /// <param name="uri">Recent files document Uri</param>
        private static void CheckRecentFilesDocument(string uri)
        {
            if (File.Exists(uri)) 
                return;

            var root = new XElement(RootElementName);
            root.Save(uri);
        }

        private static string GetAttributeValue(XElement element, XName name)
        {
            var attribute = element.Attribute(name);
            if (attribute == null)
            {
                return null;
            }

            return attribute.Value;
        }

        /// <summary>
        /// Get recent file list for one specified group.
        /// </summary>
        /// <param name="tag">Recent file group tag</param>
        /// <returns>a list of recent file</returns>
        public IEnumerable<RecentFile> GetRecentFiles(string tag)
        {
            // An unknown tag yields null, not an empty sequence; GetMostRecentFile checks for it,
            // and RecentFileManager passes it straight on.
            if (!this.RecentFileGroups.ContainsKey(tag))
            {
                return null;
            }

            // This is a deferred query over the live set, so it reflects later adds and removes;
            // files with equal DateTime come out in set order.
            return this.RecentFileGroups[tag].Files.OrderByDescending(f => f.DateTime);
        }

        /// <summary>
        /// Get the most recent opened branch from recent file group.
        /// </summary>
        /// <param name="tag">Recent file group tag</param>
        /// <returns>The most recent opened branch</returns>
        public RecentFile GetMostRecentFile(string tag)
        {
            IEnumerable<RecentFile> recentFiles = this.GetRecentFiles(tag);

            if (recentFiles == null)
            {
                return null;
            }

            // Returns the newest file, or null when the group is empty.
            return recentFiles.FirstOrDefault();
        }

        /// <summary>
        /// Add one branch to recent file group.
        /// </summary>
        /// <param name="tag">Recent file group tag</param>
        /// <param name="recentFile">A recent file</param>
        public void AddRecentFile(string tag, RecentFile recentFile)
        {
            if (!this.RecentFileGroups.ContainsKey(tag))
            {
                var recentFileGroup = new RecentFileGroup(tag, string.Empty);
                this.RecentFileGroups.Add(tag, recentFileGroup);
            }

            // Adding a path that is already present replaces that entry, giving it the new
            // timestamp.
            this.RecentFileGroups[tag].Add(recentFile);

            var list = this.GetRecentFiles(tag).ToList();
            // Trimming happens only at an exact count of Capacity + 1. A group of five that gains
            // a new path reaches six and drops the oldest, which is the last in newest-first
            // order; a group loaded with seven that gains one stays at eight.
            if (list.Count() == Capacity + 1)
            {
                this.RecentFileGroups[tag].Remove(list.Last());
            }

            // Every add persists the full document, either to the file or to _content.
            this.Save();
        }
    }
}
