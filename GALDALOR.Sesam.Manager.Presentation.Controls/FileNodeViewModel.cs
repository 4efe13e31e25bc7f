/*
 * Builds a checkable file and folder tree whose nodes keep Parent and Children, with Add and
 * Remove keeping IsLastChild on the last child. Check marks cascade both ways: a definite value
 * flows down to all descendants, and each parent recomputes true, false or indeterminate up to the
 * root. IconPath picks an image URI from one static dictionary. GetCheckedFileOrFolders lists
 * checked physical items with their actual path and their path in the nearest ancestor activity's
 * workspace.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using GALDALOR.Commons.ObservableModel.Utilities;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Utilities;
using GALDALOR.Sesam.Manager.Presentation.Core;
using GALDALOR.Sesam.Manager.Model.Activities;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public class FileNodeViewModel : ViewModelBase
    {
        #region Field

        /// <summary>
        /// Keys for icons that are not picked by extension; none of them starts with a dot, so they
        /// never clash with extension keys.
        /// </summary>
        protected const string IconFileDefault = "_ICON_FILE_DEFAULT";
        protected const string IconFileHidden = "_ICON_FILE_HIDDEN";
        protected const string IconFolderOpen = "_ICON_FOLDER_OPEN";
        protected const string IconFolderClosed = "_ICON_FOLDER_CLOSED";
        protected const string IconFolderHiddenOpen = "_ICON_FOLDER_HIDDEN_OPEN";
        protected const string IconFolderHiddenClose = "_ICON_FOLDER_HIDDEN_CLOSE";
        protected const string IconFileMissing = "_ICON_FILE_MISSING";
        protected const string IconFolderLogicalOpen = "_ICON_FOLDER_LOGICAL_OPEN";
        protected const string IconFolderLogicalClose = "_ICON_FOLDER_LOGICAL_CLOSE";
        protected const string IconFileLogical = "_ICON_FILE_LOGIC";
        protected const string IconFolderAttachment = "_ICON_FOLDER_ATTACHMENT";
        /// <summary>
        /// Filled once by the static constructor and shared by all nodes; the values are pack URIs
        /// of images in this assembly.
        /// </summary>
        protected static Dictionary<string, string> IconDictionary;
        public FileNodeViewModel Parent { get; set; }
        /// <summary>
        /// Change this collection through Add and Remove, or Parent and IsLastChild go stale.
        /// </summary>
        public ObservableCollection<FileNodeViewModel> Children
        {
            get { return _dummyChildren; }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                SetValue(ref _isExpanded, value, () => IsExpanded);
                // Folder icons differ between open and closed, so IconPath must be re-read.
                RaisePropertyChanged(() => IconPath);
            }
        }
        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                SetIsChecked(value, true, true);
            }
        }

        /// <summary>
        /// Children are updated with updateParent false, so they do not re-verify this node in the
        /// middle of the loop. A parent recalculating from its children passes updateChildren
        /// false, so it does not overwrite them. A null value is never pushed down.
        /// </summary>
        private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            _isChecked = value;
            if (updateChildren && _isChecked.HasValue)
            {
                foreach (var c in Children) c.SetIsChecked(_isChecked, true, false);
            }
            if (updateParent && Parent != null) Parent.VerifyCheckState();
            RaisePropertyChanged(() => IsChecked);
        }

        /// <summary>
        /// The first child's value is the candidate, and the first child that differs turns it into
        /// null. For example, true, true, false gives null; true, true gives true; no children
        /// gives null.
        /// </summary>
        private void VerifyCheckState()
        {
            bool? state = null;
            for (int i = 0; i < Children.Count; i++)
            {
                bool? current = Children[i].IsChecked;
                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }
            // updateParent true carries the result on up to the root.
            SetIsChecked(state, false, true);
        }
        public bool IsLastChild
        {
            get { return _isLastChild; }
            set
            {
                SetValue(ref _isLastChild, value, () => IsLastChild);
            }
        }
        private readonly ObservableCollection<FileNodeViewModel> _dummyChildren
            = new ObservableCollection<FileNodeViewModel>();
        /// <summary>
        /// Nodes start expanded, so folders first show the open icon.
        /// </summary>
        private bool _isExpanded = true;
        /// <summary>
        /// Starts unchecked rather than indeterminate.
        /// </summary>
        private bool? _isChecked = false;
        /// <summary>
        /// If the removed node was last, the new last child takes the flag. IndexOf and Remove use
        /// the Equals override, so any node with the same FullPath and Name matches. An absent node
        /// gives -1, which equals Count - 1 only on an empty list.
        /// </summary>
        public bool Remove(FileNodeViewModel node)
        {
            bool wasLast = Children.IndexOf(node) == Children.Count - 1;
            Children.Remove(node);

            if (wasLast && Children.Count > 0)
            {
                Children.Last().IsLastChild = true;
            }
            bool hasParent = false;
            return hasParent;
        }
        public void Add(FileNodeViewModel node)
        {
            if (Children.Count > 0)
                Children.Last().IsLastChild = false;
            // Sets Parent so check-state updates and the workspace lookup can climb the tree.
            node.Parent = this;
            Children.Add(node);
            Children.Last().IsLastChild = true;
        }
        protected virtual void UpdateTree(bool inProject)
        {
        }
        public string Name { get; private set; }
        public string Folder
        {
            get
            {
                // For C:\a\b.txt, Path.GetDirectoryName gives C:\a before
                // IOHelper.AppendBackslash.
                return IOHelper.AppendBackslash(Path.GetDirectoryName(FullPath));
            }
        }
        public string FullPath { get; set; }
        public bool IsInput { get; set; }

        /// <summary>
        /// Reads the file system on each access. A relative path counts as inside; a rooted one
        /// must start with the nearest ancestor activity's workspace, ignoring case.
        /// </summary>
        public bool IsInActivityWorkspaceFolder
        {
            get
            {
                if (string.IsNullOrWhiteSpace(FullPath) || (!File.Exists(FullPath) && !Directory.Exists(FullPath)))
                {
                    return false;
                }
                bool rooted = Path.IsPathRooted(FullPath);
                return !rooted || FullPath.StartsWith(GetActivityWorkspaceFolder(this), StringComparison.OrdinalIgnoreCase);
            }
        }

        public bool IsLogical
        {
            get { return _isLogical; }
            set
            {
                if (_isLogical == value)
                {
                    return;
                }
                _isLogical = value;
                RaisePropertyChanged(() => IconPath);
            }
        }
        /// <summary>
        /// Files: in-project logical ones get the logic icon, other in-project ones get an icon by
        /// extension or the default, and the rest get the hidden icon. Folders: a Name equal to
        /// Attachment, ignoring case, beats every other state; then logical in-project, in-project
        /// and hidden folders each pick open or closed by IsExpanded.
        /// </summary>
        public string IconPath
        {
            get
            {
                if (IsFile(FullPath))
                {
                    if (IsInProject)
                    {
                        if (IsLogical)
                        {
                            return IconDictionary[IconFileLogical];
                        }
                        string extension = GetFileExtension();
                        // The dictionary compares keys case-sensitively, so .JS or .Xml fall back
                        // to the default icon.
                        if (!IconDictionary.ContainsKey(extension))
                        {
                            return IconDictionary[IconFileDefault];
                        }
                        return IconDictionary[extension];
                    }
                    return IconDictionary[IconFileHidden];
                }
                if (string.Compare(Name, Attachment, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return IconDictionary[IconFolderAttachment];
                }
                else if (IsInProject & IsLogical)
                {
                    if (!IsExpanded)
                    {
                        return IconDictionary[IconFolderLogicalClose];
                    }
                    return IconDictionary[IconFolderLogicalOpen];
                }
                else if(IsInProject)
                {
                    if (!IsExpanded)
                    {
                        return IconDictionary[IconFolderClosed];
                    }
                    return IconDictionary[IconFolderOpen];
                }
                if (!IsExpanded)
                {
                    return IconDictionary[IconFolderHiddenClose];
                }
                return IconDictionary[IconFolderHiddenOpen];
            }
        }
        private string GetFileExtension()
        {
            string extension = Path.GetExtension(FullPath);
            return extension ?? string.Empty;
        }
        /// <summary>
        /// C:\data gives the name data and counts as a file, while C:\data\ gives an empty name and
        /// counts as a folder.
        /// </summary>
        private static bool IsFile(string path)
        {
            return !string.IsNullOrWhiteSpace(Path.GetFileName(path));
        }

        /// <summary>
        /// Empty for a blank path or for one that is not an existing file, folders included, since
        /// FileInfo.Exists is false for directories; otherwise local time, year first, 24-hour
        /// clock.
        /// </summary>
        public string LastModifiedTime
        {
            get
            {
                if (string.IsNullOrEmpty(FullPath))
                    return string.Empty;

                var file = new FileInfo(FullPath);
                if (file.Exists)
                    return "Last Modified: " + file.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");

                return string.Empty;
            }
        }

        /// <summary>
        /// Raises IconPath too, since every icon except the attachments folder's depends on this
        /// flag.
        /// </summary>
        public bool IsInProject
        {
            get { return _isInProject; }
            set
            {
                if (_isInProject == value)
                {
                    return;
                }
                _isInProject = value;
                RaisePropertyChanged(() => IsInProject);
                RaisePropertyChanged(() => IconPath);
            }
        }

        public Activity Activity { get; private set; }
          #endregion

          #region Constructor
          static FileNodeViewModel()
        {
            IconDictionary = new Dictionary<string, string>();
            Input = "Input";
            PrePostScript = "Pre/PostExecuteScripts";
            Attachment = "Attachments";

            IconDictionary.Add(".js", @"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/js.png");
            IconDictionary.Add(".txt", @"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/txt.png");
            IconDictionary.Add(".xml", @"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/xml.png");
            IconDictionary.Add(".fem", @"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/fem.png");
            IconDictionary.Add(IconFileLogical, @"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/logic.file.png");
            IconDictionary.Add(IconFileDefault, @"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/file.unknown.png");
            IconDictionary.Add(IconFileHidden, @"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/file_hidden.png");
            IconDictionary.Add(IconFolderOpen, @"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/folder_open.png");
            IconDictionary.Add(IconFolderClosed, @"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/folder_closed.png");
            IconDictionary.Add(IconFolderHiddenOpen, @"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/folder_open_hidden.png");
            IconDictionary.Add(IconFolderHiddenClose, @"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/folder_closed_hidden.png");
            IconDictionary.Add(IconFolderLogicalOpen, @"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/logic.folder.open.png");
            IconDictionary.Add(IconFolderLogicalClose, @"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/logic.folder.png");
            IconDictionary.Add(IconFolderAttachment, @"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/AttachmentsViewHasAttachments.png");
            IconDictionary.Add(IconFileMissing, @"/GALDALOR.Sesam.Manager.Presentation.Controls;component/Images/file.missing.png");
        }
        public static string Input;
        public static string PrePostScript;
        /// <summary>
        /// Public and writable, so a new value changes the attachments-folder test in IconPath for
        /// every node.
        /// </summary>
        public static string Attachment;
        private bool _isLastChild;
        private bool _isLogical;
        private bool _isInProject;
        public FileNodeViewModel(string name, string fullPath, Activity activity = null)
        {
            Name = name;
            FullPath = fullPath;
            IsLogical = false;
            IsInProject = true;
            IsLastChild = true;
            IsInput = false;
            Activity = activity;
        }

        /// <summary>
        /// Post-order walk: children are gathered first, then this node if it is checked true (not
        /// indeterminate) and not logical, so a checked folder and its checked children are all
        /// listed. Items outside the workspace map to Name inside it: workspace C:\ws and FullPath
        /// D:\in\model.fem give PathInWorkspace C:\ws\model.fem.
        /// </summary>
        public IEnumerable<FilePathTuple> GetCheckedFileOrFolders(bool IsMakeCmdInputFileLocalCopy)
        {
            var fileOrFolders = new List<FilePathTuple>();
            foreach (FileNodeViewModel child in Children)
            {
                fileOrFolders.AddRange(child.GetCheckedFileOrFolders(IsMakeCmdInputFileLocalCopy));
            }
            if (IsChecked == true && !IsLogical)
            {
                if (IsInActivityWorkspaceFolder)
                {
                    fileOrFolders.Add(new FilePathTuple
                                          {
                                              PathInWorkspace = FullPath,
                                              ActualPath = FullPath,
                                          });
                }
                else
                {
                    // An input outside the workspace is left out unless a local copy is requested;
                    // the descendants already gathered are still returned.
                    if (IsInput && !IsMakeCmdInputFileLocalCopy)
                        return fileOrFolders;

                    string activityWorkspace = GetActivityWorkspaceFolder(this);
                    fileOrFolders.Add(new FilePathTuple
                                          {
                                              PathInWorkspace = Path.Combine(activityWorkspace, Name),
                                              ActualPath = FullPath
                                          });
                }
            }
            return fileOrFolders;
        }

        /// <summary>
        /// Starts with the node itself and climbs Parent; returns empty when no node on the way has
        /// an Activity.
        /// </summary>
        private static string GetActivityWorkspaceFolder(FileNodeViewModel node)
        {
            for (FileNodeViewModel n = node; n != null; n = n.Parent)
            {
                if (n.Activity != null)
                {
                    return n.Activity.Workspace;
                }
            }
            return string.Empty;
        }

        public override bool Equals(object other)
        {
            var item = other as FileNodeViewModel;
            if (item == null) return false;
            // Static object.Equals compares the strings by value and treats two nulls as equal;
            // Parent, children and check state are ignored.
            return Equals(FullPath, item.FullPath) && Equals(Name, item.Name);
        }

        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal nodes hash alike; a null field
            // contributes 0.
            return ((Name != null ? Name.GetHashCode() : 0)*397) ^ (FullPath != null ? FullPath.GetHashCode() : 0);
        }

        #endregion
    }
}
