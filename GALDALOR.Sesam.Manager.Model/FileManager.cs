namespace GALDALOR.Sesam.Manager.Model
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using GALDALOR.Sesam.Manager.Common;

    public partial class FileManager : IFileManager
    {
        #region Constants
        /// <summary>
        /// '#' counts as a wildcard alongside '*' and '?'. Any of them in the file-name part sends
        /// the call to the wildcard path.
        /// </summary>
        private static readonly IEnumerable<char> Wildcards = new[] { '*', '#', '?' };
        #endregion

        #region Fields
        private readonly IJobManager _jobManager;
        private readonly IOverwriteFileDialogService _overwriteFileDialogService;
        private readonly IMessageListCache _messageListCache;
        /// <summary>
        /// Kept across calls. Once the user answers CoverAll, later overwrites follow it until a
        /// caller sets another value.
        /// </summary>
        private KeepDialogResult _keepDialogResult;

        #region enum
        enum FileAction { Copy, Move };
        #endregion

        #endregion

        #region Constructor
        public FileManager(IJobManager jobManager, IOverwriteFileDialogService overwriteFileDialogService
            , IMessageListCache messageListCache)
        {
            _jobManager = jobManager;
            _overwriteFileDialogService = overwriteFileDialogService;
            _messageListCache = messageListCache;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Selects the opened job whose workspace relative paths resolve against. Also tags every
        /// warning this class writes.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The default workspace directory.
        /// </summary>
        private string CurrentDirectory
        {
            get
            {
                // When no opened job has this Id, relative paths resolve against an empty base.
                var job = _jobManager.OpenedJobs.FirstOrDefault(x => x.Uid == Id);

                return job == null ? string.Empty : job.Workspace;
            }
        }

        /// <summary>
        /// Record the user's action in process.
        /// </summary>
        public KeepDialogResult KeepDialogResult
        {
            get { return _keepDialogResult; }
            set { _keepDialogResult = value; }
        }
        #endregion

        #region Implements of IFileManagerService

        #region Copy
        /// <summary>
        /// Overload Copy: 
        /// Without creation time, for example, full copy.
        /// without file filter, for example, copy both file and folder.
        /// and only copy files in top directory
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        public void Copy(string source, string destination)
        {
            OperateFile(FileAction.Copy, source, destination, null, FileFilter.None, FileSearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Overload Copy: 
        /// with creation time, for example, copy created time > 2011-03-11
        /// without file filter, for example, copy both file and folder.
        /// and only copy files in top directory
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="minCreationTime"></param>
        public void Copy(string source, string destination, string minCreationTime)
        {
            OperateFile(FileAction.Copy, source, destination, minCreationTime, FileFilter.None, FileSearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Overload Copy: 
        /// Without creation time, for example, full copy.
        /// with file filter, for example, copy only file.
        /// and only copy files in top directory
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="fileFilter"></param>
        public void Copy(string source, string destination, FileFilter fileFilter)
        {
            OperateFile(FileAction.Copy, source, destination, null, fileFilter, FileSearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Overload Copy: 
        /// with creation time, for example, copy created time > 2011-03-11
        /// with file filter, for example, copy only file.
        /// and only copy files in top directory
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="minCreationTime"></param>
        /// <param name="fileFilter"></param>
        public void Copy(string source, string destination, string minCreationTime, FileFilter fileFilter)
        {
            OperateFile(FileAction.Copy, source, destination, minCreationTime, fileFilter, FileSearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Overload Copy: 
        /// Without creation time, for example, full copy.
        /// without file filter, for example, copy both file and folder.
        /// with file search option, for example, copy file and sub folder
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="fileSearchOption"></param>
        public void Copy(string source, string destination, FileSearchOption fileSearchOption)
        {
            OperateFile(FileAction.Copy, source, destination, null, FileFilter.None, fileSearchOption);
        }

        /// <summary>
        /// Overload Copy: 
        /// with creation time, for example, copy created time > 2011-03-11
        /// without file filter, for example, copy both file and folder.
        /// with file search option, for example, copy file and sub folder
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="minCreationTime"></param>
        /// <param name="fileSearchOption"></param>
        public void Copy(string source, string destination, string minCreationTime, FileSearchOption fileSearchOption)
        {
            OperateFile(FileAction.Copy, source, destination, minCreationTime, FileFilter.None, fileSearchOption);
        }

        #endregion

        #region Move
        /// <summary>
        /// Overload Move: 
        /// Without creation time, for example, full move.
        /// without file filter, for example, move both file and folder.
        /// and only move files in top directory
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        public void Move(string source, string destination)
        {
            OperateFile(FileAction.Move, source, destination, null, FileFilter.None, FileSearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Overload Move: 
        /// with creation time, for example, move created time > 2011-03-11
        /// without file filter, for example, move both file and folder.
        /// and only move files in top directory
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="minCreationTime"></param>
        public void Move(string source, string destination, string minCreationTime)
        {
            OperateFile(FileAction.Move, source, destination, minCreationTime, FileFilter.None, FileSearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Overload Move: 
        /// Without creation time, for example, full move.
        /// with file filter, for example, move only file.
        /// and only move files in top directory
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="fileFilter"></param>
        public void Move(string source, string destination, FileFilter fileFilter)
        {
            OperateFile(FileAction.Move, source, destination, null, fileFilter, FileSearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Overload Move: 
        /// with creation time, for example, move created time > 2011-03-11
        /// with file filter, for example, move only file.
        /// and only move files in top directory
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="minCreationTime"></param>
        /// <param name="fileFilter"></param>
        public void Move(string source, string destination, string minCreationTime, FileFilter fileFilter)
        {
            OperateFile(FileAction.Move, source, destination, minCreationTime, fileFilter, FileSearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Overload Move: 
        /// Without creation time, for example, full move.
        /// without file filter, for example, move both file and folder.
        /// with file search option, for example, move file and sub folder
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="fileSearchOption"></param>
        public void Move(string source, string destination, FileSearchOption fileSearchOption)
        {
            OperateFile(FileAction.Move, source, destination, null, FileFilter.None, fileSearchOption);
        }

        /// <summary>
        /// Overload Move: 
        /// with creation time, for example, move created time > 2011-03-11
        /// without file filter, for example, move both file and folder.
        /// with file search option, for example, move file and sub folder
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        /// <param name="minCreationTime"></param>
        /// <param name="fileSearchOption"></param>
        public void Move(string source, string destination, string minCreationTime, FileSearchOption fileSearchOption)
        {
            OperateFile(FileAction.Move, source, destination, minCreationTime, FileFilter.None, fileSearchOption);
        }

        #endregion

        #region Delete

        /// <summary>
        /// Overload Delete: 
        /// Without creation time, for example, full delete.
        /// without file filter, for example, delete both file folder.
        /// and only delete files in top directory
        /// </summary>
        /// <param name="source"></param>
        public void Delete(string source)
        {
            DeleteFile(source, null, FileFilter.None, FileSearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Overload Delete: 
        /// With creation time, for example, delete created time > 2011-03-11
        /// without file filter, for example, delete both file folder.
        /// and only delete files in top directory
        /// </summary>
        /// <param name="source"></param>
        /// <param name="minCreationTime"></param>
        public void Delete(string source, string minCreationTime)
        {
            DeleteFile(source, minCreationTime, FileFilter.None, FileSearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Overload Delete: 
        /// Without creation time, for example, full delete.
        /// with file filter, for example, delete only file.
        /// and only delete files in top directory
        /// </summary>
        /// <param name="source"></param>
        /// <param name="fileFilter"></param>
        public void Delete(string source, FileFilter fileFilter)
        {
            DeleteFile(source, null, fileFilter, FileSearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Overload Delete: 
        /// With creation time, for example, delete created time > 2011-03-11
        /// with file filter, for example, delete only file.
        /// and only delete files in top directory
        /// </summary>
        /// <param name="source"></param>
        /// <param name="minCreationTime"></param>
        /// <param name="fileFilter"></param>
        public void Delete(string source, string minCreationTime, FileFilter fileFilter)
        {
            DeleteFile(source, minCreationTime, fileFilter, FileSearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Overload Delete: 
        /// Without creation time, for example, full delete.
        /// without file filter, for example, delete both file folder.
        /// with file search option, for example, delete file and sub folder
        /// </summary>
        /// <param name="source"></param>
        /// <param name="fileSearchOption"></param>
        public void Delete(string source, FileSearchOption fileSearchOption)
        {
            DeleteFile(source, null, FileFilter.None, fileSearchOption);
        }

        /// <summary>
        /// Overload Delete: 
        /// With creation time, for example, delete created time > 2011-03-11
        /// without file filter, for example, delete both file folder.
        /// with file search option, for example, delete file and sub folder
        /// </summary>
        /// <param name="source"></param>
        /// <param name="minCreationTime"></param>
        /// <param name="fileSearchOption"></param>
        public void Delete(string source, string minCreationTime, FileSearchOption fileSearchOption)
        {
            DeleteFile(source, minCreationTime, FileFilter.None, fileSearchOption);
        }

        #endregion

        #endregion

        #region Methods
        // Copy or move a file, the files of a folder, or the files matching wildcards; relative paths are relative to the job workspace.
        private void OperateFile(FileAction fileAction, string source, string destination, string minCreationTime
            , FileFilter fileFilter, FileSearchOption fileSearchOption)
        {
            if (string.IsNullOrWhiteSpace(source))
                throw new InvalidOperationException(FileManagerConstants.SourceFolderEmptyMessage);
            if (string.IsNullOrWhiteSpace(destination))
                throw new InvalidOperationException(FileManagerConstants.DestinationFolderEmptyMessage);

            var minTime = FileManagerHelper.ParseDateTime(minCreationTime);
            // The cast relies on FileSearchOption sharing SearchOption's numeric values.
            var searchOption = (SearchOption)fileSearchOption;
            var sourcePath = GetDirectoryAndFileName(source);
            var destPath = GetDirectoryAndFileName(destination);
            // An empty destination name means the destination is a folder, so the source name is
            // kept. For example, a.txt sent to D:\out becomes D:\out\a.txt.
            var destFileName = destPath.Item2 == string.Empty ? sourcePath.Item2 : destPath.Item2;

            // Trailing separators are trimmed so that "C:\x\" and "C:\x" compare equal. The check
            // ignores case.
            var sourceFile = Path.Combine(sourcePath.Item1, sourcePath.Item2).TrimEnd(Path.DirectorySeparatorChar);
            var destFile = Path.Combine(destPath.Item1, destFileName).TrimEnd(Path.DirectorySeparatorChar);
            if (string.Equals(sourceFile, destFile, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(FileManagerConstants.SourceSameWithDestinationMessage);

            // Only the file-name part is checked for wildcards. Wildcards in the directory part
            // are not handled here.
            if (sourcePath.Item2.IndexOfAny(Wildcards.ToArray()) >= 0)
            {
                OperateFileWithWildcards(fileAction, sourcePath.Item1, sourcePath.Item2, destPath.Item1, destFileName, minTime, fileFilter, searchOption);
                return;
            }

            if (sourcePath.Item2 != string.Empty)
            {
                // A missing file skips the filter and reaches Operate, which throws "not found".
                // An existing file is handled only if it passes the time and filter check.
                if (!File.Exists(sourceFile) || IsSelected(new FileInfo(sourceFile), minTime, fileFilter))
                    Operate(fileAction, sourceFile, destFile);
                return;
            }

            if (!Directory.Exists(sourcePath.Item1))
                throw new InvalidOperationException(string.Format(FileManagerConstants.DirectoryNotFoundMessage, sourcePath.Item1));

            var sourceDir = new DirectoryInfo(sourcePath.Item1);
            // ToList takes a snapshot, so moving files does not change the set being enumerated.
            foreach (var fileInfo in sourceDir.EnumerateFiles("*", searchOption).Where(f => IsSelected(f, minTime, fileFilter)).ToList())
            {
                // Keeps the relative layout. With source C:\src and destination D:\out,
                // C:\src\sub\a.txt goes to D:\out\sub\a.txt.
                Operate(fileAction, fileInfo.FullName, Path.Combine(destPath.Item1, fileInfo.FullName.Substring(sourceDir.FullName.Length).TrimStart(Path.DirectorySeparatorChar)));
            }
        }

        // Delete a file, the files (and with AllDirectories the sub folders) of a folder, or the files matching wildcards.
        private void DeleteFile(string source, string minCreationTime, FileFilter fileFilter, FileSearchOption fileSearchOption)
        {
            if (string.IsNullOrWhiteSpace(source))
                throw new InvalidOperationException(FileManagerConstants.SourceFolderEmptyMessage);

            var minTime = FileManagerHelper.ParseDateTime(minCreationTime);
            var searchOption = (SearchOption)fileSearchOption;
            var sourcePath = GetDirectoryAndFileName(source);
            var fileName = sourcePath.Item2;

            // For a plain file name, a missing file only produces a warning, whereas copy and move
            // throw.
            if (fileName != string.Empty && fileName.IndexOfAny(Wildcards.ToArray()) < 0)
            {
                var fileInfo = new FileInfo(Path.Combine(sourcePath.Item1, fileName));
                if (!fileInfo.Exists)
                    WriteWarning(string.Format(FileManagerConstants.FileNotFoundMessage, fileInfo.FullName), "Delete command");
                else if (IsSelected(fileInfo, minTime, fileFilter))
                    IOHelper.DeleteFileInfo(fileInfo);
                return;
            }

            // A missing folder also only produces a warning, and nothing is deleted.
            if (!Directory.Exists(sourcePath.Item1))
            {
                WriteWarning(string.Format(FileManagerConstants.DirectoryNotFoundMessage, sourcePath.Item1), "Delete command");
                return;
            }

            // An empty name selects every file that passes the filter. A wildcard name goes
            // through the helper's pattern match, with the base name and extension passed
            // separately.
            var files = fileName == string.Empty
                ? new DirectoryInfo(sourcePath.Item1).EnumerateFiles("*", searchOption).Where(f => IsSelected(f, minTime, fileFilter))
                : FileManagerHelper.EnumerateFiles(sourcePath.Item1, Path.GetFileNameWithoutExtension(fileName), Path.GetExtension(fileName), minTime, fileFilter, searchOption);
            // Snapshot first, so deleting does not disturb the enumeration.
            foreach (var fileInfo in files.ToList())
            {
                IOHelper.DeleteFileInfo(fileInfo);
            }

            // Folders are pruned only for whole-folder deletes with AllDirectories. Only folders
            // left empty are removed. The source folder itself and folders still holding
            // unselected files stay.
            if (fileName == string.Empty && searchOption == SearchOption.AllDirectories)
            {
                // Longest paths come first, so children go before parents. For example, C:\s\a\b
                // is removed before C:\s\a, which lets C:\s\a be deleted once it has become empty.
                foreach (var dir in Directory.GetDirectories(sourcePath.Item1, "*", SearchOption.AllDirectories).OrderByDescending(d => d.Length))
                {
                    if (!Directory.EnumerateFileSystemEntries(dir).Any())
                        IOHelper.DeleteDir(dir);
                }
            }
        }

        // Relative paths are resolved against the job workspace; a path naming an existing folder is a folder even when it holds a dot.
        private Tuple<string, string> GetDirectoryAndFileName(string path)
        {
            var result = FileManagerHelper.GetAbsoluteDirectoryAndFileName(CurrentDirectory, path);
            var directory = FileManagerHelper.GetAbsolutePath(CurrentDirectory, result.Item1);
            var full = Path.Combine(directory, result.Item2);
            // Callers test the empty name to pick the folder path.
            return new Tuple<string, string>(Directory.Exists(full) ? full : directory, Directory.Exists(full) ? string.Empty : result.Item2);
        }

        private static bool IsSelected(FileInfo fileInfo, DateTime minTime, FileFilter fileFilter)
        {
            // The later of write and creation time must be strictly after minTime. A file equal to
            // minTime is excluded. A freshly copied file with old content still counts through its
            // creation time.
            return Math.Max(fileInfo.LastWriteTime.Ticks, fileInfo.CreationTime.Ticks) > minTime.Ticks
                && (fileFilter != FileFilter.IgnoreTimestampPrefix || !FileManagerHelper.IsFileWithTimestampPrefix(Path.GetFileNameWithoutExtension(fileInfo.Name)));
        }

        private void WriteWarning(string description, string source)
        {
            // Goes to the message list of the job with this Id.
            _messageListCache.WriteMessage(Id, new MessageItem { Type = MessageType.Warning, Description = description, Source = source });
        }

        // Copy or move the files with the wildcards
        // Tasks: find the files which satisfy the provided conditions in the source folder, and get their source file name and destination file name.
        // copy or move the files one by one.
        private void OperateFileWithWildcards(FileAction fileAction, string sourceDir, string sourceFileName, string destDir
            , string destFileName, DateTime minLastWriteTime, FileFilter fileFilter, SearchOption searchOption)
        {
            // source directory validation
            if (!Directory.Exists(sourceDir))
                throw new InvalidOperationException(string.Format("The directory '{0}' is not found.", sourceDir));

            // Created before the extension checks below, so the folder stays in place even when
            // those checks throw.
            IOHelper.EnsureFolderExists(destDir);

            // The extension includes its dot. "*.txt" gives ".txt" and the pattern "*".
            var sourceExtension = Path.GetExtension(sourceFileName) ?? string.Empty;
            var destExtension = Path.GetExtension(destFileName) ?? string.Empty;
            var sourcePatternFileName = sourceFileName.Substring(0, sourceFileName.Length - sourceExtension.Length);
            var destPatternFileName = destFileName.Substring(0, destFileName.Length - destExtension.Length);

            // extension validation
            if (string.IsNullOrWhiteSpace(sourceExtension) || string.IsNullOrWhiteSpace(destExtension))
                throw new InvalidOperationException("The extension of source or destination should not be empty.");
            // The extension match ignores case, so ".TXT" and ".txt" are the same.
            if (string.Compare(sourceExtension, destExtension, StringComparison.OrdinalIgnoreCase) != 0)
                throw new InvalidOperationException("The extension of source and destination should be the same.");

            // don't support wilecards usage like AAA*BBB -> CCC*DDD
            if (!sourcePatternFileName.EndsWith(destPatternFileName, StringComparison.OrdinalIgnoreCase)
                && !destPatternFileName.EndsWith(sourcePatternFileName, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("The wildcard usage is not supported. You can only add or remove prefix.");

            // One pattern must end with the other, so the names differ only by a prefix. "*" to
            // "old_*" adds "old_", and "old_*" to "*" strips it.
            var fileInfos = FileManagerHelper.EnumerateFiles(sourceDir, sourcePatternFileName, sourceExtension, minLastWriteTime, fileFilter, searchOption);

            var fileToCopyOrMove = new List<Tuple<FileInfo, string>>();
            foreach (var fileInfo in fileInfos)
            {
                var sourceFileNameWithoutExtention = Path.GetFileNameWithoutExtension(fileInfo.Name);
                var destFileNameWithoutExtention = FileManagerHelper.GetDestFileNameWithoutExtention(sourceFileNameWithoutExtention, sourcePatternFileName, destPatternFileName);
                // Files for which no destination name is produced are skipped.
                if (destFileNameWithoutExtention != string.Empty)
                {
                    var destFileFullName = Path.Combine(destDir, destFileNameWithoutExtention + fileInfo.Extension);
                    var item = new Tuple<FileInfo, string>(fileInfo, destFileFullName);
                    fileToCopyOrMove.Add(item);
                }
            }


            var messageDataList = new List<string>();

            // With AllDirectories, one name can occur in several subfolders, and all of them
            // target the single destDir. Such names are grouped without regard to case. None of
            // the files in a group are handled; each group is only reported.
            foreach (var fileGroup in fileToCopyOrMove.GroupBy(x => x.Item1.Name.ToUpper()))
            {
                if (fileGroup.Count() != 1)
                {
                    messageDataList.Add(fileGroup.Key);
                    continue;
                }
                Operate(fileAction, fileGroup.First().Item1.FullName, fileGroup.First().Item2);
            }

            // One warning per duplicated name, written after all other files are handled.
            _messageListCache.WriteMessage(Id, messageDataList.Select(x => new MessageItem
            {
                Type = MessageType.Warning,
                Description = string.Format("There are multiple '{0}' under the source folder. These files will not be copied to destination folder.", x),
                Source = "Copy/Move command"
            }));
        }

        /// <summary>
        /// Copy sourceFile file to targetFile, if targetFile exist, then ask the user to choose yet against or not.
        /// Move sourceFile file to targetFile, if targetFile exist, then ask the user to choose yet against or not.
        /// </summary>
        /// <param name="fileAction"></param>
        /// <param name="sourceFile"></param>
        /// <param name="targetFile"></param>
        private void Operate(FileAction fileAction, string sourceFile, string targetFile)
        {
            // Both calls take (source, target). Neither overwrites an existing target, which is
            // why the target is deleted first below.
            Action<string, string> OperationFunc = fileAction == FileAction.Copy ? new Action<string, string>(File.Copy) : new Action<string, string>(File.Move);

            if (!File.Exists(sourceFile))
                throw new InvalidOperationException(string.Format("The file '{0}' is not found.", sourceFile));

            var directoryName = Path.GetDirectoryName(targetFile);
            // Covers nested targets built from the subfolder layout in OperateFile.
            IOHelper.EnsureFolderExists(directoryName);

            if (!File.Exists(targetFile))
                OperationFunc(sourceFile, targetFile);
            else
            {
                // None, Yes and No mean ask again for this file. CoverAll overwrites without
                // asking. Any other stored answer leaves existing targets untouched.
                switch (KeepDialogResult)
                {
                    case KeepDialogResult.None:
                    case KeepDialogResult.Yes:
                    case KeepDialogResult.No:
                        var header = fileAction == FileAction.Copy ? "Copy File" : "Move File";
                        // The answer is stored, so a CoverAll chosen here governs all later files.
                        KeepDialogResult = _overwriteFileDialogService.ShowDialog(header, sourceFile, targetFile);
                        switch (KeepDialogResult)
                        {
                            case KeepDialogResult.Yes:
                            case KeepDialogResult.CoverAll:
                                // Deleted first because neither File.Copy nor File.Move
                                // overwrites.
                                IOHelper.DeleteFile(targetFile);
                                OperationFunc(sourceFile, targetFile);
                                break;
                            default:
                                return;
                        }
                        break;
                    case KeepDialogResult.CoverAll:
                        IOHelper.DeleteFile(targetFile);
                        OperationFunc(sourceFile, targetFile);
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
    }
}
