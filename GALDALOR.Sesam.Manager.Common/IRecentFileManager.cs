using System.Collections.Generic;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// Keeps recently opened files per tag, so different features keep separate histories.
    /// AddRecentFile takes a plain path string, while the storage interface IRecentFilesDataContext
    /// takes RecentFile objects.
    /// </summary>
    public interface IRecentFileManager
    {
        /// <summary>
        /// returns the most recently opened files for a given tag
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        IEnumerable<RecentFile> GetRecentFiles(string tag);

        /// <summary>
        /// returns the most recent file for a given tag
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        RecentFile GetMostRecentFile(string tag);

        /// <summary>
        /// returns the most recent folder or the default folder if the storage does not have a record
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="defaultDir"></param>
        /// <returns></returns>
        string GetMostRecentDirectoryOrDefault(string tag, string defaultDir);

        /// <summary>
        /// adds a recently opened file to storage with a tag
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="recentFile"></param>
        void AddRecentFile(string tag, string recentFile);
    }
}
