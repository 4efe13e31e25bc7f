/*
 * Models a Sesam activity for Waveship that always runs as background, passes no command-line
 * arguments and uses an .inp command file. Before a run, PrepareCmdInputFile copies the command
 * files into the workspace. Afterwards, CheckExecutionLog reports errors from the WAVESHIP.LIS
 * listing there. The pattern lists name the FEM and SI files that count as inputs and outputs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using GALDALOR.Commons.ObservableModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using GALDALOR.Sesam.Manager.Task.Util;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class WaveshipActivity : SesamActivity
    {
        private const string WaveshipInpFile = "Waveship.inp";

        static WaveshipActivity()
        {
            DatabaseStatusProperty.OverrideMetadata<WaveshipActivity>();
            InputModeProperty.OverrideMetadata<WaveshipActivity>();
        }

        #region Hide properties

        /// <summary>
        /// These two are redeclared only to hide them with Browsable(false); both pass through to
        /// the base.
        /// </summary>
        [Browsable(false)]
        public DatabaseStatus DatabaseStatus
        {
            get { return base.DatabaseStatus; }
            set { base.DatabaseStatus = value; }
        }

        [Browsable(false)]
        public InputMode InputMode
        {
            get { return base.InputMode; }
            set { base.InputMode = value; }
        }

        public override string CmdInputFileFilter
        {
            get { return "INP Files |*.inp"; }
        }

        #endregion

        #region Expose IWaveshipActivity

        [Browsable(false)]
        public override string ApplicationName { get { return SesamApplication.Waveship.ToString(); } }

        #endregion

        #region Hide properties

        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            get { return new List<string>() { "*T#.FEM" }; }
        }

        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get { return new List<string>() { "*L#.FEM", "*S#.FEM", "*G#.SI?" }; }
        }

        [Browsable(false)]
        public override string DefaultCmdInputFile
        {
            // Returns the fixed name held in WaveshipInpFile.
            get { return WaveshipInpFile; }
        }

        #endregion

        #region Provide additional methods

        protected override void PrepareCmdInputFile()
        {
            // A local command file is copied only when UseLocalCmdInputFile is set, and always
            // before the default .inp file, which is copied on every run.
            if (UseLocalCmdInputFile)
                CopyCmdInputFileToWorkspace();
            CopyDefaultInpFileToWorkspace();
        }

        protected override void CheckExecutionLog()
        {
            // The listing is looked up by its fixed name in Workspace.
            LogFileHelper.ReportErrors(Path.Combine(Workspace, "WAVESHIP.LIS"));
        }

        protected override bool IsRunAsBackground()
        {
            // Always true, so InputMode has no effect on how this activity runs.
            return true;
        }

        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            // Always empty, whatever usePredefined is.
            return string.Empty;
        }

        #endregion
    }
}
