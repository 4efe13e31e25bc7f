/*
 * Lists the jobs found under a root workspace folder in a document tab. RootDirectory starts from
 * the options' RootWorkspace and, once set, accepts only rooted folders that exist. LoadJobItems
 * checks the folder, then runs the scan on a background task and replaces JobItems on the calling
 * synchronization context, with IsBusy set for the duration. The open, explore and delete commands
 * all act on SelectedJobItem: opening goes through the job manager, exploring starts the workspace
 * folder as a process, and deleting removes the job on disk through the data context and then
 * drops it from the list.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    using Task = System.Threading.Tasks.Task;

    public sealed class JobsViewModel : DocumentViewModel
    {
        #region Fields

        private readonly IDataContext _dataContext;
        private readonly IJobManager _jobManager;
        private readonly IMessageBoxService _messageBoxService;
        private readonly IOptionsService _optionsService;
        private bool _isBusy;
        private string _rootDirectory;
        private bool _searchOnlyFirstLevelDirectories;
        private JobItem _selectedJobItem;
        /// <summary>
        /// Filled through ReplaceRange, so a reload swaps all items in one operation and nothing is
        /// appended to the previous list.
        /// </summary>
        private readonly ObservableRangeCollection<JobItem> _jobItems;

        #endregion

        public JobsViewModel(IEventAggregator eventAggregator, IDataContext dataContext, IJobManager jobManager,
            IMessageBoxService messageBoxService, IOptionsService optionsService)
            : base(eventAggregator)
        {
            _dataContext = dataContext;
            _jobManager = jobManager;
            _messageBoxService = messageBoxService;
            _optionsService = optionsService;
            _jobItems = new ObservableRangeCollection<JobItem>();
            // The null fallback matters because the RootDirectory setter calls Equals on this
            // field, which would throw on a null reference. The stored value is not validated
            // here, so LoadJobItems checks it again.
            _rootDirectory = _optionsService.Retrieve().RootWorkspace ?? string.Empty;
            Title = "Jobs";
            // None of these commands has a can-execute delegate, so each handler checks
            // SelectedJobItem or the folder itself and returns early or shows a message.
            DeleteJobCommand = new DelegateCommand(DeleteJob);
            ExploreJobCommand = new DelegateCommand(ExploreJob);
            LoadJobsCommand = new DelegateCommand(LoadJobItems);
            OpenJobCommand = new DelegateCommand(OpenJob);
        }

        #region Commands
        public ICommand DeleteJobCommand { get; private set; }
        public ICommand ExploreJobCommand { get; private set; }
        public ICommand LoadJobsCommand { get; private set; }
        public ICommand OpenJobCommand { get; private set; }
        #endregion

        #region Properties

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetValue(ref _isBusy, value, () => IsBusy); }
        }

        public ObservableRangeCollection<JobItem> JobItems
        {
            get { return _jobItems; }
        }

        public string RootDirectory
        {
            get { return _rootDirectory; }
            set
            {
                // The comparison ignores case, so retyping the same path with a different case is
                // a no-op with no message and no notification.
                if (_rootDirectory.Equals(value, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
                // An invalid path shows an error and keeps the previous value, and no
                // PropertyChanged is raised.
                if (!ValidateRootDirectory(value))
                {
                    _messageBoxService.Show("The folder does not exist.", "Load Jobs", MessageBoxButtons.OK, MessageBoxIcon.Error,
                        false);
                    return;
                }
                _rootDirectory = value;
                RaisePropertyChanged(() => RootDirectory);
            }
        }

        public bool SearchOnlyFirstLevelDirectories
        {
            get { return _searchOnlyFirstLevelDirectories; }
            set { SetValue(ref _searchOnlyFirstLevelDirectories, value, () => SearchOnlyFirstLevelDirectories); }
        }

        public JobItem SelectedJobItem
        {
            get { return _selectedJobItem; }
            set { SetValue(ref _selectedJobItem, value, () => SelectedJobItem); }
        }
        #endregion

        #region Overridden members

        #region Properties

        public override string Uid
        {
            get { return "Jobs"; }
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Checks the folder again before loading, because the initial value from options bypasses
        /// the setter's validation; for example, an empty RootWorkspace fails Directory.Exists and
        /// shows the error.
        /// </summary>
        public void LoadJobItems()
        {
            if (!Directory.Exists(RootDirectory))
            {
                string message = string.Format("Cannot open directory '{0}'.", RootDirectory);
                _messageBoxService.Show(message, "Load Jobs", MessageBoxButtons.OK, MessageBoxIcon.Error, false);
                return;
            }
            LoadJobItemsAsync();
        }

        private void DeleteJob()
        {
            if (SelectedJobItem == null)
            {
                return;
            }
            // A job is treated as open when any job in OpenedJobs has the same Uid; deleting it
            // then is refused.
            if (_jobManager.OpenedJobs.Any(x => x.Uid == SelectedJobItem.Uid))
            {
                // The job cannot be deleted while it is open
                _messageBoxService.Show("Please close the job before deleting.", "Delete job",
                                        MessageBoxButtons.OK, MessageBoxIcon.Stop, false);
                return;
            }

            try
            {
                // Will delete all folders and files from disk
                if (_messageBoxService.Show("Deleting a job will also delete the folders and files on the disk.\r\nAre you sure you want to delete this job?", "Delete job",
                                            MessageBoxButtons.YesNo, MessageBoxIcon.Question, false) ==
                    DialogResult.Yes)
                {
                    // The files are deleted first, and the item is removed from the list only if
                    // that succeeds; if DeleteJob throws, the item stays and the catch shows the
                    // message. The selection is cleared last because the two calls above still
                    // read SelectedJobItem.
                    _dataContext.DeleteJob(SelectedJobItem.Uid, SelectedJobItem.Workspace);
                    _jobItems.Remove(SelectedJobItem);
                    SelectedJobItem = null;
                }
            }
            catch (Exception ex)
            {
                _messageBoxService.Show(ex.Message, "Delete job", MessageBoxButtons.OK,
                                        MessageBoxIcon.Error, false);
            }
        }

        private void ExploreJob()
        {
            if (SelectedJobItem == null)
            {
                return;
            }
            // Process.Start is given the folder path itself, which lets the shell open the folder.
            if (Directory.Exists(SelectedJobItem.Workspace))
            {
                Process.Start(SelectedJobItem.Workspace);
            }
            else
            {
                string message = string.Format("Cannot open directory '{0}'.", SelectedJobItem.Workspace);
                _messageBoxService.Show(message, "Explore Job", MessageBoxButtons.OK, MessageBoxIcon.Error, false);
            }
        }

        private void LoadJobItemsAsync()
        {
            IsBusy = true;
            // The lambda reads RootDirectory and SearchOnlyFirstLevelDirectories when the task
            // runs on the worker, not when the task is created.
            var task = Task.Factory.StartNew(() => DataAccessUtility.LoadJobItems(RootDirectory,
                                                                                  SearchOnlyFirstLevelDirectories));
            // The continuation runs on the synchronization context current at the call, so
            // JobItems and SelectedJobItem change on that context. If the scan faulted, t.Result
            // throws an AggregateException, which is ignored and leaves the old list in place. The
            // finally block clears IsBusy in every case.
            task.ContinueWith(t =>
            {
                try
                {
                    _jobItems.ReplaceRange(t.Result);
                    // Selects the first job found, or null when the scan returned no items.
                    SelectedJobItem = _jobItems.FirstOrDefault();
                }
                catch (AggregateException)
                {
                }
                finally
                {
                    IsBusy = false;
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public void OpenJob()
        {
            if (SelectedJobItem == null)
            {
                return;
            }
            if (!File.Exists(SelectedJobItem.WorkflowFile))
            {
                string message = string.Format("Cannot find file '{0}'.", SelectedJobItem.WorkflowFile);
                _messageBoxService.Show(message, "Open Job", MessageBoxButtons.OK, MessageBoxIcon.Error, false);
                return;
            }
            try
            {
                _jobManager.OpenJob(SelectedJobItem.WorkflowFile);
            }
            catch (Exception ex)
            {
                // Walks down to the innermost exception so the user sees its message; for an
                // exception wrapping another that wraps an IOException, the IOException's message
                // is shown.
                Exception rootException = ex;
                while (rootException.InnerException != null)
                {
                    rootException = rootException.InnerException;
                }
                string message = string.Format("Error occurs when opening job '{0}':\r\n\r\n{1}", SelectedJobItem.WorkflowFile,
                    rootException.Message);
                _messageBoxService.Show(message, "Open Job", MessageBoxButtons.OK, MessageBoxIcon.Error, false);
            }
        }
        private static bool ValidateRootDirectory(string newValue)
        {
            // Both checks must pass: a relative path such as "Jobs" fails even if it exists
            // relative to the current directory, and a rooted path passes only if the folder
            // exists.
            return Path.IsPathRooted(newValue) && Directory.Exists(newValue);
        }


        #endregion Methods

    }
}
