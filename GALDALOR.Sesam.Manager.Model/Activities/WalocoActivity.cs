/*
 * Configures a Waloco run from a superelement number, an optional journal command file and an
 * input mode. The command line uses the activity Name as its name, writes the superelement number
 * with /WRITE-SUPER, and is rebuilt whenever that number changes. Input files are the command file
 * plus matching workspace FEM files found relative to the execution start time, sorted by name.
 * Output files are only the execution logs. The input mode can be chosen only when a command file
 * is set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;

using GALDALOR.BRIX.Explorer.Core;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Commons.ExecutionModel;

using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using log4net;
using System.Reflection;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class WalocoActivity : SesamActivity
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Properties
        /// <summary>
        /// Defaults to 1; every change rebuilds the command line, because the number is part of the
        /// arguments.
        /// </summary>
        private static readonly ObservableProperty<int> SuperElementNumberProperty = ObservableProperty.Register<WalocoActivity, int>(x => x.SuperElementNumber, 1,
          options: PropertyMetadataOptions.Serializable | PropertyMetadataOptions.Persistent | PropertyMetadataOptions.SupportUndo,
          propertyChangedCallback: (sender, e) => sender.BuildCommandLine());


        [Browsable(true), Category("General"), PropertyOrder(15), Description("Superelement number - an identifier of the superelement")]
        public int SuperElementNumber
        {
            get { return GetValue(SuperElementNumberProperty); }
            set { SetValue(SuperElementNumberProperty, value); }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Re-registers DatabaseStatus metadata for this type; the new DatabaseStatus property
        /// below hides it from the grid.
        /// </summary>
        static WalocoActivity()
        {
            DatabaseStatusProperty.OverrideMetadata<WalocoActivity>();
        }

        public WalocoActivity()
        {
            // Sets the input mode flags for the initial state; the override is sealed, so no
            // subclass version runs here.
            SetPropertyStatus();
        }
        #endregion

        #region Public Methods
        [Browsable(false)]
        public new DatabaseStatus DatabaseStatus
        {
            get { return base.DatabaseStatus; }
            set { base.DatabaseStatus = value; }
        }

        public override string CmdInputFileFilter
        {
            get { return "JNL Files |*.jnl"; }
        }

        public override void ApplyJobDefaultValue()
        {
            var job = FindJob();
            // Setting the number rebuilds the command line through its callback before the base
            // defaults are applied.
            SuperElementNumber = job.DefaultTopSuperElementNumber;
            base.ApplyJobDefaultValue();
        }

        protected override void PrepareCmdInputFile()
        {
            // A user command file is copied into the workspace only when UseLocalCmdInputFile is
            // set; no journal is ever generated here.
            if (!String.IsNullOrWhiteSpace(CmdInputFile) && UseLocalCmdInputFile)
                CopyCmdInputFileToWorkspace();
        }

        [Browsable(false)]
        public override string ApplicationName
        {
            get { return SesamApplication.Waloco.ToString(); }
        }

        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            get { return new List<string>() { "*L#.FEM" }; }
        }

        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get { return new List<string>() { "*L#.FEM" }; }
        }

        public override IEnumerable<string> GetInputSesamFiles()
        {
            var inputFiles = new List<string>();
            try
            {
                if (File.Exists(CmdInputFile))
                    inputFiles.Add(CmdInputFile);

                if (Directory.Exists(Workspace))
                {
                    // Lists top-level workspace files matching InputFilePatterns, passing the
                    // execution start time to EnumerateOldFiles, and sorts them by file name so
                    // the order is stable.
                    var workspaceInputFiles = FileManagerHelper
                        .EnumerateOldFiles(Workspace, InputFilePatterns, SearchOption.TopDirectoryOnly, GetStartExecutionTime())
                        .OrderBy(f => f.Name)
                        .Select(f => f.FullName);

                    inputFiles.AddRange(workspaceInputFiles);
                }
            }
            catch (Exception e)
            {
                // On an exception the error is logged, and whatever was collected before the
                // failure is still returned.
                Logger.Error("Error occurs when building input files.", e);
            }

            return inputFiles;
        }

        public override IEnumerable<string> GetOutputSesamFiles()
        {
            var outputFiles = new List<string>();
            try
            {
                // Only the execution log files are reported as outputs.
                outputFiles.AddRange(GetExecutionLogFiles());
            }
            catch (Exception e)
            {
                Logger.Error("Error occurs when building output files.", e);
            }

            return outputFiles;
        }

        protected override bool IsRunAsBackground()
        {
            return InputMode == InputMode.Background;
        }

        /// <summary>
        /// Example: Name "Wave", a command file set, background mode, superelement 1 gives
        /// /NAME="Wave" /COMM="&lt;runtime file&gt;" /INTER=LINE /FORCED-EXIT /WRITE-SUPER=1
        /// /PL-FO=WINDOWS-PRINTER.
        /// </summary>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            var commandLineArguments = new StringBuilder();
            commandLineArguments.AppendFormat("/NAME=\"{0}\" ", Name);
            if (!string.IsNullOrEmpty(CmdInputFile))
                commandLineArguments.AppendFormat("/COMM=\"{0}\" ", GetRuntimeCmdInputFile());

            commandLineArguments.AppendFormat("/INTER={0} ", InputMode == InputMode.Interactive ? "PICK" : "LINE /FORCED-EXIT");
            commandLineArguments.AppendFormat("/WRITE-SUPER={0} ", SuperElementNumber);
            commandLineArguments.Append("/PL-FO=WINDOWS-PRINTER");

            return commandLineArguments.ToString();
        }

        /// <summary>
        /// Without a command file the input mode is locked and forced to Interactive.
        /// </summary>
        protected sealed override void SetPropertyStatus()
        {
            var isInputModeEnabled = !String.IsNullOrWhiteSpace(CmdInputFile);
            IsInputModeEnabled = isInputModeEnabled;
            if (!isInputModeEnabled) InputMode = InputMode.Interactive;
        }

        public override void CollectCommentProperties()
        {
            base.CollectCommentProperties();

            // The input mode is passed to CollectCommentedProperties when its selection is
            // disabled.
            CollectCommentedProperties(!IsInputModeEnabled, InputModeProperty);
        }
        #endregion
    }
}
