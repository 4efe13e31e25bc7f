/*
 * Configures a Stofat run: it keeps the superelement number and key, a Sestra results file and the
 * database name, and from them it builds the command line and a default journal. The superelement
 * number and the results file drive each other. A new number re-detects the results file in the
 * job repository. A newly chosen results file sets the number parsed from its file name, which
 * triggers detection again. For a new database with no command file, PrepareCmdInputFile checks
 * the results file and writes Stofat_in.jnl into the workspace, and GetCommandLineArgs can point
 * /COMM at it. SetPropertyStatus locks the superelement, results file and input mode fields
 * depending on the command file and the database status.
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
    public class StofatActivity : SesamActivity
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The element number defines an element uniquely. 
        /// If this number is zero, the element number is taken from the command for the first element defined 
        /// (Note that for the first element, Preframe will internally reset this number to 1). 
        /// When another element is defined, Preframe will check if the element number is already in use. 
        /// If it is not in use, the same number is used by Preframe. If it is in use, the next free number is used.
        /// When a superelement is defined, the element number defines its identification number.
        /// </summary>
        private static readonly ObservableProperty<int> SuperElementNumberProperty =
            ObservableProperty.Register<StofatActivity, int>(
                x => x.SuperElementNumber,
                1,
                PropertyMetadataOptions.IsViewModel | PropertyMetadataOptions.IsSerializable | PropertyMetadataOptions.SendOnChanged,
                SupperElementChanged);


        /// <summary>
        /// The superelement key is used to link the matrix records to related vector records. 
        /// If the superelement key is different from the superelement number, the relationship is obscured to outside programs.
        /// </summary>
        private static readonly ObservableProperty<int> SuperElementKeyProperty =
            ObservableProperty.Register<StofatActivity, int>(
                x => x.SuperElementKey,
                1,
                PropertyMetadataOptions.IsViewModel | PropertyMetadataOptions.IsSerializable | PropertyMetadataOptions.SendOnChanged);

        /// <summary>
        /// Set by SetPropertyStatus. It also decides whether both the superelement number and the
        /// key are written as commented properties.
        /// </summary>
        private static readonly ObservableProperty<bool> IsSuperElementNumberEnabledProperty =
            ObservableProperty.Register<StofatActivity, bool>(x => x.IsSuperElementNumberEnabled, true, PropertyMetadataOptions.IsNotifyDependencyChanged);

        /// <summary>
        /// Defaults to an empty string. Each value passes through CoerceRelativePathToJobWorkspace
        /// before it is stored, and each change runs OnResultFileChanged to pull the superelement
        /// number from the file name.
        /// </summary>
        private static readonly ObservableProperty<string> ResultsFileProperty =
            ObservableProperty.Register<StofatActivity, string>(
                x => x.ResultsFile,
                string.Empty,
                PropertyMetadataOptions.IsViewModel | PropertyMetadataOptions.IsSerializable | PropertyMetadataOptions.SendOnChanged,
                null,
                OnResultFileChanged,
                null,
                (owner, s) => CoerceRelativePathToJobWorkspace(owner, s, true));


        /// <summary>
        /// Set by SetPropertyStatus under the same condition as IsSuperElementNumberEnabled. It
        /// controls whether ResultsFile is collected as a commented property.
        /// </summary>
        private static readonly ObservableProperty<bool> IsResultsFileEnabledProperty =
            ObservableProperty.Register<StofatActivity, bool>(x => x.IsResultsFileEnabled, true, PropertyMetadataOptions.IsNotifyDependencyChanged);

        private static readonly ObservableProperty<string> DatabaseNameProperty =
            ObservableProperty.Register<StofatActivity, string>(
                x => x.DatabaseName,
                PropertyMetadataOptions.IsViewModel | PropertyMetadataOptions.IsSerializable | PropertyMetadataOptions.SendOnChanged,
                ValidateDatabaseName,
                OnDatabaseNameChanged);

        /// <summary>
        /// Computes the enable flags from the current command file and database status, so a new
        /// instance starts with consistent editor states.
        /// </summary>
        public StofatActivity()
        {
            SetPropertyStatus();
        }

        [Browsable(true)]
        [PropertyOrder(15)]
        [Category("General")]
        [Description("Superelement number - an identifier of the superelement")]
        public int SuperElementNumber
        {
            get { return GetValue(SuperElementNumberProperty); }
            set { SetValue(SuperElementNumberProperty, value); }
        }


        /// <summary>
        /// The key has no change callback, so editing it neither re-detects the results file nor
        /// rebuilds the command line. It reaches Stofat only through the default journal content.
        /// </summary>
        [PropertyOrder(16)]
        [Browsable(true)]
        [Description("Superelement key")]
        [Category("General")]
        public int SuperElementKey
        {
            get { return GetValue(SuperElementKeyProperty); }
            set { SetValue(SuperElementKeyProperty, value); }
        }

        [Browsable(false)]
        public bool IsSuperElementNumberEnabled
        {
            get { return GetValue(IsSuperElementNumberEnabledProperty); }
            set { SetValue(IsSuperElementNumberEnabledProperty, value); }
        }

        [Browsable(true)]
        [PropertyOrder(13)]
        [Description("Sestra results file")]
        [Category("General")]
        public string ResultsFile
        {
            get { return GetValue(ResultsFileProperty); }
            set { SetValue(ResultsFileProperty, value); }
        }

        [Browsable(false)]
        public bool IsResultsFileEnabled
        {
            get { return GetValue(IsResultsFileEnabledProperty); }
            set { SetValue(IsResultsFileEnabledProperty, value); }
        }

        [Browsable(true)]
        [Description("Database name")]
        [PropertyOrder(4)]
        [Category("General")]
        public string DatabaseName
        {
            get { return GetValue(DatabaseNameProperty); }
            set { SetValue(DatabaseNameProperty, value); }
        }

        public override string CmdInputFileFilter
        {
            get
            {
                return @"JNL Files |*.jnl";
            }
        }

        /// <summary>
        /// The file picker filter for results files: extensions .SIF, .SIN and .SIU, matching the
        /// *R#.SI? input pattern.
        /// </summary>
        [Browsable(false)]
        public string ResultFileFilter
        {
            get
            {
                return @"R-files |*.SIF;*.SIN;*.SIU";
            }
        }


        [Browsable(false)]
        public override string ApplicationName
        {
            get { return SesamApplication.Stofat.ToString(); }
        }

        [Browsable(false)]
        public override string DefaultCmdInputFile
        {
            get { return "Stofat_in.jnl"; }
        }

        /// <summary>
        /// True under exactly the condition in which PrepareCmdInputFile generates Stofat_in.jnl:
        /// no command file and a new database.
        /// </summary>
        [Browsable(false)]
        public override bool UseDefaultCmdInputFile
        {
            get
            {
                return string.IsNullOrWhiteSpace(CmdInputFile) && DatabaseStatus == DatabaseStatus.New;
            }
        }

        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            get
            {
                return new List<string>
                           {
                               @"*R#.SI?"
                           };
            }
        }

        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get
            {
                return new List<string>
                           {
                               @"*.vtf"
                           };
            }
        }

        /// <summary>
        /// Uses the job's top superelement number. Assigning it fires SupperElementChanged, which
        /// re-detects the results file before the key and the base defaults are applied.
        /// </summary>
        public override void ApplyJobDefaultValue()
        {
            Job job = FindJob();
            SuperElementNumber = job.DefaultTopSuperElementNumber;
            SuperElementKey = job.DefaultSuperElementKey;

            base.ApplyJobDefaultValue();
        }

        /// <summary>
        /// Only files that currently exist on disk are listed, command file first and then results
        /// file. Any exception is logged, and the list built so far is returned.
        /// </summary>
        public override IEnumerable<string> GetInputSesamFiles()
        {
            var inputSesamFiles = new List<string>();
            try
            {
                if (File.Exists(CmdInputFile))
                {
                    inputSesamFiles.Add(CmdInputFile);
                }

                if (File.Exists(ResultsFile))
                {
                    inputSesamFiles.Add(ResultsFile);
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Error occurs when building input files.", exception);
            }
            return inputSesamFiles;
        }

        /// <summary>
        /// An explicit command file takes priority. It is copied only when marked local, and the
        /// method then returns without generating anything. A default journal is produced only for
        /// a new database with no command file. Other statuses do nothing.
        /// </summary>
        protected override void PrepareCmdInputFile()
        {
            if (!string.IsNullOrWhiteSpace(CmdInputFile))
            {
                if (UseLocalCmdInputFile)
                {
                    CopyCmdInputFileToWorkspace();
                }

                return;
            }

            if (DatabaseStatus == DatabaseStatus.New)
            {
                // DetectResultFile may replace a blank or repository-located ResultsFile with the
                // file found for the current superelement number before the check runs.
                DetectResultFile();   // just to ensure the file exists. Interactive mode requires all file exist.
                GenerateDefaultCmdInputFile();
            }
        }

        /// <summary>
        /// CheckResultsFile throws InvalidOperationException before any write, so no journal is
        /// written for a blank or missing results file. WriteAllText overwrites an existing
        /// Stofat_in.jnl in the workspace.
        /// </summary>
        protected override void GenerateDefaultCmdInputFile()
        {
            CheckResultsFile();
            string content = GetDefaultCmdInputFileContent();
            File.WriteAllText(Path.Combine(Workspace, DefaultCmdInputFile), content);
        }

        /// <summary>
        /// When the results file is absent, the method returns a single '%' line instead of
        /// throwing, so callers that only preview content do not fail. When the file sits directly
        /// in the repository folder, that folder is replaced by the repository path relative to the
        /// workspace, so the journal does not embed the absolute repository location. Files in any
        /// other folder keep their absolute directory. AppendBackslash ensures a trailing separator
        /// in either case.
        /// </summary>
        public override string GetDefaultCmdInputFileContent()
        {
            if (!File.Exists(ResultsFile))
            {
                return "% Results file is not found.";
            }

            string repository = GetRepository();
            string resultPath = Path.GetDirectoryName(ResultsFile);
            if (string.Compare(resultPath, repository, StringComparison.OrdinalIgnoreCase) == 0)
            {
                resultPath = GetRepositoryRelativeToWorkspace(this);
            }

            return JnlHelper.GetInputFileContent(ApplicationName, ResultsFile, IOHelper.AppendBackslash(resultPath), SuperElementNumber, SuperElementKey);
        }

        /// <summary>
        /// Returns null, not an empty list, when the database is not new or no command file is set.
        /// Otherwise it reads the results file named in the command file's file-open command. Only
        /// a bare name is copied from the repository into the current workspace: "R1.SIF" yields
        /// one copy statement, while "..\R1.SIF" or "C:/x/R1.SIF" yields none.
        /// </summary>
        protected override IEnumerable<string> GetCopyInputFilesStatements()
        {
            if (!IsDatabaseNew || string.IsNullOrWhiteSpace(CmdInputFile))
            {
                return null;
            }

            var copyStatements = new List<string>();

            string resultFile = JnlHelper.GetResultFileForFileOpenCommand(CmdInputFile);
            if (!string.IsNullOrWhiteSpace(resultFile) &&
                !resultFile.Contains('/') &&
                !resultFile.Contains('\\'))
            {
                copyStatements.Add(GenerateCopyStatement(GenerateRepositoryFileName(resultFile), CurrentWorkspaceIdentifier, false));
            }

            return copyStatements;
        }

        protected override bool IsRunAsBackground()
        {
            return InputMode == InputMode.Background;
        }

        /// <summary>
        /// An explicit command file wins. Without one, the generated Stofat_in.jnl is passed only
        /// when the caller asks for predefined input and the database is new. Example: DatabaseName
        /// "Fat1", no command file, usePredefined true, status New and Interactive mode give
        /// /NAME="Fat1" /COMM="Stofat_in.jnl" /INTER=PICK /STAT=New. Non-interactive modes use
        /// plain LINE without /FORCED-EXIT.
        /// </summary>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            var builder = new StringBuilder();

            builder.AppendFormat("/NAME=\"{0}\" ", DatabaseName);

            if (!string.IsNullOrWhiteSpace(CmdInputFile))
            {
                builder.AppendFormat("/COMM=\"{0}\" ", GetRuntimeCmdInputFile());
            }
            else if (usePredefined && DatabaseStatus == DatabaseStatus.New)
            {
                builder.AppendFormat("/COMM=\"{0}\" ", DefaultCmdInputFile);
            }

            builder.AppendFormat("/INTER={0} ", InputMode == InputMode.Interactive ? "PICK" : "LINE");
            builder.AppendFormat("/STAT={0}", DatabaseStatus);

            return builder.ToString();
        }

        /// <summary>
        /// The number does not appear in the Stofat arguments, so instead of rebuilding the command
        /// line, this re-detects the results file that belongs to the new number.
        /// </summary>
        private static void SupperElementChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
        {
            StofatActivity stofatActivity = (StofatActivity)sender;
            stofatActivity.DetectResultFile();
        }

        /// <summary>
        /// A blank new value is ignored. Otherwise the number is parsed from the file name with
        /// prefix "R" and assigned only when it differs. Because that assignment reruns
        /// DetectResultFile, a file name that already agrees with the number stops the
        /// back-and-forth between the two handlers.
        /// </summary>
        private static void OnResultFileChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
        {
            var stofatActivity = (StofatActivity)sender;
            string resultsFile = e.NewValue as string;
            if (string.IsNullOrWhiteSpace(resultsFile))
            {
                return;
            }

            int superelementNumber = SesamFileHelper.GetSuperelementNumberFromFile(Path.GetFileName(resultsFile), "R");
            if (stofatActivity.SuperElementNumber != superelementNumber)
            {
                stofatActivity.SuperElementNumber = superelementNumber;
            }
        }

        /// <summary>
        /// Input mode is editable only with a command file; without one, it is reset to
        /// Interactive. The superelement number, key and results file stay editable only for a new
        /// database with no command file, because in every other case those values come from the
        /// command file or the existing database.
        /// </summary>
        protected sealed override void SetPropertyStatus()
        {
            bool isInCmdFile = !string.IsNullOrWhiteSpace(CmdInputFile);

            IsInputModeEnabled = isInCmdFile;
            if (!isInCmdFile)
            {
                InputMode = InputMode.Interactive;
            }

            IsSuperElementNumberEnabled = DatabaseStatus == DatabaseStatus.New && !isInCmdFile;
            IsResultsFileEnabled = DatabaseStatus == DatabaseStatus.New && !isInCmdFile;
        }

        private static void ValidateDatabaseName(StofatActivity activity, string databaseName, ValidationArgs args)
        {
            if (string.IsNullOrEmpty(databaseName))
            {
                args.AddError("Database Name can not be null or empty.");
            }
        }

        private static void OnDatabaseNameChanged(ObservableObject observableObject, ObservablePropertyChangedEventArgs e)
        {
            var activity = observableObject as StofatActivity;
            if (activity != null)
            {
                activity.BuildCommandLine();
            }
        }

        /// <summary>
        /// After the base upgrade, a blank database name is filled from the activity name, which in
        /// turn rebuilds the command line through OnDatabaseNameChanged.
        /// </summary>
        protected override void UpgradeActivity()
        {
            base.UpgradeActivity();
            if (string.IsNullOrWhiteSpace(DatabaseName))
            {
                DatabaseName = Name;
            }
        }

        /// <summary>
        /// For a new database, the database name follows each rename without adding an undo step.
        /// In other statuses, the old database name is kept. The command line is rebuilt in both
        /// cases.
        /// </summary>
        protected override void OnNameChanged(string oldName, string newName)
        {
            base.OnNameChanged(oldName, newName);
            if (DatabaseStatus == DatabaseStatus.New)
            {
                using (SuspendUndo())
                {
                    DatabaseName = Name;
                }
            }
            BuildCommandLine();
        }

        /// <summary>
        /// Each property is collected as commented when its editor is disabled. Number and key
        /// share the IsSuperElementNumberEnabled flag.
        /// </summary>
        public override void CollectCommentProperties()
        {
            base.CollectCommentProperties();
            CollectCommentedProperties(!IsSuperElementNumberEnabled, SuperElementNumberProperty);
            CollectCommentedProperties(!IsSuperElementNumberEnabled, SuperElementKeyProperty);
            CollectCommentedProperties(!IsResultsFileEnabled, ResultsFileProperty);
            CollectCommentedProperties(!IsInputModeEnabled, InputModeProperty);
        }

        /// <summary>
        /// A results file the user picked outside the repository is kept as is. A blank path, or
        /// one whose text starts with the repository path (ignoring case), is replaced by whatever
        /// FindResultFile returns for the repository, the current path and the current superelement
        /// number. That assignment fires OnResultFileChanged.
        /// </summary>
        private void DetectResultFile()
        {
            string repository = GetRepository();

            if (!string.IsNullOrWhiteSpace(ResultsFile) && !ResultsFile.StartsWith(repository, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            ResultsFile = SesamFileHelper.FindResultFile(repository, ResultsFile, SuperElementNumber);
        }

        /// <summary>
        /// Separates the two failure cases so the message names either the activity with no file
        /// set or the missing path.
        /// </summary>
        private void CheckResultsFile()
        {
            if (string.IsNullOrWhiteSpace(ResultsFile))
            {
                throw new InvalidOperationException(string.Format("Please specify the results file of {0}.", Name));
            }

            if (!File.Exists(ResultsFile))
            {
                throw new InvalidOperationException(string.Format("The results file '{0}' is not found.", ResultsFile));
            }
        }

        /// <summary>
        /// Runs detection after the base insertion handling, inside SuspendUndo, so the
        /// automatically chosen results file is not recorded as a user edit.
        /// </summary>
        public override void OnActivityInserted(bool needApplyJobValue)
        {
            base.OnActivityInserted(needApplyJobValue);
            using (SuspendUndo())
            {
                DetectResultFile();
            }
        }
    }
}
