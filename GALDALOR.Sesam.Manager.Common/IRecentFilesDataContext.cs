/*
 * Storage for recent-file lists, which keeps RecentFile records grouped by a tag string.
 */
using System.Collections.Generic;

namespace GALDALOR.Sesam.Manager.Common
{
    public interface IRecentFilesDataContext
    {
        IEnumerable<RecentFile> GetRecentFiles(string tag);
        RecentFile GetMostRecentFile(string tag);
        void AddRecentFile(string tag, RecentFile recentFile);
    }
}
