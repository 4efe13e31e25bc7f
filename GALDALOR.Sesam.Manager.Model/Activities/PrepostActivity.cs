/*
 * Describes one activity that runs the program named by SesamApplication.Prepost. The .jnl command
 * file in CmdInputFile drives it: JnlHelper reads the input and output file names from that file,
 * and those names decide which files are listed and which copy statements between the job
 * repository and the workspace are generated. The selected InputMode becomes the /INTER switch on
 * the command line. SetPropertyStatus runs in the constructor and ties IsInputModeEnabled to
 * whether a command file is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using GALDALOR.Sesam.Manager.Common;
using System.Linq.Expressions;
using GALDALOR.Commons.ObservableModel;
using System.Reflection;
using log4net;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    /// <summary>
    /// Defines command/application data used by Prepost.exe
    /// </summary>
    public class PrepostActivity : SesamActivity
    {
        /// <summary>
        /// Uses reflection to get the declaring type, so the logger is named after this class even
        /// when used from static members.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Properties

        /// <summary>
        /// Registers SuperElementNumber with default 1 and overrides the DatabaseStatus metadata
        /// for this type. A static constructor runs before any instance exists, so the property is
        /// ready before GetValue or SetValue can use it.
        /// </summary>
        static PrepostActivity()
        {
            SuperElementNumberProperty = ObservableProperty.Register<PrepostActivity, int>(x => x.SuperElementNumber, 1);
            SesamActivity.DatabaseStatusProperty.OverrideMetadata<PrepostActivity>();
        }

        private static readonly ObservableProperty<int> SuperElementNumberProperty;
        [Browsable(false)]
        [Obsolete("This property will not be used any more")]
        public int SuperElementNumber
        {
            get { return GetValue(SuperElementNumberProperty); }
            set { SetValue(SuperElementNumberProperty, value); }
        }

        /// <summary>
        /// Declared again on this class so it can carry Browsable(false) and stay hidden from the
        /// property grid. Reads and writes still go to the base value.
        /// </summary>
        [Browsable(false)]
        public DatabaseStatus DatabaseStatus
        {
            get { return base.DatabaseStatus; }
            set { base.DatabaseStatus = value; }
        }
           

        #endregion

        /// <summary>
        /// Starts a new activity with no command file in Interactive mode, with the input mode
        /// control disabled.
        /// </summary>
        public PrepostActivity()
        {
            this.SetPropertyStatus();
        }

        public override string CmdInputFileFilter
        {
            get
            {
                return "JNL Files |*.jnl";
            }
        }

        /// <summary>
        /// Copies the command file into the workspace only when one is set and UseLocalCmdInputFile
        /// is on. Otherwise the run uses the file where it already is.
        /// </summary>
        protected override void PrepareCmdInputFile()
        {
            if (!string.IsNullOrWhiteSpace(this.CmdInputFile) && this.UseLocalCmdInputFile)
            {
                this.CopyCmdInputFileToWorkspace();
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when the database is not new or no command file is set.
        /// Otherwise it returns at most one statement, which copies the file read by the command
        /// file from the repository into the current workspace.
        /// </summary>
        protected override IEnumerable<string> GetCopyInputFilesStatements()
        {
            if (!this.IsDatabaseNew || string.IsNullOrWhiteSpace(this.CmdInputFile))
            {
                return null;
            }

            List<string> statements = new List<string>();
            // Example: a bare name such as "model.SIN" produces one copy statement.
            // "sub/model.SIN" or "C:\x\model.SIN" produces an empty list, because the repository
            // file name is built from the name alone.
            string inputFile = JnlHelper.GetResultFileForReadCommand(this.CmdInputFile);
           
            // Inputs are copied only when the result file name does not contain directory separators
            if (!string.IsNullOrWhiteSpace(inputFile) && !inputFile.Contains('/') && !inputFile.Contains('\\'))
            {
                statements.Add(GenerateCopyStatement(GenerateRepositoryFileName(inputFile), CurrentWorkspaceIdentifier, false));
            }

            return statements;
        }

        #region OverridedMembers

        [Browsable(false)]
        public override string ApplicationName
        {
            get { return SesamApplication.Prepost.ToString(); }
        }

        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            get
            {
                return new List<string> { "*R#.SI?" };
            }
        }

        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get
            {
                // Outputs add a G-file pattern to the R-file pattern that is also used for inputs.
                return new List<string> { "*R#.SI?", "*G#.SI?" };
            }
        }

        /// <summary>
        /// Adds the current command file first, then the input file it names, resolved against
        /// Workspace. If there is no current file, it falls back to PreviousCmdInputFile, but only
        /// adds the file that one names, not the command file itself. Any exception is logged and
        /// whatever was collected so far is returned.
        /// </summary>
        public override IEnumerable<string> GetInputSesamFiles()
        {
            List<string> sa = new List<string>();

            try
            {
                // 1. add those referenced in the command file
                if (File.Exists(CmdInputFile))
                {
                    sa.Add(CmdInputFile);

                    string result = JnlHelper.GetInputFileForPrepost(CmdInputFile);   
                    result = IOHelper.ParsePath(Workspace, result);
                    if (File.Exists(result))
                    {
                        sa.Add(result);
                    }
                }
                else if (File.Exists(this.PreviousCmdInputFile))
                {
                    string str = JnlHelper.GetInputFileForPrepost(this.PreviousCmdInputFile);

                    str = IOHelper.ParsePath(Workspace, str);
                    if (File.Exists(str))
                    {
                        sa.Add(str);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurs when building input files.", ex);
            }

            return sa;
        }

        /// <summary>
        /// Looks only at PreviousCmdInputFile and never at the current command file. A relative
        /// output name is joined to Workspace. An exception in step 1 is caught after the log files
        /// would have been added, so in that case the list comes back without them.
        /// </summary>
        public override IEnumerable<string> GetOutputSesamFiles()
        {
            List<string> sa = new List<string>();

            try
            {
                // 1. add those referenced in the command file
                if (File.Exists(this.PreviousCmdInputFile))
                {
                    string str = JnlHelper.GetOutputFileForPrepost(this.PreviousCmdInputFile);

                    if (!Path.IsPathRooted(str))
                    {
                        str = Path.Combine(Workspace, str);
                    }
                    if (File.Exists(str))
                    {
                        sa.Add(str);
                    }
                }

                // 2. add log files
                sa.AddRange(GetExecutionLogFiles());
            }
            catch (Exception ex)
            {
               Logger.Error("Error occurs when building output files.", ex);
            }

            return sa;
        }

        /// <summary>
        /// Does not check IsDatabaseNew, unlike the input side. The single possible statement
        /// copies from the workspace to the job repository, under the same bare-name rule.
        /// </summary>
        protected override IEnumerable<string> GetCopyOutputFilesStatements()
        {
            if (string.IsNullOrWhiteSpace(this.CmdInputFile))
            {
                return null;
            }

            List<string> statements = new List<string>();
            string outputFile = JnlHelper.GetOutputFileForPrepost(this.CmdInputFile);

            // Outputs are copied only when the output file name does not contain directory separators
            if (!string.IsNullOrWhiteSpace(outputFile) && !outputFile.Contains('/') && !outputFile.Contains('\\'))
            {
                statements.Add(GenerateCopyStatement(GenerateWorkspaceFileName(outputFile), JobRepositoryIdentifier, true));
            }

            return statements;
        }

        protected override bool IsRunAsBackground()
        {
            return this.InputMode == InputMode.Background;
        }

        /// <summary>
        /// Example: with a command file set and InputMode Background, the result is
        /// /COMM="&lt;runtime file&gt;" /INTER=LINE /FORCED-EXIT with a trailing space. Any mode
        /// other than Interactive gets LINE /FORCED-EXIT. Interactive gets PICK.
        /// </summary>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            StringBuilder commandLine = new StringBuilder();

            if (!string.IsNullOrEmpty(this.CmdInputFile))
            {
                commandLine.AppendFormat("/COMM=\"{0}\" ", this.GetRuntimeCmdInputFile());
            }

            commandLine.AppendFormat("/INTER={0} ", this.InputMode == InputMode.Interactive ? "PICK" : "LINE /FORCED-EXIT");

            return commandLine.ToString();
        }

        /// <summary>
        /// Sealed because the constructor calls it, so this version is always the one that runs
        /// there. Clearing the command file forces InputMode back to Interactive.
        /// </summary>
        protected sealed override void SetPropertyStatus()
        {
            bool commandFileSpecified = !string.IsNullOrWhiteSpace(this.CmdInputFile);
            IsInputModeEnabled = commandFileSpecified;

            if (!commandFileSpecified)
            {
                InputMode = InputMode.Interactive;
            }
        }

        /// <summary>
        /// Adds InputMode to the commented properties whenever its control is disabled, that is,
        /// when no command file is set.
        /// </summary>
        public override void CollectCommentProperties()
        {
            base.CollectCommentProperties();

            CollectCommentedProperties(!IsInputModeEnabled
                , InputModeProperty);
        }

        #endregion

    }
}
