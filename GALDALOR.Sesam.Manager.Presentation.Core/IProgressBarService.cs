using System;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    public interface IProgressBarService
    {
        /// <summary>
        /// Shows the progress bar and sets the input parameters on the View Model
        /// </summary>
        /// <param name="message">Message to the user</param>
        /// <param name="cancelAction">User may cancel progress bar operation using this Action delegate</param>
        /// <param name="isIndeterminate">Set to true for Indeterminate Progress Bar</param>
        /// <param name="autoDismissUponComplete">Set to true to automatically dismiss upon 100 percent Progress</param>
        void Show(string message, Action cancelAction, bool isIndeterminate, bool autoDismissUponComplete);
        /// <summary>
        /// Close the Progress Window
        /// </summary>
        void Dismiss();

        /// <summary>
        /// Updates the progress though this property
        /// </summary>
        void UpdateProgress(double progress);
    }
}
