/*
 * Backs the WPF ribbon. Each public ICommand property is created on first read and routes to a
 * private method that creates, opens, saves, imports, exports or runs jobs, starts tools or
 * manages views. Handlers read the current job or activity from the job manager and report
 * failures in message boxes instead of throwing. The injected open and save file dialog services
 * are shared, so every handler sets title, filter, extension and folder before showing them.
 * Customized zip export passes the dialog's choices to ZipFiles, which prepares a cloned job and
 * hands off to the background export in ExportZipAsync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.UI;
using GALDALOR.BRIX.Explorer;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Commons.ObservableModel.UndoRedo;
using GALDALOR.Commons.ObservableModel.Utilities;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Model.Utilities;
using GALDALOR.Sesam.Manager.Presentation.Controls;
using GALDALOR.Sesam.Manager.Presentation.Controls.Commands;
using GALDALOR.Sesam.Manager.Presentation.Core;
using log4net;
using Microsoft.Win32;
using InputMode = GALDALOR.Sesam.Manager.Model.InputMode;

namespace GALDALOR.Sesam.Manager.Win
{
    /// <summary>
    /// Everything it needs comes through the constructor; the ribbon control itself is assigned
    /// later through Ribbon.
    /// </summary>
    public class RibbonViewModel : ViewModelBase
    {
        #region New
        /// <summary>
        /// Caption for the zip export message boxes and the customized export dialog, shared by the
        /// plain and customized zip paths.
        /// </summary>
        private const string ExportZipTitle = "Export Zip";
        private readonly IViewManager _viewManager;
        private readonly IJobManager _jobManager;
        private readonly IApplicationService _applicationService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IViewModelFactory _viewModelFactory;
        private readonly ISesamApplicationService _sesamApplicationService;
        private readonly IImportExportService _importExportService;
        private readonly IOptionsService _optionsService;
        private readonly IRecentFileManager _recentFileManager;
        private readonly IMessageBoxService _messageBoxService;
        private readonly IModalDialogs _modalDialogs;
        private readonly IOpenFileDialogService _openFileDialogService;
        private readonly ISaveFileDialogService _saveFileDialogService;

        /// <summary>
        /// Only stores the services and wires up messages. The subscriptions are skipped when no
        /// aggregator is given, but the view model factory is used without a check to build the
        /// recent jobs and help child view models.
        /// </summary>
        public RibbonViewModel(IViewManager viewManager, IJobManager jobManager, IApplicationService applicationService, IEventAggregator eventAggregator, IViewModelFactory viewModelFactory, ISesamApplicationService sesamApplicationService, IImportExportService importExportService, IOptionsService optionsService, IRecentFileManager recentFileManager, IMessageBoxService messageBoxService, IModalDialogs modalDialogs, IOpenFileDialogService openFileDialogService, ISaveFileDialogService saveFileDialogService)
        {
            _viewManager = viewManager;
            _jobManager = jobManager;
            _applicationService = applicationService;
            _eventAggregator = eventAggregator;
            _viewModelFactory = viewModelFactory;
            _sesamApplicationService = sesamApplicationService;
            _importExportService = importExportService;
            _optionsService = optionsService;
            _recentFileManager = recentFileManager;
            _messageBoxService = messageBoxService;
            _modalDialogs = modalDialogs;
            _openFileDialogService = openFileDialogService;
            _saveFileDialogService = saveFileDialogService;

            if (_eventAggregator != null)
            {
                _eventAggregator.Subscribe<CurrentJobChangedMessage>(HandleCurrentJobChanged);
                // Closes the application menu whenever any part of the program publishes a
                // RequestCloseApplicationMenuMessage.
                _eventAggregator.Subscribe<RequestCloseApplicationMenuMessage>(HandleRequestCloseApplicationMenu);
            }

            RecentJobsViewModel = _viewModelFactory.CreateViewModel<RecentJobsViewModel>();
            HelpViewModel = _viewModelFactory.CreateViewModel<HelpViewModel>();
        }

        /// <summary>
        /// Assigned from outside after construction; LoadRibbonQatState, SaveRibbonQatState and the
        /// close-menu handler dereference it without a null check.
        /// </summary>
        public ActiproSoftware.Windows.Controls.Ribbon.Ribbon Ribbon { get; set; }
        public RecentJobsViewModel RecentJobsViewModel { get; private set; }
        public HelpViewModel HelpViewModel { get; private set; }

        /// <summary>
        /// Restores the quick access toolbar from a string produced earlier by SaveRibbonQatState,
        /// or fills it with defaults when there is none.
        /// </summary>
        public void LoadRibbonQatState(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                // With no saved state, the toolbar gets clones of the ribbon's common items, so
                // the common items collection keeps its own instances; a WPF element can have only
                // one parent.
                foreach (var element in Ribbon.QuickAccessToolBarCommonItems)
                {
                    DependencyObject clone = CloneService.CreateClone(element);
                    Ribbon.QuickAccessToolBarItems.Add((UIElement)clone);
                }
            }
            else
            {
                // Any exception from deserializing the saved string is caught and ignored, so a
                // malformed stored state never leaves this method; unlike the empty case, no
                // defaults are added then.
                try
                {
                    Ribbon.DeserializeQuickAccessToolBarItems(s);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Produces the string LoadRibbonQatState reads back; an empty or null value there makes
        /// the toolbar fall back to the common items.
        /// </summary>
        public string SaveRibbonQatState()
        {
            string result = Ribbon.SerializeQuickAccessToolBarItems();
            return result;
        }

        /// <summary>
        /// Refreshes the first open ActivityPropertiesViewModel tool so the properties panel shows
        /// what an import changed; nothing happens when that panel is not open.
        /// </summary>
        private void RefreshActivityPropertiesView()
        {
            ActivityPropertiesViewModel view = _viewManager.GetTools().OfType<ActivityPropertiesViewModel>().FirstOrDefault();
            if (view != null)
            {
                view.Refresh();
            }
        }

        /// <summary>
        /// Shows the options window modally at 550 by 550, centred on the main window and hidden
        /// from the taskbar; a new OptionsViewModel is created for every opening.
        /// </summary>
        private void OpenOptions()
        {
            OptionsView view = new OptionsView
            {
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
                Height = 550,
                Width = 550,
                DataContext = _viewModelFactory.CreateViewModel<OptionsViewModel>()
            };
            view.ShowDialog();
        }

        /// <summary>
        /// Passes exit code 0 to the application service; the actual shutdown is left to that
        /// service.
        /// </summary>
        private void Exit()
        {
            _applicationService.RequestExit(0);
        }

        /// <summary>
        /// Expects a current job that provides an undo service; UndoCommand only enables it when
        /// CanUndo finds both. Any exception thrown by the undo is reduced to a generic error box.
        /// </summary>
        private void Undo()
        {
            IUndoRedoService undoRedoService = _jobManager.CurrentJob.GetService<IUndoRedoService>();
            try
            {
                undoRedoService.Undo();
            }
            catch (System.Exception)
            {
                _messageBoxService.Show("Undo failed due to some internal error.", "Undo", MessageBoxButtons.Ok, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// True only when a current job exists, it provides an IUndoRedoService, and that service
        /// reports something to undo.
        /// </summary>
        private bool CanUndo()
        {
            if (_jobManager.CurrentJob != null)
            {
                IUndoRedoService undoRedoService = _jobManager.CurrentJob.GetService<IUndoRedoService>();
                return undoRedoService != null && undoRedoService.CanUndo();
            }
            return false;
        }

        /// <summary>
        /// Same shape as Undo: the redo service comes from the current job, and RedoCommand relies
        /// on CanRedo to guarantee both exist.
        /// </summary>
        private void Redo()
        {
            IUndoRedoService undoRedoService = _jobManager.CurrentJob.GetService<IUndoRedoService>();
            try
            {
                undoRedoService.Redo();
            }
            catch (System.Exception)
            {
                _messageBoxService.Show("Redo failed due to some internal error.", "Redo", MessageBoxButtons.Ok, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// True only when a current job exists, it provides an IUndoRedoService, and that service
        /// reports something to redo.
        /// </summary>
        private bool CanRedo()
        {
            if (_jobManager.CurrentJob != null)
            {
                IUndoRedoService undoRedoService = _jobManager.CurrentJob.GetService<IUndoRedoService>();
                return undoRedoService != null && undoRedoService.CanRedo();
            }
            return false;
        }

        private void OpenHelp()
        {
            // The manual is looked up one folder above the application base directory: with a base
            // of C:\App\bin\ the path resolves to C:\App\Doc\SesamManager_UM.pdf.
            var helpPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\Doc\SesamManager_UM.pdf"));
            try
            {
                // A missing file is turned into an exception so it reaches the same catch and
                // message box as a failure to start the viewer.
                if (!File.Exists(helpPath))
                {
                    throw new Exception(string.Format("The help document '{0}' does not exist.", helpPath));
                }

                // Starting a process on a document path opens it with the program associated with
                // .pdf files.
                System.Diagnostics.Process.Start(helpPath);
            }
            catch (Exception ex)
            {
                _messageBoxService.Show(ex.Message, "Help", MessageBoxButtons.Ok, MessageBoxIcon.Error);
            }
        }

        private void HandleCurrentJobChanged(CurrentJobChangedMessage obj)
        {
            // The raise change of SaveCommandDescription depends on current job changed.
            this.RaisePropertyChanged(() => this.SaveCommandDescription);
        }

        /// <summary>
        /// Runs on every RequestCloseApplicationMenuMessage; Ribbon must be assigned by then.
        /// </summary>
        private void HandleRequestCloseApplicationMenu(RequestCloseApplicationMenuMessage message)
        {
            Ribbon.IsApplicationMenuOpen = false;
        }
        #endregion

        #region General
        /// <summary>
        /// Description text for the save command: with a current job named Pipeline it returns
        /// "Save Pipeline.", otherwise the generic sentence. It reads the job manager on every get.
        /// </summary>
        public string SaveCommandDescription
        {
            get
            {
                if (_jobManager.CurrentJob == null)
                {
                    return "Save current job.";
                }
                else
                {
                    return string.Format("Save {0}.", _jobManager.CurrentJob.Name);
                }
            }
        }

        /// <summary>
        /// Passes null as the application type to CreateJobHelper; the typed overload below serves
        /// the GeniE, DeepC and HydroD commands.
        /// </summary>
        private void NewJob()
        {
            CreateJobHelper.CreateJob(_jobManager, _viewModelFactory, _modalDialogs, _messageBoxService, null);
        }

        private void NewJob(SesamApplication type)
        {
            CreateJobHelper.CreateJob(_jobManager, _viewModelFactory, _modalDialogs, _messageBoxService, type);
        }

        /// <summary>
        /// Enabled only when the application service returns a default application for the enum's
        /// name; for example, SesamApplication.HydroD looks up "HydroD".
        /// </summary>
        private bool CanNewJob(SesamApplication type)
        {
            return _sesamApplicationService.GetDefaultApplication(type.ToString()) != null;
        }

        private void OpenJob()
        {
            // Get default location path
            string folderPath = _optionsService.Retrieve().RootWorkspace;
            // Falls back to the user's Personal (Documents) folder when the configured
            // RootWorkspace does not exist; Directory.Exists also returns false for a null or
            // empty path.
            if (!Directory.Exists(folderPath))
            {
                folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            // Initial configurations for the open file dialog window
            var dlg = _openFileDialogService;
            dlg.Title = "Open Job";
            dlg.InitialDirectory = folderPath;
            dlg.DefaultExtension = "*.xml";
            dlg.Filter = "XML File |*.xml";

            // Only an explicit true counts as confirmation; false and null both leave the method
            // without opening anything.
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                string fileName = dlg.FileName;
                try
                {
                    _jobManager.OpenJob(fileName);
                }
                catch (Exception ex)
                {
                    // try to find the inner most exception
                    Exception inner = ex;
                    // Walks to the innermost exception so the message shows the root cause. For an
                    // InvalidOperationException wrapping an XmlException, only the XmlException's
                    // text appears under the file name.
                    while (inner.InnerException != null)
                    {
                        inner = inner.InnerException;
                    }

                    string errorMessage = string.Format("Error occurs when opening job '{0}':\r\n\r\n{1}", fileName, inner.Message);
                    _messageBoxService.Show(errorMessage, "Open Job", MessageBoxButtons.Ok, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Reuses the document with id "Jobs" when the view manager already holds one; otherwise a
        /// new JobsViewModel is opened as a document.
        /// </summary>
        private void OpenJobs()
        {
            if (_viewManager.ContainsDocument("Jobs"))
            {
                _viewManager.ActivateDocument("Jobs");
            }
            else
            {
                var documentViewModel = _viewModelFactory.CreateViewModel<JobsViewModel>();
                _viewManager.OpenDocument(documentViewModel);
            }
        }

        /// <summary>
        /// Saves the current job unless validation still reports errors or warnings. SaveCommand
        /// only enables this when CanSave sees a dirty current job; a null job would make
        /// ShowIfHasErrorOrWarning throw.
        /// </summary>
        private void Save()
        {
            Job job = _jobManager.CurrentJob;
            if (!this.ShowIfHasErrorOrWarning(job, "Save job"))
            {
                try
                {
                    _jobManager.SaveJob(job);
                }
                catch (Exception ex)
                {
                    // A failed save is reported with the job name and the exception message, and
                    // nothing is rethrown.
                    _messageBoxService.Show(string.Format("Cannot save {0}.\r\n\r\nDetails:\r\n {1}", job.Name, ex.Message), "Save Job", MessageBoxButtons.Ok, MessageBoxIcon.Error);
                }
            }
        }

        private bool CanSave()
        {
            return _jobManager.CurrentJob != null && _jobManager.CurrentJob.IsDirty;
        }

        /// <summary>
        /// Goes through every opened job in the job manager's order; SaveJob is called for clean
        /// and dirty jobs alike.
        /// </summary>
        private void SaveAll()
        {
            foreach (Job job in _jobManager.OpenedJobs)
            {
                // A job with validation problems gets its own message box and is skipped; the loop
                // goes on with the next job.
                if (!this.ShowIfHasErrorOrWarning(job, "Save All"))
                {
                    try
                    {
                        _jobManager.SaveJob(job);
                    }
                    catch (Exception ex)
                    {
                        // open the current job
                        IJobViewManager jobViewManager = ServiceContainer.Current.Resolve<IJobViewManager>();
                        // On the first save failure, the failing job's view is opened, the error
                        // is shown and the loop breaks, so later jobs in the list are not saved.
                        jobViewManager.OpenJob(job);
                        _messageBoxService.Show(string.Format("Cannot save {0}.\r\n\r\nDetails:\r\n {1}", job.Name, ex.Message), "Save All", MessageBoxButtons.Ok, MessageBoxIcon.Error);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Enabled while any opened job is dirty.
        /// </summary>
        private bool CanSaveAll()
        {
            return _jobManager.OpenedJobs.Any(x => x.IsDirty);
        }
        #endregion

        #region Import
        /// <summary>
        /// Imports a JS file into the current job. The validation gate applies only when a job
        /// exists; with no current job, null is passed on to ImportJs.
        /// </summary>
        private void ImportJs()
        {
            Job job = _jobManager.CurrentJob;
            if (job != null)
            {
                if (this.ShowIfHasErrorOrWarning(job, "Import Js"))
                {
                    // fix errors or warnings first
                    return;
                }
            }

            // Configure open file dialog box
            _openFileDialogService.Title = "Import JS-file to job";
            _openFileDialogService.DefaultExtension = "*.js";
            _openFileDialogService.Filter = "Javascript Files |*.js";
            // Asks the recent file manager for the folder remembered under the ImportJs tag,
            // passing RootWorkspace as the default; each import and export kind uses its own tag,
            // so their folders are remembered separately.
            _openFileDialogService.InitialDirectory = _recentFileManager.GetMostRecentDirectoryOrDefault(RecentFileTags.ImportJs, _optionsService.Retrieve().RootWorkspace);

            // Show open file dialog box
            bool? result = _openFileDialogService.ShowDialog();

            // Process open file dialog box results
            if (result != true)
            {
                return;
            }

            // Open document
            string jsFilePath = _openFileDialogService.FileName;

            // Add recent file
            _recentFileManager.AddRecentFile(RecentFileTags.ImportJs, jsFilePath);

            // The path is recorded as recent before the import runs, so a file that then fails to
            // import still appears among the recent files.
            try
            {
                _importExportService.ImportJs(jsFilePath, job);
                // Inside the try, so the properties panel is refreshed only after a successful
                // import.
                this.RefreshActivityPropertiesView();
            }
            catch (Exception ex)
            {
                _messageBoxService.Show(string.Format("Import '{0}' failed.\r\nDetails:\r\n{1}", jsFilePath, ex.Message), "Import JS", MessageBoxButtons.Ok, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same flow as ImportJs with the XML filter and the ImportXml tag; ImportXmlCommand,
        /// unlike the JS command, is disabled when there is no current job.
        /// </summary>
        private void ImportXml()
        {
            Job job = _jobManager.CurrentJob;
            if (job != null)
            {
                if (this.ShowIfHasErrorOrWarning(job, "Import Xml"))
                {
                    // fix errors or warnings first
                    return;
                }
            }

            // Configure open file dialog box
            _openFileDialogService.Title = "Import Xml-file to job";
            _openFileDialogService.DefaultExtension = "*.xml";
            _openFileDialogService.Filter = "Xml Files |*.xml";
            _openFileDialogService.InitialDirectory = _recentFileManager.GetMostRecentDirectoryOrDefault(RecentFileTags.ImportXml, _optionsService.Retrieve().RootWorkspace);

            // Show open file dialog box
            bool? result = _openFileDialogService.ShowDialog();

            // Process open file dialog box results
            if (result != true)
            {
                return;
            }

            // Open document
            string xmlFilePath = _openFileDialogService.FileName;

            // Add recent file
            _recentFileManager.AddRecentFile(RecentFileTags.ImportXml, xmlFilePath);

            // Import failures are shown with the chosen path and the exception message; the job is
            // not validated again afterwards.
            try
            {
                _importExportService.ImportXml(xmlFilePath, job);
                this.RefreshActivityPropertiesView();
            }
            catch (Exception ex)
            {
                _messageBoxService.Show(string.Format("Import '{0}' failed.\r\nDetails:\r\n{1}", xmlFilePath, ex.Message), "Import Xml", MessageBoxButtons.Ok, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same flow as ImportJs for .zip files; like the XML import, its command needs a current
        /// job that is not running.
        /// </summary>
        private void ImportZip()
        {
            Job job = _jobManager.CurrentJob;
            if (job != null)
            {
                if (this.ShowIfHasErrorOrWarning(job, "Import Zip"))
                {
                    // fix errors or warnings first
                    return;
                }
            }

            // Configure open file dialog box
            _openFileDialogService.Title = "Import Zip-file to job";
            _openFileDialogService.DefaultExtension = "*.zip";
            _openFileDialogService.Filter = "Zip Files |*.zip";
            _openFileDialogService.InitialDirectory = _recentFileManager.GetMostRecentDirectoryOrDefault(RecentFileTags.ImportZip, _optionsService.Retrieve().RootWorkspace);

            // Show open file dialog box
            bool? result = _openFileDialogService.ShowDialog();

            // Process open file dialog box results
            if (result != true)
            {
                return;
            }

            // Open document
            string zipFilePath = _openFileDialogService.FileName;

            // Add recent file
            _recentFileManager.AddRecentFile(RecentFileTags.ImportZip, zipFilePath);

            try
            {
                _importExportService.ImportZip(zipFilePath, job);
                this.RefreshActivityPropertiesView();
            }
            catch (Exception ex)
            {
                _messageBoxService.Show(string.Format("Import '{0}' failed.\r\nDetails:\r\n{1}", zipFilePath, ex.Message), "Import Zip", MessageBoxButtons.Ok, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same flow as ImportJs for .jnl files; the import call reads the current job again from
        /// the job manager instead of using the local job.
        /// </summary>
        private void ImportJnl()
        {
            Job job = _jobManager.CurrentJob;
            if (job != null)
            {
                if (this.ShowIfHasErrorOrWarning(job, "Import Jnl"))
                {
                    // fix errors or warnings first
                    return;
                }
            }

            // Configure open file dialog box
            _openFileDialogService.Title = "Import JNL-file to job";
            _openFileDialogService.DefaultExtension = "*.jnl";
            _openFileDialogService.Filter = "JNL Files |*.jnl";
            _openFileDialogService.InitialDirectory = _recentFileManager.GetMostRecentDirectoryOrDefault(RecentFileTags.ImportJnl, _optionsService.Retrieve().RootWorkspace);

            // Show open file dialog box
            bool? result = _openFileDialogService.ShowDialog();

            // Process open file dialog box results
            if (result != true)
            {
                return;
            }

            // Open document
            string jnlFilePath = _openFileDialogService.FileName;

            // Add recent file
            _recentFileManager.AddRecentFile(RecentFileTags.ImportJnl, jnlFilePath);

            try
            {
                _importExportService.ImportJnl(jnlFilePath, _jobManager.CurrentJob);
                this.RefreshActivityPropertiesView();
            }
            catch (Exception ex)
            {
                _messageBoxService.Show(string.Format("Import '{0}' failed.\r\nDetails:\r\n{1}", jnlFilePath, ex.Message), "Import JNL", MessageBoxButtons.Ok, MessageBoxIcon.Error);
            }
        }
        #endregion

        #region Export
        /// <summary>
        /// Returns without a message when there is no current job; a job with validation problems
        /// is stopped after ShowIfHasErrorOrWarning has shown its box.
        /// </summary>
        private void ExportJs()
        {
            Job job = _jobManager.CurrentJob;
            if (job == null || this.ShowIfHasErrorOrWarning(job, "Export Js"))
            {
                return;
            }

            // Configure save file dialog box
            _saveFileDialogService.Title = "Export job to JS-file";
            // The suggested file name is the job name plus extension, so a job named Pipeline is
            // offered Pipeline.js.
            _saveFileDialogService.FileName = job.Name + ".js";
            _saveFileDialogService.DefaultExtension = "*.js";
            _saveFileDialogService.Filter = "Javascript Files |*.js";
            _saveFileDialogService.InitialDirectory = _recentFileManager.GetMostRecentDirectoryOrDefault(RecentFileTags.ExportJs, _optionsService.Retrieve().RootWorkspace);

            // Show save file dialog box
            bool? result = _saveFileDialogService.ShowDialog();

            // Process save file dialog box results
            if (result != true)
            {
                return;
            }

            // Save document
            string jsFilePath = _saveFileDialogService.FileName;

            // Add recent file
            _recentFileManager.AddRecentFile(RecentFileTags.ExportJs, jsFilePath);

            // The recent file was recorded before this call, so failed exports are remembered too.
            try
            {
                _importExportService.ExportJs(jsFilePath, job);
            }
            catch (Exception ex)
            {
                _messageBoxService.Show(string.Format("Export '{0}' failed.\r\nDetails:\r\n{1}", jsFilePath, ex.Message), "Export Js", MessageBoxButtons.Ok, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same flow as ExportJs with the XML filter, the ExportXml tag and a suggested &lt;job
        /// name&gt;.xml file name.
        /// </summary>
        private void ExportXml()
        {
            Job job = _jobManager.CurrentJob;
            if (job == null || this.ShowIfHasErrorOrWarning(job, "Export Xml"))
            {
                return;
            }

            // Configure save file dialog box
            _saveFileDialogService.Title = "Export job to Xml-file";
            _saveFileDialogService.FileName = job.Name + ".xml";
            _saveFileDialogService.DefaultExtension = "*.xml";
            _saveFileDialogService.Filter = "Xml Files |*.xml";
            _saveFileDialogService.InitialDirectory = _recentFileManager.GetMostRecentDirectoryOrDefault(RecentFileTags.ExportXml, _optionsService.Retrieve().RootWorkspace);

            // Show save file dialog box
            bool? result = _saveFileDialogService.ShowDialog();

            // Process save file dialog box results
            if (result != true)
            {
                return;
            }

            // Save document
            string xmlFilePath = _saveFileDialogService.FileName;
            _recentFileManager.AddRecentFile(RecentFileTags.ExportXml, xmlFilePath);
            try
            {
                _importExportService.ExportXml(xmlFilePath, job);
            }
            catch (Exception ex)
            {
                _messageBoxService.Show(string.Format("Export '{0}' failed.\r\nDetails:\r\n{1}", xmlFilePath, ex.Message), "Export Xml", MessageBoxButtons.Ok, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Exports the whole current job to a zip chosen in a save dialog, running the export in
        /// the background.
        /// </summary>
        private void ExportZip()
        {
            Job job = _jobManager.CurrentJob;
            if (job == null || this.ShowIfHasErrorOrWarning(job, ExportZipTitle))
            {
                return;
            }

            // A dirty job is saved first, and a failing save cancels the export with the save
            // error; a clean job is not saved again.
            if (job.IsDirty)
            {
                try
                {
                    _jobManager.SaveJob(job);
                }
                catch (Exception ex)
                {
                    _messageBoxService.Show(ex.Message, ExportZipTitle, MessageBoxButtons.Ok, MessageBoxIcon.Error);
                    return;
                }
            }

            // Configure save file dialog box
            _saveFileDialogService.Title = "Export job to Zip-file";
            _saveFileDialogService.FileName = job.Name + ".zip";
            _saveFileDialogService.DefaultExtension = "*.zip";
            _saveFileDialogService.Filter = "Zip Files |*.zip";
            _saveFileDialogService.InitialDirectory = _recentFileManager.GetMostRecentDirectoryOrDefault(RecentFileTags.ExportZip, _optionsService.Retrieve().RootWorkspace);

            // Show save file dialog box
            bool? result = _saveFileDialogService.ShowDialog();

            // Process save file dialog box results
            if (result != true)
            {
                return;
            }

            // Save document
            string zipFilePath = _saveFileDialogService.FileName;
            _recentFileManager.AddRecentFile(RecentFileTags.ExportZip, zipFilePath);
            try
            {
                // Returns as soon as the worker has started. Exceptions thrown inside the worker
                // reach ExportZipAsync's completion handler as e.Error, so this catch sees only
                // exceptions raised while setting up. No file list is passed, which selects the
                // ExportZip overload without one.
                this.ExportZipAsync(zipFilePath, job);
            }
            catch (Exception ex)
            {
                _messageBoxService.Show(string.Format("Export '{0}' failed.\r\nDetails:\r\n{1}", zipFilePath, ex.Message), ExportZipTitle, MessageBoxButtons.Ok, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same validation and save-if-dirty steps as ExportZip, then a modal dialog replaces the
        /// save dialog so the user can choose which files go into the zip and which options apply.
        /// </summary>
        private void ExportZipCustomized()
        {
            Job job = _jobManager.CurrentJob;
            if (job == null || this.ShowIfHasErrorOrWarning(job, ExportZipTitle))
            {
                return;
            }

            if (job.IsDirty)
            {
                try
                {
                    _jobManager.SaveJob(job);
                }
                catch (Exception ex)
                {
                    _messageBoxService.Show(ex.Message, ExportZipTitle, MessageBoxButtons.Ok, MessageBoxIcon.Error);
                    return;
                }
            }

            // Choose the files, the zip file and the options; OK zips them and closes the dialog when it succeeded
            string zipFolder = _recentFileManager.GetMostRecentDirectoryOrDefault(RecentFileTags.ExportZip, _optionsService.Retrieve().RootWorkspace);
            var model = new ExportZipViewModel(job, zipFolder, job.Name + ".zip");
            // The OK callback reads the model's choices only when OK is pressed; ZipFiles applies
            // the options to a clone, so the open job itself stays unchanged.
            _modalDialogs.ShowDialog(
                ExportZipTitle,
                model,
                new ExportZipView(),
                () => this.ZipFiles(model.ZipFilePath, job, model.GetCheckedFileOrFolders(), model.IsMakeCmdInputFileLocalCopy, model.IsSetProgramVersionToDefault, model.IsSetInputModeToBackground));
        }

        /// <summary>
        /// True only for a Yes answer; No keeps the existing zip and ends the export.
        /// </summary>
        private bool ConfirmFileOverwrite(string fullPath)
        {
            DialogResult dialogResult = _messageBoxService.Show(string.Format("{0} already exists. \r\nDo you want to replace it?", fullPath), ExportZipTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            return dialogResult == DialogResult.Yes;
        }

        /// <summary>
        /// Runs the zip export on a BackgroundWorker while a progress bar is shown. With no file
        /// list the ExportZip overload without one is used, otherwise only the given entries are
        /// exported. Both calls get a delegate reading CancellationPending, which the export can
        /// poll to notice a cancel from the progress bar.
        /// </summary>
        private bool ExportZipAsync(string zipFile, Job job, IEnumerable<FilePathTuple> fileAndFolderList = null)
        {
            bool success = false;
            var progressBar = ServiceContainer.Current.Resolve<IProgressBarService>();
            var backgroundWorker = new BackgroundWorker { WorkerSupportsCancellation = true };
            backgroundWorker.DoWork += (o, e) =>
            {
                if (fileAndFolderList == null)
                {
                    _importExportService.ExportZip(zipFile, job, () => backgroundWorker.CancellationPending);
                }
                else
                {
                    _importExportService.ExportZip(zipFile, job, fileAndFolderList, () => backgroundWorker.CancellationPending);
                }
            };

            // The worker was started from the UI thread, so BackgroundWorker raises
            // RunWorkerCompleted there, and the progress bar and message box can be used directly.
            backgroundWorker.RunWorkerCompleted += (o, e) =>
            {
                // Only a completed run that was neither cancelled nor failed sets success and
                // records the zip as recent again; a cancelled run ends without a message.
                if (!e.Cancelled && e.Error == null)
                {
                    // Save successfully
                    success = true;
                    _recentFileManager.AddRecentFile(RecentFileTags.ExportZip, zipFile);
                }

                // Always dismiss the progress bar when done.
                progressBar.Dismiss();

                if (e.Error != null)
                {
                    _messageBoxService.Show(string.Format("Export '{0}' failed.\r\nDetails:\r\n{1}", zipFile, e.Error.Message), ExportZipTitle, MessageBoxButtons.Ok, MessageBoxIcon.Error);
                }
            };

            // The worker starts before the progress bar is shown. The bar's cancel callback
            // requests cancellation and dismisses the bar at once, and the completion handler
            // dismisses it again when the worker stops.
            backgroundWorker.RunWorkerAsync();
            progressBar.Show(
                string.Format("Exporting job '{0}'...", job.Name),
                () =>
                {
                    backgroundWorker.CancelAsync();
                    progressBar.Dismiss();
                },
                true,
                true);

            // Return whether current job is successfully saved.
            return success;
        }

        /// <summary>
        /// Runs when OK is pressed in the customized export dialog. The checks run in order:
        /// something to zip and no duplicate names, then overwrite confirmation, then deletion of
        /// the old zip. Any refusal or failure returns false before the export starts, and the job
        /// is cloned first so the options change only the exported copy.
        /// </summary>
        bool ZipFiles(string zipFile, Job job, IEnumerable<FilePathTuple> files, bool isMakeCmdInputFileLocalCopy, bool isSetProgramVersionToDefault, bool isSetInputModeToBackground)
        {
            Job clonedJob = (Job)job.Clone();

            // Reuses the sequence when it already is an IList, otherwise materializes it once so
            // it is not enumerated again by each check.
            IList<FilePathTuple> fileAndFolderList = files as IList<FilePathTuple> ?? files.ToList();
            if (!this.ConfirmZipDuplicatedFiles(isMakeCmdInputFileLocalCopy, fileAndFolderList))
            {
                return false;
            }

            if (File.Exists(zipFile))
            {
                if (!this.ConfirmFileOverwrite(zipFile))
                {
                    return false;
                }
            }

            // File.Delete does nothing when the file is absent, so this step also runs when no zip
            // existed; it throws for a read-only or locked file, which ends the export with an
            // error box.
            bool deleteSuccessful = true;
            try
            {
                File.Delete(zipFile);
            }
            catch (Exception)
            {
                _messageBoxService.Show(string.Format("Cannot overwrite existing file '{0}'.", zipFile), ExportZipTitle, MessageBoxButtons.Ok, MessageBoxIcon.Error);
                deleteSuccessful = false;
            }

            if (!deleteSuccessful)
            {
                return false;
            }

            // ToList gives UpdateJobXml a List it can search with Find; the job file entry in this
            // list may then be pointed at a temporary file.
            var fileAndFolderListCopy = fileAndFolderList.ToList();
            // The options are applied and a rewritten job file produced only when the job's
            // workflow file is among the selected entries.
            if (IsJobXmlSelected(fileAndFolderListCopy, clonedJob))
            {
                this.UpdateJobXml(job, isMakeCmdInputFileLocalCopy, isSetProgramVersionToDefault, isSetInputModeToBackground, clonedJob, fileAndFolderListCopy);
            }

            bool returnValue = this.ExportZipAsync(zipFile, clonedJob, fileAndFolderListCopy);
            return returnValue;
        }

        private void UpdateJobXml(Job job, bool isMakeCmdInputFileLocalCopy, bool isSetProgramVersionToDefault, bool isSetInputModeToBackground, Job clonedJob, List<FilePathTuple> fileAndFolderList)
        {
            // Each SesamActivity that ApplyActionOn visits in the clone gets a new Default version
            // object unless its version type is already Default.
            if (isSetProgramVersionToDefault)
            {
                ActivityHelper.ApplyActionOn<SesamActivity>(
                    clonedJob,
                    activity =>
                    {
                        if (activity.ProgramVersion.Type != VersionType.Default)
                        {
                            activity.ProgramVersion = new Model.Version(VersionType.Default);
                        }
                    });
            }

            // Only activities that have an input mode and have it enabled are switched to
            // Background; the others keep their mode.
            if (isSetInputModeToBackground)
            {
                ActivityHelper.ApplyActionOn<SesamActivity>(
                    clonedJob,
                    activity =>
                    {
                        if (activity.HasInputMode() && activity.IsInputModeEnabled)
                        {
                            activity.InputMode = InputMode.Background;
                        }
                    });
            }

            // Rewrites file references in the clone so they point into each activity's own
            // workspace folder; see GetLocalPath for how each path is mapped.
            if (isMakeCmdInputFileLocalCopy)
            {
                UpdateActivityWithLocalFilePath(clonedJob);
            }

            // Export job to xml in zip
            string tempXmlPath = GetTempFileName(clonedJob);
            // The clone is written into a fresh temporary folder under the job file's own name, so
            // the zip entry keeps that file name.
            _importExportService.ExportXml(tempXmlPath, clonedJob);
            // The entry whose ActualPath equals the workflow file, ignoring case, is redirected to
            // the temporary XML, so the zip receives the rewritten copy instead of the file on
            // disk; its PathInWorkspace stays as it was.
            var jobXmlFilePair = fileAndFolderList.Find(n => string.Equals(n.ActualPath, clonedJob.WorkflowFile, StringComparison.OrdinalIgnoreCase));
            jobXmlFilePair.ActualPath = tempXmlPath;
        }

        /// <summary>
        /// Decides whether the export may go on. Without the local copy option only entries for
        /// which IsInWorkspaceFolder is true are counted; with it, every selected entry counts.
        /// </summary>
        private bool ConfirmZipDuplicatedFiles(bool isMakeCmdInputFileLocalCopy, IEnumerable<FilePathTuple> filesAndFoldersToExport)
        {
            List<FilePathTuple> localFilesAndFolders = isMakeCmdInputFileLocalCopy ?
                                                           filesAndFoldersToExport.ToList() :
                                                           filesAndFoldersToExport.Where(filePair => filePair.IsInWorkspaceFolder()).ToList();

            // Nothing to count: an information box lists likely causes, and the method returns
            // whether that box answered Ok.
            if (!localFilesAndFolders.Any())
            {
                DialogResult dialogResult = _messageBoxService.Show("No file will be exported. \r\n\r\nThis is mostly due to " +
                                                                  "\r\n1. No file or folder is selected. " +
                                                                  "\r\n2. Selected files or folders are not in local workspace folder and \"Make local copy and set UseLocalCmdInputFile\" check box is not checked.", ExportZipTitle,
                    MessageBoxButtons.Ok, MessageBoxIcon.Information);
                return DialogResult.Ok == dialogResult;
            }

            // Duplicates are judged among the counted entries only; a Yes answer lets the export
            // continue, any other answer stops it.
            if (DuplicatedFilesDetected(localFilesAndFolders))
            {
                DialogResult dialogResult = _messageBoxService.Show("Duplicated files or folders detected.\r\n" +
                                                                  "\r\nThis is mostly caused by command input file not in activity's workspace shares the same name as one file in that workspace folder." +
                                                                  "\r\n" +
                                                                  "Only one of them will be zipped.\r\n\r\n Do you want to continue?",
                    ExportZipTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

                return DialogResult.Yes == dialogResult;
            }

            return true;
        }

        /// <summary>
        /// Counts entries that are equal under FilePathTupleComparer. For two entries with
        /// PathInWorkspace "model" and actual paths C:\a\T1.FEM and D:\b\t1.fem, Distinct keeps
        /// one, so 1 &lt; 2 reports a duplicate. The HashSet first drops entries equal under
        /// FilePathTuple's own equality, which also lowers the count.
        /// </summary>
        private static bool DuplicatedFilesDetected(ICollection<FilePathTuple> fileAndFolderList)
        {
            HashSet<FilePathTuple> set = new HashSet<FilePathTuple>(fileAndFolderList);
            return set.Distinct(new FilePathTupleComparer()).Count() < fileAndFolderList.Count;
        }

        /// <summary>
        /// Compares, using FilePathTuple's own equality, against a tuple whose ActualPath and
        /// PathInWorkspace are both the job's workflow file path.
        /// </summary>
        private static bool IsJobXmlSelected(List<FilePathTuple> fileAndFolderList, Job job)
        {
            return fileAndFolderList.Contains(new FilePathTuple { ActualPath = job.WorkflowFile, PathInWorkspace = job.WorkflowFile });
        }

        /// <summary>
        /// Every call creates a new GUID-named folder under the user's temp path, so the returned
        /// path can carry the job file's exact name without meeting files from earlier exports.
        /// Only the folder is created here; the caller writes the file.
        /// </summary>
        private static string GetTempFileName(Job job)
        {
            // Create a temp folder
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(path);

            // Get job file name
            string jobFileName = Path.GetFileName(job.WorkflowFile);
            // A workflow file path that is null, empty or ends in a separator yields no file name,
            // and the export stops with an exception.
            if (string.IsNullOrWhiteSpace(jobFileName))
            {
                throw new InvalidOperationException("Job's workflow file name is null.");
            }

            // Create a temp xml file path same name as job file.
            string tempXmlPath = Path.Combine(path, jobFileName);
            return tempXmlPath;
        }

        /// <summary>
        /// Makes three passes over the given activity and the activities ApplyActionOn reaches from
        /// it: attachments, command input and import files, then pre and post execute scripts. Each
        /// activity uses its own Workspace as the target folder.
        /// </summary>
        private static void UpdateActivityWithLocalFilePath(Activity activity)
        {
            ActivityHelper.ApplyActionOn<Activity>(activity, x => UpdateAttachmentFilePath(x, x.Workspace));
            ActivityHelper.ApplyActionOn<SesamActivity>(activity, x => UpdateInputFilePath(x, x.Workspace));
            ActivityHelper.ApplyActionOn<LeafActivity>(
                activity,
                x =>
                {
                    x.PreExecuteScript = GetLocalPath(x.PreExecuteScript, x.Workspace);
                    x.PostExecuteScript = GetLocalPath(x.PostExecuteScript, x.Workspace);
                });
        }

        /// <summary>
        /// Maps the command input file into the workspace and sets UseLocalCmdInputFile to true.
        /// GeniE and HydroD activities also get their ImportFile mapped; the early return skips the
        /// HydroD test once a GeniE activity was handled.
        /// </summary>
        private static void UpdateInputFilePath(SesamActivity sesamActivity, string workspace)
        {
            string remoteCmdInputFilePath = sesamActivity.CmdInputFile;
            sesamActivity.CmdInputFile = GetLocalPath(remoteCmdInputFilePath, workspace);
            sesamActivity.UseLocalCmdInputFile = true;

            var geniEActivity = sesamActivity as GeniEActivity;
            if (geniEActivity != null)
            {
                geniEActivity.ImportFile = GetLocalPath(geniEActivity.ImportFile, workspace);
                return;
            }

            var hydroDActivity = sesamActivity as HydroDActivity;
            if (hydroDActivity != null)
            {
                hydroDActivity.ImportFile = GetLocalPath(hydroDActivity.ImportFile, workspace);
            }
        }

        /// <summary>
        /// Iterates backwards, removing each entry and appending its mapped path; appended items
        /// land after index i and are never visited again. The order ends up reversed: [a, b, c]
        /// becomes [c', b', a'].
        /// </summary>
        private static void UpdateAttachmentFilePath(Activity activity, string workspace)
        {
            for (int i = activity.Attachments.Count - 1; i >= 0; i--)
            {
                string attachmentPath = activity.Attachments[i];
                activity.Attachments.RemoveAt(i);
                activity.Attachments.Add(GetLocalPath(attachmentPath, workspace));
            }
        }

        /// <summary>
        /// Keeps only the file name and places it under workspace: C:\remote\run.js with workspace
        /// D:\ws gives D:\ws\run.js, and a bare run.js gives the same. Null, empty or whitespace
        /// input comes back unchanged, as does a path ending in a separator such as C:\dir\, whose
        /// file name is empty.
        /// </summary>
        private static string GetLocalPath(string remoteFilePath, string workspace)
        {
            if (string.IsNullOrWhiteSpace(remoteFilePath))
            {
                return remoteFilePath;
            }

            // This method should return only if remoteFilePath is full file path.
            string fileName = Path.GetFileName(remoteFilePath);
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                return Path.Combine(workspace, fileName);
            }

            //Return original if the file name is null.
            return remoteFilePath;
        }

        /// <summary>
        /// Two entries count as duplicates when PathInWorkspace matches exactly and the file names
        /// of their ActualPaths match ignoring case; the folders of the actual paths play no part.
        /// </summary>
        private class FilePathTupleComparer : IEqualityComparer<FilePathTuple>
        {
            public bool Equals(FilePathTuple x, FilePathTuple y)
            {
                if (x.PathInWorkspace.Equals(y.PathInWorkspace))
                {
                    var xFileName = Path.GetFileName(x.ActualPath);
                    var yFileName = Path.GetFileName(y.ActualPath);
                    if (string.Equals(xFileName, yFileName, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Combines the PathInWorkspace hash with a case-insensitive hash of the file name, so
            /// entries that Equals reports as equal get equal hashes. A null part contributes 0,
            /// and unchecked keeps the multiplication by 397 from throwing when overflow checking
            /// is on.
            /// </summary>
            public int GetHashCode(FilePathTuple obj)
            {
                var fileName = Path.GetFileName(obj.ActualPath);
                unchecked
                {
                    return ((obj.PathInWorkspace != null ? obj.PathInWorkspace.GetHashCode() : 0) * 397)
                               ^ (fileName != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(fileName) : 0);
                }
            }
        }
        #endregion

        #region Run
        /// <summary>
        /// Runs the current job through RunActivityHelper; RunJobCommand enables this only when
        /// CanRunJob finds a current job that can run.
        /// </summary>
        private void RunJob()
        {
            RunActivityHelper.Run(_jobManager.CurrentJob);
        }

        private bool CanRunJob()
        {
            return _jobManager.CurrentJob != null && _jobManager.CurrentJob.CanRun();
        }

        /// <summary>
        /// For a composite activity, a 400 by 500 SelectActivityView opens with the composite and
        /// null as its model arguments, and nothing is run directly here. Any other current
        /// activity is run straight away.
        /// </summary>
        private void RunActivity()
        {
            // Shows SelectActivity dialog window if the current activity is a composite activity.
            if (_jobManager.CurrentActivity is CompositeActivity)
            {
                var view = new SelectActivityView
                {
                    Width = 400,
                    Height = 500,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Owner = Application.Current.MainWindow,
                    ShowInTaskbar = false
                };
                var model = new SelectActivityViewModel(_jobManager.CurrentActivity as CompositeActivity, null);
                view.DataContext = model;
                view.ShowDialog();
                return;
            }

            // Runs the activity otherwise.
            RunActivityHelper.Run(_jobManager.CurrentActivity);
        }

        /// <summary>
        /// Enabled only for a current activity whose CanRun returns true.
        /// </summary>
        private bool CanRunActivity()
        {
            return _jobManager.CurrentActivity != null && _jobManager.CurrentActivity.CanRun();
        }
        #endregion

        #region Validation
        /// <summary>
        /// Returns true when the job must not be used for the action, after telling the user. The
        /// cached HasError and HasWarning flags are checked first, and Validate runs only when one
        /// of them is set, so a flag that validation clears lets the action go on. A job with
        /// neither flag set is never validated here. The action text becomes the message box
        /// caption.
        /// </summary>
        private bool ShowIfHasErrorOrWarning(Job job, string action)
        {
            if (job == null)
            {
                throw new ArgumentNullException("job");
            }

            bool hasErrorOrWarning = job.HasError || job.HasWarning;
            if (hasErrorOrWarning)
            {
                // Force the job to do the whole job validation
                job.Validate();

                // Check hasErrorOrWarning flag again
                hasErrorOrWarning = job.HasError || job.HasWarning;
                if (hasErrorOrWarning)
                {
                    _messageBoxService.Show("Please fix the validation errors or warnings before saving the job.", action, MessageBoxButtons.Ok, MessageBoxIcon.Error);
                }
            }

            return hasErrorOrWarning;
        }
        #endregion
        #region util
        /// <summary>
        /// Builds one statement per line, each starting with the literal token %Name%; for example,
        /// DisablePreExecuteScript true gives %Name%.DisablePreExecuteScript = true;. Only
        /// CommandLineArguments goes through StringHelper.Escape; ProgramName is written between @"
        /// and " unescaped, and ConsoleStyle becomes ConsoleStyleType.&lt;value&gt;. The last
        /// statement has no line break.
        /// </summary>
        private static string GetCreationScript(GeneralActivity generalActivity)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("%Name%.Description = \"{0}\";", generalActivity.Description).AppendLine();
            sb.AppendFormat("%Name%.ProgramName = @\"{0}\";", generalActivity.ProgramName).AppendLine();
            sb.AppendFormat("%Name%.CommandLineArguments = \"{0}\";", StringHelper.Escape(generalActivity.CommandLineArguments)).AppendLine();
            sb.AppendFormat("%Name%.DisablePreExecuteScript = {0};", generalActivity.DisablePreExecuteScript ? "true" : "false").AppendLine();
            sb.AppendFormat("%Name%.DisablePostExecuteScript = {0};", generalActivity.DisablePostExecuteScript ? "true" : "false").AppendLine();
            sb.AppendFormat("%Name%.ConsoleStyle = {0};", "ConsoleStyleType." + generalActivity.ConsoleStyle);
            return sb.ToString();
        }

        /// <summary>
        /// False when there is no current job, which disables the XML and ZIP import commands then;
        /// otherwise true only when no item returned by GetAllActivityProperties reports IsRunning.
        /// </summary>
        private bool CurrentJobNotRunning()
        {
            if (_jobManager.CurrentJob != null)
            {
                return !_jobManager.CurrentJob.GetAllActivityProperties(x => x).Any(x => x.IsRunning);
            }

            return false;
        }
        #endregion
        #region Tools
        /// <summary>
        /// On a 64-bit OS the install key is looked up in the 64-bit registry view first, then in
        /// the 32-bit view, so either registration is found. The ExeFilePath value names the
        /// program to start.
        /// </summary>
        private void StartAvm()
        {
            RegistryKey key = null;
            if (Environment.Is64BitOperatingSystem)
            {
                var view64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                key = view64.OpenSubKey(@"Software\GALDALOR\ApplicationVersionManager");
            }

            if (key == null)
            {
                var view32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                key = view32.OpenSubKey(@"Software\GALDALOR\ApplicationVersionManager");
            }

            // Neither view has the key: a warning is shown and nothing is started.
            if (key == null)
            {
                _messageBoxService.Show("Application Version Manager is not installed on this computer.", "Open Application Version Manager", MessageBoxButtons.Ok, MessageBoxIcon.Warning);
                return;
            }

            string filePath = key.GetValue("ExeFilePath") as string;
            if (string.IsNullOrEmpty(filePath))
            {
                // RegistryKey.ToString returns the key's full name, so the message names the
                // registry path that lacked the value.
                _messageBoxService.Show(
                    string.Format("Cannot find the ExeFilePath key in '{0}'.", key),
                    "Open Application Version Manager",
                    MessageBoxButtons.Ok,
                    MessageBoxIcon.Error);
                return;
            }

            var startInfo = new System.Diagnostics.ProcessStartInfo(filePath);
            try
            {
                // Any failure to start the program is shown with its exception message.
                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                _messageBoxService.Show(ex.Message, "Open Application Version Manager", MessageBoxButtons.Ok, MessageBoxIcon.Error);
            }
        }

        private void TranslateJnl()
        {
            // Translates a JNL file to JavaScript (IScriptConvertService) and saves the script as a .js file
            var model = _viewModelFactory.CreateViewModel<ImportJnlViewModel>();
            // Unlike ExportZipCustomized, no OK callback is passed to the dialog.
            _modalDialogs.ShowDialog("Translate JNL", model, new ImportJnlView());
        }

        /// <summary>
        /// Reloads the application service, then refreshes whichever of the quick start page, the
        /// activity properties tool and the activities tool are open, so they show the reloaded
        /// data. Only an IOException is turned into a message; other exceptions propagate to the
        /// caller.
        /// </summary>
        private void SyncAvm()
        {
            try
            {
                _sesamApplicationService.Refresh();
            }
            catch (IOException)
            {
                _messageBoxService.Show("Operation failed.\r\n\r\nFail to access GALDALOR_ApplicationVersions.xml", "Sync AVM", MessageBoxButtons.Ok, MessageBoxIcon.Error);
                return;
            }

            var quickStartPage = _viewManager.GetDocuments().OfType<QuickStartPageViewModel>().FirstOrDefault();
            if (quickStartPage != null)
            {
                quickStartPage.Refresh();
            }

            var activityProperties = _viewManager.GetTools().OfType<ActivityPropertiesViewModel>().FirstOrDefault();
            if (activityProperties != null)
            {
                activityProperties.Refresh();
            }

            var activitiesToolView = _viewManager.GetTools().OfType<ActivitiesToolViewModel>().FirstOrDefault();
            if (activitiesToolView != null)
            {
                activitiesToolView.Refresh();
            }
        }
        #endregion

        #region View Manager
        /// <summary>
        /// Only a GeneralActivity can be saved as a template, which keeps the cast in
        /// SaveAsTemplate from failing.
        /// </summary>
        private bool CanSaveAsTemplate()
        {
            return (_jobManager.CurrentActivity as GeneralActivity) != null;
        }

        private void SaveAsTemplate()
        {
            var activity = (GeneralActivity)_jobManager.CurrentActivity;
            // The dialog is seeded from the current activity: version 1.0, base type from the
            // runtime type name, new instance name <activity name>Activity (Mesh gives
            // MeshActivity), the generated creation script and the text of its pre and post
            // execute scripts.
            var model = new SaveAsTemplateViewModel(new UserDefinedActivityTemplate(activity.Name, "1.0", activity.Description, activity.GetType().Name, activity.Name + "Activity",
                GetCreationScript(activity), ReadScript(activity, activity.PreExecuteScript), ReadScript(activity, activity.PostExecuteScript)));
            // model.Validate goes to the dialog; when ShowDialog returns false nothing is written.
            if (!_modalDialogs.ShowDialog("Save As Template", model, new SaveAsTemplateView(), model.Validate))
            {
                return;
            }

            // A second template is built from the model's fields, so anything edited in the dialog
            // replaces the seeded values.
            var template = new UserDefinedActivityTemplate(model.Name, model.Version, model.Description, model.BaseType, model.NewInstanceName,
                model.CreationScript, model.PreExecuteScript, model.PostExecuteScript);
            try
            {
                template.ToXml().Save(model.FullPath);
                // The added message is published only after the XML file was saved; a save error
                // shows a box and publishes nothing.
                _eventAggregator.Publish(new UserDefineActivityTemplateAddedMessage());
            }
            catch (Exception ex)
            {
                _messageBoxService.Show(ex.Message, "Save As Template", MessageBoxButtons.Ok, MessageBoxIcon.Error);
            }
        }

        private static string ReadScript(Activity activity, string scriptFile)
        {
            // a template holds the scripts' text, which the activity created from it writes back to files
            if (string.IsNullOrWhiteSpace(scriptFile))
            {
                return null;
            }

            // A relative script path is resolved against the activity's workspace, while
            // Path.Combine returns an absolute scriptFile unchanged. A missing file gives null, as
            // a blank name does.
            string path = Path.Combine(activity.Workspace, scriptFile);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        /// <summary>
        /// Built on first read from the view manager's default views and cached afterwards; later
        /// changes to those views are not picked up.
        /// </summary>
        public IList<ViewItem> DefaultViews => _defaultViews ?? (_defaultViews = _viewManager.GetDefaultViews().Select(x => new ViewItem(x.Uid, x.Title, x.Icon)).ToList());
        /// <summary>
        /// Ribbon items pass a view uid as the command parameter, and ActivateView forwards it to
        /// the view manager.
        /// </summary>
        public ICommand ActivateViewCommand => _activateViewCommand ?? (_activateViewCommand = new DelegateCommand<string>(ActivateView));

        /// <summary>
        /// Restores the layout from the embedded resource &lt;assembly
        /// name&gt;.Layouts.default_layout.xml; the stream is disposed once RestoreLayout returns.
        /// </summary>
        public void ResetLayout()
        {
            var assembly = GetType().Assembly;
            string resourceName = assembly.GetName().Name + ".Layouts.default_layout.xml";
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            {
                _viewManager.RestoreLayout(stream);
            }
        }

        private void ActivateView(string uid)
        {
            _viewManager.ActivateView(uid);
        }

        /// <summary>
        /// Closes the active document, if there is one; CloseDocumentCommand tests the same
        /// condition for its can-execute check.
        /// </summary>
        private void CloseDocument()
        {
            var doc = _viewManager.ActiveDocument;
            if (doc != null)
            {
                _viewManager.CloseDocument(doc);
            }
        }
        #endregion

        #region Command Properties
        /// <summary>
        /// Backing fields for the lazily created commands below: each command is built on first
        /// read and then reused, so every read returns the same object.
        /// </summary>
        private ICommand _openOptionsCommand;
        private ICommand _exitCommand;
        private ICommand _undoCommand;
        private ICommand _redoCommand;
        private ICommand _openHelpCommand;
        private ICommand _newJobCommand;
        private ICommand _newGeniEJobCommand;
        private ICommand _newDeepCJobCommand;
        private ICommand _newHydroDJobCommand;
        private ICommand _openJobCommand;
        private ICommand _openJobsCommand;
        private ICommand _saveCommand;
        private ICommand _saveAllCommand;
        private ICommand _importJsCommand;
        private ICommand _importXmlCommand;
        private ICommand _importZipCommand;
        private ICommand _importJnlCommand;
        private ICommand _exportJsCommand;
        private ICommand _exportXmlCommand;
        private ICommand _exportZipCommand;
        private ICommand _exportZipCustomizedCommand;
        private ICommand _runJobCommand;
        private ICommand _runActivityCommand;
        private ICommand _startAvmCommand;
        private ICommand _syncAvmCommand;
        private ICommand _translateJnlCommand;
        private ICommand _saveAsTemplateCommand;
        private IList<ViewItem> _defaultViews;
        private ICommand _resetLayoutCommand;
        private ICommand _activateViewCommand;
        private ICommand _closeDocumentCommand;

        /// <summary>
        /// Commands given only an action have no can-execute check of their own here; the others
        /// pass a Can... method or lambda.
        /// </summary>
        public ICommand OpenOptionsCommand => _openOptionsCommand ?? (_openOptionsCommand = new DelegateCommand(OpenOptions));
        public ICommand ExitCommand => _exitCommand ?? (_exitCommand = new DelegateCommand(Exit));
        public ICommand UndoCommand => _undoCommand ?? (_undoCommand = new DelegateCommand(Undo, CanUndo));
        public ICommand RedoCommand => _redoCommand ?? (_redoCommand = new DelegateCommand(Redo, CanRedo));
        public ICommand OpenHelpCommand => _openHelpCommand ?? (_openHelpCommand = new DelegateCommand(OpenHelp));
        public ICommand NewJobCommand => _newJobCommand ?? (_newJobCommand = new DelegateCommand(NewJob));
        /// <summary>
        /// The three typed new-job commands differ only in the SesamApplication value, and each
        /// checks CanNewJob for its own type.
        /// </summary>
        public ICommand NewGeniEJobCommand => _newGeniEJobCommand ?? (_newGeniEJobCommand = new DelegateCommand(() => NewJob(SesamApplication.GeniE), () => CanNewJob(SesamApplication.GeniE)));
        public ICommand NewDeepCJobCommand => _newDeepCJobCommand ?? (_newDeepCJobCommand = new DelegateCommand(() => NewJob(SesamApplication.DeepC), () => CanNewJob(SesamApplication.DeepC)));
        public ICommand NewHydroDJobCommand => _newHydroDJobCommand ?? (_newHydroDJobCommand = new DelegateCommand(() => NewJob(SesamApplication.HydroD), () => CanNewJob(SesamApplication.HydroD)));
        public ICommand OpenJobCommand => _openJobCommand ?? (_openJobCommand = new DelegateCommand(OpenJob));
        public ICommand OpenJobsCommand => _openJobsCommand ?? (_openJobsCommand = new DelegateCommand(OpenJobs));
        public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(Save, CanSave));
        public ICommand SaveAllCommand => _saveAllCommand ?? (_saveAllCommand = new DelegateCommand(SaveAll, CanSaveAll));
        public ICommand ImportJsCommand => _importJsCommand ?? (_importJsCommand = new DelegateCommand(ImportJs, CanImport));
        public ICommand ImportXmlCommand => _importXmlCommand ?? (_importXmlCommand = new DelegateCommand(ImportXml, CurrentJobNotRunning));
        public ICommand ImportZipCommand => _importZipCommand ?? (_importZipCommand = new DelegateCommand(ImportZip, CurrentJobNotRunning));
        public ICommand ImportJnlCommand => _importJnlCommand ?? (_importJnlCommand = new DelegateCommand(ImportJnl, CanImport));
        /// <summary>
        /// All four export commands only require a current job; whether it is running is not
        /// checked for exports.
        /// </summary>
        public ICommand ExportJsCommand => _exportJsCommand ?? (_exportJsCommand = new DelegateCommand(ExportJs, HasCurrentJob));
        public ICommand ExportXmlCommand => _exportXmlCommand ?? (_exportXmlCommand = new DelegateCommand(ExportXml, HasCurrentJob));
        public ICommand ExportZipCommand => _exportZipCommand ?? (_exportZipCommand = new DelegateCommand(ExportZip, HasCurrentJob));
        public ICommand ExportZipCustomizedCommand => _exportZipCustomizedCommand ?? (_exportZipCustomizedCommand = new DelegateCommand(ExportZipCustomized, HasCurrentJob));
        public ICommand RunJobCommand => _runJobCommand ?? (_runJobCommand = new DelegateCommand(RunJob, CanRunJob));
        public ICommand RunActivityCommand => _runActivityCommand ?? (_runActivityCommand = new DelegateCommand(RunActivity, CanRunActivity));
        public ICommand StartAvmCommand => _startAvmCommand ?? (_startAvmCommand = new DelegateCommand(StartAvm));
        public ICommand SyncAvmCommand => _syncAvmCommand ?? (_syncAvmCommand = new DelegateCommand(SyncAvm));
        public ICommand TranslateJnlCommand => _translateJnlCommand ?? (_translateJnlCommand = new DelegateCommand(TranslateJnl));
        public ICommand SaveAsTemplateCommand => _saveAsTemplateCommand ?? (_saveAsTemplateCommand = new DelegateCommand(SaveAsTemplate, CanSaveAsTemplate));
        public ICommand ResetLayoutCommand => _resetLayoutCommand ?? (_resetLayoutCommand = new DelegateCommand(ResetLayout));
        /// <summary>
        /// Enabled while the view manager has an active document, matching the check inside
        /// CloseDocument.
        /// </summary>
        public ICommand CloseDocumentCommand => _closeDocumentCommand ?? (_closeDocumentCommand = new DelegateCommand(CloseDocument, () => _viewManager.ActiveDocument != null));

        // JS and JNL go into the current job (or a new one) unless it runs; XML and ZIP need a current job (CurrentJobNotRunning)
        private bool CanImport() => _jobManager.CurrentJob == null || CurrentJobNotRunning();

        /// <summary>
        /// Shared can-execute check for the four export commands.
        /// </summary>
        private bool HasCurrentJob() => _jobManager.CurrentJob != null;
        #endregion
    }
}
