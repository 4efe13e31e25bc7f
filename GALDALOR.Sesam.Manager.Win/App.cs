using System;
using System.Windows;

namespace GALDALOR.Sesam.Manager.Win
{
    /// <summary>
    /// The program: a WPF application that starts the bootstrapper, which registers the services and shows the shell.
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// WPF requires the UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // The application ends when the main window closes, even if other windows are still
            // open.
            var app = new App { ShutdownMode = ShutdownMode.OnMainWindowClose };
            app.Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // The base startup runs before the bootstrapper builds the services and the shell.
            base.OnStartup(e);
            new WinBootstrapper().Run();
        }
    }
}
