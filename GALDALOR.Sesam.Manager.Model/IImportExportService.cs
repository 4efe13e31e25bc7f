/*
 * Moves a Job's content to and from JS, XML, zip and JNL files. ExportZip takes an
 * IsCancelledCallback so a long archive can stop early.
 */
using System.Collections.Generic;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Utilities;

namespace GALDALOR.Sesam.Manager.Model
{
    public interface IImportExportService
    {
        void ImportJs(string fileName, Job job);

        void ExportJs(string fileName, Job job);

        void ImportXml(string fileName, Job job);

        void ExportXml(string fileName, Job job);

        void ImportZip(string fileName, Job job);

        void ExportZip(string zipFileName, Job job, IsCancelledCallback isCanceled);
        /// <summary>
        /// This overload zips an explicit list of FilePathTuple items.
        /// </summary>
        void ExportZip(string zipFileName, Job job, IEnumerable<FilePathTuple> filesToZip, IsCancelledCallback isCanceled);

        /// <summary>
        /// Takes JNL text that has already been read, with its file name passed separately.
        /// </summary>
        void ImportJnl(string content, Job job, string fileName);

        void ImportJnl(string fileName, Job job);
    }
}
