/*
 * Holds five on/off choices for which file extensions a cleanup removes, all on at start, and
 * turns them into the list of extensions to clean. Each setter raises a property change so bound
 * check boxes stay in step with the values.
 */
using System.Linq;
using System.Collections.Generic;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public class CleanupFileTypeViewModel : Presentation.Core.ViewModelBase
    {
        private bool _isCleanupBakChecked;
        private bool _isCleanupMntChecked;
        private bool _isCleanupMlgChecked;
        private bool _isCleanupModChecked;
        private bool _isCleanupMsgChecked;

        /// <summary>
        /// Set through the properties, so change notifications fire for the defaults as well.
        /// </summary>
        public CleanupFileTypeViewModel()
        {
            IsCleanupBakChecked = true;
            IsCleanupMlgChecked = true;
            IsCleanupMntChecked = true;
            IsCleanupModChecked = true;
            IsCleanupMsgChecked = true;
        }

        public bool IsCleanupBakChecked
        {
            get
            {
                return _isCleanupBakChecked;
            }
            set
            {
                SetValue(ref _isCleanupBakChecked, value, () => IsCleanupBakChecked);
            }
        }

        public bool IsCleanupMntChecked
        {
            get
            {
                return _isCleanupMntChecked;
            }
            set
            {
                SetValue(ref _isCleanupMntChecked, value, () => IsCleanupMntChecked);
            }
        }

        public bool IsCleanupMlgChecked
        {
            get
            {
                return _isCleanupMlgChecked;
            }
            set
            {
                SetValue(ref _isCleanupMlgChecked, value, () => IsCleanupMlgChecked);
            }
        }

        public bool IsCleanupModChecked
        {
            get
            {
                return _isCleanupModChecked;
            }
            set
            {
                SetValue(ref _isCleanupModChecked, value, () => IsCleanupModChecked);
            }
        }

        public bool IsCleanupMsgChecked
        {
            get
            {
                return _isCleanupMsgChecked;
            }
            set
            {
                SetValue(ref _isCleanupMsgChecked, value, () => IsCleanupMsgChecked);
            }
        }

        /// <summary>
        /// Rebuilt as a new array on every read, always in the order .bak, .mnt, .mlg, .mod, .msg
        /// regardless of the order the boxes were ticked; e.g. only Bak and Msg checked gives .bak
        /// and .msg, and none checked gives an empty array rather than null.
        /// </summary>
        public string[] CleanupFileTypes
        {
            get
            {
                var cleanupFilesTypes = new List<string>();
                if (IsCleanupBakChecked)
                {
                    cleanupFilesTypes.Add(".bak");
                }
                if (IsCleanupMntChecked)
                {
                    cleanupFilesTypes.Add(".mnt");
                }
                if (IsCleanupMlgChecked)
                {
                    cleanupFilesTypes.Add(".mlg");
                }
                if (IsCleanupModChecked)
                {
                    cleanupFilesTypes.Add(".mod");
                }
                if (IsCleanupMsgChecked)
                {
                    cleanupFilesTypes.Add(".msg");
                }
                return cleanupFilesTypes.ToArray();
            }
        }
    }
}
