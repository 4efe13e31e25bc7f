/*
 * Forwards recent-file lookups and additions to an IRecentFilesDataContext, and adds a directory
 * lookup with fallbacks on top.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GALDALOR.Sesam.Manager.Common
{
    public class RecentFileManager : IRecentFileManager
    {
        private readonly IRecentFilesDataContext _dataContext;

        public RecentFileManager(IRecentFilesDataContext dataContext)
        {
            _dataContext = dataContext;
        }

        public IEnumerable<RecentFile> GetRecentFiles(string tag)
        {
            return _dataContext.GetRecentFiles(tag);
        }

        public RecentFile GetMostRecentFile(string tag)
        {
            return _dataContext.GetMostRecentFile(tag);
        }

        /// <summary>
        /// The fallback order is the folder of the tag's newest file if it exists, then defaultDir
        /// if it exists, then the user's Personal folder. For example, a newest file "C:\a\b.xml"
        /// gives "C:\a" when that folder exists.
        /// </summary>
        public string GetMostRecentDirectoryOrDefault(string tag, string defaultDir)
        {
            RecentFile mostRecentFile = this.GetMostRecentFile(tag);
            if (mostRecentFile != null && !string.IsNullOrWhiteSpace(mostRecentFile.Path))
            {
                string directory = Path.GetDirectoryName(mostRecentFile.Path);
                if (!string.IsNullOrWhiteSpace(directory) && Directory.Exists(directory))
                {
                    return directory;
                }
            }

            // Directory.Exists returns false for a null or empty defaultDir, so such a value falls
            // through to the Personal folder.
            if (Directory.Exists(defaultDir))
            {
                return defaultDir;
            }

            return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        }

        public void AddRecentFile(string tag, string recentFile)
        {
            // The RecentFile constructor stamps the entry with DateTime.Now.
            _dataContext.AddRecentFile(tag, new RecentFile(recentFile));
        }
    }
}
