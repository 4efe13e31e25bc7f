/*
 * Read-only preference paths and web addresses. Every member is a string getter, so callers can't
 * change preferences through this interface.
 */
namespace GALDALOR.Sesam.Manager.Model
{
    public interface IApplicationPreferences
    {
        string DefaultWorkspace { get; }

        string RecentJobsFile { get; }

        string UserDefinedTemplatePath { get; }

        string TutorialPath { get; }

        string DocumentPath { get; }

        string ContactUsUrl { get; }

        string DownloadsAndUpdatesUrl { get; }

        string SoftwareSupportUrl { get; }

        string EventsUrl { get; }

        string NewsMagzineUrl { get; }
    }
}
