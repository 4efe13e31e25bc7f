/*
 * Writes the starting text of a GeniE command script from an activity's settings, and reads unit
 * settings back from either such a script or a concept XML file. The default content takes one of
 * two shapes: an import of the concept XML when import is enabled and a file is set, or unit,
 * tolerance and super-element setup otherwise. Both readers check the path and the file's
 * existence first and return their three units in the same order, force then length then
 * temperature.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Model.Activities;

namespace GALDALOR.Sesam.Manager.Model.Utilities
{
    public static class GeniEHelper
    {
        /// <summary>
        /// Return the default content based on the javaScripts available in the activity.
        /// </summary>
        /// <param name="activity"></param>
        /// <returns></returns>
        public static string GetDefaultCmdInputFileContent(GeniEActivity activity)
        {
            StringBuilder builder = new StringBuilder();

            // Both conditions are needed: a set ImportFile is ignored while import is disabled,
            // and an enabled import with a blank file falls back to the unit setup.
            if (activity.IsImportFileEnabled && !string.IsNullOrWhiteSpace(activity.ImportFile))
            {
                builder.AppendLine("//Import Concept Xml");
                builder.AppendLine("XmlImporter = ImportConceptXml();");
                // Backslashes become forward slashes inside the script string literal; this branch
                // ends without a trailing newline.
                builder.AppendFormat("XmlImporter.DoImport(\"{0}\");", activity.ImportFile.Replace(@"\", @"/"));
            }
            else
            {
                builder.AppendLine("//Initialization of GeniE Database Units");
                // Placeholders are length, force, temperature, the order the default pattern's
                // groups 1 to 3 read back.
                builder.AppendFormat("GenieRules.Units.setDatabaseUnits(\"{0}\", \"{1}\", \"{2}\");\r\n", 
                    activity.LengthUnit, activity.ForceUnit, activity.TemperatureUnit);
                builder.AppendLine();

                builder.AppendLine("//Initialization of GeniE Input Units");
                builder.AppendFormat("GenieRules.Units.setInputUnit({0}, \"{1}\");\r\n", "Length", activity.LengthUnit);
                builder.AppendFormat("GenieRules.Units.setInputUnit({0}, \"{1}\");\r\n", "Force", activity.ForceUnit);
                builder.AppendFormat("GenieRules.Units.setInputUnit({0}, \"{1}\");\r\n", "TempDiff", activity.TemperatureUnit);
                builder.AppendLine();

                // The comment line and the assigned literal both follow EnableTolerantModelling,
                // so they always agree.
                builder.AppendLine(string.Format("//Turn Tolerant Modelling {0}", activity.EnableTolerantModelling ? "on" : "off"));
                builder.AppendFormat("GenieRules.Tolerances.useTolerantModelling= {0};\r\n",
                    activity.EnableTolerantModelling ? "true" : "false");
                builder.AppendLine();

                builder.AppendLine("//Set Superelement Number");
                builder.AppendFormat("GenieRules.Meshing.superElementType= {0};\r\n", activity.SuperElementNumber);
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
            return GetUnitPropertiesFromJs(
                cmdInputFile,
                "^GenieRules.Units.setDatabaseUnits\\(\\s*\"(\\w+)\"\\s*,\\s*\"(\\w+)\"\\s*,\\s*\"(\\w+)\"\\s*\\)");
        }

        /// <summary>
        /// HydroDHelper also calls this overload with its own pattern. Only the first non-comment
        /// line that matches is used; with no match, all three values stay empty.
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
                    // Trimming lets indented lines meet the ^ anchor and be recognised as //
                    // comments.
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
                        break;
                    }
                }
            }

            // Groups are read as length, force, temperature but returned as force, length,
            // temperature.
            return
               new Tuple<string, string, string>(forceUnit, lengthUnit, tempUnit);
        }

        /// <summary>
        /// Read xml file to get the unit properties.
        /// </summary>
        /// <param name="importFile">The xml file.</param>
        public static Tuple<string, string, string> GetUnitPropertiesFromXml(string importFile)
        {
            if (string.IsNullOrWhiteSpace(importFile))
            {
                throw new ArgumentException("ImportFile should not be null or empty.");
            }

            if (!File.Exists(importFile))
            {
                throw new InvalidOperationException("ImportFile does not exist.");
            }

            string forceUnit = string.Empty;
            string lengthUnit = string.Empty;
            string tempUnit = string.Empty;

            try
            {
                // DTDs are skipped and no external resource is resolved while loading.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                XDocument doc;
                using (XmlReader reader = XmlReader.Create(importFile, settings))
                {
                    doc = XDocument.Load(reader);
                }
                // A missing element leaves all three units empty.
                XElement xe = doc.XPathSelectElement("/MELVENIX_structure_concept_protocol/model/units/model_units");
                if (xe != null)
                {
                    // If an attribute is absent, the resulting NullReferenceException is swallowed
                    // below, keeping any unit already assigned and leaving the rest empty; with
                    // force present but no length, the result is (force, empty, empty).
                    forceUnit = xe.Attribute("force").Value;
                    lengthUnit = xe.Attribute("length").Value;
                    tempUnit = xe.Attribute("temp_diff").Value;
                }
            }
            catch (Exception)
            {
            }

            // Load or read failures never escape: only the two argument checks above throw.
            return
             new Tuple<string, string, string>(forceUnit, lengthUnit, tempUnit);

        }
    }

}
