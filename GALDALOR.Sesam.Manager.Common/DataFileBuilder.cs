namespace GALDALOR.Sesam.Manager.Common
{
    using System;
    using System.IO;
    using GALDALOR.ApplicationVersionManager.Core;

    /// <summary>
    /// Data File Builder
    /// It used to build data files and folders path
    /// </summary>
    public class DataFileBuilder
    {
        /// <summary>
        /// application data folder
        /// </summary>
        private static string appDataDir;

        /// <summary>
        /// per-user application data folder
        /// </summary>
        /// <returns>application data directory</returns>
        private static string AppDataFolder()
        {
            // The path is worked out and the folder created only on the first call; later calls
            // return the cached value. There is no lock, so two first calls at once may both run
            // this block.
            if (appDataDir == null)
            {
                var overrideFolder = string.Empty;
                if (string.IsNullOrEmpty(overrideFolder))
                {
                    var appDataRoot = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    appDataDir = Path.Combine(appDataRoot, "GALDALOR/SesamManager");
                }
                else
                {
                    appDataDir = new DirectoryInfo(overrideFolder).FullName;
                }

                // The folder is created here so callers can write files under it without checking
                // first.
                IOHelper.EnsureFolderExists(appDataDir);
            }

            return appDataDir;
        }

        /// <summary>
        /// Gets the recent files document path.
        /// </summary>
        /// <returns>the recent files document path.</returns>
        public static string GetRecentFilesDocumentPath()
        {
            return Path.Combine(AppDataFolder(), "GALDALOR_RecentFiles.xml");
        }
    }
}
