/*
 * Describes a Sima activity that has no command file handling, file patterns or command-line
 * arguments of its own. It hides the inherited database status, input mode and command file
 * settings from the property grid. It always runs in the foreground and starts the executable from
 * the executable's own folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GALDALOR.BRIX.Explorer.Core;
using GALDALOR.BRIX.TaskExecution.TaskProcessing;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Commons.ExecutionModel;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using log4net;
using System.Reflection;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class SimaActivity : SesamActivity
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Constructor
        /// <summary>
        /// Re-registers the metadata of the four inherited properties for this type, and the
        /// matching new properties below hide them from the grid.
        /// </summary>
        static SimaActivity()
        {
            DatabaseStatusProperty.OverrideMetadata<SimaActivity>();
            InputModeProperty.OverrideMetadata<SimaActivity>();
            CmdInputFileProperty.OverrideMetadata<SimaActivity>();
            UseLocalCmdInputFileProperty.OverrideMetadata<SimaActivity>();
        }
        #endregion


        /// <summary>
        /// Each of these new properties only delegates to the base property; it exists to carry
        /// Browsable(false).
        /// </summary>
        [Browsable(false)]
        public new bool UseLocalCmdInputFile
        {
            get { return base.UseLocalCmdInputFile; }
            set { base.UseLocalCmdInputFile = value; }
        }
        [Browsable(false)]
        public new string CmdInputFile
        {
            get { return base.CmdInputFile; }
            set { base.CmdInputFile = value; }
        }
        [Browsable(false)]
        public new DatabaseStatus DatabaseStatus
        {
            get { return base.DatabaseStatus; }
            set { base.DatabaseStatus = value; }
        }
        [Browsable(false)]
        public new InputMode InputMode
        {
            get { return base.InputMode; }
            set { base.InputMode = value; }
        }

        [Browsable(false)]
        public override string ApplicationName
        {
            get { return SesamApplication.Sima.ToString(); }
        }

        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            get { return new List<string>(); }
        }

        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get { return new List<string>(); }
        }

        #region Methods

        /// <summary>
        /// Nothing is prepared, because this activity uses no command file.
        /// </summary>
        protected override void PrepareCmdInputFile()
        {
        }

        /// <summary>
        /// Always runs in the foreground, whatever the input mode.
        /// </summary>
        protected override bool IsRunAsBackground()
        {
            return false;
        }

        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            return string.Empty;
        }

        /// <summary>
        /// Arguments are always empty because GetCommandLineArgs returns an empty string, and the
        /// working directory is the folder of ExecutablePath, not the workspace.
        /// </summary>
        public override object CreateContext(IList<Guid> selectedActivities)
        {
            return new SesamExecutableContext()
            {
                Name = ApplicationName,
                Arguments = GetCommandLineArgs(true),
                WorkingDirectory = Path.GetDirectoryName(ExecutablePath)
            };
        }
        #endregion
    }
}
