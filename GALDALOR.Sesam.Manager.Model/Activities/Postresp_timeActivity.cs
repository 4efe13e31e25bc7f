/*
 * Models the activity that runs Postresp_time on a Sestra results file, keeping a superelement
 * number, a results file path and a database name as observable properties. The superelement
 * number and the results file drive each other: a new results file sets the number parsed from its
 * file name, and a new number searches the repository for a matching results file. Before a run,
 * PrepareCmdInputFile either copies a user-supplied .jnl into the workspace or, for a new database
 * with no .jnl, detects and checks the results file and writes a generated Postresp_time_in.jnl.
 * GetCommandLineArgs then turns the same state into /NAME, /COMM, /INTER and /STAT switches.
 * SetPropertyStatus locks the superelement and results fields once a command file is given or the
 * database is no longer new.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Utilities;
using log4net;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class Postresp_timeActivity : SesamActivity
    {
        #region Constructor, Properties and methods

        public Postresp_timeActivity()
        {
            this.SetPropertyStatus();
        }

        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #region Properties

        [Category("General")]
        [Browsable(true)]
        [Description("Superelement number - an identifier of the superelement")]
        [PropertyOrder(15)]
        public int SuperElementNumber
        {
            get { return this.GetValue(SuperElementNumberProperty); }
            set { this.SetValue(SuperElementNumberProperty, value); }
        }

        /// <summary>
        /// Defaults to 1. Each change runs SupperElementChanged, which calls DetectResultFile. That
        /// may assign ResultsFile, whose handler parses a number back from the file name and
        /// assigns it only if it differs.
        /// </summary>
        private static readonly ObservableProperty<int> SuperElementNumberProperty =
             ObservableProperty.Register<Postresp_timeActivity, int>(x => x.SuperElementNumber, 1, PropertyMetadataOptions.EnableTracking | PropertyMetadataOptions.AffectsArrange,
                 SupperElementChanged);

        [Browsable(false)]
        public bool IsSuperElementNumberEnabled
        {
            get { return this.GetValue(IsSuperElementNumberEnabledProperty); }
            set { this.SetValue(IsSuperElementNumberEnabledProperty, value); }
        }

        /// <summary>
        /// UI enable flag, registered with SuppressTracking rather than EnableTracking like the
        /// editable values, and set only by SetPropertyStatus.
        /// </summary>
        private static readonly ObservableProperty<bool> IsSuperElementNumberEnabledProperty =
            ObservableProperty.Register<Postresp_timeActivity, bool>(x => x.IsSuperElementNumberEnabled,
                true, PropertyMetadataOptions.SuppressTracking);

        [PropertyOrder(13)]
        [Category("General")]
        [Browsable(true)]
        [Description("Sestra results file")]
        public string ResultsFile
        {
            get { return this.GetValue(ResultsFileProperty); }
            set { this.SetValue(ResultsFileProperty, value); }
        }

        /// <summary>
        /// Assigned paths pass through CoerceRelativePathToJobWorkspace before being stored, and
        /// OnResultFileChanged runs on each change to keep SuperElementNumber in step.
        /// </summary>
        private static readonly ObservableProperty<string> ResultsFileProperty =
            ObservableProperty.Register<Postresp_timeActivity, string>(x => x.ResultsFile, string.Empty,
                PropertyMetadataOptions.EnableTracking | PropertyMetadataOptions.AffectsArrange,
                null, OnResultFileChanged, null, (owner, s) => CoerceRelativePathToJobWorkspace(owner, s, true));

        [Browsable(false)]
        public bool IsResultsFileEnabled
        {
            get { return this.GetValue(IsResultsFileEnabledProperty); }
            set { this.SetValue(IsResultsFileEnabledProperty, value); }
        }

        private static readonly ObservableProperty<bool> IsResultsFileEnabledProperty =
            ObservableProperty.Register<Postresp_timeActivity, bool>(x => x.IsResultsFileEnabled,
                true, PropertyMetadataOptions.SuppressTracking);

        [Category("General")]
        [Description("Database name")]
        [Browsable(true)]
        [PropertyOrder(4)]
        public string DatabaseName
        {
            get { return GetValue(DatabaseNameProperty); }
            set { SetValue(DatabaseNameProperty, value); }
        }

        /// <summary>
        /// Has no explicit default. ValidateDatabaseName reports an empty value, and
        /// OnDatabaseNameChanged rebuilds the command line because /NAME is taken from this value.
        /// </summary>
        private static readonly ObservableProperty<string> DatabaseNameProperty =
            ObservableProperty.Register<Postresp_timeActivity, string>(x => x.DatabaseName,
                PropertyMetadataOptions.EnableTracking | PropertyMetadataOptions.AffectsArrange,
                ValidateDatabaseName,
                OnDatabaseNameChanged);


        #endregion Properties

        #region Methods

        public override string CmdInputFileFilter
        {
            get { return "JNL Files |*.jnl"; }
        }

        [Browsable(false)]
        public string ResultFileFilter { get { return "R-files |*.SIF;*.SIN;*.SIU";} }

        [Browsable(false)]
        override public string ApplicationName
        {
            get { return SesamApplication.Postresp_time.ToString(); }
        }

        /// <summary>
        /// User can provide a .jnl file to run this activity, but if there is no such .jnl file
        /// sesam-manager will generate one. The default .jnl file name is Postresp_time_in.jnl. 
        /// </summary>
        [Browsable(false)]
        override public string DefaultCmdInputFile
        {
            get { return "Postresp_time_in.jnl"; }
        }

        [Browsable(false)]
        override public bool UseDefaultCmdInputFile
        {
            // True only in the same case where PrepareCmdInputFile generates the file: no command
            // file given and a new database.
            get { return (string.IsNullOrWhiteSpace(CmdInputFile) && this.DatabaseStatus == DatabaseStatus.New); }
        }

        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            get { return new List<string>{"*R#.SI?"}; }
        }

        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            // No output files are declared for this activity.
            get { return new List<string>(); }
        }

        public override void ApplyJobDefaultValue()
        {
            Job job = this.FindJob();
            // Uses the job's top superelement number. The assignment fires SupperElementChanged,
            // so result-file detection runs before the base defaults are applied.
            SuperElementNumber = job.DefaultTopSuperElementNumber;
            base.ApplyJobDefaultValue();
        }

        public override IEnumerable<string> GetInputSesamFiles()
        {
            var list = new List<string>();
            // Existing files are added in order, command file then results file. Any exception is
            // logged and the files collected so far are still returned, so callers never see the
            // exception.
            try
            {
                if (File.Exists(CmdInputFile)) list.Add(CmdInputFile);
                if (File.Exists(ResultsFile)) list.Add(ResultsFile);
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurs when building input files.", ex);
            }
            return list;
        }

        protected override void PrepareCmdInputFile()
        {
            // Four outcomes. With a command file, it is copied only when UseLocalCmdInputFile
            // holds and is otherwise used as it stands. With no command file and a new database, a
            // default is generated. With no command file and an existing database, nothing is
            // prepared.
            if (!string.IsNullOrWhiteSpace(CmdInputFile))
            {
                if (UseLocalCmdInputFile)
                {
                    //Copy the specified .jnl (or .dpt, .par) file to current workspace
                    CopyCmdInputFileToWorkspace();
                }
            }
            else if (DatabaseStatus == DatabaseStatus.New)
            {
                //Detect result file for Sestra task activity before generating cmd input file.
                DetectResultFile();
                // Detection runs first so that a results file matching the current superelement
                // number is in place. Generation throws InvalidOperationException if none is
                // found.
                GenerateDefaultCmdInputFile();
            }
        }

        protected override IEnumerable<string> GetCopyInputFilesStatements()
        {
            // Returns null, not an empty list, when the database is not new or no command file is
            // set, so callers must handle null.
            if (!IsDatabaseNew
                || string.IsNullOrWhiteSpace(CmdInputFile))
            {
                return null;
            }

            List<string> statements = new List<string>();

            // The results file named by the .jnl's read command is copied from the repository only
            // when it is a bare file name. For example "results.SIN" yields a copy statement,
            // while "C:\data\results.SIN" yields an empty list.
            string resultFilename = JnlHelper.GetResultFileForReadCommand(CmdInputFile);
            if (!string.IsNullOrWhiteSpace(resultFilename)
                && !resultFilename.Contains('/')
                && !resultFilename.Contains('\\'))
            {
                statements.Add(GenerateCopyStatement(GenerateRepositoryFileName(resultFilename)
                                    , CurrentWorkspaceIdentifier, false));
            }
            return statements;
        }

        protected override void GenerateDefaultCmdInputFile()
        {
            // Throws before anything is written, so a missing results file leaves no partial .jnl
            // in the workspace.
            CheckResultsFile();

            var content = GetDefaultCmdInputFileContent();
            // File.WriteAllText replaces any earlier Postresp_time_in.jnl in the workspace.
            File.WriteAllText(Path.Combine(Workspace, DefaultCmdInputFile), content);
        }

        public override string GetDefaultCmdInputFileContent()
        {
            // Returns placeholder text instead of throwing. Only GenerateDefaultCmdInputFile
            // checks the file first and fails hard.
            if (!File.Exists(ResultsFile)) return "% Results file is not found.";

            var repository = GetRepository();
            var resultDir = Path.GetDirectoryName(ResultsFile);
            // If the results file lies directly in the repository folder (case-insensitive
            // compare), the directory is replaced by the repository path relative to this
            // activity. A file kept elsewhere keeps its own directory.
            if (string.Compare(resultDir, repository, StringComparison.OrdinalIgnoreCase) == 0)
            {
                resultDir = GetRepositoryRelativeToWorkspace(this);
            }
            return JnlHelper.GetInputFileContent(ApplicationName, ResultsFile, IOHelper.AppendBackslash(resultDir), SuperElementNumber, 1);
        }

        protected override bool IsRunAsBackground()
        {
            return this.InputMode == InputMode.Background;
        }

        /// <summary>
        /// Each switch ends with a space except /STAT. Example: DatabaseName "Db", no command file,
        /// usePredefined true, status New, Interactive mode gives: /NAME="Db"
        /// /COMM="Postresp_time_in.jnl" /INTER=PICK /STAT=New.
        /// </summary>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("/NAME=\"{0}\" ", DatabaseName);

            if (!string.IsNullOrWhiteSpace(CmdInputFile))
            {
                sb.AppendFormat("/COMM=\"{0}\" ", GetRuntimeCmdInputFile());
            }
            else if (usePredefined && (this.DatabaseStatus == DatabaseStatus.New))
            {
                sb.AppendFormat("/COMM=\"{0}\" ", DefaultCmdInputFile);
            }

            sb.AppendFormat("/INTER={0} ", (this.InputMode == InputMode.Interactive) ? "PICK" : "LINE");
            sb.AppendFormat("/STAT={0}", this.DatabaseStatus);
            return sb.ToString();
        }

        private static void SupperElementChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
        {
            var activity = (Postresp_timeActivity)sender;
            activity.DetectResultFile();
        }

        private static void OnResultFileChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
        {
            var activity = (Postresp_timeActivity)sender;
            string resultFile = e.NewValue as string;
            // A cleared results file leaves SuperElementNumber unchanged.
            if (string.IsNullOrWhiteSpace(resultFile)) return;

            // The number is parsed from the file name alone, with "R" passed as the file kind. The
            // assignment below fires SupperElementChanged in turn.
            int superelementNumber = SesamFileHelper.GetSuperelementNumberFromFile(Path.GetFileName(resultFile), "R");
            if (activity.SuperElementNumber != superelementNumber)
            {
                activity.SuperElementNumber = superelementNumber;
            }
        }

        /// <summary>
        /// Make sure that only basic properties are available to UI for Continue (as pre-condition) and Restart (as pre-condition)
        /// </summary>
        protected sealed override void SetPropertyStatus()
        {
            // With a command file, InputMode stays as chosen and the superelement and results
            // fields are locked. Without one, InputMode is forced to Interactive, and those fields
            // are editable only while the database is new.
            bool isUseAdvancedCommandInputFile = !string.IsNullOrWhiteSpace(CmdInputFile);
            IsInputModeEnabled = isUseAdvancedCommandInputFile;
            if (!isUseAdvancedCommandInputFile) InputMode = InputMode.Interactive;

            IsSuperElementNumberEnabled = DatabaseStatus == DatabaseStatus.New && !isUseAdvancedCommandInputFile;
            IsResultsFileEnabled = DatabaseStatus == DatabaseStatus.New && !isUseAdvancedCommandInputFile;
        }

        public override void CollectCommentProperties()
        {
            base.CollectCommentProperties();
            // Each call receives the negated enable flag, so these properties are collected
            // exactly when SetPropertyStatus has disabled them.
            CollectCommentedProperties(!IsSuperElementNumberEnabled, SuperElementNumberProperty);
            CollectCommentedProperties(!IsResultsFileEnabled, ResultsFileProperty);
            CollectCommentedProperties(!IsInputModeEnabled, InputModeProperty);
        }

        private static void ValidateDatabaseName(Postresp_timeActivity activity, String databaseName, ValidationArgs args)
        {
            // Uses IsNullOrEmpty, so a whitespace-only name passes here, whereas UpgradeActivity
            // treats it as missing.
            if (String.IsNullOrEmpty(databaseName))
                args.AddError("Database Name can not be null or empty.");
        }

        private static void OnDatabaseNameChanged(ObservableObject observableObject,
                                                  ObservablePropertyChangedEventArgs e)
        {
            Postresp_timeActivity activity = observableObject as Postresp_timeActivity;
            if (activity == null)
                return;
            activity.BuildCommandLine();
        }

        protected override void UpgradeActivity()
        {
            base.UpgradeActivity();
            // An activity loaded without a database name gets the activity name.
            if (string.IsNullOrWhiteSpace(DatabaseName))
            {
                DatabaseName = Name;
            }
        }

        private void DetectResultFile()
        {
            string repository = GetRepository();
            // Detection replaces ResultsFile only when it is empty or already inside the
            // repository (case-insensitive prefix match). A file the user picked from another
            // folder is kept.
            if (!string.IsNullOrWhiteSpace(ResultsFile) && !ResultsFile.StartsWith(repository, StringComparison.OrdinalIgnoreCase))
                return;

            ResultsFile = SesamFileHelper.FindResultFile(repository, ResultsFile, SuperElementNumber);
        }

        private void CheckResultsFile()
        {
            if (string.IsNullOrWhiteSpace(ResultsFile))
                throw new InvalidOperationException(string.Format("Please specify the results file of {0}.", Name));
            if (!File.Exists(ResultsFile))
                throw new InvalidOperationException(string.Format("The results file '{0}' is not found.", ResultsFile));
        }

        public override void OnActivityInserted(bool needApplyJobValue)
        {
            base.OnActivityInserted(needApplyJobValue);
            // Runs inside SuspendUndo, so the results file chosen on insertion is not recorded as
            // a separate undo step.
            using (this.SuspendUndo())
            {
                DetectResultFile();
            }
        }

        protected override void OnNameChanged(string oldName, string newName)
        {
            base.OnNameChanged(oldName, newName);
            // The database name follows the activity name only while the database is new. The
            // command line is rebuilt in every case.
            if (this.DatabaseStatus == DatabaseStatus.New)
            {
                using (this.SuspendUndo())
                {
                    DatabaseName = Name;
                }
            }
            BuildCommandLine();
        }

        #endregion Methods

        #endregion Constructor, Properties and methods
    }
}
