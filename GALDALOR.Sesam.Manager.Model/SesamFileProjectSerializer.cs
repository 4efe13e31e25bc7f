/*
 * Reads and writes a JobFileProject as XML with XmlSerializer. Serialize writes to the project's
 * own FileName and overwrites any existing file there. Deserialize returns a project without a
 * current job, so callers copy its lists onto a live project.
 */
namespace GALDALOR.Sesam.Manager.Model
{
    using System.IO;
    using System.Reflection;
    using System.Xml.Serialization;

    using log4net;

    public class SesamFileProjectSerializer
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void Serialize(JobFileProject fileProject)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(JobFileProject));
                // A missing workspace directory is logged and ignored; other I/O or serializer
                // exceptions propagate to the caller.
                using (var sw = new StreamWriter(fileProject.FileName))
                {
                    serializer.Serialize(sw, fileProject);
                }
            }
            catch (DirectoryNotFoundException exp)
            {
                Logger.Error("Serialize job.smproj file faild", exp);
            }
        }

        /// <summary>
        /// Errors from reading or parsing the file propagate to the caller.
        /// </summary>
        public static JobFileProject Deserialize(string fileName)
        {
            var serializer = new XmlSerializer(typeof(JobFileProject));
            using (var sw = new StreamReader(fileName))
            {
                return (JobFileProject)serializer.Deserialize(sw);
            }
        }
    }
}
