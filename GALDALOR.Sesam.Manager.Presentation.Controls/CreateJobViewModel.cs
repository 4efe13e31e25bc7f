/*
 * Collects a job name and parent folder for a new job, checks them and creates the folders the job
 * needs. The folder starts at the root workspace from the options and changes by typing or through
 * the folder dialog, both passing the rooted-path check in the JobFolder setter.
 * ValidateJobNameAndFolder checks the name, rejects an existing job, creates the parent folder if
 * the user agrees and then the job subfolder; NewWorkflowFile names the workflow file inside that
 * subfolder.
 */
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Utilities;
using GALDALOR.Sesam.Manager.Presentation.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Windows.Input;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public class CreateJobViewModel : ViewModelBase
    {
        private readonly IJobManager _jobManager;
        private readonly IMessageBoxService _messageBoxService;
        private readonly IFolderDialogService _folderDialogService;
        private string _jobName;
        private string _jobFolder;

        public CreateJobViewModel(IJobManager jobManager, IMessageBoxService messageBoxService, IFolderDialogService folderDialogService,
            IOptionsService optionsService)
        {
            _jobManager = jobManager;
            _messageBoxService = messageBoxService;
            _folderDialogService = folderDialogService;
            _jobFolder = optionsService.Retrieve().RootWorkspace;
            BrowseCommand = new DelegateCommand(OnBrowse);
        }

        public ICommand BrowseCommand { get; private set; }

        public string JobName
        {
            get
            {
                return _jobName;
            }
            set
            {
                SetValue(ref _jobName, value, () => JobName);
            }
        }
        
        /// <summary>
        /// A value that fails validation is reported and dropped, leaving the previous folder in
        /// place. The check trims its own copy, but the stored value is the untrimmed one.
        /// </summary>
        public string JobFolder
        {
            get
            {
                return _jobFolder;
            }
            set
            {
                if (ValidateJobFolder(value))
                {
                    SetValue(ref _jobFolder, value, () => JobFolder);
                }
            }
        }

        /// <summary>
        /// Built as folder, then job name, then job name plus .xml; e.g. JobFolder C:\Work and
        /// JobName Pipe give C:\Work\Pipe\Pipe.xml.
        /// </summary>
        public string NewWorkflowFile
        {
            get
            {
                string jobDir = Path.Combine(JobFolder, JobName);
                string workflowFile = Path.Combine(jobDir, JobName + ".xml");
                return workflowFile;
            }
        }

        /// <summary>
        /// Relative paths are refused. An ArgumentException raised while inspecting the path, such
        /// as for illegal characters, is shown with its own message and also counts as invalid.
        /// </summary>
        private bool ValidateJobFolder(string jobFolder)
        {
            try
            {
                jobFolder = jobFolder.Trim();
                if (!Path.IsPathRooted(jobFolder))
                {
                    _messageBoxService.Show("The path cannot be a relative path.", "Create Job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            catch (ArgumentException ex)
            {
                _messageBoxService.Show(ex.Message, "Create Job", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The dialog opens at the current folder, and a confirmed choice goes through the
        /// JobFolder setter so it is validated like typed input.
        /// </summary>
        private void OnBrowse()
        {
            _folderDialogService.Description = "Please select a folder.";
            _folderDialogService.ShowNewFolderButton = true;
            _folderDialogService.SelectedPath = JobFolder;
            var result = _folderDialogService.ShowDialog();
            if (result == true)
            {
                string folder = _folderDialogService.SelectedPath;
                JobFolder = folder;
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, each with its own message: name
        /// rules, then an existing job of that name in the folder, then the folder itself. A
        /// missing folder is created unless the user picks Cancel. A true result means both the
        /// parent folder and the job subfolder now exist on disk.
        /// </summary>
        public bool ValidateJobNameAndFolder()
        {
            var validationResults = new List<string>();
            if (!ActivityHelper.IsValidName(JobName, validationResults))
            {
                _messageBoxService.Show(string.Join(Environment.NewLine, validationResults), "Invalid job name", MessageBoxButtons.OK,
                                        MessageBoxIcon.None);
                return false;
            }

            if (_jobManager.IsJobNameExists(JobName, Guid.Empty, JobFolder))
            {
                _messageBoxService.Show(string.Format("The job '{0}' already exists. Please choose another name.", JobName),
                                        "Create Job", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }

            if (!Directory.Exists(JobFolder))
            {
                var result = _messageBoxService.Show(string.Format("The workspace folder: \"{0}\" does not exist. Do you want to create it?", JobFolder),
                                        "Create Job", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                if (DialogResult.Cancel == result)
                {
                    return false;
                }
                else
                {
                    if (!TryCreateFolder(JobFolder))
                    {
                        return false;
                    }
                }
            }
            string jobSubFolder = Path.Combine(JobFolder, JobName);
            // Directory.CreateDirectory succeeds when the folder already exists, so an existing
            // job subfolder passes.
            return TryCreateFolder(jobSubFolder);
        }

        /// <summary>
        /// Three exception types become a warning and a false result; PathTooLongException derives
        /// from IOException and lands in that branch, while other exceptions reach the caller.
        /// </summary>
        private bool TryCreateFolder(string directoryPath)
        {
            try
            {
                Directory.CreateDirectory(directoryPath);
            }
            catch (ArgumentException)
            {
                _messageBoxService.Show("Illegal character in path.", "Create Job", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            catch (IOException)
            {
                _messageBoxService.Show(string.Format("Fail to create the folder: \"{0}\"", directoryPath), "Create Job", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                _messageBoxService.Show(string.Format("Access to the path \"{0}\" is denied.", directoryPath), "Create Job", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            return true;
        }
    }
}
