/*
 * Wraps one attachment path of an activity for the attachments list, giving its full path, icon
 * and local or external state, and carrying out open, delete and copy-to-local. Relative paths
 * resolve against the workspace of the job found from the owning activity, while locality and
 * deletion are judged against the owner's own workspace. Delete and CopyToLocal change the owner's
 * Attachments collection directly, and CopyToLocal also repoints this item at the copied file.
 */
using System;
using System.Drawing;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Presentation.Core;

using GALDALOR.Sesam.Manager.Model.Activities;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public class AttachmentViewModel : ViewModelBase
    {
        private readonly Activity _owner;
        private readonly Job _job;
        /// <summary>
        /// Not readonly because CopyToLocal repoints it at the copied file.
        /// </summary>
        private string _path;
        private System.Windows.Media.ImageSource _icon;
        private readonly IMessageBoxService _messageBoxService;

        /// <summary>
        /// The owner is dereferenced at once, so it must not be null; its job is looked up only
        /// here and reused by every later FullPath read.
        /// </summary>
        public AttachmentViewModel(string path, Activity owner)
        {
            _path = path;
            _owner = owner;
            _job = _owner.FindJob();
            _messageBoxService = ServiceContainer.Current.Resolve<IMessageBoxService>();
        }


        public string Path
        {
            get
            {
                return _path;
            }
        }

        /// <summary>
        /// Rooted paths come back unchanged; relative ones are joined to the job workspace, e.g.
        /// docs\spec.pdf with workspace C:\Jobs\J1 gives C:\Jobs\J1\docs\spec.pdf. Without a job
        /// the relative path is returned as it is.
        /// </summary>
        public string FullPath
        {
            get
            {
                if (System.IO.Path.IsPathRooted(Path))
                {
                    return Path;
                }
                if (_job != null)
                {
                    return System.IO.Path.Combine(((Activity)_job).Workspace, Path);
                }
                return Path;
            }
        }

        public string FileName
        {
            get
            {
                return System.IO.Path.GetFileName(Path);
            }
        }

        public string OwnerName
        {
            get { return _owner.Name; }
        }

        public Activity Owner
        {
            get { return _owner; }
        }


        /// <summary>
        /// Computed on first read and cached, so a path change from CopyToLocal keeps the old icon;
        /// while the file is missing the result is null and the lookup is retried on each read.
        /// </summary>
        public ImageSource Icon
        {
            get { return _icon ?? (_icon = GetIcon(FullPath)); }
        }

        /// <summary>
        /// Case-sensitive prefix test of the resolved path against the owner's workspace, e.g.
        /// workspace C:\W makes C:\W\a.txt local and D:\a.txt external.
        /// </summary>
        public bool IsLocal
        {
            get { return FullPath.StartsWith(Owner.Workspace); }
        }

        /// <summary>
        /// The path is removed from the owner before the user is asked anything. The file itself is
        /// offered for deletion only when the stored path starts with the owner's workspace,
        /// compared ignoring case, and is deleted only on Yes.
        /// </summary>
        public void Delete()
        {
            _owner.Attachments.Remove(Path);
            if (Path.StartsWith(_owner.Workspace, StringComparison.OrdinalIgnoreCase))
            {
                var result = _messageBoxService.Show("Do you want to delete the local file as well?", "Remove the Attachement",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (result == DialogResult.Yes)
                {
                    IOHelper.DeleteFile(Path);
                }
            }
        }

        /// <summary>
        /// Copies into the owner's workspace under the same file name; on success the old path
        /// leaves the owner's attachments and this item points at the copy. IsLocal is re-announced
        /// after any copy attempt, and a missing source only shows a warning.
        /// </summary>
        public void CopyToLocal()
        {
            if(IsLocal)
            {
                return;
            }
            var destFile = System.IO.Path.Combine(Owner.Workspace, FileName);
            if (System.IO.File.Exists(FullPath))
            {
                bool isCopied = Owner.CopyAttachmentTo(FullPath, destFile);
                if (isCopied)
                {
                    Owner.Attachments.Remove(Path);
                    _path = destFile;
                }
                RaisePropertyChanged(() => IsLocal);
                return;
            }
            _messageBoxService.Show(string.Format("Attachment: \r\n{0} \r\ndoes not exist.", Path), "Cannot copy attachment", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public void Open()
        {
            if (System.IO.File.Exists(FullPath))
            {
                Process.Start(FullPath);
                return;
            }
            _messageBoxService.Show(string.Format("Attachment: \r\n{0} \r\ndoes not exist.", FullPath), "Cannot open attachment", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Returns the icon Windows associates with the file's type, converted to a WPF bitmap over
        /// the whole icon, or null when the file does not exist; the System.Drawing icon is
        /// disposed after conversion.
        /// </summary>
        private System.Windows.Media.ImageSource GetIcon(string path)
        {
            ImageSource icon = null;
            if (System.IO.File.Exists(path))
            {
                using (Icon sysicon = System.Drawing.Icon.ExtractAssociatedIcon(path))
                {
                    if (sysicon != null)
                    {
                        icon = Imaging.CreateBitmapSourceFromHIcon(
                            sysicon.Handle,
                            Int32Rect.Empty,
                            BitmapSizeOptions.FromEmptyOptions());
                    }
                }
            }
            return icon;
        }
    }
}
