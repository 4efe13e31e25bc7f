/*
 * Contract for copying, moving and deleting files. Each operation has six overloads that combine a
 * source path with an optional minimum creation time and one FileFilter or one FileSearchOption,
 * never both at once. An implementation also holds a settable Id and a KeepDialogResult.
 * FileManagerConstants supplies a date pattern and error texts that fit these arguments.
 */
using System;
using GALDALOR.Sesam.Manager.Common;

namespace GALDALOR.Sesam.Manager.Model
{
    public interface IFileManager
    {
        Guid Id
        {
            get;
            set;
        }

        /// <summary>
        /// Settable per instance, so each file manager keeps its own value between calls.
        /// </summary>
        KeepDialogResult KeepDialogResult
        {
            get;
            set;
        }

        #region Copy
        void Copy(string source, string destination);
        /// <summary>
        /// minCreationTime is plain text, not a DateTime, so parsing it and reporting a bad format
        /// is the implementation's job.
        /// </summary>
        void Copy(string source, string destination, string minCreationTime);
        void Copy(string source, string destination, FileFilter fileFilter);
        void Copy(string source, string destination, string minCreationTime, FileFilter fileFilter);
        void Copy(string source, string destination, FileSearchOption fileSearchOption);
        void Copy(string source, string destination, string minCreationTime, FileSearchOption fileSearchOption);
        #endregion

        #region Move
        void Move(string source, string destination);
        void Move(string source, string destination, string minCreationTime);
        void Move(string source, string destination, FileFilter fileFilter);
        void Move(string source, string destination, string minCreationTime, FileFilter fileFilter);
        void Move(string source, string destination, FileSearchOption fileSearchOption);
        void Move(string source, string destination, string minCreationTime, FileSearchOption fileSearchOption);
        #endregion

        #region Delete
        /// <summary>
        /// Delete takes only a source, so the destination checks that apply to Copy and Move don't
        /// arise here.
        /// </summary>
        void Delete(string source);
        void Delete(string source, string minCreationTime);
        void Delete(string source, FileFilter fileFilter);
        void Delete(string source, string minCreationTime, FileFilter fileFilter);
        void Delete(string source, FileSearchOption fileSearchOption);
        void Delete(string source, string minCreationTime, FileSearchOption fileSearchOption);
        #endregion
    }
}
