namespace GALDALOR.Sesam.Manager.Model.Activities
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;

    using GALDALOR.Commons.ObservableModel;
    using GALDALOR.Sesam.Manager.Common;
    using GALDALOR.Sesam.Manager.Model.Utilities;

    using log4net;

    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

    /// <summary>
    /// Runs Postresp on a G results file found in the repository of the current job.
    /// </summary>
    public class PostrespActivity : SesamActivity
    {
        /// <summary>
        /// The log object.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The G File Number property.
        /// </summary>
        private static readonly ObservableProperty<int> GFileNumberProperty = ObservableProperty.Register<PostrespActivity, int>(x => x.GFileNumber, 1, PropertyMetadataOptions.AffectsCommandLine | PropertyMetadataOptions.AffectsOutputSesamFile, GFileNumberChanged);

        /// <summary>
        /// The G File Number is Enabled property.
        /// </summary>
        private static readonly ObservableProperty<bool> IsGFileNumberEnabledProperty = ObservableProperty.Register<PostrespActivity, bool>(x => x.IsGFileNumberEnabled, true, PropertyMetadataOptions.ReadOnly);

        /// <summary>
        /// The Results File property.
        /// </summary>
        private static readonly ObservableProperty<string> ResultsFileProperty = ObservableProperty.Register<PostrespActivity, string>(x => x.ResultsFile, string.Empty, PropertyMetadataOptions.AffectsCommandLine | PropertyMetadataOptions.AffectsOutputSesamFile, null, OnResultFileChanged, null, (PostrespActivity owner, string s) => CoerceRelativePathToJobWorkspace(owner, s, true));

        /// <summary>
        /// The Results File is Enabled property.
        /// </summary>
        private static readonly ObservableProperty<bool> IsResultsFileEnabledProperty = ObservableProperty.Register<PostrespActivity, bool>(x => x.IsResultsFileEnabled, true, PropertyMetadataOptions.ReadOnly);

        /// <summary>
        /// The Database Name property.
        /// </summary>
        private static readonly ObservableProperty<string> DatabaseNameProperty = ObservableProperty.Register<PostrespActivity, string>(x => x.DatabaseName, PropertyMetadataOptions.AffectsCommandLine | PropertyMetadataOptions.AffectsOutputSesamFile, ValidateDatabaseName, OnDatabaseNameChanged);

        /// <summary>
        /// The Super Element Number property.
        /// </summary>
        [Obsolete("The property is replaced by GFileNumberProperty.")]
        private static readonly ObservableProperty<int> SuperElementNumberProperty = ObservableProperty.Register<PostrespActivity, int>(x => x.SuperElementNumber, -1, PropertyMetadataOptions.None, SuperElementNumberChanged);

        /// <summary>
        /// The Super Element Number is Enabled property.
        /// </summary>
        [Obsolete("The property is replaced by GFileNumber.")]
        private static readonly ObservableProperty<bool> IsSuperElementNumberEnabledProperty = ObservableProperty.Register<PostrespActivity, bool>(x => x.IsSuperElementNumberEnabled, false);

        /// <summary>
        /// Initializes a new instance of the <see cref="PostrespActivity"/> class.
        /// </summary>
        public PostrespActivity()
        {
            // Runs while the instance is being built, so the enabled flags and input mode match
            // the default CmdInputFile and DatabaseStatus before any property is edited.
            SetPropertyStatus();
        }

        /// <summary>
        /// Gets or sets the Super Element Number.
        /// </summary>
        [Browsable(false)]
        [Obsolete("The property is replaced by GFileNumber.")]
        public int SuperElementNumber
        {
            get
            {
                return GetValue(SuperElementNumberProperty);
            }

            set
            {
                SetValue(SuperElementNumberProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the Super Element Number is enabled.
        /// </summary>
        [Browsable(false)]
        [Obsolete("The property is replaced by IsGFileNumberEnabled.")]
        public bool IsSuperElementNumberEnabled
        {
            get
            {
                return GetValue(IsSuperElementNumberEnabledProperty);
            }

            set
            {
                SetValue(IsSuperElementNumberEnabledProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the G File Number, used to find the G file in the repository of the current job.
        /// </summary>
        [Description("GFile number - an identifier of the GFile")]
        [PropertyOrder(15)]
        [Category("General")]
        [Browsable(true)]
        public int GFileNumber
        {
            get
            {
                return GetValue(GFileNumberProperty);
            }

            set
            {
                SetValue(GFileNumberProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the G File Number is enabled.
        /// </summary>
        [Browsable(false)]
        public bool IsGFileNumberEnabled
        {
            get
            {
                return GetValue(IsGFileNumberEnabledProperty);
            }

            set
            {
                SetValue(IsGFileNumberEnabledProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the global results file. If it lies in the repository of the current job, the G file matching the G File Number is looked up there.
        /// </summary>
        [Description("Global results file")]
        [PropertyOrder(13)]
        [Category("General")]
        [Browsable(true)]
        public string ResultsFile
        {
            get
            {
                return GetValue(ResultsFileProperty);
            }

            set
            {
                SetValue(ResultsFileProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the Results File is enabled.
        /// </summary>
        [Browsable(false)]
        public bool IsResultsFileEnabled
        {
            get
            {
                return GetValue(IsResultsFileEnabledProperty);
            }

            set
            {
                SetValue(IsResultsFileEnabledProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the Database Name. It must not be null or empty.
        /// </summary>
        [Description("Database name")]
        [PropertyOrder(4)]
        [Category("General")]
        [Browsable(true)]
        public string DatabaseName
        {
            get
            {
                return GetValue(DatabaseNameProperty);
            }

            set
            {
                SetValue(DatabaseNameProperty, value);
            }
        }

        /// <summary>
        /// Gets the input JNL file filter.
        /// </summary>
        public override string CmdInputFileFilter
        {
            get
            {
                return "JNL Files |*.jnl";
            }
        }

        /// <summary>
        /// Gets the result G file filter.
        /// </summary>
        [Browsable(false)]
        public string ResultFileFilter
        {
            get
            {
                return "G-files |*.SIF;*.SIN;*.SIU";
            }
        }

        /// <summary>
        /// Gets the application name.
        /// </summary>
        [Browsable(false)]
        public override string ApplicationName
        {
            get
            {
                return SesamApplication.Postresp.ToString();
            }
        }

        /// <summary>
        /// Gets the default command input file name.
        /// </summary>
        [Browsable(false)]
        public override string DefaultCmdInputFile
        {
            get
            {
                return "Postresp_in.jnl";
            }
        }

        /// <summary>
        /// Gets a value indicating whether uses the Default Cmd Input File.
        /// </summary>
        [Browsable(false)]
        public override bool UseDefaultCmdInputFile
        {
            get
            {
                // The default command file is used only when no command file is given and the
                // database is new. An existing database never gets a generated file.
                return string.IsNullOrWhiteSpace(CmdInputFile) && DatabaseStatus == DatabaseStatus.New;
            }
        }

        /// <summary>
        /// Gets input file patterns.
        /// </summary>
        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            get
            {
                // The "SI?" part covers the SIF, SIN and SIU extensions listed in
                // ResultFileFilter.
                return new List<string> { "*G#.SI?" };
            }
        }

        /// <summary>
        /// Gets output file patterns.
        /// </summary>
        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get
            {
                return new List<string> { "*.csv" };
            }
        }

        /// <summary>
        /// Gets the return code if successful.
        /// </summary>
        [Browsable(false)]
        protected override int ExpectedReturnCode
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// Gets the list of input SESAM files paths.
        /// </summary>
        /// <returns>Returns the collection of input SESAM file path.</returns>
        public override IEnumerable<string> GetInputSesamFiles()
        {
            var inputFiles = new List<string>();

            // Failures are logged and not rethrown, so the caller gets whatever paths were
            // collected before the error. File.Exists returns false for null or empty paths, so
            // unset files are skipped.
            try
            {
                if (File.Exists(CmdInputFile))
                {
                    inputFiles.Add(CmdInputFile);
                }

                if (File.Exists(ResultsFile))
                {
                    inputFiles.Add(ResultsFile);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurs when building input files.", ex);
            }

            return inputFiles;
        }

        /// <summary>
        /// The get default cmd input file content.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public override string GetDefaultCmdInputFileContent()
        {
            // With no results file, the generated command file is empty rather than missing.
            if (string.IsNullOrWhiteSpace(ResultsFile))
            {
                return string.Empty;
            }

            // Returns a single text line instead of throwing. When called from
            // GenerateDefaultCmdInputFile, CheckResultsFile has already thrown for a missing file,
            // so this branch is reached only from other callers.
            if (!File.Exists(ResultsFile))
            {
                return "% Results file is not found.";
            }

            var repository = GetRepository();
            var directory = Path.GetDirectoryName(ResultsFile);
            // The compare ignores case. A results file lying directly in the repository is
            // referenced by the repository path relative to the workspace instead of its absolute
            // folder.
            if (string.Compare(directory, repository, StringComparison.OrdinalIgnoreCase) == 0)
            {
                directory = GetRepositoryRelativeToWorkspace(this);
            }

            // AppendBackslash makes the folder end with a separator so it can be joined with a
            // file name.
            var commandFile = JnlHelper.GetInputFileContent(ApplicationName, ResultsFile, IOHelper.AppendBackslash(directory), GFileNumber, 1);
            return commandFile;
        }

        /// <summary>
        /// The collect comment properties.
        /// </summary>
        public override void CollectCommentProperties()
        {
            base.CollectCommentProperties();

            // A property is written commented out while it is disabled, for example G file number
            // and results file once a command file is given.
            CollectCommentedProperties(!IsGFileNumberEnabled, new ObservableProperty[] { GFileNumberProperty });
            CollectCommentedProperties(!IsResultsFileEnabled, new ObservableProperty[] { ResultsFileProperty });
            CollectCommentedProperties(!IsInputModeEnabled, new ObservableProperty[] { InputModeProperty });
        }

        /// <summary>
        /// The on activity inserted.
        /// </summary>
        /// <param name="needApplyJobValue">
        /// The need apply job value.
        /// </param>
        public override void OnActivityInserted(bool needApplyJobValue)
        {
            base.OnActivityInserted(needApplyJobValue);
            // Undo is suspended so the automatic results file lookup is not recorded as a user
            // step.
            using (SuspendUndo())
            {
                DetectResultFile();
            }
        }

        /// <summary>
        /// The prepare cmd input file.
        /// </summary>
        protected override void PrepareCmdInputFile()
        {
            // A user-supplied command file is used as it is. It is copied into the workspace only
            // when UseLocalCmdInputFile is set, and no default file is generated.
            if (!string.IsNullOrWhiteSpace(CmdInputFile))
            {
                if (UseLocalCmdInputFile)
                {
                    CopyCmdInputFileToWorkspace();
                }

                return;
            }

            // The results file is detected again first so the generated content refers to the G
            // file matching the current GFileNumber.
            if (DatabaseStatus == DatabaseStatus.New)
            {
                DetectResultFile();
                GenerateDefaultCmdInputFile();
            }
        }

        /// <summary>
        /// The generate default cmd input file.
        /// </summary>
        protected override void GenerateDefaultCmdInputFile()
        {
            // Throws before anything is written if a named results file does not exist. An empty
            // ResultsFile passes and produces an empty file.
            CheckResultsFile();
            var content = GetDefaultCmdInputFileContent();
            File.WriteAllText(Path.Combine(Workspace, DefaultCmdInputFile), content);
        }

        /// <summary>
        /// The get copy input files statements.
        /// </summary>
        /// <returns>
        /// Returns a collection of copy input files statements.
        /// </returns>
        protected override IEnumerable<string> GetCopyInputFilesStatements()
        {
            // Returns null, not an empty list, when the database is not new or no command file is
            // set.
            if (!IsDatabaseNew || string.IsNullOrWhiteSpace(CmdInputFile))
            {
                return null;
            }

            var list = new List<string>();
            var gfile = JnlHelper.GetGFileForFileReadCommand(CmdInputFile);
            // Only a bare file name read from the command file is copied from the repository into
            // the workspace. A value containing either slash is treated as a path and left alone.
            if (!string.IsNullOrWhiteSpace(gfile) && !gfile.Contains('/') && !gfile.Contains('\\'))
            {
                list.Add(GenerateCopyStatement(GenerateRepositoryFileName(gfile), CurrentWorkspaceIdentifier, false));
            }

            return list;
        }

        /// <summary>
        /// The is run as background.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        protected override bool IsRunAsBackground()
        {
            return InputMode == InputMode.Background;
        }

        /// <summary>
        /// The get command line args.
        /// </summary>
        /// <param name="usePredefined">
        /// The use predefined.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            var builder = new StringBuilder();
            // The name is quoted so spaces survive. Validation rejects null or empty names, but a
            // whitespace-only name is accepted.
            builder.AppendFormat("/NAME=\"{0}\" ", DatabaseName);

            // An explicit command file takes precedence. The default file name is passed only when
            // usePredefined is set and the database is new.
            if (!string.IsNullOrWhiteSpace(CmdInputFile))
            {
                builder.AppendFormat("/COMM=\"{0}\" ", GetRuntimeCmdInputFile());
            }
            else if (usePredefined && DatabaseStatus == DatabaseStatus.New)
            {
                builder.AppendFormat("/COMM=\"{0}\" ", DefaultCmdInputFile);
            }

            // Only Interactive maps to PICK. Background and any other mode map to LINE.
            builder.AppendFormat("/INTER={0} ", InputMode == InputMode.Interactive ? "PICK" : "LINE");
            // The enum name of DatabaseStatus is written as it is, with no trailing space.
            builder.Append("/STAT=" + DatabaseStatus);
            return builder.ToString();
        }

        /// <summary>
        /// The set property status.
        /// </summary>
        protected sealed override void SetPropertyStatus()
        {
            // Without a command file, the input mode is forced to Interactive and cannot be
            // changed.
            var isCommandFileProvide = !string.IsNullOrWhiteSpace(CmdInputFile);

            IsInputModeEnabled = isCommandFileProvide;
            if (!isCommandFileProvide)
            {
                InputMode = InputMode.Interactive;
            }

            // G file number and results file are editable only for a new database with no command
            // file.
            IsGFileNumberEnabled = DatabaseStatus == DatabaseStatus.New && !isCommandFileProvide;
            IsResultsFileEnabled = DatabaseStatus == DatabaseStatus.New && !isCommandFileProvide;
        }

        /// <summary>
        /// The on name changed.
        /// </summary>
        /// <param name="oldName">
        /// The old Name.
        /// </param>
        /// <param name="newName">
        /// The new Name.
        /// </param>
        protected override void OnNameChanged(string oldName, string newName)
        {
            base.OnNameChanged(oldName, newName);

            // DatabaseName follows the activity name only while the database is new, so an
            // existing database keeps its name after a rename.
            if (DatabaseStatus == DatabaseStatus.New)
            {
                using (SuspendUndo())
                {
                    DatabaseName = Name;
                }
            }

            // Called in every case, because for an existing database DatabaseName does not change
            // and its change handler does not rebuild the command line.
            BuildCommandLine();
        }
        
        /// <summary>
        /// The upgrade activity.
        /// </summary>
        protected override void UpgradeActivity()
        {
            base.UpgradeActivity();

            // Older data without a database name takes the activity name, so the value passes
            // validation.
            if (string.IsNullOrWhiteSpace(DatabaseName))
            {
                DatabaseName = Name;
            }

            // -1 is the registered default, so only a number that was actually stored is moved to
            // GFileNumber.
            var defaultSuperElementNumber = (int)SuperElementNumberProperty.DefaultMetadata.GetDefaultValue(this);
            if (SuperElementNumber != defaultSuperElementNumber)
            {
                GFileNumber = SuperElementNumber;
            }
        }

        /// <summary>
        /// The on Super Element Number property changed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private static void SuperElementNumberChanged(PostrespActivity sender, ObservablePropertyChangedEventArgs e)
        {
            // The obsolete setter forwards to GFileNumber, so values loaded into
            // SuperElementNumber still reach the current property.
            sender.GFileNumber = (int)e.NewValue;
        }

        /// <summary>
        /// The G File Number changed.
        /// </summary>
        /// <param name="activity">The current activity.</param>
        /// <param name="e">The arguments.</param>
        private static void GFileNumberChanged(PostrespActivity activity, ObservablePropertyChangedEventArgs e)
        {
            // Changing the number may replace ResultsFile. That change sets GFileNumber back from
            // the file name, and the inequality check in OnResultFileChanged stops the loop.
            activity.DetectResultFile();
        }

        /// <summary>
        /// Called when the results file property changed.
        /// </summary>
        /// <param name="activity">The current activity.</param>
        /// <param name="e">The arguments.</param>
        private static void OnResultFileChanged(PostrespActivity activity, ObservablePropertyChangedEventArgs e)
        {
            var newValue = e.NewValue as string;
            // Clearing the results file leaves GFileNumber unchanged.
            if (string.IsNullOrWhiteSpace(newValue))
            {
                return;
            }

            // The number is read from the file name only, using "G" as the prefix.
            var superElementNumber = SesamFileHelper.GetSuperelementNumberFromFile(Path.GetFileName(newValue), "G");
            // Setting only on a difference prevents endless recursion with GFileNumberChanged.
            if (activity.GFileNumber != superElementNumber)
            {
                activity.GFileNumber = superElementNumber;
            }
        }

        /// <summary>
        /// Validates the specified value of the database name property.
        /// </summary>
        /// <param name="activity">The current activity.</param>
        /// <param name="databaseName">The new value.</param>
        /// <param name="args">The validation args.</param>
        private static void ValidateDatabaseName(PostrespActivity activity, string databaseName, ValidationArgs args)
        {
            if (string.IsNullOrEmpty(databaseName))
            {
                args.AddError(@"Database Name can not be null or empty.");
            }
        }

        /// <summary>
        /// Called when database name property changed.
        /// </summary>
        /// <param name="observableObject">The current activity.</param>
        /// <param name="e">The arguments.</param>
        private static void OnDatabaseNameChanged(ObservableObject observableObject, ObservablePropertyChangedEventArgs e)
        {
            // The handler has the base signature, so instances of other types are ignored.
            var model = observableObject as PostrespActivity;
            if (model != null)
            {
                model.BuildCommandLine();
            }
        }

        /// <summary>
        /// Find results file result file indicated by this activity instance.
        /// </summary>
        private void DetectResultFile()
        {
            var repository = GetRepository();

            // Return if select result file manually or it comes from earlier activity
            if (!string.IsNullOrWhiteSpace(ResultsFile) && !ResultsFile.StartsWith(repository, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            ResultsFile = SesamFileHelper.FindGFile(repository, ResultsFile, GFileNumber);
        }

        /// <summary>
        /// Checks whether the result file is valid.
        /// </summary>
        private void CheckResultsFile()
        {
            // An empty value is allowed here; only a named file that does not exist is rejected.
            if (!string.IsNullOrWhiteSpace(ResultsFile) && !File.Exists(ResultsFile))
            {
                throw new InvalidOperationException(string.Format("The results file '{0}' is not found.", ResultsFile));
            }
        }
    }
}
