/*
 * Static file-system helpers for path checks, relative-path arithmetic, resolving names against a
 * root folder, filter parsing, and forced deletion and copying of folder trees. ParsePath hands
 * non-rooted names to ParseRelativePath, which creates the root folder before resolving. DeleteDir
 * and DeleteFile go through DeleteDirInfo and DeleteFileInfo, which clear read-only flags first.
 * CopyFolder uses IsValidPath and AppendBackslash so that replacing the source prefix maps each
 * file to its destination.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace GALDALOR.Sesam.Manager.Common
{
    public static class IOHelper
    {
        public const string RelativePathValidatePattern = @"(\\.\\.|\\.|[^\\\\<>:\""|?*/]+)+";

        /// <summary>
        /// Besides control characters and \ ? * : " ; | /, this rejects the upper-case device names
        /// PRN, AUX, CLOCK$, NUL, CON, COMn and LPTn, with or without an extension, and any name
        /// starting with a dot. Matching is case-sensitive.
        /// </summary>
        public const string FileNamePattern = @"^(?!^(PRN|AUX|CLOCK\$|NUL|CON|COM\d|LPT\d|\..*)(\..+)?$)[^\x00-\x1f\\?*:\"";|/]+$";

        #region methods

        public static void EnsureFolderExists(this string dir)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        /// <summary>
        /// Checks only that a FileInfo can be constructed, which covers syntax, length and null or
        /// empty input. It does not check that anything exists. On failure, error holds the
        /// exception message.
        /// </summary>
        public static bool IsValidPath(string path, out string error)
        {
            error = string.Empty;
            try
            {
                // ReSharper disable once ObjectCreationAsStatement
                new FileInfo(path);
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the path to path2 relative to the folder holding path1. Characters are compared
        /// case-insensitively, and one .. is emitted for each separator left in path1 after the
        /// common prefix. Example: C:\a\b\c and C:\a\d\e.txt share C:\a\, with the last shared
        /// separator at 4 and the mismatch at 5. The rest of path1, b\c, has one separator, which
        /// gives ..\d\e.txt.
        /// </summary>
        public static string RelativePathTo(string path1, string path2)
        {
            var i = 0;
            var lastEqualBackslash = -1;

            if (string.IsNullOrWhiteSpace(path1) || string.IsNullOrWhiteSpace(path2))
            {
                return string.Empty;
            }

            while (i < path1.Length && i < path2.Length)
            {
                if (char.ToLowerInvariant(path1[i]) != char.ToLowerInvariant(path2[i]))
                {
                    break;
                }

                if (path1[i] == Path.DirectorySeparatorChar)
                {
                    lastEqualBackslash = i;
                }

                i++;
            }

            // Nothing in common, such as different drives: path2 is returned as given.
            if (i == 0)
            {
                return path2;
            }

            if (i == path1.Length && i == path2.Length)
            {
                return string.Empty;
            }

            var sb = new StringBuilder();
            for (; i < path1.Length; ++i)
            {
                if (path1[i] == Path.DirectorySeparatorChar)
                {
                    sb.Append(".." + Path.DirectorySeparatorChar);
                }
            }

            // path2 ends exactly at the last shared separator and path1 has no deeper folders. For
            // example, C:\a\b.txt and C:\a\ give .\.
            if (sb.Length == 0 && path2.Length - 1 == lastEqualBackslash)
            {
                return "." + Path.DirectorySeparatorChar;
            }

            // The tail is cut after the last shared separator, not at the mismatch, so a partly
            // shared folder name is kept whole.
            return sb + path2.Substring(lastEqualBackslash + 1);
        }

        /// <summary>
        /// Resolves relative against root into a full path. It returns the path only if the file
        /// (isFile) or folder exists, or after creating it empty when autoCreated is set; otherwise
        /// it returns null. The root folder is created before the try, even when the result is
        /// null. A rooted relative makes Path.Combine drop root.
        /// </summary>
        public static string ParseRelativePath(string root, string relative, bool isFile = true, bool autoCreated = false)
        {
            if (!string.IsNullOrWhiteSpace(root))
            {
                EnsureFolderExists(root);
            }
            else
            {
                return null;
            }

            try
            {
                var resolvedPath = Path.GetFullPath(Path.Combine(root, relative));
                if (isFile && !File.Exists(resolvedPath))
                {
                    if (!autoCreated)
                    {
                        resolvedPath = null;
                    }
                    else
                    {
                        File.Create(resolvedPath).Close();
                    }
                }
                else if (!isFile && !Directory.Exists(resolvedPath))
                {
                    if (!autoCreated)
                    {
                        resolvedPath = null;
                    }
                    else
                    {
                        Directory.CreateDirectory(resolvedPath);
                    }
                }

                return resolvedPath;
            }
            catch (Exception)
            {
                // ignored
            }

            // Any exception while resolving or creating ends here as null, for example a null
            // relative.
            return null;
        }

        /// <summary>
        ///  Joins a given root and file name
        /// </summary>
        /// <param name="root">The directory portion</param>
        /// <param name="filename">File name, with or without relative path</param>
        /// <returns>a string representing the full path of filename; could be null </returns>
        /// <remarks>returns null if the file does not exist; out-of-load file info is also OK</remarks>
        public static string ParsePath(string root, string filename)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                return null;
            }

            // Rooted and UNC names ignore root and are only checked for existence. Other names go
            // through ParseRelativePath without auto-creation, which still creates root but never
            // the file.
            if (Path.IsPathRooted(filename) || filename.StartsWith(@"\\"))
            {
                try
                {
                    var fileInfo = new FileInfo(filename);
                    return fileInfo.Exists ? fileInfo.FullName : null;
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return ParseRelativePath(root, filename);
        }

        public static bool ValidateFileName(string filename)
        {
            if (filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return false;
            }

            var regex = new Regex(FileNamePattern);
            return regex.IsMatch(filename);
        }

        /// <summary>
        /// Get extension names from a windows form file filter
        /// </summary>
        /// <param name="filter">Specify a file filter, such as "Sif Files|*.sif;*.hyd|Result Files|*.A3D;*.PLD|All Files|*.*"</param>
        /// <returns></returns>
        public static IEnumerable<string> GetFileExtensionsFromFilter(string filter)
        {
            // Filter parts alternate between a description and a pattern list, so only odd indices
            // are read. Example: Sif Files|*.sif;*.hyd|All Files|*.* yields .sif, .hyd and .*.
            var filterArray = filter.Split(new[] { '|' });
            for (var i = 1; i < filterArray.Length; i += 2)
            {
                var extensions = filterArray[i].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var extension in extensions)
                {
                    yield return extension.Trim().Substring(1); // skip the "*"
                }
            }
        }

        /// <summary>
        /// Ensure the given path has a backslash (\) at the end
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string AppendBackslash(this string path)
        {
            return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Remove read-only attribute set on the file if any
        /// </summary>
        /// <param name="fileName"></param>
        public static void RemoveReadOnlyAttribute(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                throw new ArgumentException(@"The file name should not be null or blank.");
            }

            var fi = new FileInfo(fileName);

            if (fi.Exists && fi.IsReadOnly)
            {
                fi.IsReadOnly = false;
                fi.Refresh();
            }
        }

        /// <summary>
        /// A read-only file is unlocked first, because Delete throws on read-only files. A missing
        /// file is a no-op. Exists and IsReadOnly reflect the FileInfo's cached state.
        /// </summary>
        public static void DeleteFileInfo(FileInfo fileInfo)
        {
            if (!fileInfo.Exists)
            {
                return;
            }
            if (fileInfo.IsReadOnly)
            {
                fileInfo.IsReadOnly = false;
            }
            fileInfo.Delete();
        }

        public static void DeleteFile(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return;
            }
            var fileInfo = new FileInfo(fileName);
            DeleteFileInfo(fileInfo);
        }

        /// <summary>
        /// Works depth-first: each subfolder recursively, then this folder's files, then the
        /// now-empty folder non-recursively.
        /// </summary>
        public static void DeleteDirInfo(DirectoryInfo dirInfo)
        {
            if (!dirInfo.Exists)
            {
                return;
            }

            var directories = dirInfo.EnumerateDirectories();
            foreach (var subDir in directories)
            {
                DeleteDirInfo(subDir);
            }

            var files = dirInfo.EnumerateFiles();
            foreach (var file in files)
            {
                DeleteFileInfo(file);
            }
            try
            {
                dirInfo.Delete(false);
            }
            catch (IOException)
            {
                // One retry after yielding the thread's time slice; a second IOException
                // propagates.
                Thread.Sleep(0);
                dirInfo.Delete(false);
            }
        }

        public static void DeleteDir(this string dirName)
        {
            if (string.IsNullOrWhiteSpace(dirName))
            {
                return;
            }
            var dirInfo = new DirectoryInfo(dirName);
            DeleteDirInfo(dirInfo);
        }


        /// <summary>
        /// With AllDirectories, matches from deeper levels come before root's direct matches. An
        /// UnauthorizedAccessException caught for a folder yields an empty sequence for it, so the
        /// whole walk does not stop. Subfolders are visited lazily as the result is enumerated.
        /// </summary>
        public static IEnumerable<DirectoryInfo> SafelyEnumerateDirectories(this DirectoryInfo root, string searchPattern, SearchOption searchOption)
        {
            try
            {
                var subDirs = Enumerable.Empty<DirectoryInfo>();

                if (searchOption == SearchOption.AllDirectories)
                {
                    subDirs = root.EnumerateDirectories().
                        SelectMany(x => SafelyEnumerateDirectories(x, searchPattern, searchOption));
                }

                return subDirs.Concat(root.EnumerateDirectories(searchPattern));
            }
            catch (UnauthorizedAccessException)
            {
                return Enumerable.Empty<DirectoryInfo>();
            }
        }

        /// <summary>
        /// Mirrors every file under source to the same relative place under destination. It skips
        /// files matching any pattern in exclusiveFileFormat (null excludes none) and, without
        /// overwrite, files already present. Blank, invalid or identical paths return without
        /// copying.
        /// </summary>
        public static void CopyFolder(string source, string destination, string[] exclusiveFileFormat, bool overwrite)
        {
            if (string.IsNullOrWhiteSpace(source) || string.IsNullOrWhiteSpace(destination)) return;

            string error;
            if (!IsValidPath(source, out error) || !IsValidPath(destination, out error)) return;

            // Trailing separators let the equality test ignore a separator difference, and they
            // make source a whole-folder prefix for Replace.
            source = AppendBackslash(source);
            destination = AppendBackslash(destination);

            // We don't expect the source is the same as the destination folder.
            if (string.Equals(source, destination, StringComparison.OrdinalIgnoreCase)) return;

            // To copy a folder's content to another folder, first we need to replicate the sub-folder structure.
            var nonemptySubDirs = Directory.EnumerateDirectories(source, "*", SearchOption.AllDirectories).Where(x => Directory.EnumerateFiles(x).Any()).ToArray();
            // Only folders that directly hold files are listed, and CreateDirectory also makes
            // their parents. Folders with no files anywhere beneath them are therefore not
            // recreated.
            foreach (var subDir in nonemptySubDirs)
            {
                Directory.CreateDirectory(subDir.Replace(source, destination));
            }

            // Then we copy every file to the target destination.
            // if exclusiveFileFormat is null then we will ignore any file extension filtering
            var exclusiveFiles = new List<string>();

            if (exclusiveFileFormat != null)
            {
                foreach (var exclusiveFileExtention in exclusiveFileFormat)
                {
                    // Each entry is a search pattern such as *.tmp, matched in all subfolders. The
                    // paths found are removed below by Except with exact string equality.
                    exclusiveFiles.AddRange(Directory.EnumerateFiles(source, exclusiveFileExtention, SearchOption.AllDirectories).ToArray());
                }
            }

            var rg = Directory.EnumerateFiles(source, "*.*", SearchOption.AllDirectories).Except(exclusiveFiles).ToArray();
            foreach (var fileInfo in rg)
            {
                var destFile = fileInfo.Replace(source, destination);
                if (overwrite || !File.Exists(destFile))
                {
                    File.Copy(fileInfo, destFile, overwrite);
                }
            }
        }

        /// <summary>
        /// Copies with overwrite, then deletes source, so an existing target is replaced. If the
        /// copy throws, source stays in place.
        /// </summary>
        public static void RenameFile(string source, string target)
        {
            File.Copy(source, target, true);
            File.Delete(source);
        }

        #endregion methods
    }
}
