/*
 * Backs a start page document where each command opens either a web address or a local PDF, and
 * every location comes from the injected application preferences. Web commands hand the address
 * straight to Process.Start, while document commands join a folder preference with a fixed
 * relative path and go through OpenDocument. OpenDocument checks that the file exists and reports
 * a missing file or any launch error through the message box service instead of throwing. The
 * title and version text are set once in the constructor and never change afterwards.
 */
using System;
using System.IO;
using System.Windows.Input;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Presentation.Core;
using Process = System.Diagnostics.Process;
namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public sealed class StartPageViewModel : DocumentViewModel
    {
        private readonly IApplicationPreferences _applicationPreferences;
        private readonly IMessageBoxService _messageBoxService;

        /// <summary>
        /// Every command is built here from an execute action alone, and no other code in this
        /// class calls the private setters, so each command object stays the same for the view
        /// model's lifetime.
        /// </summary>
        public StartPageViewModel(IEventAggregator eventAggregator, IApplicationPreferences applicationPreferences, IMessageBoxService messageBoxService)
            : base(eventAggregator)
        {
            _applicationPreferences = applicationPreferences;
            _messageBoxService = messageBoxService;
            Title = "Start Page";
            Version = VersionHelper.GetSesamStyleVersionNumber();
            OpenDownloadsAndUpdatesCommand = new DelegateCommand(OpenDownloads);
            OpenEventsCommand = new DelegateCommand(OpenEvents);
            OpenMagazineCommand = new DelegateCommand(OpenMagazine);
            OpenSoftwareSupportCommand = new DelegateCommand(OpenSupport);
            OpenFloaterCommand = new DelegateCommand(OpenFloater);
            OpenIntroductionCommand = new DelegateCommand(OpenIntroduction);
            OpenSemiExampleCommand = new DelegateCommand(OpenSemiExample);
            OpenTemplateCommand = new DelegateCommand(OpenTemplate);
            OpenBuildPileSoilTemplateCommand = new DelegateCommand(OpenBuildPileSoilTemplate);
            OpenSimpleJacketAnalysisCommand = new DelegateCommand(OpenSimpleJacketAnalysis);
        }

        /// <summary>
        /// Returns a fixed identifier, so every instance of this view model reports the same Uid.
        /// </summary>
        public override string Uid
        {
            get { return "startPage"; }
        }

        /// <summary>
        /// Filled once in the constructor from the version helper; the setter is private, so views
        /// can only read it.
        /// </summary>
        public string Version
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the handler of command for opening download-and-update web.
        /// </summary>
        public ICommand OpenDownloadsAndUpdatesCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the handler of command for opening event web.
        /// </summary>
        public ICommand OpenEventsCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the handler of command for opening floater document.
        /// </summary>
        public ICommand OpenFloaterCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the handler of command for opening introduction document.
        /// </summary>
        public ICommand OpenIntroductionCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the handler of command for opening magazine web.
        /// </summary>
        public ICommand OpenMagazineCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the handler of command for opening semi-submersible example document.
        /// </summary>
        public ICommand OpenSemiExampleCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the handler of command for opening software-support web.
        /// </summary>
        public ICommand OpenSoftwareSupportCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the handler of command for opening template document.
        /// </summary>
        public ICommand OpenTemplateCommand
        {
            get;
            private set;
        }

        public ICommand OpenBuildPileSoilTemplateCommand
        {
            get;
            private set;
        }

        public ICommand OpenSimpleJacketAnalysisCommand { get; private set; }


        private void OpenDownloads()
        {
            OpenWebPage(_applicationPreferences.DownloadsAndUpdatesUrl);
        }

        private void OpenEvents()
        {
            OpenWebPage(_applicationPreferences.EventsUrl);
        }

        private void OpenMagazine()
        {
            OpenWebPage(_applicationPreferences.NewsMagzineUrl);
        }

        private void OpenSupport()
        {
            OpenWebPage(_applicationPreferences.SoftwareSupportUrl);
        }

        private void OpenFloater()
        {
            // The relative part is not rooted, so Path.Combine appends it to TutorialPath; for
            // example, a TutorialPath of T:\docs gives T:\docs\Floater\Floater analysis.pdf.
            var path = Path.Combine(_applicationPreferences.TutorialPath, @"Floater\Floater analysis.pdf");
            OpenDocument("Floater Analysis", path);
        }

        private void OpenIntroduction()
        {
            var path = Path.Combine(_applicationPreferences.TutorialPath, @"Introduction\Getting Started.pdf");
            OpenDocument("Getting Started", path);
        }

        private void OpenSemiExample()
        {
            // Unlike the tutorial commands, this document comes from DocumentPath rather than
            // TutorialPath and sits directly in that folder.
            var path = Path.Combine(_applicationPreferences.DocumentPath, "SemisubmersibleExample.pdf");
            OpenDocument("Semisubmersible Example", path);
        }

        private void OpenTemplate()
        {
            var path = Path.Combine(_applicationPreferences.TutorialPath, @"Template\Build template.pdf");
            OpenDocument("Build template", path);
        }

        private void OpenBuildPileSoilTemplate()
        {
            var path = Path.Combine(_applicationPreferences.TutorialPath, @"PileSoilTemplate\SesamManager_Tutorial_PileSoilTemplate.pdf");
            OpenDocument("Build Pile/Soil Template", path);
        }

        private void OpenSimpleJacketAnalysis()
        {
            var path = Path.Combine(_applicationPreferences.TutorialPath, @"JacketAnalysis\SesamManager_Tutorial_JacketAnalysis.pdf");
            OpenDocument("Simple Jacket Analysis", path);
        }

        private static void OpenWebPage(string url)
        {
            // Process.Start hands the string to the system's default handler; unlike OpenDocument,
            // any exception it throws is not caught here and reaches the command's caller.
            Process.Start(url);
        }

        private void OpenDocument(string docName, string docPath)
        {
            try
            {
                // A missing file is reported in a message box instead of being launched, and the
                // box title is the document's display name.
                if (File.Exists(docPath))
                {
                    // Process.Start opens the PDF in whatever program is registered for that file
                    // type.
                    Process.Start(docPath);
                }
                else
                {
                    _messageBoxService.Show(string.Format("The document '{0}' does not exist.", docPath), docName, MessageBoxButtons.OK, MessageBoxIcon.Error, false);
                }
            }
            catch (Exception exception)
            {
                // Any failure while checking or launching the file, such as no program being
                // registered for PDF files, is shown as its message rather than passed on to the
                // caller.
                _messageBoxService.Show(exception.Message, docName, MessageBoxButtons.OK, MessageBoxIcon.Error, false);
            }
        }
    }
}
