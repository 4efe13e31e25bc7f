/*
 * Configures a Sesam activity that runs the Wajac application by overriding properties and hooks
 * of SesamActivity: file filters and patterns, the default command input file, how the workspace
 * is prepared, and where errors are read after a run. The base class calls these overrides; this
 * class keeps no state of its own beyond a logger.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Task.Util;
using log4net;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class WajacActivity : SesamActivity
    {
        private const string WajacInpFile = "Wajac.inp";
        private static readonly ILog Logger;
        static WajacActivity()
        {
            Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            // Runs once per type, before any instance exists, so the metadata overrides are
            // registered for WajacActivity.
            DatabaseStatusProperty.OverrideMetadata<WajacActivity>();
            InputModeProperty.OverrideMetadata<WajacActivity>();
        }

        /// <summary>
        /// Redeclared with new only to hide it from property browsing; reads and writes still go to
        /// the base property.
        /// </summary>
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

        public override string CmdInputFileFilter
        {
            get { return "INP Files |*.inp"; }
        }

        [Browsable(false)]
        public override string ApplicationName
        {
            get { return SesamApplication.Wajac.ToString(); }
        }

        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            get { return new List<string> {"*T#.FEM"}; }
        }

        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get { return new List<string> {"*L#.FEM", "*S#.FEM", "*G#.SI?"}; }
        }

        [Browsable(false)]
        public override string DefaultCmdInputFile
        {
            get { return WajacInpFile; }
        }
       
        protected override void PrepareCmdInputFile()
        {
            // The local command input file is copied only when the flag is set, but the default
            // Wajac.inp is copied in every case.
            if (UseLocalCmdInputFile)
            {
                CopyCmdInputFileToWorkspace();
            }
            CopyDefaultInpFileToWorkspace();
        }

        protected override void CheckExecutionLog()
        {
            // Errors are taken from WAJAC.LIS in the workspace.
            LogFileHelper.ReportErrors(Path.Combine(Workspace, "WAJAC.LIS"));
        }

        protected override bool IsRunAsBackground()
        {
            return true;
        }

        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            // No arguments are passed, whatever usePredefined is.
            return string.Empty;
        }

    }
}
