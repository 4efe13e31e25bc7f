/*
 * Holds a small ViewItem record and the view model behind the main window, which ties the view
 * manager, event aggregator, application service and preferences together. The constructor
 * subscribes to exit and title messages and reads the saved window state. The window calls
 * OnLoaded to restore the ribbon QAT state and the docking layout, CanClose to ask the application
 * service, and OnClosed to exit with code 0. On the exiting message it closes open documents,
 * stopping at the first that refuses. On exit code 0 it writes the QAT state, layout and window
 * state back to preferences, while DisplayUri follows the active document and job renames.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Docking;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Presentation.Controls;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Win
{
    public class ViewItem
    {
        public string Uid { get; private set; }

        public string Title { get; private set; }

        public ImageSource Icon { get; private set; }

        public ViewItem(string uid, string title, ImageSource icon)
        {
            Uid = uid;
            Title = title;
            Icon = icon;
        }
    }

    public class ShellViewModel : ViewModelBase
    {


        private readonly IViewManager _viewManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IApplicationService _applicationService;
        private readonly IPreferencesService _preferencesService;

        private string _displayUri;
        private WindowState _windowState;


        private const string VersionType = "V";
        /// <summary>
        /// Read once per instance and placed after VersionType at the end of every DisplayUri text.
        /// </summary>
        private readonly string _version = VersionHelper.GetSesamStyleVersionNumber();

        public ShellViewModel(IViewManager viewManager, IEventAggregator eventAggregator,
            IApplicationService applicationService, IPreferencesService preferencesService)
        {
            _viewManager        = viewManager;
            _eventAggregator    = eventAggregator;
            _applicationService = applicationService;
            _preferencesService = preferencesService;

            // Subscriptions happen only when an aggregator is supplied; without one, none of the
            // exit or title handlers below ever run.
            if (_eventAggregator != null)
            {
                _eventAggregator.Subscribe<ApplicationExitingMessage>(HandleApplicationExiting);
                _eventAggregator.Subscribe<ApplicationExitedMessage>(HandleApplicationExited);
                _eventAggregator.Subscribe<ActiveDocumentChangedMessage>(UpdateDisplayUri);
                _eventAggregator.Subscribe<JobTitleChangedMessage>(UpdateDisplayUri);
            }

            if (_preferencesService != null)
            {
                // Defaults to "Maximized" when nothing is stored. A stored string that does not
                // parse leaves WindowState at Normal, the enum's zero value.
                string windowState = preferencesService.Get<string>(PreferenceKeys.ShellWindowState, "Maximized");
                WindowState state;
                if (Enum.TryParse(windowState, out state))
                {
                    WindowState = state;
                }
            }

        } // ctor

        public RibbonViewModel RibbonViewModel { get; set; }

        public IViewManager ViewManager
        {
            get { return _viewManager; }
        }

        public string DisplayUri
        {
            get { return _displayUri; }
            set { SetValue(ref _displayUri, value, () => DisplayUri); }
        }

        public WindowState WindowState
        {
            get { return _windowState; }
            set { SetValue(ref _windowState, value, () => WindowState); }
        }

        public void OnLoaded()
        {
            RestoreRibbonQatState();
            RestoreWindowLayout();
        }

        /// <summary>
        /// Casts to the concrete ViewManager to set its DockSite, so this works only when the
        /// injected view manager is that class.
        /// </summary>
        public void Attach(DockSite dockSite)
        {
            ((ViewManager)ViewManager).DockSite = dockSite;
        }

        public override bool CanClose()
        {
            return _applicationService.CanExit();
        }

        public override void OnClosed()
        {
            _applicationService.Exit(0);
        }

        /// <summary>
        /// RibbonViewModel must be assigned before this runs. A missing preference passes null
        /// through to the ribbon loader.
        /// </summary>
        public void RestoreRibbonQatState()
        {
            string layout = _preferencesService.Get<string>(PreferenceKeys.RibbonQatState, null);
            RibbonViewModel.LoadRibbonQatState(layout);
        }

        public void SaveRibbonQatState()
        {
            var layout = RibbonViewModel.SaveRibbonQatState();
            _preferencesService.Set(PreferenceKeys.RibbonQatState, layout);
            _preferencesService.Save();
        }

        public void RestoreWindowLayout()
        {
            var layout = _preferencesService.Get<string>(PreferenceKeys.WindowLayout, null);
            // A missing, blank or unreadable stored layout falls back to the ribbon view model's
            // reset layout.
            if (!RestoreLayoutFromString(layout))
            {
                RibbonViewModel.ResetLayout();
            }
        }

        public void SaveWindowLayout()
        {
            using (var stream = new MemoryStream())
            {
                ViewManager.SaveLayout(stream);

                // The layout is kept as a UTF-8 string so it fits a string preference;
                // RestoreLayoutFromString reverses this with the same encoding.
                var layout = Encoding.UTF8.GetString(stream.ToArray());

                _preferencesService.Set(PreferenceKeys.WindowLayout, layout);
                _preferencesService.Save();
            }
        }

        private bool RestoreLayoutFromString(string layout)
        {

            if (string.IsNullOrWhiteSpace(layout))
            {
                return false;
            }

            try
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(layout)))
                {
                    ViewManager.RestoreLayout(stream);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void HandleApplicationExiting(ApplicationExitingMessage msg)
        {
            var openDocuments = _viewManager.GetDocuments().ToList();
            // OrderBy on the negated IsDirty puts dirty jobs first, since false sorts before true.
            // The sort is stable, so open order is otherwise kept, and non-job documents come
            // last. For example, a clean job A, a dirty job B and then a start page are handled as
            // B, A, start page.
            var dirtyDocumentsOrdered = openDocuments.Where(x => x is JobDesignerViewModel)
                .OrderBy(x => !((JobDesignerViewModel)x).Job.IsDirty);
            var documentsNotJob = openDocuments.Where(x => !(x is JobDesignerViewModel));
            var documentsSorted = dirtyDocumentsOrdered.Concat(documentsNotJob);

            foreach (var document in documentsSorted)
            {
                // The first document that refuses cancels the exit and stops the loop; documents
                // closed before it stay closed.
                if (!_viewManager.CanCloseDocument(document))
                {
                    msg.Cancel = true;
                    return;
                }
                _viewManager.CloseDocument(document);
            }
        }

        private void HandleApplicationExited(ApplicationExitedMessage msg)
        {

            // State is saved only for exit code 0, the code OnClosed passes to Exit; any other
            // code skips saving.
            if (msg.ExitCode == 0)
            {
                SaveRibbonQatState();
                SaveWindowLayout();

                _preferencesService.Set(PreferenceKeys.ShellWindowState, WindowState.ToString());
                _preferencesService.Save();
            }
        }


        private void UpdateDisplayUri(ActiveDocumentChangedMessage message)
        {

            // With no active document this gives "Sesam Manager " plus VersionType and the
            // version. Otherwise the document title and " - " come first.
            DisplayUri = string.Format("{0}Sesam Manager {1}{2}",
                message.Document == null ? string.Empty : message.Document.Title + " - ",
                VersionType, _version);
        }

        private void UpdateDisplayUri(JobTitleChangedMessage message)
        {
            var jobHost = _viewManager.ActiveDocument as IJobHost;

            if (jobHost != null)
            {
                var job = jobHost.Job;
                // A rename is ignored unless it belongs to the job in the active document, and
                // non-job documents ignore renames entirely.
                if (message.Id == job.Uid)
                {
                    DisplayUri = string.Format("{0} - Sesam Manager {1}{2}",
                        message.Title,
                        VersionType, _version);
                }
            }
        }


    } // class ShellViewModel
}
