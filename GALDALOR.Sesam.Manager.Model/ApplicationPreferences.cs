/*
 * Resolves the application's settings once, when the object is built. Service URLs and the default
 * workspace come from the config file's appSettings. Per-user data paths are built under the
 * current user's roaming application data folder, and the folders are created on disk if they are
 * missing. Tutorial and document folders are resolved relative to the executable's base directory.
 * Every property has a private setter, so the values stay fixed for the object's lifetime.
 */
using System.Configuration;
using System.IO;
using GALDALOR.Sesam.Manager.Common;

namespace GALDALOR.Sesam.Manager.Model
{
    public class ApplicationPreferences : IApplicationPreferences
    {
        public ApplicationPreferences()
        {
            // AppSettings yields null for a missing key, so an absent Workspace entry leaves
            // DefaultWorkspace null; the same holds for each URL below.
            DefaultWorkspace = ConfigurationManager.AppSettings["Workspace"];

            // Gives <roaming app data>\GALDALOR\SesamManager\ with a trailing separator, and the
            // folder is created before any path under it is handed out.
            var commonApplicationDataPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "GALDALOR", "SesamManager" + Path.DirectorySeparatorChar);
            IOHelper.EnsureFolderExists(commonApplicationDataPath);

            RecentJobsFile = Path.GetFullPath(Path.Combine(commonApplicationDataPath, @"GALDALOR_SesamManager.xml"));

            UserDefinedTemplatePath = Path.GetFullPath(Path.Combine(commonApplicationDataPath, @"UserDefinedTemplates"));
            IOHelper.EnsureFolderExists(UserDefinedTemplatePath);

            // GetFullPath collapses the '..', so a base directory of <root>\bin\ resolves to
            // <root>\Examples\; DocumentPath below is built the same way.
            const string tutorialPathRelativeToApplicationDomain = @"..\Examples\";
            TutorialPath = Path.GetFullPath(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, tutorialPathRelativeToApplicationDomain));

            const string documentPathRelativeToApplicationDomain = @"..\Doc\";
            DocumentPath = Path.GetFullPath(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, documentPathRelativeToApplicationDomain));

            ContactUsUrl = ConfigurationManager.AppSettings["ContactUsUrl"];
            DownloadsAndUpdatesUrl = ConfigurationManager.AppSettings["DownloadsAndUpdatesUrl"];
            SoftwareSupportUrl = ConfigurationManager.AppSettings["SoftwareSupportUrl"];
            EventsUrl = ConfigurationManager.AppSettings["EventsUrl"];
            // The value comes from the key NewsMagazineUrl, which is spelled differently from this
            // property's name.
            NewsMagzineUrl = ConfigurationManager.AppSettings["NewsMagazineUrl"];
        }
        public string DefaultWorkspace { get; private set; }

        public string RecentJobsFile { get; private set; }

        public string UserDefinedTemplatePath { get; private set; }

        public string TutorialPath { get; private set; }

        public string DocumentPath { get; private set; }

        public string ContactUsUrl { get; private set; }

        public string DownloadsAndUpdatesUrl { get; private set; }

        public string SoftwareSupportUrl { get; private set; }

        public string EventsUrl { get; private set; }

        public string NewsMagzineUrl { get; private set; }
    }
}
