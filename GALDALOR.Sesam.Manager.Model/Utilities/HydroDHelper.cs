using System;
using System.IO;
using System.Text;

using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Model.Activities;

namespace GALDALOR.Sesam.Manager.Model.Utilities
{
    public static class HydroDHelper
    {
        /// <summary>
        /// Return the default content based on the javaScript available in the activity.
        /// </summary>
        /// <param name="activity"></param>
        /// <returns></returns>
        public static string GetDefaultCmdInputFileContent(HydroDActivity activity)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("// Initialization of HydroD Database Units");
            // This must keep the length, force, temperature order that the Wadam pattern below
            // reads back as groups 1 to 3.
            builder.AppendFormat("WadamRules.Units.setDatabaseUnits(\"{0}\", \"{1}\", \"{2}\");\r\n", activity.LengthUnit, activity.ForceUnit, activity.TemperatureUnit);
            builder.AppendLine();

            // Initialization of HydroD Input Units
            builder.AppendFormat("WadamRules.Units.setInputUnit({0}, \"{1}\");\r\n", "Length", activity.LengthUnit);
            builder.AppendFormat("WadamRules.Units.setInputUnit({0}, \"{1}\");\r\n", "Force", activity.ForceUnit);
            builder.AppendFormat("WadamRules.Units.setInputUnit({0}, \"{1}\");\r\n", "TempDiff", activity.TemperatureUnit);


            // The journal read, the mass calculation and the optional executeAll are written only
            // when an import file is set.
            if (!string.IsNullOrWhiteSpace(activity.ImportFile))
            {
                // To add an extra line, if ImportFile  is not empty.
                builder.AppendLine();

                builder.AppendLine("// Read Prewad Jnl File");
                // FullName turns a relative path into an absolute one based on the current
                // directory. An invalid path throws here.
                FileInfo fileInfo = new FileInfo(activity.ImportFile);
                builder.AppendFormat("readPrewadJournalFile(\"{0}\");\r\n", fileInfo.FullName.Replace(@"\", @"/"));

                builder.AppendLine("WadamRun1.useWadamMassCalculation(true);");

                // If the mode is in Background, it needs to execute all analyses.
                if (activity.InputMode == InputMode.Background)
                {
                    // To add an extra line, it needs to execute all.
                    builder.AppendLine();
                    builder.AppendLine("// Execute all analysis");
                    builder.AppendLine("executeAll();");
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Read the javascript file and extract unit properties, to ensure it's consistent with the newly created javascript file.
        /// </summary>
        /// <param name="cmdInputFile">The input file.</param>
        /// <returns></returns>
        public static Tuple<string, string, string> GetUnitPropertiesFromJs(string cmdInputFile)
        {
            // This reuses the GeniE line parser with the Wadam pattern, so the result is also
            // force, length, temperature.
            return GeniEHelper.GetUnitPropertiesFromJs(
                cmdInputFile,
                "^WadamRules.Units.setDatabaseUnits\\(\\s*\"(\\w+)\"\\s*,\\s*\"(\\w+)\"\\s*,\\s*\"(\\w+)\"\\s*\\)");
        }

    }

}
