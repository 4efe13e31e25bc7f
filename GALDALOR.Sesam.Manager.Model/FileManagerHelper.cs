/*
 * Helpers for a file-processing job that parse "yyyy-MM-dd HH:mm:ss" timestamps, resolve relative
 * paths against a root directory, derive a destination file name from source and destination
 * wildcard patterns, and list files that match wildcard patterns. Every wildcard pattern goes
 * through TranslateWildcards, where "?" means one character, "*" any run and "#" one or more
 * digits, and is matched case-insensitively against the whole name. The EnumerateFiles overloads
 * chain from a list of patterns, to one pattern split into name and extension, to a directory scan
 * matched by regex. The time-based variants then keep files by the later of their write and
 * creation times.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace GALDALOR.Sesam.Manager.Model
{
    public static class FileManagerHelper
    {
        /// <summary>
        /// The DateTime format is fixed: "yyyy-MM-dd HH:mm:ss"
        /// </summary>
        /// <param name="dateTimeStr"></param>
        /// <returns></returns>
        [NotNull]
        public static DateTime ParseDateTime([CanBeNull] string dateTimeStr)
        {
            // Blank or null input is not an error: it yields DateTime.MinValue.
            var result = DateTime.MinValue;
            if (!string.IsNullOrWhiteSpace(dateTimeStr))
            {
                // Only the exact layout is accepted. AllowWhiteSpaces tolerates surrounding
                // blanks, and the null provider means the current culture's formatting is used.
                if (!DateTime.TryParseExact(dateTimeStr, "yyyy-MM-dd HH:mm:ss", null,
                    System.Globalization.DateTimeStyles.AllowWhiteSpaces, out result))
                {
                    throw new InvalidOperationException(string.Format("The format of date time '{0}' is invalid.", dateTimeStr));
                }
            }

            return result;
        }

        /// <summary>
        /// A rooted path is returned as given, without normalisation; only a relative path is
        /// combined with the root.
        /// </summary>
        public static string GetAbsolutePath(string root, string path)
        {
            if (Path.IsPathRooted(path))
            {
                return path;
            }

            // This check runs only for relative paths, so an absolute path works even with no
            // root.
            if (string.IsNullOrWhiteSpace(root))
            {
                throw new InvalidOperationException("The relative path is not supported, no root directory is found.");
            }

            // GetFullPath resolves "." and ".." segments, e.g. root "C:\jobs" with "..\out" gives
            // "C:\out".
            return Path.GetFullPath(Path.Combine(root, path));
        }

        /// <summary>
        /// Returns (absolute directory, file name), where the file name is empty when the path is
        /// judged to be a directory; a dot anywhere in the path is what marks it as naming a file.
        /// </summary>
        public static Tuple<string, string> GetAbsoluteDirectoryAndFileName(string root, string path)
        {
            // Both slash kinds are first folded to a backslash and then to the platform separator,
            // so either style works on any OS.
            path = path.Replace('/', '\\').Replace('\\', Path.DirectorySeparatorChar);
            // A path without any dot, such as "in\data", is taken as a directory.
            if (!path.Contains('.'))
            {
                // path is directory
                var result = GetAbsolutePath(root, path);

                return new Tuple<string, string>(result, string.Empty);
            }
            var lastIndex = path.LastIndexOf(Path.DirectorySeparatorChar);
            if (lastIndex == -1)
            {
                // A bare file name such as "C.com" keeps the root unresolved as its directory,
                // even if the root is null.
                return new Tuple<string, string>(root, path);
            }
            // The directory keeps its trailing separator, e.g. "A\B\C.com" gives "A\B\" and
            // "C.com".
            var directory = path.Substring(0, lastIndex + 1);
            var fileName = lastIndex >= path.Length - 1 ? string.Empty : path.Substring(lastIndex + 1);
            // { A\B\C.com }, { A\B\C D.com }, {E:\C.com}
            if (path.Contains("." + Path.DirectorySeparatorChar))
            {
                // {A\B\.C.com} ==>> {A\B},{.C.com}
                if (fileName.Contains('.'))
                {
                    // Reached when the path contains a ".\" segment such as "..\C.com"; the part
                    // after the last separator contains a dot, so it is split into directory "..\"
                    // and file "C.com".
                    var subDirectory = GetAbsolutePath(root, directory);
                    return new Tuple<string, string>(subDirectory, fileName);
                }
                // {A\B\.C} ==>> { A\B\.C },{ empty }
                var result = GetAbsolutePath(root, path);
                // For "..\Data", "Data" has no dot, so the dot that sent the path here came from
                // "..". The whole path is treated as a directory rather than "Data" being taken as
                // a file name.
                return new Tuple<string, string>(result, string.Empty);
            }

            // Ordinary case, e.g. root "C:\jobs" with "in\a.txt" gives ("C:\jobs\in\", "a.txt").
            return new Tuple<string, string>(GetAbsolutePath(root, directory), fileName);
        }

        /// <summary>
        /// 通过源文件名、源文件规则、目的文件规则获取目的文件名。
        /// <para>无法推导时返回“空”</para>
        /// </summary>
        /// <param name="sourceFileName"></param>
        /// <param name="sourcePattern"></param>
        /// <param name="destPattern"></param>
        /// <returns></returns>
        public static string GetDestFileNameWithoutExtention(string sourceFileName, string sourcePattern, string destPattern)
        {
            // 两个规则相同，则目的文件名与源文件名相同
            if (sourcePattern.Equals(destPattern, StringComparison.OrdinalIgnoreCase))
            {
                // Equality ignores case, so "*" and "*" or "ABC*" and "abc*" both keep the name
                // unchanged.
                return sourceFileName;
            }

            // 如果 目的规则以 源规则结尾， 则截取目的规则的前半段，作为目的文件名的前缀
            if (destPattern.EndsWith(sourcePattern, StringComparison.OrdinalIgnoreCase))
            {
                // Example: source "*" and destination "OUT_*" give prefix "OUT_", so "report"
                // becomes "OUT_report".
                var index = destPattern.Length - sourcePattern.Length;
                var prefix = destPattern.Substring(0, index);

                return prefix + sourceFileName;
            }

            // 如果 源规则以 目的规则结尾, 则匹配源文件名 返回匹配成功的文件名
            if (sourcePattern.EndsWith(destPattern, StringComparison.OrdinalIgnoreCase))
            {
                // 目的规则在源规则结尾的位置
                var pos = sourcePattern.Length - destPattern.Length;
                // 构造正则表达式：源规则的前缀部分 + 目的规则（分组）
                var replaceStr = string.Format(@"^{0}({1})$", sourcePattern.Substring(0, pos), destPattern)
                    .Replace("?", @".{1}").Replace("*", @".*").Replace("#", @"\d{1,}");

                // 构造匹配对象, 忽略大小写敏感
                var regex = new Regex(replaceStr, RegexOptions.IgnoreCase);
                // 源文件名是否匹配
                var match = regex.Match(sourceFileName);
                // Example: source "ABC_*" and destination "*" build "^ABC_(.*)$", so "ABC_report"
                // yields group 1 "report"; a name not starting with "ABC_" falls through to the
                // empty result.
                if (match.Success)
                {
                    return match.Groups[1].Value;
                }
            }

            // An empty string tells the caller that no destination name could be derived.
            return string.Empty;
        }

        /// <summary>
        /// 获取匹配的文件清单
        /// </summary>
        /// <param name="allFiles"></param>
        /// <param name="searchPattern"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetFiles(IEnumerable<string> allFiles, string searchPattern)
        {
            // Anchoring at both ends makes the pattern match the whole file name, not a substring.
            var regex = new Regex(@"^" + TranslateWildcards(searchPattern) + "$", RegexOptions.IgnoreCase);
            // Only the file-name part of each path is tested, but the full path is returned; the
            // query is lazy and runs each time it is enumerated.
            return allFiles
                .Select(file => new
                {
                    file,
                    fileName = Path.GetFileName(file)
                })
                .Where(a => a.fileName != null && regex.IsMatch(a.fileName))
                .Select(a => a.file);
        }

        /// <summary>
        /// 遍历旧文件，依据 searchOption 查找所有符合的文件
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="filePatterns"></param>
        /// <param name="searchOption"></param>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static IEnumerable<FileInfo> EnumerateOldFiles(string directory, IEnumerable<string> filePatterns, SearchOption searchOption, DateTime dateTime)
        {
            // The later of write and creation time must be strictly before the cutoff; a file
            // stamped exactly at the cutoff is neither old nor new.
            return EnumerateFiles(directory, filePatterns, searchOption).Where(f =>
            {
                var lastWriteTime = f.LastWriteTime;
                return Math.Max(lastWriteTime.Ticks, f.CreationTime.Ticks) < dateTime.Ticks;
            });
        }

        /// <summary>
        /// 遍历新文件，依据 searchOption 查找所有符合的文件
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="filePatterns"></param>
        /// <param name="searchOption"></param>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static IEnumerable<FileInfo> EnumerateNewFiles(string directory, IEnumerable<string> filePatterns, SearchOption searchOption, DateTime dateTime)
        {
            return EnumerateFiles(directory, filePatterns, searchOption).Where(f =>
            {
                var lastWriteTime = f.LastWriteTime;
                // The same timestamp as in EnumerateOldFiles, with the comparison reversed to keep
                // files touched strictly after the cutoff.
                return Math.Max(lastWriteTime.Ticks, f.CreationTime.Ticks) > dateTime.Ticks;
            });
        }

        /// <summary>
        /// 遍历文件规则
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="filePatterns"></param>
        /// <param name="searchOption"></param>
        /// <returns></returns>
        public static IEnumerable<FileInfo> EnumerateFiles(string directory, IEnumerable<string> filePatterns, SearchOption searchOption)
        {
            // SelectMany defers each per-pattern call, so the directory and extension checks throw
            // only when the result is enumerated. A file matching several patterns is returned
            // once per pattern.
            return filePatterns.SelectMany(p => EnumerateFiles(directory, p, searchOption));
        }

        /// <summary>
        /// 遍历单个文件规则
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="filePattern"></param>
        /// <param name="searchOption"></param>
        /// <returns></returns>
        public static IEnumerable<FileInfo> EnumerateFiles(string directory, string filePattern, SearchOption searchOption)
        {
            // 拆分文件名与扩展名
            var ext = Path.GetExtension(filePattern) ?? string.Empty;
            // The extension keeps its dot, e.g. "IN_*.txt" splits into "IN_*" and ".txt".
            var file = filePattern.Substring(0, filePattern.Length - ext.Length);

            // A pattern with no extension, such as "IN_*", is rejected.
            if (string.IsNullOrWhiteSpace(ext))
            {
                // source or destination extention should be specified
                throw new InvalidOperationException("The extension of source or destination should not be empty.");
            }

            return EnumerateFiles(directory, file, ext, searchOption);
        }

        /// <summary>
        /// 遍历匹配规则
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="namePattern"><para>source name pattern must contains valid wildcards</para></param>
        /// <param name="extensionPattern"></param>
        /// <param name="searchOption"></param>
        /// <returns></returns>
        public static IEnumerable<FileInfo> EnumerateFiles(string directory, string namePattern, string extensionPattern,
            SearchOption searchOption)
        {
            // This overload is not lazy, so a missing directory throws as soon as it is called
            // directly.
            if (!Directory.Exists(directory))
            {
                throw new InvalidOperationException(string.Format("The directory '{0}' is not found.", directory));
            }

            // The name regex is tested against the file name without its extension, so "IN_#"
            // matches "IN_42.txt" but not "IN_42a.txt".
            var nameRegex = new Regex(@"^" + TranslateWildcards(namePattern) + "$", RegexOptions.IgnoreCase);
            // The extension regex includes the escaped dot, so ".txt" becomes "^\.txt$" and
            // matches FileInfo.Extension, which also carries the dot.
            var extensionRegex = new Regex(@"^" + TranslateWildcards(extensionPattern) + "$", RegexOptions.IgnoreCase);

            var dirInfo = new DirectoryInfo(directory);
            // The file system's own search does not understand "#", so every file is listed and
            // matching is left to the regexes.
            var files = dirInfo.EnumerateFiles("*", searchOption);
            // 匹配文件名（不含扩展名）
            var candidates = files
                // 获取不含扩展名的文件名
                .Select(file => new
                {
                    file,
                    nameWithoutExtension = Path.GetFileNameWithoutExtension(file.Name)
                })
                // 匹配文件名
                .Where(a => nameRegex.IsMatch(a.nameWithoutExtension))
                // 匹配扩展名
                .Where(a => extensionRegex.IsMatch(a.file.Extension))
                .Select(a => a.file);

            return candidates;
        }

        /// <summary>
        /// 遍历匹配规则，判断最后修改时间（late date result file）
        /// </summary>
        /// <param name="directory"></param>
        /// <param name="namePattern"><para>source name pattern must contains valid wildcards</para></param>
        /// <param name="extensionPattern"></param>
        /// <param name="lastWriteTime"></param>
        /// <param name="fileFilter"></param>
        /// <param name="searchOption"></param>
        /// <returns></returns>
        public static IEnumerable<FileInfo> EnumerateFiles(string directory,
            string namePattern, string extensionPattern,
            DateTime lastWriteTime, FileFilter fileFilter,
            SearchOption searchOption)
        {
            // Keeps only files written or created strictly after the last-run time, using the
            // later of the two stamps.
            var filtered = EnumerateFiles(directory, namePattern, extensionPattern, searchOption)
                // 只筛超过 上次运行时间的文件
                .Where(f =>
                {
                    var f_LastWriteTime = f.LastWriteTime;
                    return Math.Max(f_LastWriteTime.Ticks, f.CreationTime.Ticks) > lastWriteTime.Ticks;
                })
                // 筛掉带时间戳的文件
                .Where(f => fileFilter != FileFilter.IgnoreTimestampPrefix 
                    || !IsFileWithTimestampPrefix(Path.GetFileNameWithoutExtension(f.Name)));

            // The timestamp-prefix filter applies only when fileFilter is IgnoreTimestampPrefix;
            // any other value lets every file through.
            return filtered;
        }

        /// <summary>
        /// 通配符Pattern 转 Regex
        /// </summary>
        /// <param name="pattern"></param>
        /// <returns></returns>
        public static string TranslateWildcards(string pattern)
        {
            // Dots are escaped first; done later, the "." produced by the "?" and "*" replacements
            // would be escaped too and stop meaning "any character".
            return pattern
                // Check it first
                .Replace(".", @"\.")
                .Replace("?", @".{1}")
                .Replace("*", @".*")
                .Replace("#", @"\d{1,}");
        }

        public static bool IsFileWithTimestampPrefix(string fileName)
        {
            // A name starting with one or more digits followed by an underscore, e.g.
            // "123_report", counts as timestamp-prefixed; the regex is built anew on each call.
            var rx = new Regex(@"^[0-9]+_.*$", RegexOptions.IgnoreCase);
            return rx.IsMatch(fileName);
        }
    }
}
