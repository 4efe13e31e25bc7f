/*
 * Base view model with an overridable Refresh that does nothing, and a start-page entry that shows
 * one application's name, images and description and launches its executable. Run decides whether
 * a working folder is needed, asks the user for one when it is, and hands over to RunCore, which
 * starts the process and reports any failure in a message box instead of throwing.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;
using GALDALOR.ApplicationVersionManager.Core;
using GALDALOR.BRIX.Explorer;
using GALDALOR.BRIX.Explorer.Services;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public class StartupViewModel : ViewModelBase
    {
        /// <summary>
        /// Does nothing here; derived models can override it.
        /// </summary>
        public virtual void Refresh()
        {
        }
    }

    public partial class ApplicationStartupViewModel : StartupViewModel
    {
        private const string DefaultBlankImage = "/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/blank1x1.png";
        private readonly ISesamApplicationService _sesamApplicationService;
        private readonly IOptionsService _optionsService;
        private readonly IModalDialogs _modalDialogs;
        private readonly IFolderDialogService _folderDialogService;
        private readonly IMessageBoxService _messageBoxService;
        private readonly ObservableCollection<Application> _applications;

        public ObservableCollection<Application> Applications
        {
            get { return _applications; }
        }


        public string Name { get; private set; }

        public string DisplayName { get; private set; }

        public string ImageSource { get; private set; }

        public string ExpandImageSource { get;  private set; }

        public string ShortDescription { get; private set; }

        public string ExpandDescription { get; private set; }

        public Stretch StretchStyle { get; private set;  }

        /// <summary>
        /// Falls back to DisplayName alone when ShortDescription is null, empty or whitespace;
        /// otherwise e.g. Editor and Model editing give Editor: Model editing.
        /// </summary>
        public string ApplicationTitle
        {
            get
            {
                if(string.IsNullOrWhiteSpace(ShortDescription))
                {
                    return DisplayName;
                }
                return DisplayName + ": " + ShortDescription;
            }
        }


        public ICommand RunCommand { get; private set; }

        public void Run(Application application)
        {
            //Notice: there are 2 days to start a application:
            // 1:start a application without a folder,
            // 2:start a application with a folder
            string workingDirectory = null;
            // The user is asked for a folder only when the application needs a workspace and no
            // special workspace applies; NeedToUseSpecialWorkspace can fill workingDirectory
            // through ref. Any answer other than true ends the run without starting anything, and
            // on the other paths workingDirectory may stay null.
            if (!ApplicationNames.NoNeedToSpecifyWorkspace(application.Name)
                && !ApplicationNames.NeedToUseSpecialWorkspace(application, ref workingDirectory))
            {
                bool? selection = TrySpecifyWorkingDirectory(out workingDirectory);
                if (selection != true)
                {
                    return;
                }
            }
            RunCore(application, workingDirectory);
        }

        private void RunCore(Application application, string workingDirectory)
        {
            try
            {
                // The /status=new argument is chosen from this entry's Name, not from the
                // application passed in.
                var arguments = ApplicationNames.IsFaceltOrSafeinProgrames(Name) ? "/status=new" : string.Empty;

                var startInfo = new ProcessStartInfo
                                    {
                                        FileName = application.ExeFilePath,
                                        WorkingDirectory = workingDirectory,
                                        Arguments = arguments
                                    };
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                // Any failure to start is shown with the executable path and the exception message
                // and is not rethrown.
                _messageBoxService.Show
                ( 
                    string.Format("Cannot start '{0}'.\r\n\r\nDetails:\r\n{1}", application.ExeFilePath, ex.Message), 
                    "Run application"
                );
            }
        }

        /// <summary>
        /// True only for a non-null application whose executable file exists at the moment of the
        /// call.
        /// </summary>
        public bool CanRun(Application application)
        {
            return application != null && File.Exists(application.ExeFilePath);
        }

    }
}
