using System;
using System.IO;

namespace GALDALOR.Sesam.Manager.Task.Util
{
    /// <summary>
    /// Helper methods for the log contents
    /// </summary>
    public class LogFileHelper
    {
        /// <summary>
        /// Parses the Log File for errors and reports them
        /// </summary>
        /// <param name="logFilePath">The path of the log file</param>
        public static void ReportErrors(string logFilePath)
        {
            // A missing log file counts as no errors.
            if (!File.Exists(logFilePath))
            {
                // no log to read, no errors found
                return;
            }

            using (StreamReader logFileReader = new StreamReader(logFilePath))
            {
                string line;
                while ((line = logFileReader.ReadLine()) != null)
                {
                    // line is null if the end is reached
                    if (line.IndexOf("ERROR ", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        // The first match ends the scan. Case is ignored, but a trailing space is
                        // required, so "Error in" matches while "ERROR:" or ERROR at the end of a
                        // line do not.
                        throw new System.InvalidOperationException(string.Format("Error information found in {0}.", Path.GetFileName(logFilePath)));
                    }
                }
            }
        }
    }
}
