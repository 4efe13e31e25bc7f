using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Commons.ObservableModel.FastSerialization;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Task;
using log4net;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    /// <summary>
    /// Describes a Splice wrapper.
    /// </summary>
    public class SpliceActivity : SesamActivity
    {
        #region Constants

        private const string SpliceInpFile = "Splice.inp";

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Constructors

        static SpliceActivity()
        {
            // Both inherited properties get type-specific metadata here. The new declarations
            // below only hide them from the property grid and forward to the base values.
            DatabaseStatusProperty.OverrideMetadata<SpliceActivity>();
            InputModeProperty.OverrideMetadata<SpliceActivity>();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Not supported by Splice activity.
        /// </summary>
        public override string CmdInputFileFilter
        {
            get { return "INP Files |*.inp"; }
        }

        /// <summary>
        /// Not supported by Splice activity.
        /// </summary>
        [Browsable(false)]
        public new DatabaseStatus DatabaseStatus
        {
            // Code holding a SesamActivity reference reads and writes the same stored value.
            get { return base.DatabaseStatus; }
            set { base.DatabaseStatus = value; }
        }

        /// <summary>
        /// Not supported by Splice activity.
        /// </summary>
        [Browsable(false)]
        public new InputMode InputMode
        {
            get { return base.InputMode; }
            set { base.InputMode = value; }
        }

        /// <summary>
        /// The related application name.
        /// </summary>
        [Browsable(false)]
        public override string ApplicationName
        {
            get { return SesamApplication.Splice.ToString(); }
        }

        /// <summary>
        /// The patterns of input files.
        /// </summary>
        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            // SOIL.10 is the output pattern of GensodActivity. *M#.SI? appears as both input and
            // output.
            get { return new List<string> {"*M#.SI?", "*T#.FEM", "SOIL.10"}; }
        }

        /// <summary>
        /// The patterns of output files.
        /// </summary>
        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get { return new List<string> {"*M#.SI?"}; }
        }

        /// <summary>
        /// Not supported by Splice activity.
        /// </summary>
        [Browsable(false)]
        public override string DefaultCmdInputFile
        {
            get { return SpliceInpFile; }
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Prepare command input file.
        /// </summary>
        protected override void PrepareCmdInputFile()
        {
            if (UseLocalCmdInputFile)
            {
                CopyCmdInputFileToWorkspace();
            }
            // The default inp file is copied on every run, whether or not a local file was copied
            // first.
            CopyDefaultInpFileToWorkspace();
        }

        /// <summary>
        /// Gets if Splice activity runs as background.
        /// </summary>
        /// <returns><b>True</b> for Splice; otherwise, <b>False</b>.</returns>
        protected override bool IsRunAsBackground()
        {
            // The activity always runs in the background, so InputMode has no effect on how it
            // runs.
            return true;
        }

        #endregion

        #region SesamActivity Members

        /// <summary>
        /// Gets the command-line to run the application in the wrapper.
        /// </summary>
        /// <param name="usePredefined">True if the method uses pre-defined values.</param>
        /// <returns>The command-line to run the application.</returns>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            // The application gets no command-line arguments.
            return string.Empty;
        }

        #endregion
    }
}
