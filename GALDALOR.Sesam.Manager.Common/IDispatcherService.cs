using System;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// Runs work on the UI thread; CheckAccess tells whether the caller is already there, so Invoke
    /// can be skipped.
    /// </summary>
    public interface IDispatcherService
    {
        /// <summary>
        /// Invokes a specify Action on the UI thread.
        /// </summary>
        /// <param name="action">An Action to invoke on the UI thread</param>
        void Invoke(Action action);

        /// <summary>
        /// Returns True if you are accessing an object from the thread that the object was
        /// created on
        /// </summary>
        /// <returns>
        /// True if the current thread is in the dispatcher's thread; otherwise, false
        /// </returns>
        bool CheckAccess();
    }
}
