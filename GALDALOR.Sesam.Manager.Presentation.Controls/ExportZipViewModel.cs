/*
 * Builds a checkable file tree for exporting a job to a zip archive and reports which files or
 * folders the user checked. The constructor makes one root node for the job. Under it sit the
 * job's workflow, script and project files, the repository folder with everything on disk below
 * it, and each activity's attachments, input files and pre/post scripts. The check-input command
 * clears the root and then checks the workflow file and every input-flagged node. The show-all
 * command toggles between adding unlisted files from disk and removing nodes not marked as in
 * project; it uses a path-to-node map built on the first show so existing nodes are not
 * duplicated.
 */
namespace GALDALOR.Sesam.Manager.Presentation.Controls {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;
    using GALDALOR.Commons.ComponentModel;
    using GALDALOR.Sesam.Manager.Common;
    using GALDALOR.Sesam.Manager.Model;
    using GALDALOR.Sesam.Manager.Model.Activities;
    using GALDALOR.Sesam.Manager.Model.Utilities;
    using GALDALOR.Sesam.Manager.Presentation.Core;


    /// <summary>
    ///     View model for the component of 'ExportZipView'.
    /// </summary>
    public sealed class ExportZipViewModel : ViewModelBase {
        private string _zipFile;
        private string _zipFolder;
        private bool _isShowAllFiles;
        /// <summary>
        /// Maps a node's FullPath to the node. BuildFilePathToNodeDictionary fills it on the first
        /// show-all, and AddRestFilesOnDisk reads it to skip files already in the tree and to reuse
        /// existing folder nodes. Keys compare case-sensitively with the default comparer.
        /// </summary>
        private readonly Dictionary<string, FileNodeViewModel> _filePathToNodeDictionary;



        public ExportZipViewModel(Job job, string zipFolder, string zipFile) {
            _zipFolder = zipFolder;
            _zipFile = zipFile;
            _filePathToNodeDictionary = new Dictionary<string, FileNodeViewModel>();
            // The dictionary must exist before this call, because building the repository node
            // reads it; RootNodes always holds exactly one node, the job node.
            RootNodes = new ReadOnlyCollection<FileNodeViewModel>(new[] { CreateFileExplorerTree(job) });
            CheckInputFilesCommand = new DelegateCommand(() => CheckInputFiles(RootNodes, job));
            ShowAllFilesCommand = new DelegateCommand(ShowAllFiles);
            BrowseFolderCommand = new DelegateCommand(BrowseFolder);
        }

        public ReadOnlyCollection<FileNodeViewModel> RootNodes { get; private set; }

        /// <summary>
        /// Concatenates the checked paths of every root. IsMakeCmdInputFileLocalCopy is read at
        /// call time and handed to each root, so it must be set before this is called.
        /// </summary>
        public IEnumerable<FilePathTuple> GetCheckedFileOrFolders() {
            var pathList = new List<FilePathTuple>();
            foreach (var rootNode in RootNodes) {
                pathList.AddRange(rootNode.GetCheckedFileOrFolders(IsMakeCmdInputFileLocalCopy));
            }

            return pathList;
        }

        #region Properties

        /// <summary>
        ///     Zip file name.
        /// </summary>
        public string ZipFile {
            get { return _zipFile; }
            set { SetValue(ref _zipFile, value, () => ZipFile); }
        }

        /// <summary>
        ///     Zip folder path.
        /// </summary>
        public string ZipFolder {
            get { return _zipFolder; }
            set { SetValue(ref _zipFolder, value, () => ZipFolder); }
        }

        public string ZipFilePath => Path.Combine(ZipFolder, ZipFile);

        public bool IsShowAllFiles {
            get { return _isShowAllFiles; }
            set {
                // Returns early on an equal value so PropertyChanged fires only on a real change;
                // ShowAllFiles flips this flag before deciding whether to add or hide files.
                if (_isShowAllFiles == value) return;
                _isShowAllFiles = value;
                RaisePropertyChanged(() => IsShowAllFiles);
            }
        }

        public bool IsMakeCmdInputFileLocalCopy { get; set; }

        public bool IsSetProgramVersionToDefault { get; set; }

        public bool IsSetInputModeToBackground { get; set; }

        #endregion

        #region Commands

        public ICommand CheckInputFilesCommand { get; private set; }
        public ICommand ShowAllFilesCommand { get; private set; }
        public ICommand BrowseFolderCommand { get; private set; }

        #endregion

        #region Methods

        private FileNodeViewModel CreateFileExplorerTree(Job job) {
            return CreateJobNode(job);
        }

        #region create tree nodes

        /// <summary>
        /// Children are added in a fixed order: the workflow file, the .js and .smproj files named
        /// after the job, the repository, the attachment group and then the activity nodes. For a
        /// job J with workspace W, the script node path is W\J.js.
        /// </summary>
        private FileNodeViewModel CreateJobNode(Job job) {
            // create a job node
            var thisNode = new FileNodeViewModel(job.Name, job.Workspace, job);
            // create a job/workflow xml file node
            var jobXmlFileName = GetJobXmlFileName(job);
            // The workflow file node keeps the job's WorkflowFile path as given; FindJobXmlNode
            // later matches against that path, ignoring case.
            var jobXmlFileNode = new FileNodeViewModel(jobXmlFileName, job.WorkflowFile, null);
            thisNode.Add(jobXmlFileNode);
            // create a js file node
            var scriptFileName = string.Format("{0}.js", job.Name);
            var scriptFileNode = new FileNodeViewModel(scriptFileName, Path.Combine(job.Workspace, scriptFileName), null);
            thisNode.Add(scriptFileNode);
            // create a smproj file node
            var projFileName = string.Format("{0}.smproj", job.Name);
            var projFileNode = new FileNodeViewModel(projFileName, Path.Combine(job.Workspace, projFileName), null);
            thisNode.Add(projFileNode);
            // create a repository node
            var repositoryNode = CreateRepositoryNode(job);
            thisNode.Add(repositoryNode);
            // create an attachment node
            AddAttachmentNode(thisNode);
            // add sub nodes
            AddChildrenNodes(thisNode);

            return thisNode;
        }

        private static string GetJobXmlFileName(Job job) {
            return Path.GetFileName(job.WorkflowFile);
        }

        /// <summary>
        /// Adds a logical group holding one input-flagged node per attachment, or nothing when the
        /// node has no activity or the activity has no attachments.
        /// </summary>
        private static void AddAttachmentNode(FileNodeViewModel thisNode) {
            var thisActivity = thisNode.Activity;
            if (thisActivity == null || thisActivity.Attachments == null || thisActivity.Attachments.Count == 0)
                return;

            var thisAttachNode = new FileNodeViewModel(FileNodeViewModel.Attachment, thisActivity.Workspace, null) { IsLogical = true };
            thisNode.Add(thisAttachNode);
            bool isAbsPath;
            foreach (var attach in thisActivity.Attachments) {
                // A rooted attachment path is used as is, and a relative one is combined with the
                // activity workspace. With workspace C:\W, data\a.txt becomes C:\W\data\a.txt,
                // while D:\x\b.txt stays unchanged.
                isAbsPath = !Path.IsPathRooted(attach);
                var model = new FileNodeViewModel(Path.GetFileName(attach), isAbsPath ? Path.Combine(thisActivity.Workspace, attach) : attach, null) { IsInput = true };
                thisAttachNode.Add(model);
            }
        }

        /// <summary>
        /// Only SesamActivity nodes get a pre/post script group, and script paths are used exactly
        /// as stored, without combining them with the workspace.
        /// </summary>
        private static void AddPrePostScriptNode(FileNodeViewModel thisNode) {
            var thisActivity = thisNode.Activity as SesamActivity;
            if (thisActivity == null)
                return;

            var thisAttachNode = new FileNodeViewModel(FileNodeViewModel.PrePostScript, thisActivity.Workspace, null) {
                IsLogical = true
            };

            // add existing pre-script node
            var preScript = thisActivity.PreExecuteScript;
            if (!string.IsNullOrWhiteSpace(preScript)) {
                thisAttachNode.Add(new FileNodeViewModel(Path.GetFileName(preScript), preScript, null) { IsInput = true });
            }

            // add existing post-script node
            var postScript = thisActivity.PostExecuteScript;
            if (!string.IsNullOrWhiteSpace(postScript)) {
                thisAttachNode.Add(new FileNodeViewModel(Path.GetFileName(postScript), postScript, null) { IsInput = true });
            }

            // The group is attached only if at least one script is set, so activities without
            // scripts get no empty group.
            if (thisAttachNode.Children.Count > 0)
                thisNode.Add(thisAttachNode);
        }

        /// <summary>
        /// Collects up to two input paths for a SesamActivity: its command input file, and an
        /// import file when the activity is one of the two subtypes that expose one.
        /// </summary>
        private static void AddInputFilesNode(FileNodeViewModel thisNode) {
            var files = new List<string>();

            var thisActivity = thisNode.Activity as SesamActivity;
            if (thisActivity == null)
                return;

            // calculate stix filename
            var stixFileName = thisActivity.CmdInputFile;
            // When the current command input file is blank and the database status is Updated, the
            // previous command input file stands in for it.
            if (string.IsNullOrWhiteSpace(stixFileName) && thisActivity.DatabaseStatus == DatabaseStatus.Updated)
                stixFileName = thisActivity.PreviousCmdInputFile;
            if (!string.IsNullOrWhiteSpace(stixFileName))
                files.Add(stixFileName);

            // calculate import filename
            var genieActivity = thisActivity as GeniEActivity;
            if (genieActivity != null) {
                var importFile = genieActivity.ImportFile;
                if (!string.IsNullOrWhiteSpace(importFile))
                    files.Add(importFile);
            }
            var hydroActivity = thisActivity as HydroDActivity;
            if (hydroActivity != null) {
                var importFile = hydroActivity.ImportFile;
                if (!string.IsNullOrWhiteSpace(importFile))
                    files.Add(importFile);
            }

            // No input group is created when nothing was collected.
            if (!files.Any())
                return;

            var inputNode = new FileNodeViewModel(FileNodeViewModel.Input, thisActivity.Workspace, null) { IsLogical = true };
            thisNode.Add(inputNode);
            foreach (var file in files) {
                inputNode.Add(new FileNodeViewModel(Path.GetFileName(file), file, null) { IsInput = true });
            }
        }

        /// <summary>
        /// Runs with setInProject true while the dictionary is still empty. Every file and folder
        /// under the repository folder is therefore added and marked as in project, which keeps
        /// HideFiles from removing them.
        /// </summary>
        private FileNodeViewModel CreateRepositoryNode(Job job) {
            var repositoryNode = new FileNodeViewModel("_repository", job.Repository.AppendBackslash(), job);
            AddRestFilesOnDisk(repositoryNode, true);
            return repositoryNode;
        }
        private FileNodeViewModel CreateCompositeActivityNode(CompositeActivity compositeActivity) {
            var thisNode = new FileNodeViewModel(compositeActivity.Name, compositeActivity.Workspace, compositeActivity);
            AddAttachmentNode(thisNode);
            AddChildrenNodes(thisNode);

            return thisNode;
        }

        /// <summary>
        /// A leaf node gets its input group before its attachments, and AddChildrenNodes appends
        /// the pre/post script group afterwards.
        /// </summary>
        private static FileNodeViewModel CreateActivityNode(LeafActivity activity) {
            var thisNode = new FileNodeViewModel(activity.Name, activity.Workspace, activity);
            AddInputFilesNode(thisNode);
            AddAttachmentNode(thisNode);

            return thisNode;
        }

        #endregion

        #region add child node

        /// <summary>
        /// Walks a composite activity's children in order and recurses through
        /// CreateCompositeActivityNode for composites. Every other child is cast to LeafActivity
        /// and also gets a pre/post script group. A node whose activity is not composite returns at
        /// once.
        /// </summary>
        private void AddChildrenNodes(FileNodeViewModel thisNode) {
            var thisActivity = thisNode.Activity as CompositeActivity;
            if (thisActivity == null)
                return;

            foreach (var activity in thisActivity.Activities) {
                // create child node
                if (activity is CompositeActivity) {
                    var childActivity = activity as CompositeActivity;
                    var childNode = CreateCompositeActivityNode(childActivity);
                    thisNode.Add(childNode);
                }
                else {
                    var childNode = CreateActivityNode(activity as LeafActivity);
                    thisNode.Add(childNode);
                    AddPrePostScriptNode(childNode);
                }
            }
        }
        #endregion

        /// <summary>
        /// Logical group nodes and folders that don't exist on disk are skipped.
        /// </summary>
        private void AddRestFilesOnDisk(FileNodeViewModel thisNode, bool setInProject = false) {
            if (thisNode.IsLogical)
                return;

            var thisFolder = new DirectoryInfo(thisNode.Folder);
            if (!thisFolder.Exists)
                return;

            var files = thisFolder.GetFiles();
            foreach (var file in files) {
                // Files whose full name already has a node in the dictionary are skipped, so
                // listed project files are not added twice when all files are shown.
                if (_filePathToNodeDictionary.ContainsKey(file.FullName))
                    continue;

                var fileNode = new FileNodeViewModel(file.Name, file.FullName, null) { IsInProject = setInProject };
                thisNode.Add(fileNode);
            }

            var subFolders = thisFolder.GetDirectories();
            foreach (var subFolder in subFolders) {
                // Folder keys carry a trailing backslash. An existing folder node is reused and
                // recursed into, so unlisted files inside listed folders are still found.
                var key = subFolder.FullName.AppendBackslash();
                FileNodeViewModel dirNode;
                if (_filePathToNodeDictionary.ContainsKey(key)) {
                    dirNode = _filePathToNodeDictionary[key];
                }
                else {
                    dirNode = new FileNodeViewModel(subFolder.Name, key, null) { IsInProject = setInProject };
                    thisNode.Add(dirNode);
                }

                AddRestFilesOnDisk(dirNode, setInProject);
            }
        }
        #region check inputs files

        private static FileNodeViewModel FindSubNodeByFullPath(FileNodeViewModel thisNode, string subNodeFullPath) {
            // Compares paths ignoring case; SingleOrDefault returns null when no child matches and
            // throws if two children share the path.
            var existingNode = thisNode.Children.SingleOrDefault(n => n.FullPath.Equals(subNodeFullPath, StringComparison.OrdinalIgnoreCase));
            return existingNode;
        }

        private static FileNodeViewModel FindJobXmlNode(FileNodeViewModel rootNode, Job job) {
            // Only a parentless node whose name equals the job name, compared case-sensitively, is
            // taken as the job root.
            if (!string.Equals(rootNode.Name, job.Name) || rootNode.Parent != null)
                return null;

            var jobXmlNode = FindSubNodeByFullPath(rootNode, job.WorkflowFile);
            return jobXmlNode;
        }
        /// <summary>
        /// Checks input-flagged nodes and stops there; other nodes are only descended into, so
        /// their own check state is left as it was.
        /// </summary>
        private static void CheckInputFiles(FileNodeViewModel thisNode) {
            if (thisNode.IsInput) {
                thisNode.IsChecked = true;
                return;
            }

            foreach (var child in thisNode.Children) {
                CheckInputFiles(child);
            }
        }

        private static void CheckInputFiles(IEnumerable<FileNodeViewModel> theseNodes, Job job) {
            foreach (var node in theseNodes) {
                // The root is cleared before anything is checked, so the workflow file and input
                // checks set afterwards are not overwritten by it.
                node.IsChecked = false; // clear check state to facilitate checking
                CheckJobXmlNode(job, node);
                CheckInputFiles(node);
            }
        }

        private static void CheckJobXmlNode(Job job, FileNodeViewModel root) {
            if (root.Parent != null) return;
            var jobXmlNode = FindJobXmlNode(root, job);
            if (jobXmlNode != null) {
                jobXmlNode.IsChecked = true;
            }
        }

        private static void CheckAllFiles(IEnumerable<FileNodeViewModel> theseNodes) {
            foreach (var node in theseNodes) {
                node.IsChecked = true;
            }
        }

        #endregion

        /// <summary>
        /// Flips the flag first, then acts on its new value for each root. The dictionary is built
        /// only while empty, so later shows reuse the first snapshot. Nodes added from disk get
        /// IsInProject false and are not entered into the dictionary, so hiding removes them and
        /// the next show adds them again.
        /// </summary>
        private void ShowAllFiles() {
            IsShowAllFiles = !IsShowAllFiles;
            foreach (var node in RootNodes) {
                if (IsShowAllFiles) {
                    // build file-path-to-node dictionary before show all files
                    if (_filePathToNodeDictionary.Count == 0)
                        BuildFilePathToNodeDictionary(node);
                    // show all files
                    AddRestFilesOnDisk(node);
                }
                else {
                    // hide files which are not in job file.
                    HideFiles(node);
                }
            }
        }

        private void HideFiles(FileNodeViewModel thisNode) {
            var children = thisNode.Children;
            // Iterates backwards so that removing a child does not shift the indexes still to be
            // visited.
            for (var i = children.Count - 1; i >= 0; i--) {
                var child = children[i];
                if (!child.IsInProject) {
                    // remove it, if thisNode is not in project
                    thisNode.Remove(child);
                }
                else {
                    HideFiles(child);
                }
            }
        }

        /// <summary>
        ///     Browse for the folder to save zip file.
        /// </summary>
        private void BrowseFolder() {
            var folderDlg = ServiceContainer.Current.TryResolve<IFolderDialogService>();
            // Without a registered folder dialog service, the folder is left unchanged.
            if (folderDlg == null)
                return;

            folderDlg.Description = "Please select a folder.";
            folderDlg.ShowNewFolderButton = false;
            folderDlg.SelectedPath = ZipFolder;
            folderDlg.ShowNewFolderButton = true;

            var result = folderDlg.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true updates ZipFolder, through
            // its notifying setter.
            if (result != null && result.Value)
                ZipFolder = folderDlg.SelectedPath;
        }
        #endregion

        #region Find Files

        /// <summary>
        /// Logical group nodes are left out, since they are created with their activity's workspace
        /// as path; when keys repeat, the first node found in depth-first order is kept.
        /// </summary>
        private void BuildFilePathToNodeDictionary(FileNodeViewModel node) {
            if (!node.IsLogical && !_filePathToNodeDictionary.ContainsKey(node.FullPath))
                _filePathToNodeDictionary.Add(node.FullPath, node);

            foreach (var child in node.Children) {
                BuildFilePathToNodeDictionary(child);
            }
        }

        #endregion
    }
}
