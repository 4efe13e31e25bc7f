using GALDALOR.BRIX.Explorer;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Presentation.Controls;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// Registers the services of the user interface on top of the model's services.
    /// IContainerFacade is registered by the container adapter itself.
    /// </summary>
    public class PresentationBootstrapper : CoreBootstrapper
    {
        protected override void ConfigureServices()
        {
            Container.RegisterTypeIfMissing<IEventAggregator, EventAggregator>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IApplicationService, WpfApplicationService>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IViewModelFactory, ViewModelFactory>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IViewFactory, ViewFactory>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IViewManager, ViewManager>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IJobViewManager, JobViewManager>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IRecentFilesDataContext, XmlRecentFilesDataContext>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IRecentFileManager, RecentFileManager>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IMessageBoxService, MessageBoxService>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IOpenFileDialogService, OpenFileDialogService>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<ISaveFileDialogService, SaveFileDialogService>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IFolderDialogService, FolderDialogService>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IOverwriteFileDialogService, OverwriteFileDialogService>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IProgressBarService, ProgressBarService>(ServiceLifetimeOption.Singleton);
            Container.RegisterTypeIfMissing<IModalDialogs, ModalDialogs>(ServiceLifetimeOption.Singleton);
            base.ConfigureServices();
        }
    }
}
