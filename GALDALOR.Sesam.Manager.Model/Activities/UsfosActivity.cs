/*
 * Models a Sesam activity for Usfos that runs in the foreground, passes no command-line arguments
 * and prepares no input file. It hides the command input file, input mode, database status and
 * local-input settings from the property grid by redeclaring them as pass-through wrappers over
 * the base members. It matches *.FEM and *.usf files as its inputs.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GALDALOR.Commons.ObservableModel;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class UsfosActivity : SesamActivity
    {

        private static readonly log4net.ILog Logger;

        static UsfosActivity()
        {
            // The logger is named after UsfosActivity, the declaring type found by reflection on
            // this static constructor.
            Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            CmdInputFileProperty.OverrideMetadata<UsfosActivity>();
            InputModeProperty.OverrideMetadata<UsfosActivity>();
            DatabaseStatusProperty.OverrideMetadata<UsfosActivity>();
            UseLocalCmdInputFileProperty.OverrideMetadata<UsfosActivity>();
        }

		#region overridden properties

        public override string CmdInputFileFilter
        {
            // Uses the file-dialog filter form (a label, a bar, then a pattern) and offers only
            // .usf files.
            get { return "USF Files |*.usf"; }
        }

        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            // Always empty, whatever usePredefined is.
            return string.Empty;
        }
		#endregion

        #region Expose IAtivity

        [Browsable(false)]
        public override string ApplicationName { get { return SesamApplication.Usfos.ToString(); } }

        #endregion


        #region Hide ObservableProperty

        /// <summary>
        /// Each of these four wrappers only adds Browsable(false); reads and writes go straight to
        /// the base property.
        /// </summary>
        [Browsable(false)]
        public string CmdInputFile
        {
            get { return base.CmdInputFile; }
            set { base.CmdInputFile = value; }
        }

        [Browsable(false)]
        public InputMode InputMode
        {
            get { return base.InputMode; }
            set { base.InputMode = value; }
        }

        [Browsable(false)]
        public DatabaseStatus DatabaseStatus
        {
            get { return base.DatabaseStatus; }
            set { base.DatabaseStatus = value; }
        }

        [Browsable(false)]
        public bool UseLocalCmdInputFile
        {
            get { return base.UseLocalCmdInputFile; }
            set { base.UseLocalCmdInputFile = value; }
        }
        #endregion

        #region Hide properties

        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            // A new list is built on each call; inputs match .FEM and .usf, and no output patterns
            // are declared.
            get { return new List<string>() { "*.FEM", "*.usf" }; }
        }

        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get { return new List<string>(); }
        }

        #endregion

        protected override bool IsRunAsBackground()
        {
            // Always false, so this activity never runs as background, whatever InputMode holds.
            return false;
        }

        protected override void PrepareCmdInputFile()
        {

        }
    }
}
