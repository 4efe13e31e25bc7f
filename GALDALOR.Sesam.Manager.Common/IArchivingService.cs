using System.Collections.Generic;
using System.IO;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// Cancellation check the archive methods call while compressing. It returns true once the user
    /// has cancelled. It is called repeatedly during the operation, so it should answer quickly and
    /// have no side effects.
    /// </summary>
    public delegate bool IsCancelledCallback();

    /// <summary>
    /// Service interface for the archive service
    /// </summary>
    public interface IArchivingService
    {
        /// <summary>
        /// Add entries into a compressed archive.
        /// </summary>
        /// <param name="outputStream"> output Stream for the created archive (.zip archive) </param>
        /// <param name="files"> The list of files to archive.</param>
        /// <param name="isCanceled"> A method delegate to be called during the compression operation
        /// where one can check for user cancellation.</param>
        void Archive(Stream outputStream, IEnumerable<ArchiveFile> files, IsCancelledCallback isCanceled);

        /// <summary>
        /// Add entries into a compressed archive.
        /// </summary>
        /// <param name="outputStream"> output Stream for the created archive (.zip archive) </param> 
        /// <param name="directories"> The list of directories to archive.</param>
        /// <param name="isCanceled"> A method delegate to be called during the compression operation
        /// where one can check for user cancellation.</param>
        void ArchiveDirectory(Stream outputStream, IEnumerable<ArchiveFile> directories, IsCancelledCallback isCanceled);
    }
}
