/*
 * Provides the view models behind a project file tree, where each entry can be included in or
 * excluded from the current job's file project. A base class holds an entry's name, group path,
 * parent link, in-project flag, selection and expansion state, and the command properties the tree
 * binds to. A file subclass adds icon choice and actions that open, locate, delete or view the
 * file. Include and Exclude walk a node and its children and edit the project's file groups, then
 * Submit serializes the whole project. Icons come from a shared static map keyed by file extension
 * or by a node-state key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Utilities;
using GALDALOR.Sesam.Manager.Presentation.Core;


namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Base for every tree entry. IsContainer defaults to true, and the file subclass overrides it
    /// to false.
    /// </summary>
    public class SesamFileTreeItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Keys into IconDic for icons chosen by node state rather than by extension.
        /// </summary>
        protected const string IconFileDefault = "_ICON_FILE_DEFAULT";

        protected const string IconFileHidden = "_ICON_FILE_HIDDEN";

        protected const string IconFileLogical = "_ICON_FILE_LOGICAL";

        protected const string IconFolderOpen = "_ICON_FOLDER_OPEN";

        protected const string IconFolderClosed = "_ICON_FOLDER_CLOSED";

        protected const string IconFolderHiddenOpen = "_ICON_FOLDER_HIDDEN_OPEN";

        protected const string IconFolderHiddenClose = "_ICON_FOLDER_HIDDEN_CLOSE";

        protected const string IconFolderLogicalOpen = "_ICON_FOLDER_LOGICAL_OPEN";

        protected const string IconFolderLogicalClose = "_ICON_FOLDER_LOGICAL_CLOSE";

        protected const string IconFileMissing = "_ICON_FILE_MISSING ";

        protected const string IconFileLogicalMissing = "_ICON_FILE_LOGICAL_MISSING ";

        /// <summary>
        /// Owning explorer. Exclude reads its IsShowAllFiles flag, and the FileExplorer property
        /// exposes it so DeleteLogicalFile can call Refresh.
        /// </summary>
        protected readonly FileExplorerViewModel _fileExplorerViewModel;

        /// <summary>
        /// Shared by all nodes and filled once by the static constructor. A key is either a
        /// lower-case extension without its dot or one of the state keys above, and a value is a
        /// pack URI of an image resource. Lookups use the default case-sensitive comparer, so
        /// extension "JS" does not match "js" and falls back to the default icon.
        /// </summary>
        protected static Dictionary<string, string> IconDic;

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so every key added here must be distinct.
        /// </summary>
        static SesamFileTreeItemViewModel()
        {
            IconDic = new Dictionary<string, string>();
            IconDic.Add("js","/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/js.png");
            IconDic.Add("txt","/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/txt.png");
            IconDic.Add("xml","/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/xml.png");
            IconDic.Add("fem","/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/fem.png");
            IconDic.Add(IconFileDefault,"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/file.unknown.png");
            IconDic.Add(IconFileHidden,"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/file_hidden.png");
            IconDic.Add(IconFileLogical,"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/logic.file.png");
            IconDic.Add(IconFolderOpen,"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/folder_open.png");
            IconDic.Add(IconFolderClosed,"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/folder_closed.png");
            IconDic.Add(IconFolderHiddenOpen,"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/folder_open_hidden.png");
            IconDic.Add(IconFolderHiddenClose,"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/folder_closed_hidden.png");
            IconDic.Add(IconFolderLogicalOpen,"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/logic.folder.open.png");
            IconDic.Add(IconFolderLogicalClose,"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/logic.folder.png");
            IconDic.Add(IconFileMissing,"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/file.missing.png");
            IconDic.Add(IconFileLogicalMissing,"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/logical.missing.png");
        }

        /// <summary>
        /// New nodes start flagged as in the project. _isLogical is set directly, bypassing the
        /// IsLogical setter, so a node built as logical keeps whatever FullPath its subclass
        /// assigns. The Include and Exclude commands get CanInclude and CanExclude as their enable
        /// checks.
        /// </summary>
        protected SesamFileTreeItemViewModel(string name, string groupPath, bool excludable, bool isLogical, FileExplorerViewModel fileExplorerViewModel)
        {
            Name = name;
            GroupPath = groupPath;
            Excludable = excludable;
            _isLogical = isLogical;
            _isInProject = true;
            _fileExplorerViewModel = fileExplorerViewModel;
            IncludeCommand = new DelegateCommand(Include, CanInclude);
            ExcludeCommand = new DelegateCommand(Exclude, CanExclude);
        }

        public virtual bool IsContainer
        {
            get
            {
                return true;
            }
        }

        private bool _isLogical = false;

        private bool _isInProject;

        private bool _isSelected;

        private bool _isExpanded;

        /// <summary>
        /// Every include, exclude and delete edits this project object, and Submit serializes it.
        /// </summary>
        public JobFileProject JobFileProject
        {
            get { return FileExplorerViewModel.JobFileProject; }
        }

        public FileExplorerViewModel FileExplorer
        {
            get { return _fileExplorerViewModel; }
        }

        #region include

        /// <summary>
        /// Adds one file to the project model. With a group path, it finds the group or creates it
        /// (using the file's directory) and adds an excludable, non-logical, writable entry.
        /// Without one, it adds the name at project level. It then flags the node and climbs its
        /// ancestors, so a file in a hidden folder makes that folder show as included too.
        /// </summary>
        private void IncludeFileNode(SesamFileNodeViewModel fileNodeViewModel)
        {
            var groupPath = fileNodeViewModel.GroupPath;
            if (!string.IsNullOrEmpty(groupPath))
            {
                var fileGroup = JobFileProject.FindFileGroup(groupPath);
                // FileInfo splits FullPath into the file name and directory stored in the project
                // entry. Directory is null only for a root path, and then the group is created
                // without a folder.
                var fileInfo = new FileInfo(fileNodeViewModel.FullPath);

                if (fileGroup == null)
                {
                    fileGroup = fileInfo.Directory != null
                                    ? new SesamFileGroup(groupPath, fileInfo.Directory.FullName)
                                    : new SesamFileGroup(groupPath, null);
                    JobFileProject.Add(fileGroup);
                }
                fileGroup.Add(new SesamFile(fileInfo.Name, fileInfo.DirectoryName) { Excludable = true, IsLogical = false, IsReadonly = false });
            }
            else
            {
                JobFileProject.AddFile(fileNodeViewModel.Name);
            }

            fileNodeViewModel.IsInProject = true;
            var parent = fileNodeViewModel.Parent;
            // The climb stops at the first ancestor already in the project, so it depends on
            // reaching one before Parent runs out. SetIsInProject with 0 changes only the flag and
            // notifications and does not call SetTree on those ancestors.
            while (!parent.IsInProject)
            {
                parent.SetIsInProject(true, 0);
                parent = parent.Parent;
            }
        }

        /// <summary>
        /// Includes the children depth-first, then flags the folder through the IsInProject setter,
        /// which also calls SetTree(true). An empty folder is only flagged, because group entries
        /// are created by files alone.
        /// </summary>
        private void IncludeFolderNode(SesamFolderNodeViewModel folderNodeViewModel)
        {
            foreach (var child in folderNodeViewModel.Children)
            {
                IncludeNode(child);
            }
            
            folderNodeViewModel.IsInProject = true;
        }

        /// <summary>
        /// Dispatch on the concrete node kind. Only file and folder nodes are handled, and any
        /// other subclass throws.
        /// </summary>
        private void IncludeNode(SesamFileTreeItemViewModel fileTreeItem)
        {
            if (fileTreeItem is SesamFileNodeViewModel)
            {
                IncludeFileNode((SesamFileNodeViewModel)fileTreeItem);
            }
            else if (fileTreeItem is SesamFolderNodeViewModel)
            {
                IncludeFolderNode((SesamFolderNodeViewModel)fileTreeItem);
            }
            else
            {
                string msg = "Unkown type of '" + fileTreeItem.GetType() + "'";
                throw new Exception(msg);
            }
        }

        /// <summary>
        /// Writes the whole project out. It runs after each include, exclude and logical delete so
        /// the stored project matches the tree.
        /// </summary>
        protected void Submit()
        {
            SesamFileProjectSerializer.Serialize(JobFileProject);
        }

        /// <summary>
        /// Works on this node and everything under it. CanInclude disables the command once the
        /// node is in the project.
        /// </summary>
        public void Include()
        {
            IncludeNode(this);
            Submit();
        }

        private bool CanInclude()
        {
            if (IsInProject)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same result as CanInclude, exposed for binding. Both IsInProject update paths raise a
        /// change notification for it.
        /// </summary>
        public bool Includable
        {
            get
            {
                return !_isInProject;
            }
        }

        #endregion

        #region exclude

        /// <summary>
        /// Edits the project model first, then the tree. In show-all-files mode the node stays
        /// visible but flagged as out of the project. Otherwise it is removed from its parent,
        /// which must be a folder node or the cast throws. The project is saved last.
        /// </summary>
        public void Exclude()
        {
            ExcludeNode(this);
            if (_fileExplorerViewModel.IsShowAllFiles)
            {
                IsInProject = false;
            }
            else
            {
                var folder = (SesamFolderNodeViewModel)Parent;
                folder.Remove(this);
            }
            Submit();
        }

        /// <summary>
        /// Mirror of IncludeNode with the same two supported kinds.
        /// </summary>
        private void ExcludeNode(SesamFileTreeItemViewModel fileTreeItem)
        {
            if (fileTreeItem is SesamFileNodeViewModel)
            {
                ExcludeFileNode((SesamFileNodeViewModel)fileTreeItem);
            }
            else if (fileTreeItem is SesamFolderNodeViewModel)
            {
                ExcludeFolderNode((SesamFolderNodeViewModel)fileTreeItem);
            }
            else
            {
                string msg = "Unkown type of '" + fileTreeItem.GetType() + "'";
                throw new Exception(msg);
            }
        }

        /// <summary>
        /// Without a group path, the file is removed by name at project level. Otherwise it is
        /// removed from its group, and a group left with zero files is dropped from the project. If
        /// the group is not found, nothing changes.
        /// </summary>
        private void ExcludeFileNode(SesamFileNodeViewModel fileNodeViewModel)
        {
            var groupPath = fileNodeViewModel.GroupPath;
            if (string.IsNullOrEmpty(groupPath))
            {
                JobFileProject.RemoveFile(fileNodeViewModel.Name);
            }
            else
            {
                var fileGroup = JobFileProject.FindFileGroup(groupPath);
                if (fileGroup != null)
                {
                    fileGroup.Remove(fileNodeViewModel.Name);

                    if (fileGroup.Files.Count < 1)
                    {
                        JobFileProject.Remove(fileGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Only the project model changes here. Children are excluded first, and any of them may
        /// already drop the group once it empties. Then the folder's own group path is removed.
        /// Child flags are not touched.
        /// </summary>
        private void ExcludeFolderNode(SesamFolderNodeViewModel folderNodeViewModel)
        {
            foreach (var child in folderNodeViewModel.Children)
            {
                ExcludeNode(child);
            }

            var groupPath = folderNodeViewModel.GroupPath;
            JobFileProject.RemoveGroup(groupPath);            
        }

        /// <summary>
        /// Requires both that the node is in the project and that it is Excludable. The method is
        /// virtual so subclasses can narrow it further.
        /// </summary>
        protected virtual bool CanExclude()
        {
            if (!IsInProject || !Excludable)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region Commands

        /// <summary>
        /// The base class assigns only IncludeCommand and ExcludeCommand. The others stay null
        /// unless a subclass sets them, as the file node does for the open, explore, delete and
        /// viewer commands.
        /// </summary>
        public ICommand IncludeCommand{get;set;}

        public ICommand ExcludeCommand{get;set;}

        public ICommand OpenFolderCommand{get;set;}

        public ICommand OpenFileCommand{get;set;}

        public ICommand OpenWithFileCommand{get;set;}

        public ICommand OpenWithNotepadCommand{get;set;}

        public ICommand CleanUpCommand{get;set;}
        public ICommand DeleteAllCommand{get;set;}

        public ICommand ExploreFileCommand{get;set;}

        public ICommand DeleteLogicalFileCommand { get; set; }

        public ICommand OpenWithXtractCommand { get; set; }

        #endregion

        /// <summary>
        /// Name
        /// </summary>
        public string Name {get;private set;}

        /// <summary>
        /// FullPath
        /// </summary>
        public string FullPath { get; set; }

        /// <summary>
        /// GroupPath
        /// </summary>
        public string GroupPath{get;private set;}

        /// <summary>
        /// Excludable
        /// </summary>
        public bool Excludable{get;set;}


        /// <summary>
        /// IsLogical
        /// The file is a logic file or not. 
        /// </summary>
        public virtual bool IsLogical 
        {
            get { return _isLogical; }
            // Setting true clears FullPath to an empty string. After that, IsExist is false and
            // FileLastModifiedTime returns empty for this node.
            set 
            { 
                _isLogical = value;
                if (value)
                    FullPath = "";
            }
        }

        public bool IsInProject
        {
            get{return _isInProject;}
            // Does nothing when the value is unchanged. IconPath and Includable are raised as well
            // because both derive from this flag, and SetTree then lets subclasses react to the
            // change.
            set
            {
                if (_isInProject != value)
                {
                    _isInProject = value;
                    this.RaisePropertyChanged(() => IsInProject);
                    this.RaisePropertyChanged(() => IconPath);
                    this.RaisePropertyChanged(() => Includable);
                    SetTree(value);
                }                
            }
        }

        /// <summary>
        /// Updates the flag only when direct is 0; any other value leaves it untouched. Unlike the
        /// setter, it never calls SetTree, which is how IncludeFileNode marks ancestors.
        /// </summary>
        public void SetIsInProject(bool inProject,int direct)
        {
            if (inProject == _isInProject)            
                return;
            if (direct == 0)
            {
                _isInProject = inProject;
                this.RaisePropertyChanged(()=>IsInProject);
                this.RaisePropertyChanged(() => IconPath);
                this.RaisePropertyChanged(() => Includable);
            }
        }

        /// <summary>
        /// Hook called from the IsInProject setter after a change. It is empty here.
        /// </summary>
        protected virtual void SetTree(bool inProject)
        {
            
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            // Raises a notification only on a real change.
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    this.RaisePropertyChanged(() => IsSelected);
                }
            }
        }

        /// <summary>
        /// Parent
        /// </summary>
        public SesamFileTreeItemViewModel Parent {get;set;}

        /// <summary>
        /// Two entries match when both Name and GroupPath match. ObservableCollection's IndexOf and
        /// Remove use this, so IsLastChild and the folder's Remove find nodes by these values.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is SesamFileTreeItemViewModel))
                return false;
            var treeItemViewModel = (SesamFileTreeItemViewModel) obj;
            return Name == treeItemViewModel.Name && GroupPath == treeItemViewModel.GroupPath;
        }

        /// <summary>
        /// Concatenates group and name, e.g. GroupPath "A" and Name "b.txt" hash "Ab.txt". Entries
        /// that are equal here therefore always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (GroupPath + Name).GetHashCode();
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            // Raises notifications even when the value is unchanged. IconPath is raised too so an
            // override can pick an expanded or collapsed icon.
            set
            {
                _isExpanded = value;
                this.RaisePropertyChanged(() => IsExpanded);
                this.RaisePropertyChanged(() => IconPath);
            }
        }

        /// <summary>
        /// Never assigned in this class, so it is null unless a subclass overrides it.
        /// </summary>
        public virtual string IconPath { get; private set; }

        /// <summary>
        /// True when the node has no folder parent or the parent has no children. Otherwise it
        /// compares the node's index with the last position. A node missing from Children gets
        /// index -1, which never equals Count - 1 when Count &gt; 0, so the result is false.
        /// </summary>
        public bool IsLastChild
        {
            get
            {
                if (Parent == null || !(Parent is SesamFolderNodeViewModel))
                    return true;

                var folder = Parent as SesamFolderNodeViewModel;
                if (folder.Children == null || folder.Children.Count == 0)
                    return true;

                return folder.Children.IndexOf(this) == folder.Children.Count - 1;
            }
            // Ignores the assigned value and only raises a change, so bindings re-read the
            // computed value after siblings change.
            set
            {
                this.RaisePropertyChanged(() => IsLastChild);
            }
        }

        public string FileLastModifiedTime
        {
            get 
            {
                // Empty FullPath, as after setting IsLogical to true, or a missing file both give
                // an empty string. Otherwise the local write time is shown with a 24-hour clock.
                if (string.IsNullOrEmpty(FullPath)) return string.Empty;
                var fileInfo = new FileInfo(FullPath);
                if (fileInfo.Exists)
                {
                    return "Last Modified: " + fileInfo.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
                }
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Leaf entry for one file, with icon selection and shell actions.
    /// </summary>
    public class SesamFileNodeViewModel : SesamFileTreeItemViewModel
    {
        /// <summary>
        /// Always empty. It gives the tree template a Children collection to bind to, even for
        /// files.
        /// </summary>
        private readonly ObservableCollection<SesamFileTreeItemViewModel> _dummyChildren;

        public ObservableCollection<SesamFileTreeItemViewModel> Children
        {
            get { return _dummyChildren; }
        }

        private string _extension;

        /// <summary>
        /// parent.GroupPath is read in the base call before the body runs, so parent must not be
        /// null. A null folder makes FullPath just the name. Extension drops the dot, e.g.
        /// "model.FEM" becomes "FEM", and a name without an extension gives "".
        /// </summary>
        public SesamFileNodeViewModel(string name, string folder, SesamFolderNodeViewModel parent, bool excludable, bool isLogical,
            FileExplorerViewModel fileExplorerViewModel)
            : base(name, parent.GroupPath, excludable, isLogical, fileExplorerViewModel)
        {
            _dummyChildren = new ObservableCollection<SesamFileTreeItemViewModel>();
            Folder = folder;
            FullPath = Path.Combine(folder ?? string.Empty, name);
            Extension = Path.GetExtension(name).TrimStart('.');
            Parent = parent;
            OpenFileCommand = new DelegateCommand(OpenFile);
            OpenWithFileCommand = new DelegateCommand(OpenWithFile, () => IsExist);
            OpenWithNotepadCommand = new DelegateCommand(OpenWithNotepad, CanOpenWithNotepad);
            ExploreFileCommand = new DelegateCommand(ExploreFile);
            DeleteLogicalFileCommand = new DelegateCommand(DeleteLogicalFile, () => IsLogical);
            OpenWithXtractCommand = new DelegateCommand(ViewWithXtract, () => CanViewWithXtract);
        }

        public override string IconPath
        {
            // Chooses an icon in this order: not in the project gives the hidden icon. A missing
            // file gives the logical-missing or missing icon. An existing logical file gives the
            // logical icon, then a known extension gives its own icon, and anything else gives the
            // default. Example: an existing, included "a.xml" returns the xml icon, while "a.XML"
            // returns the default icon.
            get
            {
                if (IsInProject)
                {
                    if (IsExist)
                    {
                        if (IsLogical)
                        {
                            return IconDic[IconFileLogical];
                        }

                        if (IconDic.ContainsKey(Extension))
                        {
                            return IconDic[Extension];                            
                        }
                    }
                    else
                    {
                        if (IsLogical)
                        {
                            return IconDic[IconFileLogicalMissing];
                        }

                        return IconDic[IconFileMissing];
                    }
                    return IconDic[IconFileDefault];
                }
                
                return IconDic[IconFileHidden];
            }
        }

        public string Folder { get; private set; }

        

        public bool IsExist
        {
            // Hits the disk on every read, including each IconPath evaluation and each command
            // enable check. File.Exists returns false for an empty or invalid path instead of
            // throwing.
            get
            {
                return File.Exists(FullPath);
            }
        }

        public override bool IsContainer
        {
            get
            {
                return false;
            }
        }

        public string Extension
        {
            get { return _extension; }
            set { _extension = value; }
        }

        /// <summary>
        /// A missing file only gets a warning. Otherwise the shell opens the file with its
        /// associated program, and if that throws, the file is opened in Notepad with the path
        /// quoted.
        /// </summary>
        private void OpenFile()
        {
            try
            {
                if (!File.Exists(FullPath))
                {
                    System.Windows.MessageBox.Show("Cannot find the file '" + FullPath + "'.","Open File",System.Windows.MessageBoxButton.OK,System.Windows.MessageBoxImage.Exclamation);
                    return;
                }

                System.Diagnostics.Process.Start(FullPath);
            }
            catch (Exception)
            {
                System.Diagnostics.Process.Start("notepad.exe", "\"" + FullPath + "\"");
            }
        }

        /// <summary>
        /// Enabled only while IsExist is true.
        /// </summary>
        private void OpenWithFile()
        {
            // the Windows "Open with" dialog for the file
            System.Diagnostics.Process.Start("rundll32.exe", "shell32.dll,OpenAs_RunDLL " + FullPath);
        }

        /// <summary>
        /// Gets a value indicating whether [can view with xtract].
        /// </summary>
        /// <value><c>true</c> if [can view with xtract]; otherwise, <c>false</c>.</value>
        public bool CanViewWithXtract
        {
            get
            {
                // True for names the helper classifies as T or R files, or for extension "vtf"
                // compared case-insensitively.
                return SesamFileHelper.IsTFile(Name) || SesamFileHelper.IsRFile(Name) || Extension.Equals("vtf",StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Views the with xtract.
        /// </summary>
        public void ViewWithXtract()
        {
            // The checks run in order: the folder exists, the file exists, no viewer is already
            // running for this folder, and the viewer is registered. Each failure shows a warning
            // and returns before any temp files are created.
            if (!Directory.Exists(Folder))
            {
                System.Windows.MessageBox.Show("The directory does not exist.", "View with Xtract", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return;
            }

            if (!File.Exists(FullPath))
            {
                System.Windows.MessageBox.Show("The file does not exist.", "View with Xtract", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return;
            }

            // Allows one viewer process per job folder. The same Folder key is later passed to
            // CreateProcess and StartProcess.
            if(ProcessHelper.ProcessCount(Folder)>0)
            {
                System.Windows.MessageBox.Show("Xtract has been opened in same directory, please close it and try again.", "View with Xtract", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return;
            }

            var applicationService = GALDALOR.Commons.ComponentModel.ServiceContainer.Current.Resolve<ISesamApplicationService>();
            var xtract = applicationService.GetDefaultApplication("Xtract");
            if (xtract == null)
            {
                System.Windows.MessageBox.Show("Xtract is not installed on this computer.", "View with Xtract", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                return;
            }

            // Step 1: Create temp folder
            var tempFolder = Path.Combine(Path.GetTempPath(), "Sesam Manager");
            GALDALOR.Sesam.Manager.Common.IOHelper.EnsureFolderExists(tempFolder);
            // Each launch gets a subfolder named by timestamp to the second, so two launches
            // within the same second share one folder.
            var dateFolder = Path.Combine(tempFolder, DateTime.Now.ToString("yyyyMMddHHmmss"));
            GALDALOR.Sesam.Manager.Common.IOHelper.EnsureFolderExists(dateFolder);

            // Step 2: Create temp input file
            var inpPath = Path.Combine(dateFolder, "Xtract_in_standalone.jnl");
            // Writes the input journal that refers to the target file and to dateFolder. It must
            // exist before the process starts because the arguments point at it.
            XtractHelper.CreateInpFile(inpPath, FullPath, dateFolder);          

            var arguments = string.Format("/COMM=\"{0}\" /Hardware", inpPath);
            var startInfo  = new System.Diagnostics.ProcessStartInfo 
                                                    {
                                                        FileName = xtract.ExeFilePath, 
                                                        Arguments = arguments,
                                                        WorkingDirectory = dateFolder
                                                    };

            Guid activityUid;
            System.Diagnostics.Process process;
            try
            {
                // The cast requires CurrentJob to be an Activity. An invalid cast, a null job or a
                // failure to start is caught below and shown as an error.
                activityUid = ((GALDALOR.Sesam.Manager.Model.Activities.Activity)JobFileProject.CurrentJob).Uid;
                process = ProcessHelper.CreateProcess(Folder, activityUid);
                // Exited is raised only when EnableRaisingEvents is true, and its handler performs
                // the cleanup.
                process.EnableRaisingEvents = true;
                process.Exited += new EventHandler(XtractProcessExited);
                process.StartInfo = startInfo;

                ProcessHelper.StartProcess(Folder,process,activityUid);
                
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Can not open due to '" + ex.Message + "'", "View with Xtract", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Cleans up database files in the job's Folder, not in the temporary dateFolder.
        /// </summary>
        private void XtractProcessExited(object sender,EventArgs e)
        {
            XtractHelper.DeleteDatabaseFiles(Folder);
        }

        /// <summary>
        /// Listed in upper case. CanOpenWithNotepad compares ignoring case, so "log" and "Jnl" both
        /// qualify.
        /// </summary>
        private static readonly IEnumerable<string> ExtensionsCanOpenWithNotepad = new[] { "MLG", "LOG", "MSG", "LIS", "INP","JS","JNL" };

        private bool CanOpenWithNotepad()
        {
            return ExtensionsCanOpenWithNotepad.Contains(Extension, StringComparer.OrdinalIgnoreCase);
        }

        private void OpenWithNotepad()
        {
            // Checked up front so a missing file gets a clear message instead of an empty editor.
            if (!File.Exists(FullPath))
            {
                System.Windows.MessageBox.Show("The file does not exist.", "Open with notepad", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }

            try
            {
                System.Diagnostics.Process.Start("notepad.exe", "\"" + FullPath + "\"");
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("Cannot open the file with notepad, please check.", "Open with notepad", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Acts only on logical files that exist on disk, and only after the user confirms. The
        /// disk file is deleted first, then the entry is removed from its group, identified by a
        /// new SesamFile built from Name and Folder. The project is then saved and the explorer
        /// refreshed. Any exception is shown in a message box.
        /// </summary>
        public void DeleteLogicalFile()
        {
            if (!IsLogical) return;
            if (!File.Exists(FullPath)) return;

            var result = System.Windows.MessageBox.Show("Are you sure you want to delete file '" + Name + "'?", "Delete file", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
            if (result != System.Windows.MessageBoxResult.Yes)
                return;
            try
            {
                GALDALOR.Sesam.Manager.Common.IOHelper.DeleteFile(FullPath);

                var fileGroup = JobFileProject.FindFileGroup(GroupPath);
                if(fileGroup!=null)
                {
                    fileGroup.DeleteFile(new SesamFile(Name,Folder));
                }

                Submit();
                FileExplorer.Refresh();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("An error occurs when deleting file: " + ex.Message, "Delete file", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }        
        }        

        /// <summary>
        /// Opens an Explorer window with the file selected. Exceptions raised while starting it are
        /// swallowed without a message.
        /// </summary>
        private void ExploreFile()
        {
            try
            {
                if (!File.Exists(FullPath))
                {
                    System.Windows.MessageBox.Show("Cannot find the file '" + FullPath + "'.", "Explore File", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                    return;
                }

                System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + FullPath + "\"");
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Adds FullPath to the base comparison, so files with the same name and group but
        /// different paths count as different entries.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is SesamFileNodeViewModel))
                return false;
            var fileNode = (SesamFileNodeViewModel)obj;
            return Name == fileNode.Name && GroupPath == fileNode.GroupPath && FullPath == fileNode.FullPath;
        }

        /// <summary>
        /// Concatenates the same three fields Equals compares, so equal file nodes always hash
        /// alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (Name + GroupPath + FullPath).GetHashCode();
        }
    }
}
