/*
 * Builds and maintains a tree of folder and file nodes for the current job's file project, shown
 * as a tool pane. When the current job changes, or the same job is saved, the message handlers
 * wrap the job in a new JobFileProject, rebuild the tree through ReloadFileProject and serialize
 * the project. The tree is built top-down: a job node holds the job's .xml and .js entries, a
 * "_repository" folder and one node per activity; composite activities recurse, and leaf
 * activities get Input/Output nodes plus files from matching file groups. The show-all toggle
 * merges files found on disk into the tree, marked as not in the project, and hiding removes those
 * nodes again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public sealed class FileExplorerViewModel : ToolViewModel
    {
        private readonly IEventAggregator _eventAggregator;

        private ICommand _showAllCommand;

        private ICommand _refreshCommand;

        /// <summary>
        /// The root node of the file explorer tree
        /// </summary>
        private SesamFolderNodeViewModel _rootNodeViewModel;

        /// <summary>
        /// Static, so every instance shares one project; it is also read by the static
        /// JobFileProject property and by RefreshCommand's can-execute check.
        /// </summary>
        private static JobFileProject _jobFileProject;

        private bool _isVisible;

        private bool _isShowAllFiles;

        public FileExplorerViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;

            if (_eventAggregator != null)
            {
                _eventAggregator.Subscribe<CurrentJobChangedMessage>(HandleCurrentJobChanged);
                _eventAggregator.Subscribe<JobSavedMessage>(HandleJobSaved);
            }

            Title = "File Overview";
        }

        #region Overriden Base Properties
        public override string Uid
        {
            get
            {
                return "fileOverview";
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the root nodes of the file explorer tree.
        /// </summary>
        public ReadOnlyCollection<SesamFolderNodeViewModel> RootNodes
        {
            get
            {
                // A new wrapper is built on every read around the single root node; before the
                // first reload it holds one null element.
                return new ReadOnlyCollection<SesamFolderNodeViewModel>(new[] { _rootNodeViewModel });
            }
        }

        public static JobFileProject JobFileProject
        {
            get { return _jobFileProject; }
        }

        /// <summary>
        /// Both commands are created on first read and then cached; show-all can run only while the
        /// pane is visible, and refresh only once a project has been loaded.
        /// </summary>
        public ICommand ShowAllCommand => _showAllCommand ?? (_showAllCommand = new DelegateCommand(ShowAllFiles, () => IsVisible));
        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new DelegateCommand(Refresh, () => _jobFileProject != null));

        public SesamFileTreeItemViewModel SelectedItem { get; set; }

        public string Repository
        {
            get
            {
                // This, Workspaces and JobFiles dereference the root node without a null check, so
                // they need a tree built by ReloadFileProject or Refresh first.
                var job = _rootNodeViewModel.NodeActivity as Job;

                if (job == null)
                    return string.Empty;

                return IOHelper.AppendBackslash(job.Repository);
            }
        }

        public IList<string> Workspaces
        {
            get
            {
                var job = _rootNodeViewModel.NodeActivity as Job;
                return job == null ? new List<string>() : job.GetAllActivityProperties(x => x.Workspace);
            }
        }

        public IList<string> JobFiles
        {
            get
            {
                var job = _rootNodeViewModel.NodeActivity as Job;
                return job == null ? new List<string>() : job.JobFiles;
            }
        }

        public bool IsShowAllFiles
        {
            get { return _isShowAllFiles; }
            set
            {
                _isShowAllFiles = value;
                RaisePropertyChanged(() => IsShowAllFiles);
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                RaisePropertyChanged(() => IsVisible);
            }
        }
        #endregion

        /// <summary>
        /// A null project only hides the pane and keeps the previous project and tree; otherwise
        /// the project is stored, the tree is rebuilt and the show-all flag is reset, because the
        /// new tree holds only project nodes.
        /// </summary>
        public void ReloadFileProject(JobFileProject jobFileProject)
        {
            if (jobFileProject == null)
            {
                IsVisible = false;
                return;
            }

            IsVisible = true;
            _jobFileProject = jobFileProject;

            _rootNodeViewModel = CreateFileExplorerTree(jobFileProject);
            RaisePropertyChanged(() => RootNodes);

            IsShowAllFiles = false;
        }

        private void ShowAllFiles()
        {
            // The flag is flipped first, so the loop below picks merging or removing from the new
            // state.
            IsShowAllFiles = !_isShowAllFiles;

            foreach (var folderNodeViewModel in RootNodes)
            {
                if (_isShowAllFiles)
                {
                    ShowAllFiles(folderNodeViewModel);
                }
                else
                {
                    HideFiles(folderNodeViewModel);
                }
            }
        }

        /// <summary>
        /// Recursively merges the folder's directory on disk into its node: subfolders first, then
        /// files. Existing children are reused and missing ones are added with IsInProject false,
        /// so repeated calls add no duplicates.
        /// </summary>
        private void ShowAllFiles(SesamFolderNodeViewModel folderNodeViewModel)
        {
            var directoryInfo = new DirectoryInfo(folderNodeViewModel.Folder);
            if (!directoryInfo.Exists)
                return;

            var subDirs = directoryInfo.GetDirectories();
            foreach (var dirInfo in subDirs)
            {
                // FullName is checked, so any directory whose full path contains "_repository" is
                // skipped, including folders nested inside one.
                if (dirInfo.FullName.Contains("_repository"))
                    continue;

                // Folder names match case-insensitively against non-logical children only;
                // SingleOrDefault throws if two children match.
                var folder = folderNodeViewModel.Children
                                                .SingleOrDefault(n => !n.IsLogical && n.Name.Equals(dirInfo.Name, StringComparison.OrdinalIgnoreCase))
                                as SesamFolderNodeViewModel;
                if (folder == null)
                {
                    // For example, parent group path "Stage1\Load" and directory "data" give
                    // "Stage1\Load\data"; under the root's empty group path it is just "data".
                    var groupPath = dirInfo.Name;
                    if (!string.IsNullOrEmpty(folderNodeViewModel.GroupPath))
                        groupPath = string.Format("{0}\\{1}", folderNodeViewModel.GroupPath, dirInfo.Name);

                    folder = new SesamFolderNodeViewModel(dirInfo.Name, dirInfo.FullName, groupPath, true, false, this, null) { IsInProject = false };
                    folderNodeViewModel.Add(folder);
                }

                ShowAllFiles(folder);
            }

            var files = directoryInfo.GetFiles();
            foreach (var fileInfo in files)
            {
                // Skips any name containing ".smproj" after its first character, such as
                // "Daily.smproj" (index 5); a name that starts with ".smproj" gives index 0 and is
                // kept.
                if (fileInfo.Name.IndexOf(".smproj", StringComparison.Ordinal) > 0)
                    continue;

                // This lookup matches any child, folder or file, by case-insensitive name.
                var fileNode = folderNodeViewModel.Children.SingleOrDefault(n => n.Name.Equals(fileInfo.Name, StringComparison.OrdinalIgnoreCase));
                if (fileNode == null)
                {
                    var file = new SesamFileNodeViewModel(fileInfo.Name, folderNodeViewModel.Folder, folderNodeViewModel, true, false, this) { IsInProject = false };
                    folderNodeViewModel.Add(file);
                }
            }
        }

        /// <summary>
        /// Removes every child with IsInProject false and recurses only into folders that stay.
        /// Removal happens after the loop, so Children is not changed while it is being enumerated.
        /// </summary>
        private void HideFiles(SesamFolderNodeViewModel folderNodeViewModel)
        {
            var invisibleNodes = new List<SesamFileTreeItemViewModel>();

            foreach (var node in folderNodeViewModel.Children)
            {
                if (!node.IsInProject)
                {
                    invisibleNodes.Add(node);
                    continue;
                }

                var subFolder = node as SesamFolderNodeViewModel;
                if (subFolder != null)
                    HideFiles(subFolder);
            }

            foreach (var node in invisibleNodes)
            {
                folderNodeViewModel.Remove(node);
            }
        }

        /// <summary>
        /// Needs a loaded project: the command's can-execute check guards this, but a direct call
        /// does not. If the project file exists, it is re-read, the in-memory CurrentJob is kept
        /// and the tree is rebuilt. Otherwise the flag is forced to true, and ShowAllFiles toggles
        /// it back to false and removes the non-project nodes.
        /// </summary>
        public void Refresh()
        {
            var fileInfo = new FileInfo(_jobFileProject.FileName);
            if (fileInfo.Exists)
            {
                var jobFileProject = SesamFileProjectSerializer.Deserialize(_jobFileProject.FileName);
                jobFileProject.CurrentJob = _jobFileProject.CurrentJob;
                _jobFileProject = jobFileProject;

                _rootNodeViewModel = CreateFileExplorerTree(_jobFileProject);
                RaisePropertyChanged(() => RootNodes);

                IsShowAllFiles = false;
            }
            else
            {
                IsShowAllFiles = true;
                ShowAllFiles();
            }
        }

        #region Private Methods

        private SesamFolderNodeViewModel CreateFileExplorerTree(JobFileProject jobFileProject)
        {
            var jobNode = CreateJobNode(jobFileProject);

            return jobNode;
        }

        private SesamFolderNodeViewModel CreateJobNode(JobFileProject jobFileProject)
        {
            // The root's empty group path makes top-level activity group paths just the activity
            // names.
            const string groupPath = "";

            var job = jobFileProject.CurrentJob;
            // The job is passed as the node's activity; Repository, Workspaces and JobFiles read
            // it back through NodeActivity.
            var jobNode = new SesamFolderNodeViewModel(job.Name, job.Workspace, groupPath, false, false, this, job);

            var jobXmlFile = string.Format("{0}.xml", job.Name);
            // Entries are added by name whether or not the files exist; a job named "Daily" gets
            // "Daily.xml" and "Daily.js" in its workspace.
            jobNode.Add(new SesamFileNodeViewModel(jobXmlFile, job.Workspace, jobNode, false, false, this));

            var jobScriptFile = string.Format("{0}.js", job.Name);
            jobNode.Add(new SesamFileNodeViewModel(jobScriptFile, job.Workspace, jobNode, false, false, this));

            var jobRepositoryNode = CreateRepositoryNode(job, groupPath);
            jobNode.Add(jobRepositoryNode);

            foreach (var activity in job.Activities)
            {
                var compositeActivity = activity as CompositeActivity;
                if (compositeActivity != null)
                {
                    jobNode.Add(CreateCompositeActivityNode(jobFileProject, compositeActivity, groupPath));
                }
                else
                {
                    var activityNode = CreateActivityNode(jobFileProject, activity, groupPath);
                    jobNode.Add(activityNode);
                }
            }

            return jobNode;
        }

        private SesamFolderNodeViewModel CreateRepositoryNode(Job job, string groupPath)
        {
            // The repository node is always added, but only lists files if the directory exists,
            // and only its top-level files, since GetFiles does not recurse.
            var repositoryNode = new SesamFolderNodeViewModel("_repository", job.Repository, groupPath, false, false, this, job);
            var directoryInfo = new DirectoryInfo(job.Repository);
            if (directoryInfo.Exists)
            {
                var files = directoryInfo.GetFiles();
                foreach (var fileInfo in files)
                {
                    var fileNode = new SesamFileNodeViewModel(fileInfo.Name, fileInfo.DirectoryName, repositoryNode, false, true, this);
                    repositoryNode.Add(fileNode);
                }
            }

            return repositoryNode;
        }

        private SesamFolderNodeViewModel CreateCompositeActivityNode(JobFileProject jobFileProject, CompositeActivity compositeActivity, string parentGroupPath)
        {
            // A Job adds an empty segment. Parent "" with composite "Stage1" gives "Stage1", and
            // parent "Stage1" with nested "Load" gives "Stage1\Load"; a nested Job under "A" gives
            // "A\".
            var groupPath = string.Format("{0}{1}",
                                          string.IsNullOrWhiteSpace(parentGroupPath) ? string.Empty : parentGroupPath + "\\",
                                          compositeActivity is Job ? string.Empty : compositeActivity.Name);

            var compositeActivityNode = new SesamFolderNodeViewModel(compositeActivity.Name, compositeActivity.Workspace, groupPath, false, false, this, compositeActivity);
            foreach (var activity in compositeActivity.Activities)
            {
                var compositeSubActivity = activity as CompositeActivity;
                if (compositeSubActivity != null)
                {
                    compositeActivityNode.Add(CreateCompositeActivityNode(jobFileProject, compositeSubActivity, groupPath));
                }
                else
                {
                    var activityNode = CreateActivityNode(jobFileProject, activity, groupPath);
                    compositeActivityNode.Add(activityNode);
                }
            }

            return compositeActivityNode;
        }

        private SesamFolderNodeViewModel CreateActivityNode(JobFileProject jobFileProject, Activity activity, string parentGroupPath)
        {
            // Parent "Stage1" with activity "Copy" gives "Stage1\Copy"; an empty or whitespace
            // parent gives just "Copy".
            var groupPath = string.Format("{0}{1}",
                                          string.IsNullOrWhiteSpace(parentGroupPath) ? string.Empty : parentGroupPath + "\\",
                                          activity.Name);

            var activityNode = new SesamFolderNodeViewModel(activity.Name, activity.Workspace, groupPath, false, false, this, activity);

            // Input and Output are added before the included files, so they come first among the
            // activity's children.
            var inputNode = CreateActivityInputOutputNode(jobFileProject, activity, groupPath, "Input");
            var outputNode = CreateActivityInputOutputNode(jobFileProject, activity, groupPath, "Output");
            
            activityNode.Add(inputNode);
            activityNode.Add(outputNode);

            // Add all files in the activity group
            AddIncludedFiles(jobFileProject, activity, groupPath, activityNode);

            return activityNode;
        }

        /// <summary>
        /// An exact file-group match for the path wins and returns early. Otherwise each sub-group
        /// rebuilds its intermediate folders. For example, parent "Stage1\Copy" and sub-group
        /// "Stage1\Copy\conf\x" leave "\conf\x", which splits into the levels "conf" and "x".
        /// </summary>
        private void AddIncludedFiles(JobFileProject jobFileProject, Activity activity, string parentGroupPath, SesamFolderNodeViewModel parentNode)
        {
            var fileGroup = jobFileProject.FindFileGroup(parentGroupPath);
            if (fileGroup != null)
            {
                foreach (var file in fileGroup.Files)
                {
                    var fileNode = new SesamFileNodeViewModel(file.Name, file.Folder, parentNode, true, false, this);
                    parentNode.Add(fileNode);
                }

                return;
            }

            var subFileGroups = jobFileProject.FindSubFileGroups(parentGroupPath);
            foreach (var subFileGroup in subFileGroups)
            {
                var levels = subFileGroup.Path.Substring(parentGroupPath.Length).Split(new[] {'\\'}, StringSplitOptions.RemoveEmptyEntries);
                var currentNode = parentNode;

                foreach (var level in levels)
                {
                    // Level names match case-sensitively here, unlike the case-insensitive lookup
                    // in ShowAllFiles.
                    var levelNode = currentNode.Children.OfType<SesamFolderNodeViewModel>().FirstOrDefault(c => c.Name.Equals(level));
                    if (levelNode == null)
                    {
                        levelNode = new SesamFolderNodeViewModel(level, Path.Combine(currentNode.Folder, level), currentNode.GroupPath + "\\" + level, true, false, this, activity);
                        currentNode.Add(levelNode);
                    }

                    currentNode = levelNode;
                }

                foreach (var file in subFileGroup.Files)
                {
                    var fileNode = new SesamFileNodeViewModel(file.Name, file.Folder, currentNode, true, false, this);
                    currentNode.Add(fileNode);
                }
            }
        }

        private SesamFolderNodeViewModel CreateActivityInputOutputNode(JobFileProject jobFileProject, Activity activity, string parentGroupPath, string type)
        {
            // For example, "Stage1\Copy" with type "Input" gives "Stage1\Copy\Input". The node's
            // folder is empty; its files carry their own folders.
            var groupPath = parentGroupPath + "\\" + type;
            var ioNode = new SesamFolderNodeViewModel(type, string.Empty, groupPath, false, true, this, activity);
            var fileGroup = jobFileProject.FindFileGroup(groupPath);
            if (fileGroup != null)
            {
                foreach (var file in fileGroup.Files)
                {
                    var fileNode = new SesamFileNodeViewModel(file.Name, file.Folder, ioNode, false, true, this);
                    ioNode.Add(fileNode);
                }
            }

            return ioNode;
        }

        #endregion

        #region Message Handlers

        /// <summary>
        /// A null job clears the shared project and hides the pane but leaves the tree. The same
        /// job Uid as the loaded one is ignored. Any other job is built into a new project and then
        /// persisted.
        /// </summary>
        private void HandleCurrentJobChanged(CurrentJobChangedMessage message)
        {
            // This happens after the current job is closed
            if (message.NewJob == null)
            {
                _jobFileProject = null;
                IsVisible = false;
                return;
            }

            if (_jobFileProject != null && message.NewJob.Uid == _jobFileProject.CurrentJob.Uid)
                return;

            ReloadFileProject(new JobFileProject(message.NewJob));
            SesamFileProjectSerializer.Serialize(JobFileProject);
        }

        /// <summary>
        /// Only a save of the loaded job (matched by Uid) rebuilds the tree from the saved job and
        /// re-serializes the project.
        /// </summary>
        private void HandleJobSaved(JobSavedMessage message)
        {
            if (_jobFileProject != null && _jobFileProject.CurrentJob != null && message.Job.Uid == _jobFileProject.CurrentJob.Uid)
            {
                ReloadFileProject(new JobFileProject(message.Job));
                SesamFileProjectSerializer.Serialize(JobFileProject);
            }
        }
        #endregion
    }
}
