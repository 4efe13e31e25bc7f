using System;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// Defines a mechanism for requesting the application exit, regardless of the architecture
    /// of the WPF application.
    /// </summary>
    public interface IApplicationService
    {
        /// <summary>
        /// The exiting of the application event
        /// </summary>
        event EventHandler<ApplicationExitingEventArgs> ApplicationExiting;

        /// <summary>
        /// The application exit event
        /// </summary>
        event EventHandler<ApplicationExitEventArgs> ApplicationExit;

        /// <summary>
        /// Checks if the application can exit.
        /// </summary>
        /// <returns></returns>
        bool CanExit();

        /// <summary>
        /// Exits the application
        /// </summary>
        /// <param name="exitCode"></param>
        void Exit(int exitCode);

        /// <summary>
        /// Requests that the Application exit, and fires all pertianent events.
        /// </summary>
        bool RequestExit(int exitCode);
    }
}
