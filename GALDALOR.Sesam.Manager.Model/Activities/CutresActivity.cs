/*
 * Configures and launches a Cutres run for one superelement, and keeps the superelement number,
 * the Sestra results file and the database name in step with each other. Changing the superelement
 * number looks up the results file again in the repository. Choosing a results file reads the
 * superelement number back from its file name, and writes it only when it differs. Before a run
 * with a new database and no user command file, a default journal that opens the results file is
 * written to the workspace. The command line is then built from the database name, input mode and
 * database status, and the enabled flags follow from whether a command file is set and whether the
 * database is new.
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
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Utilities;

using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using log4net;
using System.Reflection;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class CutresActivity : SesamActivity
    {


        #region Properties
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Defaults to 1; every change runs DetectResultFile through SupperElementChanged, so the
        /// results file follows the number.
        /// </summary>
        private static readonly ObservableProperty<int> SuperElementNumberProperty = ObservableProperty.Register<CutresActivity, int>(x => x.SuperElementNumber, 1,
            options: PropertyMetadataOptions.Serializable | PropertyMetadataOptions.Persistent | PropertyMetadataOptions.SupportUndo,
            propertyChangedCallback: SupperElementChanged);

        /// <summary>
        /// Not shown in the grid; SetPropertyStatus sets it, and CollectCommentProperties reads it
        /// to decide whether the superelement number is collected.
        /// </summary>
        private static readonly ObservableProperty<bool> IsSuperElementNumberEnabledProperty = ObservableProperty.Register<CutresActivity, bool>(x => x.IsSuperElementNumberEnabled, true,
            options: PropertyMetadataOptions.Serializable);


        /// <summary>
        /// Each new value passes through CoerceRelativePathToJobWorkspace before it is stored, and
        /// each change reads the superelement number back from the file name.
        /// </summary>
        private static readonly ObservableProperty<string> ResultsFileProperty = ObservableProperty.Register<CutresActivity, string>(x => x.ResultsFile, String.Empty,
            options: PropertyMetadataOptions.SupportUndo | PropertyMetadataOptions.Serializable | PropertyMetadataOptions.Persistent,
            propertyChangedCallback: OnResultFileChanged,
            coerceValueCallback: (owner, s) => CoerceRelativePathToJobWorkspace(owner, s));

        private static readonly ObservableProperty<bool> IsResultsFileEnabledProperty = ObservableProperty.Register<CutresActivity, bool>(x => x.IsResultsFileEnabled, true,
            options: PropertyMetadataOptions.Serializable);

        /// <summary>
        /// Null or empty names fail validation, and each accepted change rebuilds the command line.
        /// </summary>
        private static readonly ObservableProperty<string> DatabaseNameProperty = ObservableProperty.Register<CutresActivity, string>(x => x.DatabaseName, PropertyMetadataOptions.SupportUndo | PropertyMetadataOptions.Serializable | PropertyMetadataOptions.Persistent,
          validateValueCallback: ValidateDatabaseName, propertyChangedCallback: OnDatabaseNameChanged);

        [Browsable(true), Category("General"), PropertyOrder(15), Description("Superelement number - an identifier of the superelement")]
        public int SuperElementNumber
        {
            get { return GetValue(SuperElementNumberProperty); }
            set { SetValue(SuperElementNumberProperty, value); }
        }

        [Browsable(false)]
        public bool IsSuperElementNumberEnabled
        {
            get { return GetValue(IsSuperElementNumberEnabledProperty); }
            set { SetValue(IsSuperElementNumberEnabledProperty, value); }
        }

        [Browsable(true), Category("General"), PropertyOrder(13), Description("Sestra results file")]
        public string ResultsFile
        {
            get { return GetValue(ResultsFileProperty); }
            set { SetValue(ResultsFileProperty, value); }
        }

        [Browsable(true), Category("General"), PropertyOrder(4), Description("Database name")]
        public string DatabaseName
        {
            get { return GetValue(DatabaseNameProperty); }
            set { SetValue(DatabaseNameProperty, value); }
        }

        [Browsable(false)]
        public bool IsResultsFileEnabled
        {
            get { return GetValue(IsResultsFileEnabledProperty); }
            set { SetValue(IsResultsFileEnabledProperty, value); }
        }
        #endregion

        #region Constructors
        public CutresActivity()
        {
            // Sets the enabled flags for the initial state; the override is sealed, so no subclass
            // version runs from this constructor.
            SetPropertyStatus();
        }
        #endregion

        #region Public Methods
        public override string CmdInputFileFilter
        {
            get { return "JNL Files |*.jnl"; }
        }

        [Browsable(false)]
        public string ResultFileFilter
        {
            get { return "R-files |*.SIF;*.SIN;*.SIU"; }
        }

        [Browsable(false)]
        public override string ApplicationName
        {
            get { return SesamApplication.Cutres.ToString(); }
        }

        [Browsable(false)]
        public override string DefaultCmdInputFile
        {
            get { return "Cutres_in.jnl"; }
        }

        [Browsable(false)]
        public override bool UseDefaultCmdInputFile
        {
            // The generated journal is used only when the user gave no command file and the
            // database is new.
            get { return String.IsNullOrWhiteSpace(CmdInputFile) && DatabaseStatus == DatabaseStatus.New; }
        }

        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            get { return new List<string>() { "*R#.SI?" }; }
        }

        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get { return new List<string>(); }
        }

        /// <summary>
        /// Includes the command file and the results file only if each exists on disk; on an
        /// exception it logs and returns whatever was collected before the failure.
        /// </summary>
        public override IEnumerable<string> GetInputSesamFiles()
        {
            var inputFiles = new List<string>();
            try
            {
                if (File.Exists(CmdInputFile))
                    inputFiles.Add(CmdInputFile);

                if (File.Exists(ResultsFile))
                    inputFiles.Add(ResultsFile);
            }
            catch (Exception e)
            {
                Logger.Error("Error occurs when getting input files.", e);
            }

            return inputFiles;
        }

        public override void ApplyJobDefaultValue()
        {
            var job = FindJob();
            // Setting the number triggers result file detection through the property callback
            // before the base defaults are applied.
            SuperElementNumber = job.DefaultTopSuperElementNumber;
            base.ApplyJobDefaultValue();
        }

        /// <summary>
        /// Three cases: a user command file is copied into the workspace only when
        /// UseLocalCmdInputFile is set; with no command file and a new database a journal is
        /// generated; with no command file and an existing database nothing is prepared.
        /// </summary>
        protected override void PrepareCmdInputFile()
        {
            if (!String.IsNullOrWhiteSpace(CmdInputFile))
            {
                if (UseLocalCmdInputFile)
                    CopyCmdInputFileToWorkspace();
            }
            else if (DatabaseStatus == DatabaseStatus.New)
            {
                // Detection runs first so that the generated journal opens the results file for
                // the current superelement number.
                DetectResultFile();

                GenerateDefaultCmdInputFile();
            }
        }

        protected override void GenerateDefaultCmdInputFile()
        {
            // Throws InvalidOperationException when the results file is empty or missing, so no
            // journal is written in that case.
            CheckResultsFile();

            var content = GetDefaultCmdInputFileContent();
            File.WriteAllText(Path.Combine(Workspace, DefaultCmdInputFile), content);
        }

        public override string GetDefaultCmdInputFileContent()
        {
            // Returns a one-line message instead of throwing, unlike GenerateDefaultCmdInputFile,
            // which checks first.
            if (!File.Exists(ResultsFile))
                return "% Results file is not found.";

            var repository = GetRepository();
            var directory = Path.GetDirectoryName(ResultsFile);

            // A results file directly in the repository folder gets the repository path relative
            // to the workspace, for example C:\Job\Repo\R1.SIN gives a relative directory; a file
            // in any other folder keeps its absolute directory.
            if (String.Compare(directory, repository, StringComparison.OrdinalIgnoreCase) == 0)
                directory = GetRepositoryRelativeToWorkspace(this);

            return JnlHelper.GetInputFileContent(ApplicationName, ResultsFile, IOHelper.AppendBackslash(directory),
                SuperElementNumber);
        }

        /// <summary>
        /// Returns null unless the database is new and a command file is set. The results file
        /// named in the journal's file open command is copied from the repository only when it is a
        /// bare file name with no slash or backslash; otherwise the list stays empty.
        /// </summary>
        protected override IEnumerable<string> GetCopyInputFilesStatements()
        {
            if (!IsDatabaseNew || string.IsNullOrWhiteSpace(CmdInputFile))
                return null;

            List<string> statements = new List<string>();
            var resultfile = JnlHelper.GetResultFileForFileOpenCommand(CmdInputFile);
            if (!string.IsNullOrWhiteSpace(resultfile) && !resultfile.Contains('/') && !resultfile.Contains('\\'))
                statements.Add(GenerateCopyStatement(GenerateRepositoryFileName(resultfile), CurrentWorkspaceIdentifier));

            return statements;
        }

        protected override bool IsRunAsBackground()
        {
            return InputMode == InputMode.Background;
        }

        /// <summary>
        /// Example: DatabaseName "Cut1", no command file, usePredefined true, new database,
        /// interactive mode gives /NAME="Cut1" /COMM="Cutres_in.jnl" /INTER=PICK /STAT=New.
        /// </summary>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            var commandLineArguments = new StringBuilder();
            commandLineArguments.AppendFormat("/NAME=\"{0}\" ", DatabaseName);
            if (!string.IsNullOrWhiteSpace(CmdInputFile))
                commandLineArguments.AppendFormat("/COMM=\"{0}\" ", GetRuntimeCmdInputFile());
            else if (usePredefined && DatabaseStatus == DatabaseStatus.New)
                commandLineArguments.AppendFormat("/COMM=\"{0}\" ", DefaultCmdInputFile);

            // Interactive maps to PICK, and every other input mode maps to LINE.
            commandLineArguments.AppendFormat("/INTER={0} ", InputMode == InputMode.Interactive ? "PICK" : "LINE");
            commandLineArguments.AppendFormat("/STAT={0}", DatabaseStatus);

            return commandLineArguments.ToString();
        }
        #endregion

        #region Private Methods
        private static void SupperElementChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
        {
            CutresActivity activity = ((CutresActivity)sender);
            activity.DetectResultFile();
        }

        private static void OnResultFileChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
        {
            var activity = ((CutresActivity)sender);
            var file = e.NewValue as string;
            if (string.IsNullOrWhiteSpace(file))
                return;

            // The number is parsed from the file name with the "R" prefix, and it is written back
            // only when it differs. This keeps the change from going round through
            // DetectResultFile again for no reason.
            var resultfileSE = SesamFileHelper.GetSuperelementNumberFromFile(Path.GetFileName(file), "R");
            if (activity.SuperElementNumber != resultfileSE)
                activity.SuperElementNumber = resultfileSE;
        }

        /// <summary>
        /// Uses IsNullOrEmpty, so a name made only of whitespace passes validation.
        /// </summary>
        private static void ValidateDatabaseName(CutresActivity activity, string databaseName, ValidationArgs args)
        {
            if (String.IsNullOrEmpty(databaseName))
            {
                args.AddError("Database Name can not be null or empty.");
                return;
            }
        }

        private static void OnDatabaseNameChanged(ObservableObject observableObject, ObservablePropertyChangedEventArgs e)
        {
            CutresActivity activity = observableObject as CutresActivity;
            if (activity == null)
            {
                return;
            }

            activity.BuildCommandLine();
        }

        protected override void UpgradeActivity()
        {
            base.UpgradeActivity();

            // An activity that has no database name after the upgrade takes the activity name.
            if (String.IsNullOrWhiteSpace(DatabaseName))
                DatabaseName = Name;
        }

        /// <summary>
        /// With a command file the user may choose the input mode; without one the mode is forced
        /// to Interactive. The superelement number and results file are editable only for a new
        /// database with no command file.
        /// </summary>
        protected sealed override void SetPropertyStatus()
        {
            var isInputModeEnabled = !String.IsNullOrWhiteSpace(CmdInputFile);
            IsInputModeEnabled = isInputModeEnabled;
            if (!isInputModeEnabled) InputMode = InputMode.Interactive;
            IsSuperElementNumberEnabled = DatabaseStatus == DatabaseStatus.New && !isInputModeEnabled;
            IsResultsFileEnabled = DatabaseStatus == DatabaseStatus.New && !isInputModeEnabled;
        }

        protected override void OnNameChanged(String oldName, String newName)
        {
            base.OnNameChanged(oldName, newName);
            // For a new database the name is copied into DatabaseName with undo suspended, so the
            // copy is not a separate undo step; the command line is rebuilt either way.
            if (DatabaseStatus == DatabaseStatus.New)
            {
                using (SuspendUndo())
                {
                    DatabaseName = Name;
                }
            }
            BuildCommandLine();
        }

        public override void CollectCommentProperties()
        {
            base.CollectCommentProperties();

            // Each property whose enabled flag is false is passed to CollectCommentedProperties.
            CollectCommentedProperties(!IsSuperElementNumberEnabled, SuperElementNumberProperty);
            CollectCommentedProperties(!IsResultsFileEnabled, ResultsFileProperty);
            CollectCommentedProperties(!IsInputModeEnabled, InputModeProperty);
        }

        /// <summary>
        /// A results file outside the repository is treated as chosen by the user and left alone.
        /// An empty file, or one inside the repository, is replaced by what FindResultFile finds
        /// for the current superelement number.
        /// </summary>
        private void DetectResultFile()
        {
            var repository = GetRepository();
            if (!String.IsNullOrWhiteSpace(ResultsFile) && !ResultsFile.StartsWith(repository, StringComparison.OrdinalIgnoreCase))
                return;

            ResultsFile = SesamFileHelper.FindResultFile(repository, ResultsFile, SuperElementNumber);
        }

        private void CheckResultsFile()
        {
            if (String.IsNullOrWhiteSpace(ResultsFile))
                throw new InvalidOperationException(String.Format("Please specify the results file of {0}.", this.Name));

            if (!File.Exists(ResultsFile))
                throw new InvalidOperationException(String.Format("The results file '{0}' is not found.", ResultsFile));
        }

        /// <summary>
        /// After the base insertion logic, looks up the results file for the superelement number
        /// the activity now has.
        /// </summary>
        public override void OnActivityInserted(bool needApplyJobValue)
        {
            base.OnActivityInserted(needApplyJobValue);

            DetectResultFile();
        }
        #endregion
    }
}
