using System.Collections.ObjectModel;
using System.Windows.Media;
using GALDALOR.ApplicationVersionManager.Core;
using GALDALOR.BRIX.Explorer;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public partial class ApplicationStartupViewModel
    {
        /// <summary>
        /// Builds the startup tile for one application from its description, then lists the
        /// versions found for it. All services must be assigned before Refresh runs at the end.
        /// </summary>
        public ApplicationStartupViewModel(ApplicationDescription description, ISesamApplicationService sesamApplicationService,
            IOptionsService optionsService, IModalDialogs modalDialogs, IFolderDialogService folderDialogService,
            IMessageBoxService messageBoxService)
        {
            _sesamApplicationService = sesamApplicationService;
            _optionsService = optionsService;
            _modalDialogs = modalDialogs;
            _folderDialogService = folderDialogService;
            _messageBoxService = messageBoxService;
            _applications = new ObservableCollection<Application>();
            Name = description.Name;
            // When the description has no display name, the internal name is shown instead.
            DisplayName = description.DisplayName ?? description.Name;
            ImageSource = description.ImageSource;
            // Without an expand image, a blank default is used. The line below keeps that blank
            // unscaled (Stretch.None). Both lines must test the same condition.
            ExpandImageSource = string.IsNullOrEmpty(description.ExpandImageSource) ? DefaultBlankImage : description.ExpandImageSource;
            StretchStyle = string.IsNullOrEmpty(description.ExpandImageSource) ? Stretch.None : Stretch.Uniform;
            ShortDescription = description.ShortDescription;
            ExpandDescription = description.ExpandDescription;
            RunCommand = new DelegateCommand<Application>(Run, CanRun);
            Refresh();
        }

        /// <summary>
        /// Lists the installed versions of the application.
        /// </summary>
        public override void Refresh()
        {
            // The list is cleared first, so a missing service leaves it empty rather than showing
            // versions from an earlier lookup.
            _applications.Clear();
            if (_sesamApplicationService == null)
            {
                return;
            }

            foreach (var application in _sesamApplicationService.FindApplications(Name))
            {
                _applications.Add(application);
            }
        }

        /// <summary>
        /// Asks for the folder the application starts in (LaunchAppView).
        /// </summary>
        private bool? TrySpecifyWorkingDirectory(out string workingDirectory)
        {
            var viewModel = new LaunchAppViewModel(_optionsService, _folderDialogService, _messageBoxService);
            var accepted = _modalDialogs.ShowDialog(string.Format("Start {0}", DisplayName), viewModel, new LaunchAppView());
            workingDirectory = viewModel.WorkingDirectory;
            // Returns false when the dialog is cancelled or accepted with no folder. Only true or
            // false is ever returned. workingDirectory is assigned in every case.
            return accepted && !string.IsNullOrEmpty(workingDirectory);
        }
    }
}
