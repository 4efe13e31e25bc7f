/*
 * Holds the application-wide settings: workspace and document folders, view style, units and
 * defaults for new jobs. Default is built on first use from the IApplicationPreferences service.
 * FromXml falls back to Default for every element that is missing or cannot be parsed. ToXml and
 * FromXml must use the same element names for the settings to round-trip. Clone copies every
 * settable property into a new instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Linq;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Common;
using log4net;
using System.Reflection;

namespace GALDALOR.Sesam.Manager.Model
{
    public class Options : ICloneable
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Cache behind Default. It stays null until Default is first read.
        /// </summary>
        private static Options _default;

        public string RootWorkspace { get; set; }
        public string DocumentFolder { get; set; }
        public DocumentFolderOption DocumentFolderType { get; set; }

        public bool LoggingCommands { get; set; }
        public bool UseRelativePath { get; set; }
        public bool UseLocalCmdFile { get; set; }
        public JobViewStyle JobViewStyle { get; set; }
        public int ShowRecentJobsCount { get; set; }

        public VersionType DefaultProgramVersion { get; set; }

        /// <summary>
        /// SameAsWorkspace searches RootWorkspace, and any other type searches DocumentFolder.
        /// None, or a folder that does not exist, gives an empty list. Otherwise every PDF in the
        /// folder and its subfolders is returned. The files are read when the sequence is
        /// enumerated, so each enumeration reflects the folder at that moment.
        /// </summary>
        public IEnumerable<UserDocument> AdditionalDocuments
        {
            get
            {
                var folder = DocumentFolderType == DocumentFolderOption.SameAsWorkspace ? RootWorkspace : DocumentFolder;
                if (DocumentFolderType!=DocumentFolderOption.None && Directory.Exists(folder))
                {
                    DirectoryInfo dir = new DirectoryInfo(folder);
                    return dir.EnumerateFiles("*.pdf", SearchOption.AllDirectories).Select(file=> new UserDocument{FilePath=file.FullName});
                }
                else
                {
                    return new List<UserDocument>();
                }
            }
        }

        #region Unit Settings

        public Force Force { get; set; }

        public Temperature Temperature { get; set; }

        public Length Length { get; set; }

        #endregion

        #region New Job Default Values

        public int NumberOfProcessors { get; set; }

        public bool ExecutionTimeoutOn { get; set; }

        #endregion

        /// <summary>
        /// Copies each settable property. AdditionalDocuments is not copied because it is computed
        /// again from the folder settings.
        /// </summary>
        public object Clone()
        {
            return new Options
            {
                RootWorkspace = RootWorkspace,
                DocumentFolderType = DocumentFolderType,
                DocumentFolder = DocumentFolder,
                LoggingCommands = LoggingCommands,
                UseRelativePath = UseRelativePath,
                UseLocalCmdFile = UseLocalCmdFile,
                JobViewStyle = JobViewStyle,
                ShowRecentJobsCount = ShowRecentJobsCount,
                Force = Force,
                Temperature = Temperature,
                Length = Length,
                DefaultProgramVersion = DefaultProgramVersion,
                NumberOfProcessors = NumberOfProcessors,
                ExecutionTimeoutOn = ExecutionTimeoutOn
            };
        }

        /// <summary>
        /// Resolves IApplicationPreferences from ServiceContainer.Current on first access, so the
        /// container must be set up before anything reads Default, including FromXml. After that
        /// the same instance is returned every time, so changing its properties changes the
        /// fallbacks used by FromXml.
        /// </summary>
        public static Options Default
        {
            get
            {
                if (_default == null)
                {
                    IApplicationPreferences preferences = ServiceContainer.Current.Resolve<IApplicationPreferences>();

                    _default = new Options
                    {
                        RootWorkspace = preferences.DefaultWorkspace,
                        DocumentFolderType = DocumentFolderOption.None,
                        DocumentFolder = preferences.DefaultWorkspace,
                        LoggingCommands = false,
                        UseRelativePath = true,
                        UseLocalCmdFile = true,
                        JobViewStyle = JobViewStyle.Advanced,
                        ShowRecentJobsCount = 8,
                        Force = Force.N,
                        Temperature = Temperature.delC,
                        Length = Length.m,
                        DefaultProgramVersion = VersionType.Common,
                        NumberOfProcessors = 3,
                        ExecutionTimeoutOn=false
                    };
                }
                return _default;
            }
        }

        public XElement ToXml()
        {
            XElement element = new XElement("GlobalSettings");
            element.Add(new XElement("RootWorkspace", RootWorkspace));
            // The element is named WorkspaceAsDocumentFolder but stores the DocumentFolderType
            // enum name. FromXml reads the same name, so renaming only one side would break
            // round-tripping.
            element.Add(new XElement("WorkspaceAsDocumentFolder", DocumentFolderType));
            element.Add(new XElement("DocumentFolder", DocumentFolder));
            element.Add(new XElement("LoggingCommands", LoggingCommands));
            element.Add(new XElement("UseRelativePath", UseRelativePath));
            element.Add(new XElement("UseLocalCmdFile", UseLocalCmdFile));
            // The XML name DefaultJobViewStyle differs from the property name. FromXml reads the
            // same name.
            element.Add(new XElement("DefaultJobViewStyle", JobViewStyle));
            element.Add(new XElement("ShowRecentJobsCount", ShowRecentJobsCount));
            element.Add(new XElement("ForceUnit", Force));
            element.Add(new XElement("TemperatureUnit", Temperature));
            element.Add(new XElement("LengthUnit", Length));
            element.Add(new XElement("DefaultProgramVersion", DefaultProgramVersion));
            element.Add(new XElement("NumberOfProcessors", NumberOfProcessors));
            element.Add(new XElement("ExecutionTimeoutOn", ExecutionTimeoutOn));
            return element;
        }

        /// <summary>
        /// Each element is optional and read on its own. Example: XML holding only
        /// ShowRecentJobsCount set to 5 gives 5 there and the Default values, such as 3 processors
        /// and metres, everywhere else.
        /// </summary>
        public static Options FromXml(XElement element)
        {
            Options options = new Options
            {
                RootWorkspace = GetValueFromXml(element.Element("RootWorkspace"), Default.RootWorkspace),
                DocumentFolderType= GetValueFromXml(element.Element("WorkspaceAsDocumentFolder"), Default.DocumentFolderType),
                DocumentFolder = GetValueFromXml(element.Element("DocumentFolder"), Default.DocumentFolder),
                LoggingCommands= GetValueFromXml(element.Element("LoggingCommands"), Default.LoggingCommands),
                UseRelativePath = GetValueFromXml(element.Element("UseRelativePath"), Default.UseRelativePath),
                UseLocalCmdFile = GetValueFromXml(element.Element("UseLocalCmdFile"), Default.UseLocalCmdFile),
                JobViewStyle = GetValueFromXml(element.Element("DefaultJobViewStyle"), Default.JobViewStyle),
                ShowRecentJobsCount = GetValueFromXml(element.Element("ShowRecentJobsCount"), Default.ShowRecentJobsCount),
                Force = GetValueFromXml(element.Element("ForceUnit"), Default.Force),
                Temperature = GetValueFromXml(element.Element("TemperatureUnit"), Default.Temperature),
                Length= GetValueFromXml(element.Element("LengthUnit"), Default.Length),
                DefaultProgramVersion= GetValueFromXml(element.Element("DefaultProgramVersion"), Default.DefaultProgramVersion),
                NumberOfProcessors= GetValueFromXml(element.Element("NumberOfProcessors"), Default.NumberOfProcessors),
                ExecutionTimeoutOn= GetValueFromXml(element.Element("ExecutionTimeoutOn"), Default.ExecutionTimeoutOn)
            };
           

            return options;            
        }

        /// <summary>
        /// A missing element returns the default without logging. Enums are parsed from their text
        /// with Enum.Parse and other types with Convert.ChangeType. Example: NumberOfProcessors
        /// containing "abc" throws, the error is logged, and the default 3 is returned. An empty
        /// string element yields an empty string, not the default.
        /// </summary>
        private static T GetValueFromXml<T>(XElement element, T defaultValue)
        {
            if (element == null)
            {
                return defaultValue;
            }
            try
            {
                T value;

                if (typeof(T).IsEnum)
                {
                    value= (T) Enum.Parse(typeof(T), element.Value);
                }
                else
                {
                    value = (T)Convert.ChangeType(element.Value, typeof(T));
                }

                return value;
            }
            catch (Exception)
            {
                Logger.Error(string.Format("Cannot get value from xml '{0}', will use default value '{1}'.", element, defaultValue));
                return defaultValue;
            }
        }
    }
}
