/*
 * Folder node of the Sesam file tree, either physical or logical (a logical one has an empty
 * FullPath), holding child items and commands to open the folder, delete its files and clean up
 * activity workspaces. Delete-all updates the job project and submits, then deletes on disk around
 * reserved workspace, repository, folder and job-file paths, then refreshes the explorer. Project
 * membership cascades down the subtree, and exclusion is refused when anything in it is logical.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using GALDALOR.Commons.ObservableModel.Utilities;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using System.Windows;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public class SesamFolderNodeViewModel : SesamFileTreeItemViewModel
    {
        private readonly ObservableCollection<SesamFileTreeItemViewModel> _children;
        public ObservableCollection<SesamFileTreeItemViewModel> Children
        {
            get { return _children; }
        }
        public Activity NodeActivity { get; private set; }

        public SesamFolderNodeViewModel(string name, string folder, string groupPath, bool excludable, bool isLogical,
            FileExplorerViewModel fileExplorerViewModel, Activity activity)
            : base(name, groupPath, excludable, isLogical, fileExplorerViewModel)
        {
            _children = new ObservableCollection<SesamFileTreeItemViewModel>();
            Folder = folder;
            // A logical folder gets an empty FullPath but keeps Folder, which the open-folder
            // command still checks.
            FullPath = isLogical ? string.Empty : folder;
            NodeActivity = activity;
            OpenFolderCommand = new DelegateCommand(OpenFolder, () => Directory.Exists(Folder));
            DeleteAllCommand = new DelegateCommand(DeleteAll, () => !IsLogical && Directory.Exists(Folder));
            CleanUpCommand = new DelegateCommand(CleanUp, () => NodeActivity != null && !IsLogical);
        }

        public override bool IsLogical
        {
            get { return base.IsLogical; }
            set
            {
                base.IsLogical = value;
                // Adds an IconPath notification after the base setter, since the icon depends on
                // the flag.
                RaisePropertyChanged(() => IconPath);
            }
        }
        public string Folder { get; set; }

        private void OpenFolder()
        {
            Process.Start(Folder);
        }

        /// <summary>
        /// Cancelling the dialog changes nothing. Otherwise the extensions chosen in the dialog's
        /// view model are cleaned from the activity's workspaces, and the explorer is refreshed so
        /// the tree drops the deleted files.
        /// </summary>
        private void CleanUp()
        {
            var viewModel = new CleanupFileTypeViewModel();
            var modalDialogs = GALDALOR.Commons.ComponentModel.ServiceContainer.Current.Resolve<GALDALOR.BRIX.Explorer.IModalDialogs>();
            if (!modalDialogs.ShowDialog("Clean Up", viewModel, new CleanupFileTypeView()))
            {
                return;
            }

            CleanupActivity(NodeActivity, viewModel.CleanupFileTypes);
            FileExplorer.Refresh();
        }

        /// <summary>
        /// Covers the activity and, for a composite, only its immediate child activities, though
        /// each workspace is searched through all its subfolders.
        /// </summary>
        private static void CleanupActivity(Activity activity, string[] extensions)
        {
            CleanupFolder(activity.Workspace, extensions);

            var composite = activity as CompositeActivity;
            if (composite == null) return;

            foreach (var act in composite.Activities)
            {
                CleanupFolder(act.Workspace, extensions);
            }
        }

        /// <summary>
        /// Skips a blank path or a missing folder, and JobFileProject.Cleanable decides per file
        /// name. The read-only flag is cleared first because FileInfo.Delete refuses read-only
        /// files. Any delete error propagates and leaves later files in place.
        /// </summary>
        private static void CleanupFolder(string path, string[] extensions)
        {
            if (string.IsNullOrEmpty(path)) return;
            var folder = new DirectoryInfo(path);
            if (!folder.Exists) return;

            var files = folder.EnumerateFiles("*", SearchOption.AllDirectories)
                .Where(f => JobFileProject.Cleanable(f.Name, extensions));

            foreach (var file in files)
            {
                if (file.IsReadOnly)
                    file.IsReadOnly = false;
                file.Delete();
            }
        }
        /// <summary>
        /// Chooses among six folder images: logical in-project, in-project, or hidden, each open or
        /// closed by IsExpanded.
        /// </summary>
        public override string IconPath
        {
            get
            {
                if (IsInProject & IsLogical)
                {
                    if (!IsExpanded)
                    {
                        return IconDic[IconFolderLogicalClose];
                    }
                    return IconDic[IconFolderLogicalOpen];
                }
                if (IsInProject)
                {
                    if (!IsExpanded)
                    {
                        return IconDic[IconFolderClosed];
                    }
                    return IconDic[IconFolderOpen];
                }
                if (!IsExpanded)
                {
                    return IconDic[IconFolderHiddenClose];
                }
                return IconDic[IconFolderHiddenOpen];
            }
        }

        /// <summary>
        /// Order matters: after confirmation, the files are removed from the job project (all of
        /// them for a Job node, otherwise just this group) and Submit runs before the disk is
        /// touched. This folder is reserved with a trailing backslash, so it is only emptied, never
        /// removed.
        /// </summary>
        public void DeleteAll()
        {
            if (MessageBox.Show("Are you sure you want to delete all files of this folder?",
                "Delete All Files", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            if (this.NodeActivity is Job)
            {
                JobFileProject.DeleteAllFilesOfJob();
            }
            else
            {
                JobFileProject.DeleteFileGroup(this.GroupPath);
            }

            Submit();

            IList<string> reservedFolders = _fileExplorerViewModel.Workspaces;

            string repPath = _fileExplorerViewModel.Repository;
            if (!string.IsNullOrEmpty(repPath))
                reservedFolders.Add(repPath);
            reservedFolders.Add(IOHelper.AppendBackslash(Folder));

            IList<string> reservedFiles = _fileExplorerViewModel.JobFiles;

            if (!DeleteAllFiles(new DirectoryInfo(Folder), reservedFolders, reservedFiles))
            {
                MessageBox.Show("Some files cannot be deleted, please check the privilege.",
                "Delete All Files", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            FileExplorer.Refresh();
        }

        /// <summary>
        /// A directory is removed whole only when no reserved folder starts with its path plus a
        /// backslash, ignoring case. Otherwise its unreserved files are deleted one by one and each
        /// subfolder is handled the same way. Errors become a false result rather than stopping the
        /// rest. Example: with C:\ws\a\ reserved, C:\ws and C:\ws\a stay but lose their unreserved
        /// files, while C:\ws\b is removed entirely.
        /// </summary>
        private bool DeleteAllFiles(DirectoryInfo dirInfo, IList<string> reservedFolders, IList<string> reservedFiles)
        {
            if (!dirInfo.Exists) return true;

            bool failed = false;
            if (!reservedFolders.Any(x => x.StartsWith(IOHelper.AppendBackslash(dirInfo.FullName), StringComparison.OrdinalIgnoreCase)))
            {
                try
                {
                    IOHelper.DeleteDirInfo(dirInfo);
                }
                catch (Exception)
                {
                    failed = true;
                }
                return !failed;
            }

            foreach (var file in dirInfo.EnumerateFiles())
            {
                if (reservedFiles.Contains(file.FullName, StringComparer.OrdinalIgnoreCase))
                    continue;
                try
                {
                    IOHelper.DeleteFileInfo(file);
                }
                catch (Exception)
                {
                    failed = true;
                }
            }

            foreach (var subFolder in dirInfo.EnumerateDirectories())
            {
                if (!DeleteAllFiles(subFolder, reservedFolders, reservedFiles))
                    failed = true;
            }
            return !failed;
        }

        /// <summary>
        /// Runs the base handling, then pushes the same flag down to every descendant.
        /// </summary>
        protected override void SetTree(bool inProject)
        {
            base.SetTree(inProject);
            SetTreeInProject(this, inProject);
        }

        /// <summary>
        /// Excludable only while in the project, flagged excludable, and with no logical node
        /// anywhere in this subtree, itself included.
        /// </summary>
        protected override bool CanExclude()
        {
            return IsInProject && Excludable && !CheckTreeLogical(this);
        }

        private bool CheckTreeLogical(SesamFileTreeItemViewModel node)
        {
            if (node.IsLogical)
            {
                return true;
            }
            if (node is SesamFolderNodeViewModel)
            {
                var folder = node as SesamFolderNodeViewModel;
                if (folder.Children != null && folder.Children.Count > 0)
                {
                    return folder.Children.Any(CheckTreeLogical);
                }
            }
            return false;
        }

        /// <summary>
        /// Sets the node before its children; file nodes and empty folders end the recursion.
        /// </summary>
        private void SetTreeInProject(SesamFileTreeItemViewModel node, bool inProject)
        {
            node.IsInProject = inProject;

            if (node is SesamFileNodeViewModel)
            {
                return;
            }
            if (node is SesamFolderNodeViewModel)
            {
                var folder = node as SesamFolderNodeViewModel;
                if (folder.Children == null || folder.Children.Count == 0)
                {
                    return;
                }
                foreach (var child in folder.Children)
                {
                    SetTreeInProject(child, inProject);
                }
            }
        }
        /// <summary>
        /// If the removed node was last, the new last child is marked. An absent node gives -1,
        /// which equals Count - 1 only on an empty list.
        /// </summary>
        public bool Remove(SesamFileTreeItemViewModel node)
        {
            bool wasLast = _children.IndexOf(node) == _children.Count - 1;
            _children.Remove(node);

            if (wasLast && _children.Count > 0)
            {
                _children[_children.Count - 1].IsLastChild = true;
            }
            bool hasParent = false;
            return hasParent;
        }
        /// <summary>
        /// Clears IsLastChild on the previous last child once there are two or more; the new node
        /// keeps whatever IsLastChild it already had.
        /// </summary>
        public void Add(SesamFileTreeItemViewModel node)
        {
            node.Parent = this;
            _children.Add(node);
            if (_children.Count > 1)
            {
                _children[_children.Count - 2].IsLastChild = false;
            }
        }

        /// <summary>
        /// Identity is Name, GroupPath and Folder, compared ordinally; children and activity are
        /// ignored, and a subclass instance can also be equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is SesamFolderNodeViewModel)) return false;

            var model = (SesamFolderNodeViewModel)obj;

            return Name == model.Name
                && GroupPath == model.GroupPath
                && Folder == model.Folder;
        }

        public override int GetHashCode()
        {
            // Uses the same three fields as Equals; string concatenation turns null into empty.
            return (Name + GroupPath + Folder).GetHashCode();
        }
    }
}
