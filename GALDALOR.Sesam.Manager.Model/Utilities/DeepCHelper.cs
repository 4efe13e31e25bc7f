/*
 * Produces the starting text of a DeepC command script from an activity's unit settings, and reads
 * the database units back out of an existing script. The database-units line written by
 * GetDefaultCmdInputFileContent has the form the default pattern of GetUnitPropertiesFromJs
 * matches, so units written here can be read back. Reading keeps no state: each call opens the
 * file, scans it line by line and closes it.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Model.Activities;

namespace GALDALOR.Sesam.Manager.Model.Utilities
{
    public static class DeepCHelper
    {
        /// <summary>
        /// Return the default content based on the javaScript available in the activity.
        /// </summary>
        /// <param name="activity"></param>
        /// <returns></returns>
        public static  string GetDefaultCmdInputFileContent(DeepCActivity activity)
        {
            StringBuilder builder = new StringBuilder();

            builder.AppendLine("// Initialization of DeepC Database Units");
            // Arguments go in as length, force, temperature, the same order the regex groups 1 to
            // 3 read them back.
            builder.AppendFormat("DeepCRules.Units.setDatabaseUnits(\"{0}\", \"{1}\", \"{2}\");\r\n", activity.LengthUnit, activity.ForceUnit, activity.TemperatureUnit);
            builder.AppendLine();

            builder.AppendLine("// Initialization of DeepC Input Units");
            builder.AppendFormat("DeepCRules.Units.setInputUnit({0}, \"{1}\");\r\n", "Angle", "deg");
            builder.AppendFormat("DeepCRules.Units.setInputUnit({0}, \"{1}\");\r\n", "Force", activity.ForceUnit);
            builder.AppendLine();

            builder.AppendLine("// Turn Tolerant Modelling on");
            builder.AppendLine("DeepCRules.Tolerances.pointTolerance = 0.0001 m;");
            // AppendFormat adds no line break, so the returned text ends without a trailing
            // newline.
            builder.AppendFormat("DeepCRules.Tolerances.useTolerantModelling= {0};", "true");
            
            return builder.ToString();
        }

        /// <summary>
        /// Read the javascript file and extract unit properties, to ensure it's consistent with the newly created javascript file.
        /// </summary>
        /// <param name="cmdInputFile">The input file.</param>
        /// <returns></returns>
        public static Tuple<string, string, string> GetUnitPropertiesFromJs(string cmdInputFile)
        {
            return GetUnitPropertiesFromJs(
                cmdInputFile,
                "^DeepCRules.Units.setDatabaseUnits\\(\\s*\"(\\w+)\"\\s*,\\s*\"(\\w+)\"\\s*,\\s*\"(\\w+)\"\\s*\\)");
        }

        /// <summary>
        /// Throws ArgumentException for a null or blank path and InvalidOperationException when the
        /// file is missing; searchPattern is expected to capture length, force and temperature in
        /// groups 1 to 3.
        /// </summary>
        public static Tuple<string, string, string> GetUnitPropertiesFromJs(string cmdInputFile, string searchPattern)
        {
            if (string.IsNullOrWhiteSpace(cmdInputFile))
            {
                throw new ArgumentException("CmdInputFile should not be null or empty.");
            }

            if (!File.Exists(cmdInputFile))
            {
                throw new InvalidOperationException("CmdInputFile does not exist.");
            }

            string forceUnit = string.Empty;
            string lengthUnit = string.Empty;
            string tempUnit = string.Empty;

            Regex regex = new Regex(searchPattern);

            using (var reader = new StreamReader(cmdInputFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Trimming lets an indented line meet the pattern's ^ anchor; lines starting
                    // with // are skipped.
                    line = line.Trim();
                    if (line.StartsWith("//"))
                    {
                        continue;
                    }

                    Match match = regex.Match(line);
                    if (match.Success)
                    {
                        lengthUnit = match.Groups[1].Value;
                        forceUnit = match.Groups[2].Value;
                        tempUnit = match.Groups[3].Value;
                        // Only the first matching line counts.
                        break;
                    }
                }
            }

            // Item order is force, length, temperature, unlike the capture order; with no matching
            // line all three are empty strings.
            return
               new Tuple<string, string, string>(forceUnit, lengthUnit, tempUnit);
        }
    }
}
