/*
 * Names of elements and attributes for SesamManager settings and the job list. They cover the
 * root, version and jobs nodes, global settings, unit keys, option keys, and the fields of each
 * job under a fixed namespace. Because stored data is matched by these exact texts, changing a
 * value breaks reading of names that were written with the old one.
 */
using System;

namespace GALDALOR.Sesam.Manager.Model
{
    public static class SesamManagerConfigElement
    {
        public const string JobsNodeName = "Jobs";
        public const string RootNodeName = "SesamManager";
        public const string VersionNodeName = "Version";

        #region Global settings
        public const string GlobalSettings = "GlobalSettings";
        public const string RootWorkspace = "RootWorkspace";
        public const string WorkspaceAsDocumentFolder = "WorkspaceAsDocumentFolder";
        public const string DocumentFolder = "DocumentFolder";
        public const string LoggingCommands = "LoggingCommands";
        public const string UseRelativePath = "UseRelativePath";
        public const string UseLocalCmdFile = "UseLocalCmdFile";
        /// <summary>
        /// The constant's name differs from its text: JobViewStyle maps to "DefaultJobViewStyle".
        /// </summary>
        public const string JobViewStyle = "DefaultJobViewStyle";
        public const string ShowRecentJobsCount = "ShowRecentJobsCount";
        #endregion

        #region Units settings
        public const string ForceUnit = "ForceUnit";
        public const string TemperatureUnit = "TemperatureUnit";
        public const string LengthUnit = "LengthUnit";
        #endregion

        #region Options buttons
        public const string DefaultProgramVersion = "DefaultProgramVersion";
        public const string NumberOfProcessors = "NumberOfProcessors";
        #endregion

        /// <summary>
        /// Serves as a namespace identifier; names qualified with a different string won't match.
        /// </summary>
        public const string JobNamespace = "http://www.galdalor.com/2010/ObservableModel";
        /// <summary>
        /// Element is "Job" and JobsNodeName is "Jobs", one letter apart, so the two are easy to
        /// confuse.
        /// </summary>
        public const string Element = "Job";
        public const string Name = "Name";
        /// <summary>
        /// The text is "UniqueID" with a capital D, which lookups by exact text must match.
        /// </summary>
        public const string UniqueId = "UniqueID";
        public const string Workspace = "Workspace";
        public const string LastAccessedDate = "LastAccessedDate";
        public const string LastModifiedDate = "LastModifiedDate";
        public const string WorkflowFile = "WorkflowFile";
        public const string IsPinned = "IsPinned";
        public const string CreatedBy = "CreatedBy";
        public const string CreatedDate = "CreatedDate";
        public const string Description = "Description";
    }
}
