using System.Windows.Media.Animation;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// Interface to be used for mocking the dialogs in the unit tests
    /// of view models using dialogs.
    /// </summary>
    public interface IDialogWindow
    {
        object DataContext { get; set; }
        /// <summary>
        /// Invokes this._window.Close()
        /// </summary>
        void Close();

        void ConfigureContent(object view);

        /// <summary>
        /// Mirrors WPF Window.ShowDialog, which blocks until the window closes and returns a
        /// nullable result.
        /// </summary>
        bool? ShowDialog();
    }
}
