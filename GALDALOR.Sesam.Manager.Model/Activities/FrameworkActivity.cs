using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using GALDALOR.ApplicationVersionManager.Core;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Commons.ObservableModel.FastSerialization;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Utilities;
using GALDALOR.Sesam.Manager.Task;
using log4net;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    /// <summary>
    /// Describes a Framework wrapper.
    /// </summary>
    public class FrameworkActivity : SesamActivity
    {
        #region Contants

        /// <summary>
        /// The logger is keyed by this class's type, so entries show under FrameworkActivity.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #endregion

        #region Constructors

        /// <summary>
        /// Create a FrameworkActivity.
        /// </summary>
        public FrameworkActivity()
        {
            // SetPropertyStatus is sealed in this class, so calling it from the constructor cannot
            // reach a further override. With no command file, the input mode starts as
            // Interactive.
            SetPropertyStatus();
        }

        #endregion

        #region Observable Properties

        /// <summary>
        /// The Superelement Number used in the SeCom command.
        /// </summary>
        private static readonly ObservableProperty<int> SuperElementNumberProperty =
            ObservableProperty.Register((FrameworkActivity x) => x.SuperElementNumber, 1,
                                        PropertyMetadataOptions.Journaled | PropertyMetadataOptions.AffectsState |
                                        PropertyMetadataOptions.AffectsRender, SuperElementChanged);

        /// <summary>
        /// The Superelement KEY used in the SeCom command.
        /// </summary>
        private static readonly ObservableProperty<int> SuperElementKeyProperty =
            ObservableProperty.Register((FrameworkActivity x) => x.SuperElementKey, 1,
                                        PropertyMetadataOptions.Journaled | PropertyMetadataOptions.AffectsState |
                                        PropertyMetadataOptions.AffectsRender);

        /// <summary>
        /// Indicates if the Superelement Number will be enabled to edit.
        /// </summary>
        private static readonly ObservableProperty<bool> IsSuperElementNumberEnabledProperty =
            ObservableProperty.Register((FrameworkActivity x) => x.IsSuperElementNumberEnabled, true,
                                        PropertyMetadataOptions.AffectsRender);

        /// <summary>
        /// The results file path(*.SIF) used as root element in the SeCom command.
        /// </summary>
        private static readonly ObservableProperty<string> ResultsFileProperty =
            ObservableProperty.Register((FrameworkActivity x) => x.ResultsFile, string.Empty,
                                        PropertyMetadataOptions.Journaled | PropertyMetadataOptions.AffectsState |
                                        PropertyMetadataOptions.AffectsRender, null,
                                        OnResultFileChanged, null,
                                        (owner, s) =>
                                        CoerceRelativePathToJobWorkspace(owner, s, true));

        /// <summary>
        /// Indicates if the results file is enabled to edit.
        /// </summary>
        private static readonly ObservableProperty<bool> IsResultsFileEnabledProperty =
            ObservableProperty.Register((FrameworkActivity x) => x.IsResultsFileEnabled, true,
                                        PropertyMetadataOptions.AffectsRender);

        /// <summary>
        /// The database name(--NAME in SeCom command).
        /// </summary>
        private static readonly ObservableProperty<string> DatabaseNameProperty =
            ObservableProperty.Register((FrameworkActivity x) => x.DatabaseName,
                                        PropertyMetadataOptions.Journaled | PropertyMetadataOptions.AffectsState |
                                        PropertyMetadataOptions.AffectsRender, ValidateDatabaseName,
                                        OnDatabaseNameChanged);

        #endregion

        #region Public Properties

        /// <summary>
        /// The Superelement Number used in the SeCom command.
        /// </summary>
        [PropertyOrder(15)]
        [Category("General")]
        [Description("Superelement number - an identifier of the superelement")]
        [Browsable(true)]
        public int SuperElementNumber
        {
            get { return GetValue(SuperElementNumberProperty); }
            // Each change re-runs results-file detection through SuperElementChanged.
            set { SetValue(SuperElementNumberProperty, value); }
        }

        /// <summary>
        /// The Superelement KEY used in the SeCom command.
        /// </summary>
        [PropertyOrder(16)]
        [Category("General")]
        [Description("Superelement key")]
        [Browsable(true)]
        public int SuperElementKey
        {
            get { return GetValue(SuperElementKeyProperty); }
            set { SetValue(SuperElementKeyProperty, value); }
        }

        /// <summary>
        /// Indicates if the SuperElementNumber will be enabled to edit.
        /// </summary>
        [Browsable(false)]
        public bool IsSuperElementNumberEnabled
        {
            get { return GetValue(IsSuperElementNumberEnabledProperty); }
            set { SetValue(IsSuperElementNumberEnabledProperty, value); }
        }

        /// <summary>
        /// The results file path(*.SIF) used as root element in the SeCom command.
        /// </summary>
        [PropertyOrder(13)]
        [Category("General")]
        [Description("Sestra results file")]
        [Browsable(true)]
        public string ResultsFile
        {
            get { return GetValue(ResultsFileProperty); }
            // The value is first coerced relative to the job workspace. OnResultFileChanged then
            // takes SuperElementNumber from the file name, and that number's change handler
            // re-runs detection. The number is only written when it differs, so the two handlers
            // stop re-triggering each other once they agree.
            set { SetValue(ResultsFileProperty, value); }
        }

        /// <summary>
        /// Indicates if the results file is enabled to edit.
        /// </summary>
        [Browsable(false)]
        public bool IsResultsFileEnabled
        {
            get { return GetValue(IsResultsFileEnabledProperty); }
            set { SetValue(IsResultsFileEnabledProperty, value); }
        }

        /// <summary>
        /// The database name(--NAME in SeCom command).
        /// </summary>
        [PropertyOrder(4)]
        [Category("General")]
        [Description("Database name")]
        [Browsable(true)]
        public string DatabaseName
        {
            get { return GetValue(DatabaseNameProperty); }
            // An empty name fails validation. Each change rebuilds the command line.
            set { SetValue(DatabaseNameProperty, value); }
        }

        /// <summary>
        /// GC&C files' filter.
        /// </summary>
        public override string CmdInputFileFilter
        {
            get { return "JNL Files |*.jnl"; }
        }

        /// <summary>
        /// Result file filter.
        /// </summary>
        [Browsable(false)]
        public string ResultFileFilter
        {
            get { return "R-files |*.SIF;*.SIN;*.SIU"; }
        }

        /// <summary>
        /// The related application name.
        /// </summary>
        [Browsable(false)]
        public override string ApplicationName
        {
            get { return SesamApplication.Framework.ToString(); }
        }

        /// <summary>
        /// The default GC&C file name for Framework wrapper.
        /// </summary>
        [Browsable(false)]
        public override string DefaultCmdInputFile
        {
            get { return "Framework_in.jnl"; }
        }

        /// <summary>
        /// Indicates if the default GC&C file will be used.
        /// </summary>
        [Browsable(false)]
        public override bool UseDefaultCmdInputFile
        {
            get
            {
                // An existing database needs no generated journal, so the default file is used
                // only for a new database with no user command file.
                return String.IsNullOrWhiteSpace(CmdInputFile) &&
                       DatabaseStatus == DatabaseStatus.New;
            }
        }

        /// <summary>
        /// The patterns of input files.
        /// </summary>
        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            get { return new List<string> {"*R#.SI?"}; }
        }

        /// <summary>
        /// The patterns of output files.
        /// </summary>
        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get { return new List<string> {}; }
        }

        /// <summary>
        /// Get the expected returned code of the wrapper.
        /// </summary>
        [Browsable(false)]
        protected override int ExpectedReturnCode
        {
            get
            {
                // Applications older than 3.7.01 are expected to exit with 1. A null
                // CurrentApplication falls through to the base value.
                if (CurrentApplication != null &&
                    VersionComparer.CompareVersion(CurrentApplication.VersionNumber, "3.7.01") < 0)
                {
                    return 1;
                }

                return base.ExpectedReturnCode;
            }
        }

        #endregion

        #region Operations

        /// <summary>
        /// Apply default values from job options.
        /// </summary>
        public override void ApplyJobDefaultValue()
        {
            // The result of FindJob is used without a null check. Setting SuperElementNumber also
            // re-runs results-file detection before the base defaults are applied.
            var job = FindJob();
            SuperElementKey = job.DefaultSuperElementKey;
            SuperElementNumber = job.DefaultTopSuperElementNumber;

            base.ApplyJobDefaultValue();
        }

        /// <summary>
        /// Gets all the input Sesam files used by the activity.
        /// </summary>
        /// <returns>All the input Sesam files used by the activity.</returns>
        public override IEnumerable<string> GetInputSesamFiles()
        {
            var files = new List<string>();

            // Any failure is logged and the files collected so far are returned, so callers never
            // see an exception from here.
            try
            {
                if (File.Exists(CmdInputFile))
                {
                    files.Add(CmdInputFile);
                }

                // A new database is built from the current journal. An existing one is read from
                // the journal of the previous run.
                var jnlFile = IsDatabaseNew ? CmdInputFile : PreviousCmdInputFile;
                var resultsFile = ResultsFile;

                // When that journal exists, the results file it opens replaces the ResultsFile
                // property. Its path is resolved against the workspace.
                if (File.Exists(jnlFile))
                {
                    var relativeResultsFile = JnlHelper.GetResultFileForFileOpenCommand(jnlFile);
                    resultsFile = CoerceRelativePath(Workspace, relativeResultsFile, true);
                }


                if (File.Exists(resultsFile))
                {
                    files.Add(resultsFile);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurs when building input files.", ex);
            }

            return files;
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Prepare command input file.
        /// </summary>
        protected override void PrepareCmdInputFile()
        {
            // A blank command file with an existing database needs no preparation.
            if (String.IsNullOrWhiteSpace(CmdInputFile))
            {
                if (DatabaseStatus == DatabaseStatus.New)
                {
                    // Detection runs first so that the generated journal names the current results
                    // file.
                    DetectResultFile();
                    GenerateDefaultCmdInputFile();
                }
            }
            else if (UseLocalCmdInputFile)
            {
                CopyCmdInputFileToWorkspace();
            }
        }

        /// <summary>
        /// Generate the default GC&C file.
        /// </summary>
        protected override void GenerateDefaultCmdInputFile()
        {
            // This throws before anything is written, so no default journal can point at a missing
            // results file.
            CheckResultsFile();

            var content = GetDefaultCmdInputFileContent();
            File.WriteAllText(Path.Combine(Workspace, DefaultCmdInputFile), content);
        }

        /// <summary>
        /// Build the default GC&C file content based on the activity.
        /// </summary>
        public override string GetDefaultCmdInputFileContent()
        {
            // Content is still returned without a results file: a single placeholder line instead
            // of an exception.
            if (!File.Exists(ResultsFile))
            {
                return "% Results file is not found.";
            }

            //check if the input file is under job's repository
            var repository = GetRepository();
            var filePath = Path.GetDirectoryName(ResultsFile);
            // Results directly in the job repository are referenced relative to the workspace.
            // Results anywhere else keep their own directory. The comparison ignores case.
            if (String.Compare(filePath, repository, StringComparison.OrdinalIgnoreCase) == 0)
            {
                filePath = GetRepositoryRelativeToWorkspace(this);
            }

            return JnlHelper.GetInputFileContent(
                ApplicationName,
                ResultsFile,
                IOHelper.AppendBackslash(filePath),
                SuperElementNumber,
                SuperElementKey);
        }

        /// <summary>
        /// Get the statements of GC&C file to copy results into current activity's repository.
        /// </summary>
        /// <returns>The statements of GC&C file to copy results into current activity's repository.</returns>
        protected override IEnumerable<string> GetCopyInputFilesStatements()
        {
            // This returns null, not an empty list, unless the database is new and a user journal
            // is set.
            if (!IsDatabaseNew || String.IsNullOrWhiteSpace(CmdInputFile))
            {
                return null;
            }

            var statements = new List<string>();

            var resultsFile = JnlHelper.GetResultFileForFileOpenCommand(CmdInputFile);
            // Only a bare file name is copied into the repository. A name with any directory part
            // is left where it is.
            if (!string.IsNullOrWhiteSpace(resultsFile) &&
                !resultsFile.Contains('/') &&
                !resultsFile.Contains('\\'))
            {
                statements.Add(GenerateCopyStatement(GenerateRepositoryFileName(resultsFile), CurrentWorkspaceIdentifier, false));
            }

            return statements;
        }

        /// <summary>
        /// Gets if Framework activity runs as background.
        /// </summary>
        /// <returns><b>True</b> if the input mode is background; otherwise, <b>False</b>.</returns>
        protected override bool IsRunAsBackground()
        {
            return this.InputMode == InputMode.Background;
        }

        /// <summary>
        /// Gets the command-line to run the application in the wrapper.
        /// </summary>
        /// <param name="usePredefined">True if the method uses pre-defined values.</param>
        /// <returns>The command-line to run the application.</returns>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            var statements = new StringBuilder();

            // Example: DatabaseName "Frame1", no command file, usePredefined true, status New,
            // interactive mode gives /NAME="Frame1" /COMM="Framework_in.jnl" /INTER=PICK
            // /STAT=New.
            statements.AppendFormat("/NAME=\"{0}\" ", DatabaseName);

            if (!String.IsNullOrWhiteSpace(CmdInputFile))
            {
                statements.AppendFormat("/COMM=\"{0}\" ", GetRuntimeCmdInputFile());
            }
            else if (usePredefined && DatabaseStatus == DatabaseStatus.New)
            {
                statements.AppendFormat("/COMM=\"{0}\" ", DefaultCmdInputFile);
            }

            // Any mode other than Interactive maps to LINE.
            statements.AppendFormat("/INTER={0} ", InputMode == InputMode.Interactive ? "PICK" : "LINE");

            statements.AppendFormat("/STAT={0}", DatabaseStatus);

            return statements.ToString();
        }

        protected override void UpgradeActivity()
        {
            base.UpgradeActivity();

            // Activities without a database name take the activity name, so the non-empty
            // validation passes after upgrade.
            if (String.IsNullOrWhiteSpace(DatabaseName))
            {
                DatabaseName = Name;
            }
        }

        #endregion

        #region Observable Properties Members

        private static void SuperElementChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
        {
            var activity = (FrameworkActivity) sender;
            activity.DetectResultFile();
        }

        private static void OnResultFileChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
        {
            var activity = (FrameworkActivity) sender;
            var result = e.NewValue as string;

            // Clearing the results file leaves the superelement number unchanged.
            if (String.IsNullOrWhiteSpace(result))
            {
                return;
            }

            // The number is parsed from the file name alone, with "R" as the prefix passed to the
            // helper.
            var superNumber = SesamFileHelper.GetSuperelementNumberFromFile(Path.GetFileName(result), "R");
            if (activity.SuperElementNumber != superNumber)
            {
                activity.SuperElementNumber = superNumber;
            }
        }

        #endregion

        /// <summary>
        /// Normally called once to set activity's property status (enable status, visible status)
        /// </summary>
        protected sealed override void SetPropertyStatus()
        {
            var hasCmdInputFile = !String.IsNullOrWhiteSpace(CmdInputFile);
            IsInputModeEnabled = hasCmdInputFile;
            if (!hasCmdInputFile)
            {
                InputMode = InputMode.Interactive;
            }

            // Number and results file are only editable for a new database built from the
            // generated journal. Once a user journal or an existing database is used, the
            // generated content does not depend on them.
            IsSuperElementNumberEnabled = DatabaseStatus == DatabaseStatus.New && !hasCmdInputFile;
            IsResultsFileEnabled = DatabaseStatus == DatabaseStatus.New && !hasCmdInputFile;
        }

        #region Change to property grid

        /// <summary>
        /// Collect commented properties with custom logic.
        /// </summary>
        public override void CollectCommentProperties()
        {
            base.CollectCommentProperties();

            // A property is collected as commented exactly when its editor is disabled. The key
            // follows the number's enabled state.
            CollectCommentedProperties(!IsSuperElementNumberEnabled, SuperElementNumberProperty);
            CollectCommentedProperties(!IsSuperElementNumberEnabled, SuperElementKeyProperty);
            CollectCommentedProperties(!IsResultsFileEnabled, ResultsFileProperty);
            CollectCommentedProperties(!IsInputModeEnabled, InputModeProperty);
        }

        private static void ValidateDatabaseName(FrameworkActivity activity, string databaseName, ValidationArgs args)
        {
            // Only null or empty fails. A whitespace-only name passes.
            if (String.IsNullOrEmpty(databaseName))
            {
                args.AddError("Database Name can not be null or empty.");
            }
        }

        private static void OnDatabaseNameChanged(ObservableObject observableObject, ObservablePropertyChangedEventArgs e)
        {
            var framework = observableObject as FrameworkActivity;
            if (framework != null)
            {
                framework.BuildCommandLine();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Detect the results file(*.SIF) based on the specified file path and index.
        /// </summary>
        private void DetectResultFile()
        {
            var repository = GetRepository();
            // Only a blank ResultsFile or one whose path starts with the repository path is
            // re-detected. A file chosen elsewhere is kept as it is.
            if (!String.IsNullOrWhiteSpace(ResultsFile) &&
                !ResultsFile.StartsWith(repository, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Assigning here goes through coercion and OnResultFileChanged, the same as a user
            // edit.
            ResultsFile = SesamFileHelper.FindResultFile(repository, ResultsFile, SuperElementNumber);
        }

        /// <summary>
        /// Check if the results file property is correctly set.
        /// </summary>
        private void CheckResultsFile()
        {
            if (String.IsNullOrWhiteSpace(ResultsFile))
            {
                throw new InvalidOperationException(string.Format("Please specify the results file of {0}.", Name));
            }

            if (!File.Exists(ResultsFile))
            {
                throw new InvalidOperationException(string.Format("The results file '{0}' is not found.", ResultsFile));
            }
        }

        public override void OnActivityInserted(bool needApplyJobValue)
        {
            base.OnActivityInserted(needApplyJobValue);
            // Detection runs after the base handles insertion, so it sees the state the base
            // leaves.
            DetectResultFile();
        }

        protected override void OnNameChanged(string oldName, string newName)
        {
            base.OnNameChanged(oldName, newName);

            if (DatabaseStatus == DatabaseStatus.New)
            {
                // Undo is suspended so the derived database name is not recorded as a separate
                // undo step. Existing databases keep their name.
                using (SuspendUndo())
                {
                    DatabaseName = Name;
                }
            }

            // The command line is rebuilt whatever the database status.
            BuildCommandLine();
        }

        #endregion
    }
}
