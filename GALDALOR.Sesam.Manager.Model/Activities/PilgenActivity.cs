/*
 * Configures one activity type's run. It names its default command input file with a constant,
 * declares no input file patterns and two output file patterns, runs in the background and passes
 * no command-line arguments. PrepareCmdInputFile copies the chosen local command file into the
 * workspace when UseLocalCmdInputFile is set, and then copies the default input file in both
 * cases. The static constructor re-registers the base DatabaseStatus and InputMode metadata for
 * this type, and the new properties below hide those members from property grids.
 */
using System.Collections.Generic;
using System.Reflection;
using log4net;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    // PILGEN - Sesam Pile-generator
    public class PilgenActivity : SesamActivity
    {
        private const string PilgenInpFile = "Pilgen.inp";
        private static readonly ILog Logger;

        /// <summary>
        /// Runs once, before the type is first used, so the metadata overrides are in place for
        /// every instance.
        /// </summary>
        static PilgenActivity()
        {
            Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

            DatabaseStatusProperty.OverrideMetadata<PilgenActivity>();
            InputModeProperty.OverrideMetadata<PilgenActivity>();
        }

        public override string CmdInputFileFilter
        {
            get { return "INP Files |*.inp"; }
        }

        [System.ComponentModel.Browsable(false)]
        public override string ApplicationName
        {
            get { return SesamApplication.Pilgen.ToString(); }
        }

        /// <summary>
        /// The new modifier lets Browsable(false) apply to this type; the getter and setter only
        /// pass through to the base property.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public new DatabaseStatus DatabaseStatus
        {
            get { return base.DatabaseStatus; }
            set { base.DatabaseStatus = value; }
        }

        [System.ComponentModel.Browsable(false)]
        public new InputMode InputMode
        {
            get { return base.InputMode; }
            set { base.InputMode = value; }
        }

        [System.ComponentModel.Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            // A fresh empty list on each call: this activity declares no input file patterns.
            get { return new List<string>(); }
        }

        [System.ComponentModel.Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get { return new List<string> { "PILE.07", "LOAD.09" }; }
        }

        [System.ComponentModel.Browsable(false)]
        public override string DefaultCmdInputFile
        {
            get { return PilgenInpFile; }
        }

        protected override void PrepareCmdInputFile()
        {
            if (UseLocalCmdInputFile)
            {
                CopyCmdInputFileToWorkspace();
            }
            CopyDefaultInpFileToWorkspace();
        }

        protected override bool IsRunAsBackground()
        {
            return true;
        }

        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            return string.Empty;
        }
    }
}
