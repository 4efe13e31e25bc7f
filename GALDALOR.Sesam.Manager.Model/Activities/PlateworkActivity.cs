/*
 * Configures a Platework step of a Sesam job: it builds the command line, gathers input files and,
 * when no journal is given, writes a default journal based on a Sestra results file. The
 * superelement number and the results file keep each other in step. Changing the number searches
 * the repository again for a matching results file, and choosing a results file reads the
 * superelement number back from its file name. Enable flags, worked out from the command input
 * file and the database status, decide which properties can be edited and which are collected as
 * commented. Preparing input either handles the user's journal or, for a new database, detects the
 * results file and writes the default journal into the workspace.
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
    /// <summary>
    /// An activity that runs plate work.
    /// </summary>
    public class PlateworkActivity : SesamActivity
    {
        /// <summary>
        /// Shared by all instances; used only to record failures while gathering input files.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public PlateworkActivity()
        {
            // SetPropertyStatus is sealed, so this virtual call from the constructor cannot reach
            // an override in a further subclass.
            SetPropertyStatus();
        }

        /// <summary>
        /// Superelement number (/SUPER)
        /// </summary>
        [PropertyOrder(15)]
        [Description("Superelement number - an identifier of the superelement")]
        [Category("General")]
        [Browsable(true)]
        public int SuperElementNumber
        {
            get { return GetValue(SuperElementNumberProperty); }
            set { SetValue(SuperElementNumberProperty, value); }
        }
        /// <summary>
        /// Defaults to 1 and is persisted; after each change SupperElementChanged runs the
        /// results-file detection again for the new number.
        /// </summary>
        private static readonly ObservableProperty<int> SuperElementNumberProperty =
           ObservableProperty.Register<PlateworkActivity, int>(x => x.SuperElementNumber, 1, PropertyMetadataOptions.PersistentData,
               SupperElementChanged);

        /// <summary>
        /// Returns true if SuperElement Number is editable; Otherwise, false.
        /// </summary>
        [Browsable(false)]
        public bool IsSuperElementNumberEnabled
        {
            get { return GetValue(IsSuperElementNumberEnabledProperty); }
            set { SetValue(IsSuperElementNumberEnabledProperty, value); }
        }
        /// <summary>
        /// Not persisted; it is recomputed by SetPropertyStatus rather than saved with the
        /// activity.
        /// </summary>
        private static readonly ObservableProperty<bool> IsSuperElementNumberEnabledProperty =
            ObservableProperty.Register<PlateworkActivity, bool>(x => x.IsSuperElementNumberEnabled, true, PropertyMetadataOptions.NotPersistentData);

        /// <summary>
        /// Results file of Sestra (*.SIN, *.SIF, *.SIU)
        /// </summary>
        [Browsable(true)]
        [PropertyOrder(13)]
        [Description("Sestra results file")]
        [Category("General")]
        public string ResultsFile
        {
            get { return GetValue(ResultsFileProperty); }
            set { SetValue(ResultsFileProperty, value); }
        }
        /// <summary>
        /// Each assigned path goes through the lambda, which makes it relative to the job workspace
        /// before it is stored; OnResultFileChanged then syncs the superelement number.
        /// </summary>
        private static readonly ObservableProperty<string> ResultsFileProperty =
            ObservableProperty.Register<PlateworkActivity, string>(
                x => x.ResultsFile, string.Empty,
                PropertyMetadataOptions.PersistentData,
                null,
                OnResultFileChanged, null,
                (owner,s)=> Activity.CoerceRelativePathToJobWorkspace(owner,s,true));

        public override string CmdInputFileFilter { get { return "JNL Files |*.jnl"; } }

        [Browsable(false)]
        public string ResultFileFilter { get { return "R-files |*.SIF;*.SIN;*.SIU"; } }

        [Browsable(false)]
        public override string ApplicationName { get { return SesamApplication.Platework.ToString(); } }

        [Browsable(false)]
        public override string DefaultCmdInputFile
        {
            get { return "Platework_in.jnl"; }
        }

        [Browsable(false)]
        public override bool UseDefaultCmdInputFile
        {
            // True only with no journal and a new database; for example, an empty CmdInputFile
            // with an existing database gives false.
            get { return string.IsNullOrWhiteSpace(CmdInputFile) && DatabaseStatus == DatabaseStatus.New; }
        }

        /// <summary>
        /// Returns true if results file is editable; Otherwise, false.
        /// </summary>
        [Browsable(false)]
        public bool IsResultsFileEnabled
        {
            get { return GetValue(IsResultsFileEnabledProperty); }
            set { SetValue(IsResultsFileEnabledProperty, value); }
        }
        private static readonly ObservableProperty<bool> IsResultsFileEnabledProperty =
            ObservableProperty.Register<PlateworkActivity, bool>(x => x.IsResultsFileEnabled, true, PropertyMetadataOptions.NotPersistentData);

        #region Extension Parameters

        /// <summary>
        /// Database Name
        /// </summary>
        [Category("General")]
        [Browsable(true)]
        [PropertyOrder(4)]
        [Description("Database name")]
        public string DatabaseName
        {
            get { return GetValue(DatabaseNameProperty); }
            set
            {
                SetValue(DatabaseNameProperty, value);
            }
        }
        /// <summary>
        /// Has no explicit default; ValidateDatabaseName rejects null or empty values, and every
        /// change rebuilds the command line.
        /// </summary>
        private static readonly ObservableProperty<string> DatabaseNameProperty =
            ObservableProperty.Register<PlateworkActivity, string>(x => x.DatabaseName, PropertyMetadataOptions.PersistentData,
                                                            ValidateDatabaseName, OnDatabaseNameChanged);

        #endregion Extension Parameters

        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            // Single pattern that picks up the Sestra results files as inputs; the step declares
            // no output patterns.
            get { return new List<string> { "*R#.SI?" }; }
        }

        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get { return new List<string>(); }
        }

        public override void ApplyJobDefaultValue()
        {
            var job = FindJob();
            // Takes the job's top superelement number before the base applies the remaining job
            // defaults; this setter also triggers result-file detection.
            SuperElementNumber = job.DefaultTopSuperElementNumber;
            base.ApplyJobDefaultValue();
        }

        public override IEnumerable<string> GetInputSesamFiles()
        {
            var files = new List<string>();
            // Only paths that currently exist are returned; any exception is logged and whatever
            // was gathered so far is returned.
            try
            {
                if (File.Exists(CmdInputFile)) files.Add(CmdInputFile);
                if (File.Exists(ResultsFile)) files.Add(ResultsFile);
            }
            catch (Exception e)
            {
                Logger.Error("Error occurs when building input files.", e);
            }
            return files;
        }

        protected override void PrepareCmdInputFile()
        {
            // Three outcomes: with a journal, it is copied only when UseLocalCmdInputFile is set;
            // with no journal and a new database, a default is generated; with no journal and an
            // existing database, nothing is prepared.
            if (!string.IsNullOrWhiteSpace(CmdInputFile))
            {
                if (UseLocalCmdInputFile)
                    CopyCmdInputFileToWorkspace();
            }
            else
            {
                if (DatabaseStatus == DatabaseStatus.New)
                {
                    DetectResultFile();
                    GenerateDefaultCmdInputFile();
                }
            }
        }

        protected override void GenerateDefaultCmdInputFile()
        {
            // Throws before anything is written, so a missing results file stops preparation
            // instead of producing an empty journal; any existing default journal in the workspace
            // is overwritten.
            CheckResultsFile();
            string cmdFileContent = GetDefaultCmdInputFileContent();
            File.WriteAllText(Path.Combine(Workspace, DefaultCmdInputFile), cmdFileContent);
        }

        public override string GetDefaultCmdInputFileContent()
        {
            // Returns a journal comment rather than throwing; GenerateDefaultCmdInputFile checks
            // first, so this branch is reached only by direct callers.
            if (!File.Exists(ResultsFile)) return "% Results file is not found.";

            string repo = GetRepository();
            string dir = Path.GetDirectoryName(ResultsFile);
            // A results file lying directly in the repository is referenced through the repository
            // path relative to the workspace; any other folder is passed on as it is. The
            // comparison ignores case.
            if (string.Compare(dir, repo, StringComparison.OrdinalIgnoreCase) == 0)
            {
                dir = GetRepositoryRelativeToWorkspace(this);
            }
            return JnlHelper.GetInputFileContent(ApplicationName, ResultsFile, IOHelper.AppendBackslash(dir), SuperElementNumber, 1);
        }

        protected override IEnumerable<string> GetCopyInputFilesStatements()
        {
            // Gives null, not an empty list, when the database is not new or no journal is set.
            if (!IsDatabaseNew || string.IsNullOrWhiteSpace(CmdInputFile)) return null;
            var list = new List<string>();
            string readFile = JnlHelper.GetResultFileForReadCommand(CmdInputFile);
            // Only a bare file name from the journal's read command is copied from the repository:
            // "R1.SIN" qualifies, while "data\R1.SIN" contains a separator and is skipped.
            if (!string.IsNullOrWhiteSpace(readFile) && !readFile.Contains('/') && !readFile.Contains('\\'))
                list.Add(GenerateCopyStatement(GenerateRepositoryFileName(readFile), CurrentWorkspaceIdentifier, false));
            return list;
        }

        protected override bool IsRunAsBackground()
        {
            return InputMode == InputMode.Background;
        }

        /// <summary>
        /// Example: database "Plate", no journal, usePredefined true, a new database and
        /// interactive mode give /NAME="Plate" /COMM="Platework_in.jnl" /INTER=PICK /STAT=New; any
        /// mode other than Interactive gives LINE.
        /// </summary>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendFormat("/NAME=\"{0}\" ", DatabaseName);
            if (!string.IsNullOrWhiteSpace(CmdInputFile))
            {
                builder.AppendFormat("/COMM=\"{0}\" ", GetRuntimeCmdInputFile());
            }
            else if (usePredefined)
            {
                if (DatabaseStatus == DatabaseStatus.New)
                {
                    builder.AppendFormat("/COMM=\"{0}\" ", DefaultCmdInputFile);
                }
            }
            builder.AppendFormat("/INTER={0} ", InputMode == InputMode.Interactive ? "PICK" : "LINE");
            builder.AppendFormat("/STAT={0}", DatabaseStatus);

            return builder.ToString();
        }

        private static void SupperElementChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
        {
            var activity = (PlateworkActivity)sender;
            activity.DetectResultFile();
        }

        private static void OnResultFileChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
        {
            PlateworkActivity act = (PlateworkActivity)sender;
            // A cleared or whitespace path leaves the superelement number unchanged.
            var newValue = e.NewValue as string;
            if (string.IsNullOrWhiteSpace(newValue)) return;

            // Parses only the file name, expecting the "R" marker. The number is assigned only
            // when it differs, so a matching file does not start another detection.
            int sn = SesamFileHelper.GetSuperelementNumberFromFile(Path.GetFileName(newValue), "R");
            if (act.SuperElementNumber != sn)
                act.SuperElementNumber = sn;
        }

        protected sealed override void SetPropertyStatus()
        {
            // Despite its name, this is true when a command input file is set.
            var isCmdInputFileEmpty = !string.IsNullOrWhiteSpace(CmdInputFile);
            IsInputModeEnabled = isCmdInputFileEmpty;
            // Without a journal, input mode is locked and forced to Interactive.
            if (!isCmdInputFileEmpty)
                InputMode = InputMode.Interactive;

            // The superelement number and the results file can be edited only for a new database
            // with no journal, because only then does the default journal use them.
            IsSuperElementNumberEnabled =  DatabaseStatus == DatabaseStatus.New && !isCmdInputFileEmpty;
            IsResultsFileEnabled = DatabaseStatus == DatabaseStatus.New && !isCmdInputFileEmpty;
        }

        public override void CollectCommentProperties()
        {
            base.CollectCommentProperties();

            // Each disabled property is collected as commented, pairing the flag with its
            // property.
            CollectCommentedProperties(!IsSuperElementNumberEnabled, SuperElementNumberProperty);
            CollectCommentedProperties(!IsResultsFileEnabled, ResultsFileProperty);
            CollectCommentedProperties(!IsInputModeEnabled, InputModeProperty);
        }

        private void DetectResultFile()
        {
            var searchDir = GetRepository();
            // Searches only when no results file is set or the current one already lies in the
            // repository; a file chosen elsewhere is kept.
            if (!string.IsNullOrWhiteSpace(ResultsFile) && !ResultsFile.StartsWith(searchDir, StringComparison.OrdinalIgnoreCase))
                return;

            // Assigning here runs OnResultFileChanged, which may update the superelement number.
            ResultsFile = SesamFileHelper.FindResultFile(searchDir, ResultsFile, SuperElementNumber);
        }

        private static void ValidateDatabaseName(PlateworkActivity activity, string databaseName, ValidationArgs args)
        {
            // IsNullOrEmpty accepts whitespace-only names.
            if (String.IsNullOrEmpty(databaseName))
            {
                args.AddError("Database Name can not be null or empty.");
            }
        }

        private static void OnDatabaseNameChanged(ObservableObject observableObject,
                                                  ObservablePropertyChangedEventArgs e)
        {
            // The as-cast makes senders of any other type a no-op.
            PlateworkActivity skrivActivity = observableObject as PlateworkActivity;
            if (skrivActivity != null)
            {
                skrivActivity.BuildCommandLine();
            }
        }

        protected override void UpgradeActivity()
        {
            base.UpgradeActivity();

            // Saved activities that have no database name take the activity name on upgrade.
            if (string.IsNullOrWhiteSpace(DatabaseName))
                DatabaseName = Name;
        }

        private void CheckResultsFile()
        {
            // Separate messages distinguish an unset path from one that does not exist.
            if (string.IsNullOrWhiteSpace(ResultsFile))
                throw new InvalidOperationException(string.Format("Please specify the results file of {0}.", Name));

            if (!File.Exists(ResultsFile))
                throw new InvalidOperationException(string.Format("The results file '{0}' is not found.", ResultsFile));
        }


        public override void OnActivityInserted(bool needApplyJobValue)
        {
            base.OnActivityInserted(needApplyJobValue);

            // Suspending undo keeps automatic detection out of the user's undo history.
            using (SuspendUndo())
            {
                DetectResultFile();
            }
        }

        protected override void OnNameChanged(string oldName, string newName)
        {
            base.OnNameChanged(oldName, newName);

            // Only a new database follows the activity name, with no undo entry; an existing
            // database keeps its name.
            if (DatabaseStatus == DatabaseStatus.New)
            {
                using (SuspendUndo())
                {
                    DatabaseName = Name;
                }
            }
            // Rebuilds in every case; for a new database the DatabaseName change above has already
            // rebuilt once.
            BuildCommandLine();
        }
    }
}
