using System;
using System.Windows;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// Runs the prompts on the application's thread and gives them the main window as owner.
    /// </summary>
    internal static class UiThread
    {
        public static Window MainWindow
        {
            get
            {
                var application = Application.Current;
                var window = application == null ? null : application.MainWindow;
                return window != null && window.IsVisible ? window : null;
            }
        }

        public static T Invoke<T>(Func<T> func)
        {
            var application = Application.Current;
            if (application == null || application.Dispatcher.CheckAccess())
            {
                return func();
            }

            return application.Dispatcher.Invoke(func);
        }

        public static void ShowModal(Window window)
        {
            window.Owner = MainWindow;
            window.WindowStartupLocation = window.Owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            window.ShowInTaskbar = false;
            window.ShowDialog();
        }
    }
}
