using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace GALDALOR.Sesam.Manager.Model.Utilities
{
    /// <summary>
    /// General utility functions for Sesam FEM files.
    /// </summary>
    public static class SesamFileHelper
    {
        #region Regular expression pattern comparers.

        /// <summary>
        /// Defines syntax for RegExp object
        /// </summary>
        private static readonly Regex RegTFile = new Regex(TFilePattern, RegexOptions.IgnoreCase);

        /// <summary>
        /// Defines syntax for RegExp object
        /// </summary>
        private static readonly Regex RegLFile = new Regex(LFilePattern, RegexOptions.IgnoreCase);

        /// <summary>
        /// Defines syntax for RegExp object
        /// </summary>
        private static readonly Regex RegSFile = new Regex(SFilePattern, RegexOptions.IgnoreCase);

        /// <summary>
        ///  Defines syntax for RegExp object
        /// </summary>
        private static readonly Regex RegRFile = new Regex(RFilePattern, RegexOptions.IgnoreCase);

        /// <summary>
        ///  Defines syntax for RegExp object
        /// </summary>
        private static readonly Regex RegGFile = new Regex(GFilePattern, RegexOptions.IgnoreCase);

        #endregion Regular expression pattern comparers.

        #region Common filters used in file open and save dialogs.

        /// <summary>
        /// File dialog filter strings use the form "description |pattern".
        /// </summary>
        public const string JnlFilter = "JNL Files |*.jnl";

        public const string JsFilter = "Script Files |*.js";

        /// <summary>
        /// Filter for xtract input files.
        /// </summary>
        public const string InpFilter = "INP Files |*.inp";

        /// <summary>
        /// Filter for xtract files.
        /// </summary>
        public const string UsfFilter = "USF Files |*.usf";

        public const string SesFilter = "SES Files |*.ses";

        /// <summary>
        /// Filter for Sestra result files.
        /// </summary>
        public const string RFileFilter = "R-files |*.SIF;*.SIN;*.SIU";

        /// <summary>
        /// Filter for Submod result files.
        /// </summary>
        public const string GFileFilter = "G-files |*.SIF;*.SIN;*.SIU";

        /// <summary>
        /// Filter for topology files.
        /// </summary>
        public const string FEMFileFilter = "FEM Files |*.FEM";

        /// <summary>
        /// Filter for stress files.
        /// </summary>
        public const string VTFFileFilter = "VTF Files |*.VTF";

        #endregion Common filters used in file open and save dialogs.

        #region Common file patterns for FEM files.

        /// <summary>
        /// Pattern for T files.
        /// </summary>
        public const string TFilePattern = @"^\w*T[1-9][0-9]*\.FEM$";

        /// <summary>
        /// Pattern for L files.
        /// </summary>
        public const string LFilePattern = @"^\w*L[1-9][0-9]*\.FEM$";

        /// <summary>
        /// Pattern for S files.
        /// </summary>
        public const string SFilePattern = @"^\w*S[1-9][0-9]*\.FEM$";

        /// <summary>
        /// Pattern for R files.
        /// </summary>
        public const string RFilePattern = @"^\w*R[1-9][0-9]*\.SI[F|N|U]$";

        /// <summary>
        /// Pattern for G files.
        /// </summary>
        public const string GFilePattern = @"^\w*G[1-9][0-9]*\.SI[F|N|U]$";

        /// <summary>
        /// Allows exactly one dot, so 'deck.FEM' matches but 'deck.v2.FEM' and any path containing
        /// a dot do not.
        /// </summary>
        public const string FemFilePattern = @"^[^\.]+\.FEM$";

        public const string VtfFilePattern = @"^[^\.]+\.vtf$";

        public const string UsfFilePattern = @"^[^\.]+\.usf$";

        public const string PlnFilePattern = @"^[^\.]+\.pln$";

        public const string MassFilePattern = @"^[^\.]+\.mass$";

        #endregion Common file patterns for FEM files.

        #region Utility functions

        /// <summary>
        /// Check if a file name is a T file name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsTFile(string name)
        {
            // Only a bare file name can match, because \w excludes path separators and dots. The
            // number cannot start with zero: 'JacketT12.FEM' matches, but 'T0.FEM' and 'T01.FEM'
            // do not.
            return RegTFile.IsMatch(name);
        }

        public static bool IsTFileWithTimestamp(string name)
        {
            // The prefix may hold only digits and underscores, so '0412_T1.FEM' matches and
            // 'JacketT1.FEM' does not. The regex is built again on every call.
            Regex regTFileWithTimestamp = new Regex(@"^[0-9_]+T[1-9][0-9]*\.FEM$", RegexOptions.IgnoreCase);
            return regTFileWithTimestamp.IsMatch(name);
        }

        /// <summary>
        /// Check if a file name is a L file name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsLFile(string name)
        {
            return RegLFile.IsMatch(name);
        }

        /// <summary>
        /// Check if a file name is a S file name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsSFile(string name)
        {
            return RegSFile.IsMatch(name);
        }

        /// <summary>
        /// Check if a file name is a R file name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsRFile(string name)
        {
            return RegRFile.IsMatch(name);
        }

        public static bool IsRFileWithSuperelementNumber(string name, int superelementNumber)
        {
            // The number must be followed directly by the extension, so for 1 the name 'R10.SIN'
            // does not match. The prefix rule is the same as in IsRFile.
            return Regex.IsMatch(name, string.Format(@"^\w*R{0}\.SI[F|N|U]$", superelementNumber), RegexOptions.IgnoreCase);
        }

        public static bool IsTFileWithSuperelementNumber(string name, int superelementNumber)
        {
            return Regex.IsMatch(name, string.Format(@"^\w*T{0}\.FEM$", superelementNumber), RegexOptions.IgnoreCase);
        }

        private static bool IsGFileWithSuperelementNumber(string name, int superelementNumber)
        {
            return Regex.IsMatch(name, string.Format(@"^\w*G{0}\.SI[F|N|U]$", superelementNumber), RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Check if a file name is a G file name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsGFile(string name)
        {
            return RegGFile.IsMatch(name);
        }

        /// <summary>
        /// Returns the type letter plus its number, e.g. ('JacketT3.FEM', "T") gives "T3". The
        /// greedy \w* lets the last occurrence win, so 'T1T3.FEM' gives "T3". A name that does not
        /// match, including a full path, is returned unchanged. type is placed into the pattern
        /// unescaped.
        /// </summary>
        public static string GetFileNameWithoutPrefixAndExtension(string fileName, string type)
        {
            string pattern = string.Format(@"^\w*({0}[1-9][0-9]*)\.[0-9A-Z]+$", type);
            Regex reg = new Regex(pattern, RegexOptions.IgnoreCase);
            Match match = reg.Match(fileName);
            if (!match.Success)
            {
                return fileName;
            }

            return match.Groups[1].Value;
        }
        /// <summary>
        /// Find the closest result file in a specified folder.
        /// </summary>
        /// <param name="targetDir"></param>
        /// <param name="originalFile"></param>
        /// <param name="superelementNumber"></param>
        /// <returns></returns>
        public static string FindResultFile(string targetDir, string originalFile, int superelementNumber)
        {
            if (!Directory.Exists(targetDir))
            {
                return string.Empty;
            }

            // A given file is accepted on its name alone. It is returned as passed, with no check
            // that it exists or lies in targetDir.
            if (!string.IsNullOrWhiteSpace(originalFile) && IsRFileWithSuperelementNumber(Path.GetFileName(originalFile), superelementNumber))
            {
                return originalFile;
            }

            // Scans the top directory only. The suffix test accepts any characters before 'R<n>',
            // which is looser than IsRFileWithSuperelementNumber.
            IEnumerable<string> files = Directory.EnumerateFiles(targetDir);
            string sinFormat = "R" + superelementNumber + ".SIN";
            string sifFormat = "R" + superelementNumber + ".SIF";
            string siuFormat = "R" + superelementNumber + ".SIU";
            var selectedFile = files.Where(f => f.EndsWith(sinFormat, StringComparison.OrdinalIgnoreCase) || f.EndsWith(sifFormat, StringComparison.OrdinalIgnoreCase) || f.EndsWith(siuFormat, StringComparison.OrdinalIgnoreCase)).ToList();
            // Zero or several candidates give an empty string, so an ambiguous folder counts as
            // not found. A single hit is returned as the full path.
            return selectedFile.Count() != 1 ? string.Empty : selectedFile.First();
        }

        /// <summary>
        /// Same rules as FindResultFile, applied to G-files.
        /// </summary>
        public static string FindGFile(string targetDir, string originalFile, int superelementNumber)
        {
            if (!Directory.Exists(targetDir))
            {
                return string.Empty;
            }

            if (!string.IsNullOrWhiteSpace(originalFile) && IsGFileWithSuperelementNumber(Path.GetFileName(originalFile), superelementNumber))
            {
                return originalFile;
            }

            IEnumerable<string> files = Directory.EnumerateFiles(targetDir);
            string sinFormat = "G" + superelementNumber + ".SIN";
            string sifFormat = "G" + superelementNumber + ".SIF";
            string siuFormat = "G" + superelementNumber + ".SIU";
            var selectedFile = files.Where(f => f.EndsWith(sinFormat, StringComparison.OrdinalIgnoreCase) || f.EndsWith(sifFormat, StringComparison.OrdinalIgnoreCase) || f.EndsWith(siuFormat, StringComparison.OrdinalIgnoreCase)).ToList();
            return selectedFile.Count() != 1 ? string.Empty : selectedFile.First();
        }

        /// <summary>
        /// Same rules as FindResultFile, but only the .FEM extension is searched.
        /// </summary>
        public static string FindTFile(string targetDir, string originalFile, int superelementNumber)
        {
            if (!Directory.Exists(targetDir))
            {
                return string.Empty;
            }

            if (!string.IsNullOrWhiteSpace(originalFile) && IsTFileWithSuperelementNumber(Path.GetFileName(originalFile), superelementNumber))
            {
                return originalFile;
            }

            IEnumerable<string> files = Directory.EnumerateFiles(targetDir);
            string tFileFormat = "T" + superelementNumber + ".FEM";
            var selectedFile = files.Where(f => f.EndsWith(tFileFormat, StringComparison.OrdinalIgnoreCase)).ToList();
            return selectedFile.Count() != 1 ? string.Empty : selectedFile.First();
        }

        public static string FindVTFFile(string targetDir, string originalFile)
        {
            if (!Directory.Exists(targetDir))
            {
                return string.Empty;
            }

            // Any name ending in .VTF is accepted here, whatever its prefix.
            if (!string.IsNullOrWhiteSpace(originalFile) && originalFile.EndsWith(".VTF", StringComparison.OrdinalIgnoreCase))
            {
                return originalFile;
            }

            IEnumerable<string> files = Directory.EnumerateFiles(targetDir);
            // The folder must contain exactly one .VTF file, or the result is empty.
            var selectedFile = files.Where(f => f.EndsWith(".VTF", StringComparison.OrdinalIgnoreCase)).ToList();
            return selectedFile.Count() != 1 ? string.Empty : selectedFile.First();
        }

        /// <summary>
        /// Get superelement number from a sesam file. 
        /// </summary>
        /// <param name="sesamFile"></param>
        /// <param name="type">T/L/S/R/G</param>
        /// <returns></returns>
        public static int GetSuperelementNumberFromFile(string sesamFile, string type)
        {
            string pattern;
            // A null type throws here. An unknown type throws a general Exception instead of
            // returning a default.
            switch (type.ToUpper())
            {
                case "T":
                    pattern = @"^\w*T([1-9][0-9]*)\.FEM$";
                    break;
                case "L":
                    pattern = @"^\w*L([1-9][0-9]*)\.FEM$";
                    break;
                case "S":
                    pattern = @"^\w*S([1-9][0-9]*)\.FEM$";
                    break;
                case "R":
                    pattern = @"^\w*R([1-9][0-9]*)\.SI[F|N|U]$";
                    break;
                case "G":
                    pattern = @"^\w*G([1-9][0-9]*)\.SI[F|N|U]$";
                    break;
                default:
                    throw new Exception("Not supported sesam file type: '" + type + "'.");
            }

            Regex reg = new Regex(pattern, RegexOptions.IgnoreCase);
            Match match = reg.Match(sesamFile);
            if (!match.Success)
            {
                throw new Exception("Cannot get the superelement number from file: " + sesamFile);
            }

            // Example: ('JacketR12.SIF', "R") returns 12. A digit run beyond int range makes
            // int.Parse throw.
            return int.Parse(match.Groups[1].Value);
        }

        #endregion Utility functions
    }
}
