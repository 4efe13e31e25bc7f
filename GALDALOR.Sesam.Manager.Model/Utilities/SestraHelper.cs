/*
 * Builds the default Sestra command input and reads settings back from existing Sestra input
 * files. GetDefaultCmdInputFileContent picks a SestraInputGenerator method by analysis type; for
 * eigenvalue runs it first collects T-file names from the activity's input folder. GetSestraPrefix
 * forms a prefix that is a path relative to the working directory followed by the trimmed file
 * prefix. The readers scan an input file line by line and stop at the first matching card. When
 * the file or the card is missing they return an empty value or superelement 1 rather than
 * throwing. The class keeps no state, so its methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Activities;

namespace GALDALOR.Sesam.Manager.Model.Utilities
{
    /// <summary>
    /// Sestra related utility methods.
    /// </summary>
    public static class SestraHelper
    {
        /// <summary>
        /// Get the default content of Sestra cmd input file.
        /// </summary>
        /// <param name="activity"></param>
        /// <returns></returns>
        public static string GetDefaultCmdInputFileContent(SestraActivity activity)
        {
            string content = string.Empty;
            // Any analysis type not listed below falls through the switch and yields an empty
            // string.
            switch (activity.AnalysisType)
            {
                case SestraAnalysisType.Static:
                case SestraAnalysisType.StaticReduction:
                case SestraAnalysisType.StaticRetracking:
                    content = SestraInputGenerator.GetStaticCmdInputFileContent(activity);
                    break;
                case SestraAnalysisType.Eigenvalue:
                    // Eigenvalue input needs the T-file names that actually exist on disk, so the
                    // input folder is scanned before the generator is called.
                    var tFiles = GetTFilesFromInputFolder(activity);
                    content = SestraInputGenerator.GetEigenvalueCmdInputFileContent(activity, tFiles);
                    break;
                case SestraAnalysisType.TensionCompression:
                    // The name is only built, not checked on disk; for example, prefix "ABC" and
                    // superelement 2 give "ABCT2.FEM".
                    string tFile = string.Format("{0}T{1}.FEM", activity.InputFilePrefix, activity.SuperElementNumber);
                    content = SestraInputGenerator.GetTensionCompressionCmdInputFileContent(activity, tFile);
                    break;
            }

            return content;
        }

        /// <summary>
        /// Get all the T-files in the input folder of an activity.
        /// </summary>
        /// <param name="activity"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetTFilesFromInputFolder(SestraActivity activity)
        {
            var tFiles = new List<string>();
            // A blank InputFilePath falls back to the activity's workspace folder.
            string inputFilePath = string.IsNullOrWhiteSpace(activity.InputFilePath) ? activity.Workspace : activity.InputFilePath;
            string filter = activity.InputFilePrefix.Trim() + "T#.FEM";
            // A folder that does not exist gives an empty list instead of an exception.
            if (Directory.Exists(inputFilePath))
            {
                // Only the top directory is searched, and only bare file names are kept, not full
                // paths.
                var files = FileManagerHelper.EnumerateFiles(inputFilePath, filter,
                                                             SearchOption.TopDirectoryOnly).Select(f => f.Name);

                tFiles.AddRange(files);
            }

            return tFiles;
        }

        /// <summary>
        /// Used to get the runtime prefix of a model file.
        /// </summary>
        /// <param name="workingDir"></param>
        /// <param name="filesFolder"></param>
        /// <param name="filesPrefix"></param>
        /// <returns></returns>
        public static string GetSestraPrefix(string workingDir, string filesFolder, string filesPrefix)
        {
            string filesRelativePath;
            // With no folder, the result is just the trimmed prefix and carries no path part.
            if (string.IsNullOrWhiteSpace(filesFolder))
            {
                filesRelativePath = string.Empty;
            }
            else
            {
                // Both paths get a trailing backslash before IOHelper.RelativePathTo computes the
                // path from workingDir to filesFolder.
                filesRelativePath = IOHelper.RelativePathTo(IOHelper.AppendBackslash(workingDir), IOHelper.AppendBackslash(filesFolder));
            }

            // For example, a relative path "..\model\" and a prefix " ABC " give "..\model\ABC".
            string prefix = filesRelativePath + filesPrefix.Trim();
            return prefix;
        }

        /// <summary>
        /// Get input prefix of a without/with card from Sestra input file.
        /// </summary>
        /// <param name="inpFile"></param>
        /// <param name="cardName">Without/With card.</param>
        /// <returns></returns>
        public static string GetInputPrefixFromSestraInp(string inpFile, string cardName)
        {
            // A missing file returns an empty prefix rather than throwing.
            if (!File.Exists(inpFile))
            {
                return string.Empty;
            }

            using (StreamReader reader = new StreamReader(inpFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // The match is a case-insensitive test on the start of the line, and the first
                    // such line wins; later lines with the same card are ignored.
                    if (line.StartsWith(cardName, StringComparison.OrdinalIgnoreCase))
                    {
                        return ExtractPrefix(line);
                    }
                }
            }

            return string.Empty;
        }

        private static string ExtractPrefix(string line)
        {
            // The first five columns hold the card name and its separator, so the value starts at
            // index 5. For example, "WITH ABC 1" gives the rest "ABC 1", and \S* captures "ABC".
            // Lines shorter than six characters after trimming have no value and return empty.
            line = line.TrimEnd();
            if (line.Length >= 6)
            {
                string rest = line.Substring(5).Trim();
                Regex reg = new Regex(@"(\S*)");
                Match match = reg.Match(rest);
                if (!match.Success)
                {
                    return string.Empty;
                }

                return match.Groups[1].Value.Trim();
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the prefix as Item1 and the format as Item2 from the first line starting with
        /// "RNAM ". Both are empty when the file or the card is missing.
        /// </summary>
        public static Tuple<string, string> GetOutputPrefixAndFormatFromSestraInp(string inpFile)
        {
            Tuple<string, string> prefixAndFormat = new Tuple<string, string>(string.Empty, string.Empty);
            if (!File.Exists(inpFile))
            {
                return prefixAndFormat;
            }

            using (StreamReader reader = new StreamReader(inpFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("RNAM ", StringComparison.OrdinalIgnoreCase))
                    {
                        line = line.TrimEnd();
                        // After TrimEnd, a length of 4 means nothing follows the card name.
                        if (line.Length == 4)
                        {
                            return prefixAndFormat;
                        }

                        // A short value has no room for a format, so everything after column 5 is
                        // taken as the prefix; for example, "RNAM AB" gives ("AB", "").
                        if (line.Length <= 7)
                        {
                            return new Tuple<string, string>(line.Substring(5).Trim(), string.Empty);
                        }

                        if (line.Length > 7)
                        {
                            string prefix;
                            string format;
                            // Two spaces at columns 5 and 6 mean the prefix is omitted and only a
                            // format follows; for example, "RNAM   F" gives ("", "F").
                            if (line[5] == ' ' && line[6] == ' ')
                            {
                                prefix = string.Empty;
                                format = line.Substring(6).Trim();
                            }
                            else
                            {
                                string prefixAndFormatStr = line.Substring(5);
                                // Splitting at the last space lets a value such as "ABC N" become
                                // prefix "ABC" and format "N". With no space, as in "ABCDEF", the
                                // whole value is the prefix.
                                int lastSpaceIndex = prefixAndFormatStr.LastIndexOf(" ", StringComparison.Ordinal);
                                if (lastSpaceIndex == -1)
                                {
                                    prefix = prefixAndFormatStr.Trim();
                                    format = string.Empty;
                                }
                                else
                                {
                                    prefix = prefixAndFormatStr.Substring(0, lastSpaceIndex).Trim();
                                    format = prefixAndFormatStr.Substring(lastSpaceIndex).Trim();
                                }
                            }

                            return new Tuple<string, string>(prefix, format);
                        }
                    }
                }
            }

            return prefixAndFormat;
        }

        /// <summary>
        /// Reads the superelement number from the first ITOP card, defaulting to 1 when the file or
        /// the card is missing.
        /// </summary>
        public static int GetSuperelementNumberFromInp(string inpFile)
        {
            if (!File.Exists(inpFile))
            {
                return 1;
            }

            using (StreamReader reader = new StreamReader(inpFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("ITOP ", StringComparison.OrdinalIgnoreCase))
                    {
                        // Splitting on both spaces and dots turns "ITOP 3." into ["ITOP", "3"],
                        // which gives 3. Any other token count, such as "ITOP 1.0" with three
                        // tokens, falls back to 1. int.Parse throws if the second token is not an
                        // integer.
                        string[] items = line.Split(new[] { ' ', '.' }, StringSplitOptions.RemoveEmptyEntries);
                        return items.Length == 2 ? int.Parse(items[1]) : 1;
                    }
                }
            }

            return 1;
        }
    }
}
