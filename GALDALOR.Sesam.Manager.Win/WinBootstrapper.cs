/*
 * Windows bootstrapper that adds a singleton preferences service to the base service setup and,
 * after the base run, builds and shows the main window. It registers the default views with the
 * view manager under string keys and creates the ribbon and shell view models from the factory. It
 * then links the two view models and binds the shell view model to a new ShellView. After showing
 * the window, it warns when the configured root workspace folder is missing.
 */
using System;
using System.Linq;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Presentation.Core;
using GALDALOR.Sesam.Manager.Presentation.Controls;

namespace GALDALOR.Sesam.Manager.Win
{
    public class WinBootstrapper : PresentationBootstrapper
    {
        protected override void ConfigureServices()
        {
            base.ConfigureServices();
            // A singleton, so every consumer that resolves the preferences service shares one
            // instance.
            Container.RegisterTypeIfMissing<IPreferencesService, PreferencesService>(ServiceLifetimeOption.Singleton);
        }

        protected override void RunCore()
        {
            base.RunCore();
            CreateShell(Container.Resolve<IViewModelFactory>());
        }

        private void CreateShell(IViewModelFactory viewModelFactory)
        {

            if (viewModelFactory == null)
                throw new ArgumentNullException("viewModelFactory");

            var viewManager = Container.Resolve<IViewManager>();
            // Ten default views are registered, each as a string key paired with its view model
            // type, before the shell is created.
            viewManager.RegisterDefaultView("startPage",             typeof(StartPageViewModel));
            viewManager.RegisterDefaultView("quickStartPage",        typeof(QuickStartPageViewModel));
            viewManager.RegisterDefaultView("applications",          typeof(ActivitiesToolViewModel));
            viewManager.RegisterDefaultView("fileOverview",          typeof(FileExplorerViewModel));
            viewManager.RegisterDefaultView("activityProperties",    typeof(ActivityPropertiesViewModel));
            viewManager.RegisterDefaultView("command",               typeof(CommandViewModel));
            viewManager.RegisterDefaultView("errorList",             typeof(ErrorListViewModel));
            viewManager.RegisterDefaultView("jobComments",           typeof(JobCommentsViewModel));
            viewManager.RegisterDefaultView("attachments",           typeof(AttachmentsViewModel));
            viewManager.RegisterDefaultView("activityRunManager",    typeof(ActivityRunManagerViewModel));

            var ribbonViewModel = viewModelFactory.CreateViewModel<RibbonViewModel>();
            var shellViewModel = viewModelFactory.CreateViewModel<ShellViewModel>();
            // This must be set before Show, because the shell's Loaded handler restores the ribbon
            // QAT state through it.
            shellViewModel.RibbonViewModel = ribbonViewModel;
            // Setting DataContext in the initializer raises DataContextChanged, which attaches the
            // DockSite to the view manager before the window loads.
            var shellView = new ShellView { DataContext = shellViewModel };
            // the job named on the command line opens after the shell's own Loaded handler has restored the layout, so it stays in front
            shellView.Loaded += (sender, e) => CmdLineArgsHelper.RunCmdLineArgs(Environment.GetCommandLineArgs().Skip(1).ToArray());
            shellView.Show();

            // Runs after Show, so the main window is already visible when any warning appears.
            CheckRootWorkspace();
        }

        private void CheckRootWorkspace()
        {
            var optionsService = Container.Resolve<IOptionsService>();
            var messageBoxService = Container.Resolve<IMessageBoxService>();
            var workspaceFolder = optionsService.Retrieve().RootWorkspace;
            // A null or empty folder setting also counts as missing, because Directory.Exists
            // returns false for it.
            if (!System.IO.Directory.Exists(workspaceFolder))
            {
                var message =
                    $"The workspace folder: \"{workspaceFolder}\" does not exist. Please reset it in Options dialog.";
                messageBoxService.Show(message, "Sesam Manager", MessageBoxButtons.OK, MessageBoxIcon.Error, false);
            }
        }
    }
}
