#region Using Directives

using System.Windows;
using System.Windows.Controls;
using GALDALOR.Sesam.Manager.Common;

#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// Wpf Application Service
    /// </summary>
    public class WpfApplicationService : ApplicationServiceBase
    {
        #region Fields

        /// <summary>
        /// Captured once at construction. It stays null if the service is created before an
        /// Application exists.
        /// </summary>
        private readonly Application _applicationInstance;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WpfApplicationService"/> class.
        /// </summary>
        /// <param name="eventAggregator">The event aggregator.</param>
        public WpfApplicationService(
            IEventAggregator eventAggregator)
            : base(eventAggregator)
        {
            // Cache the application instance because if we use it on a background thread, it will throw
            // a NRE as the Current application hasn't been set yet.
            _applicationInstance = Application.Current;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Core Exit
        /// </summary>
        /// <param name="exitCode">The exit code.</param>
        protected override void ExitCore(int exitCode)
        {
            // Shutdown is called on the captured instance, not on Application.Current at call
            // time.
            _applicationInstance.Shutdown(exitCode);
        }

        #endregion
    }
}
