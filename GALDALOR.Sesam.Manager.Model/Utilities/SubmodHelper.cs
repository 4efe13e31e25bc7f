/*
 * Reads model prefixes and top-level names from a Submod input file and writes the default Submod
 * command input for an activity. Each reader opens the file with StreamReader, so a missing file
 * throws instead of returning empty. Each reader stops at the first matching card.
 * GetGlobalModelFromInp and GetSubModelFromInp combine two readers: each concatenates the prefix,
 * the top-level name and an extension, then resolves a relative result against a root folder.
 * GetDefaultCmdInputFileContent writes the cards in a fixed order ending with the end-of-file
 * card, with model prefixes made relative to the workspace by GetModelPrefix. Apart from read-only
 * regex and card-name constants, the class shares no state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.BRIX.Rules;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Activities;

namespace GALDALOR.Sesam.Manager.Model.Utilities
{
    /// <summary>
    /// Collection of commonly used methods for Submod.
    /// </summary>
    public static class SubmodHelper
    {
        /// <summary>
        /// Defines syntax for RegExp object
        /// </summary>
        private static readonly Regex RegGlobalModelPrefix = new Regex(@"^SMGLOPRF\s+1\s+([\S].+)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Defines syntax for RegExp object
        /// </summary>
        private static readonly Regex RegSubModelPrefix = new Regex(@"^SMSUBPRF\s+1\s+([\S].+)", RegexOptions.IgnoreCase);

        // Card names in Submod input file.
        private const string CoordinateTolerance = "SMCOOTOL";
        /// <summary>
        /// The prefix text written after SMGLOPRF is parsed back by RegGlobalModelPrefix, so the
        /// card name, the "1" field and the regex must stay consistent.
        /// </summary>
        private const string GlobalModelPrefix = "SMGLOPRF";
        private const string GlobalTopLevel = "SMGLONAM";
        private const string NodeMatchingType = "SMMATELN";
        private const string Mix3And6DoF = "SMMIXDOF";
        private const string ExcludeInSearch = "SMNTSRCH";
        private const string GlobalSuperelementScope = "SMSSCOPE";
        /// <summary>
        /// The SMSUBPRF card is parsed back by RegSubModelPrefix in the same way as the global
        /// prefix card.
        /// </summary>
        private const string SubModelPrefix = "SMSUBPRF";
        private const string SubmodelTopLevel = "SMSUBNAM";
        /// <summary>
        /// Written as the last card of the generated input.
        /// </summary>
        private const string EndOfFile = "SMENDFIL";


        /// <summary>
        /// Get global prefix from Submod input file.
        /// </summary>
        /// <param name="inpFile"></param>
        /// <returns></returns>
        public static string GetGlobalModelPrefixFromInp(string inpFile)
        {
            using (StreamReader reader = new StreamReader(inpFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Leading spaces are trimmed first, since the regex requires the card name at
                    // the very start of the line.
                    line = line.Trim();
                    // The capture needs a non-space character followed by at least one more
                    // character, so "SMGLOPRF 1 ..\glob\A" gives "..\glob\A". A one-character
                    // prefix such as "A" does not match and leads to an empty result.
                    Match match = RegGlobalModelPrefix.Match(line);
                    if (match.Success)
                    {
                        return match.Groups[1].Value;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Get sub prefix from Submod input file.
        /// </summary>
        /// <param name="inpFile"></param>
        /// <returns></returns>
        public static string GetSubModelPrefixFromInp(string inpFile)
        {
            using (StreamReader reader = new StreamReader(inpFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    // Same rule as the global prefix: the card, whitespace, a "1", whitespace,
                    // then a value of at least two characters.
                    Match match = RegSubModelPrefix.Match(line);
                    if (match.Success)
                    {
                        return match.Groups[1].Value;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Get global top level from Submod input file.
        /// </summary>
        /// <param name="inpFile"></param>
        /// <returns></returns>
        public static string GetGlobalTopLevelFromInp(string inpFile)
        {
            using (StreamReader reader = new StreamReader(inpFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // The card name is tested on the trimmed line, while the split runs on the raw
                    // line; RemoveEmptyEntries makes leading and repeated spaces harmless.
                    if (line.Trim().StartsWith(GlobalTopLevel, StringComparison.OrdinalIgnoreCase))
                    {
                        string[] items = line.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        // Exactly three tokens are required, so "SMGLONAM 1 R1" gives "R1"; any
                        // other count gives an empty string.
                        return items.Length == 3 ? items[2] : string.Empty;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Get sub top level from Submod input file.
        /// </summary>
        /// <param name="inpFile"></param>
        /// <returns></returns>
        public static string GetSubModelTopLevelFromInp(string inpFile)
        {
            using (StreamReader reader = new StreamReader(inpFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().StartsWith(SubmodelTopLevel, StringComparison.OrdinalIgnoreCase))
                    {
                        string[] items = line.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        // As for the global card, "SMSUBNAM 1 T1" gives "T1", and any other token
                        // count gives empty.
                        return items.Length == 3 ? items[2] : string.Empty;
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Get global module file from Submod input file.
        /// </summary>
        /// <param name="inpFile"></param>
        /// <param name="defaultRootFolder"></param>
        /// <returns></returns>
        public static string GetGlobalModelFromInp(string inpFile, string defaultRootFolder)
        {
            // The input file is read twice, once for the prefix and once for the top level.
            string prefix = GetGlobalModelPrefixFromInp(inpFile);
            string topLevel = GetGlobalTopLevelFromInp(inpFile);
            string fileName = prefix.Trim() + topLevel + ".SIN";
            // For example, prefix "..\glob\A" and top level "R1" give "..\glob\AR1.SIN", resolved
            // against defaultRootFolder. A missing top level returns empty even when a prefix was
            // found.
            return string.IsNullOrEmpty(topLevel) ? string.Empty : GetFullPath(fileName, defaultRootFolder);
        }

        /// <summary>
        /// Get sub module file from Submod input file.
        /// </summary>
        /// <param name="inpFile"></param>
        /// <param name="defaultRootFolder"></param>
        /// <returns></returns>
        public static string GetSubModelFromInp(string inpFile, string defaultRootFolder)
        {
            string prefix = GetSubModelPrefixFromInp(inpFile);
            string topLevel = GetSubModelTopLevelFromInp(inpFile);
            // The sub-model is built the same way as the global model but with a ".FEM" extension;
            // for example, "SUB" and "T1" give "SUBT1.FEM".
            string fileName = prefix.Trim() + topLevel + ".FEM";
            return string.IsNullOrEmpty(topLevel) ? string.Empty : GetFullPath(fileName, defaultRootFolder);
        }

        public static string GetFullPath(string name, string defaultRootFolder)
        {
            // Rooted names are returned unchanged. Relative names are joined to the root folder
            // and normalised by Path.GetFullPath, which resolves segments such as "..".
            if (!Path.IsPathRooted(name))
            {
                return Path.GetFullPath(Path.Combine(defaultRootFolder, name));
            }

            return name;
        }

        /// <summary>
        /// Get the default content of Submod cmd input file.
        /// </summary>
        /// <param name="activity"></param>
        /// <returns></returns>
        public static string GetDefaultCmdInputFileContent(SubmodActivity activity)
        {
            StringBuilder sb = new StringBuilder();
            // The en-US culture forces a '.' decimal separator, so 0.01 is written as "0.01"
            // whatever the current culture is.
            sb.AppendFormat("{0} {1} {2}\r\n",
                            CoordinateTolerance, 1, activity.CoordinateTolerance.ToString(new CultureInfo("en-US")));

            sb.AppendFormat("{0} {1} {2}\r\n", GlobalModelPrefix, 1, GetModelPrefix(activity.Workspace, activity.GlobalModelPath, activity.GlobalModelPrefix));
            // Only the number is stored in GlobalTopLevel, and "R" is prepended here, so
            // superelement 1 is written as "R1". GetGlobalTopLevelFromInp later returns that "R1"
            // form.
            sb.AppendFormat("{0} {1} R{2}\r\n", GlobalTopLevel, 1, activity.GlobalTopLevel);
            sb.AppendFormat("{0} {1} {2}\r\n", NodeMatchingType, 1, (int)activity.MatchingOfNodes);
            // The flag is written as 2 when mixing is on and as 1 when it is off.
            sb.AppendFormat("{0} {1} {2}\r\n", Mix3And6DoF, 1, activity.Mix3And6DoF ? 2 : 1);
            // Four digits are joined with no separators, and the second digit is always 0. The
            // first, third and fourth digits are 1 when SearchTypes[0], [1] or [2] is in
            // ExcludeInSearch; for example, excluding types 0 and 2 gives "1001". SearchTypes must
            // hold at least three entries.
            sb.AppendFormat("{0} {1} {2}{3}{4}{5}\r\n",
                            ExcludeInSearch,
                            1,
                            activity.ExcludeInSearch.Contains(activity.SearchTypes[0]) ? 1 : 0,
                            0,
                            activity.ExcludeInSearch.Contains(activity.SearchTypes[1]) ? 1 : 0,
                            activity.ExcludeInSearch.Contains(activity.SearchTypes[2]) ? 1 : 0);
            // The second field is the table count plus one, followed by the scope value and the
            // count; two table entries give "SMSSCOPE 3 <scope> 2". The count is written even when
            // the scope is All and no rows follow.
            sb.AppendFormat("{0} {1} {2} {3}\r\n",
                            GlobalSuperelementScope,
                            activity.SuperelementTableGlobalModel.Count + 1,
                            (int)activity.SuperelementScopeGlobalModel,
                            activity.SuperelementTableGlobalModel.Count);

            if (activity.SuperelementScopeGlobalModel != SuperelementScopeGlobalModel.All)
            {
                foreach (string mapPair in activity.SuperelementTableGlobalModel)
                {
                    // Entries are expected as "left;right" and are split at the first ';' only, so
                    // "a;b;c" gives "a" and "b;c". Empty sides are removed, so both sides must be
                    // non-empty for items[1] to exist.
                    string[] items = mapPair.Split(";".ToCharArray(), 2, StringSplitOptions.RemoveEmptyEntries);
                    // Each mapping row goes on its own indented line under the SMSSCOPE card.
                    sb.AppendFormat("         {0} {1}\r\n", items[0], items[1]);
                }
            }

            sb.AppendFormat("{0} {1} {2}\r\n", SubModelPrefix, 1, GetModelPrefix(activity.Workspace, activity.SubModelPath, activity.SubModelPrefix));
            // As with the global model, "T" is prepended to the stored number, so superelement 1
            // is written as "T1".
            sb.AppendFormat("{0} {1} T{2}\r\n", SubmodelTopLevel, 1, activity.SubModelTopLevel);
            sb.AppendFormat("{0} {1}\r\n", EndOfFile, 1);

            return sb.ToString();
        }

        /// <summary>
        /// Returns the model folder's path relative to the working directory followed by the
        /// trimmed prefix; a blank model path gives just the trimmed prefix.
        /// </summary>
        private static string GetModelPrefix(string workingDir, string modelPath, string modelPrefix)
        {
            string modelRelativePath;
            if (string.IsNullOrWhiteSpace(modelPath))
            {
                modelRelativePath = string.Empty;
            }
            else
            {
                modelRelativePath = IOHelper.RelativePathTo(IOHelper.AppendBackslash(workingDir), IOHelper.AppendBackslash(modelPath));
            }

            string prefix = modelRelativePath + modelPrefix.Trim();
            return prefix;
        }
    }
}
