using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Input;

using GALDALOR.Commons.ComponentModel;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Utilities;

using log4net;

using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

using StringCollection = GALDALOR.Commons.ObservableModel.StringCollection;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    /// <summary>
    /// Model of the HydroD activity.
    /// </summary>
    public class HydroDActivity : SesamActivity
    {
        #region const 

        /// <summary>
        /// The defalut length unit.
        /// </summary>
        private const string DefaultLengthUnit = "m";

        #endregion

        #region Fields

        /// <summary>
        /// Logger for HydroD 
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// UnitsPropertiesEnabled property.
        /// </summary>
        private static readonly ObservableProperty<bool> UnitsPropertiesEnabledProperty =
            ObservableProperty.Register<HydroDActivity, bool>(x => x.UnitsPropertiesEnabled, true,
                PropertyMetadataOptions.NotSerializable);

        /// <summary>
        /// LengthUnit property.
        /// </summary>
        private static readonly ObservableProperty<string> LengthUnitProperty =
            ObservableProperty.Register<HydroDActivity, string>(x => x.LengthUnit, PropertyMetadataOptions.Default,
                ValidateLengthUnit);

        /// <summary>
        /// ForceUnit property.
        /// </summary>
        private static readonly ObservableProperty<Force> ForceUnitProperty =
            ObservableProperty.Register<HydroDActivity, Force>(x => x.ForceUnit, Force.N,
                PropertyMetadataOptions.Default);

        /// <summary>
        /// TemperatureUnit property.
        /// </summary>
        private static readonly ObservableProperty<Temperature> TemperatureUnitProperty =
            ObservableProperty.Register<HydroDActivity, Temperature>(x => x.TemperatureUnit, Temperature.delC,
                PropertyMetadataOptions.Default);

        /// <summary>
        /// LengthUnits property.
        /// </summary>
        protected static readonly ObservableProperty<string[]> LengthUnitsProperty =
            ObservableProperty.Register<HydroDActivity, string[]>(x => x.LengthUnits,
                PropertyMetadataOptions.NotSerializable);

        /// <summary>
        /// SelectedLicenses property.
        /// </summary>
        private static readonly ObservableProperty<StringCollection> SelectedLicensesProperty =
            ObservableProperty.Register<HydroDActivity, StringCollection>(x => x.SelectedLicenses,
                (activity, e) => activity.BuildCommandLine());

        /// <summary>
        /// DatabaseName property.
        /// </summary>
        private static readonly ObservableProperty<string> DatabaseNameProperty =
            ObservableProperty.Register<HydroDActivity, string>(x => x.DatabaseName, PropertyMetadataOptions.Default,
                ValidateDatabaseName, OnDatabaseNameChanged);

        /// <summary>
        /// ImportFile property.
        /// </summary>
        private static readonly ObservableProperty<string> ImportFileProperty =
            ObservableProperty.Register<HydroDActivity, string>(x => x.ImportFile, string.Empty,
                PropertyMetadataOptions.FilePath,
                (owner, s, args) => ValidateFileExtension(s, new[] { ".jnl" }, args),
                (owner, e) => owner.OnImportFileChanged(),
                (CoerceUndoCallback<HydroDActivity, string>)null,
                (owner, s) => CoerceRelativePathToJobWorkspace(owner, s, true));

        /// <summary>
        /// IsImportFileEnabled property.
        /// </summary>
        private static readonly ObservableProperty<bool> IsImportFileEnabledProperty =
            ObservableProperty.Register<HydroDActivity, bool>(x => x.IsImportFileEnabled, true,
                PropertyMetadataOptions.NotSerializable);

        /// <summary>
        /// Collection of the selected licenses. 
        /// </summary>
        private readonly ObservableCollection<string> _licenses;

        #endregion

        /// <summary>
        /// Gets the command that opens the ImportFile.
        /// </summary>
        public ICommand EditImportFileCommand { get; private set; }

        /// <summary>
        /// Builds the HydroD arguments in a fixed order: quoted database name, status switch,
        /// optional /com, /licenses, and /exit for background runs. Example: database "Jacket", new
        /// status, no cmd input file, usePredefined true and background mode give "Jacket" /new
        /// /com="HydroD_Init.js" /licenses=&lt;licenses&gt; /exit. Every part except /exit ends
        /// with a space, so an interactive run leaves a trailing space.
        /// </summary>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            StringBuilder commandBuilder = new StringBuilder();

            // append the database name.
            commandBuilder.AppendFormat("\"{0}\" ", DatabaseName);

            // append the database status
            commandBuilder.AppendFormat("/{0} ", DatabaseStatus.ToString().ToLower());

            // append the filename of the cmd input file.
            if (!string.IsNullOrWhiteSpace(CmdInputFile))
            {
                // An explicit cmd input file always wins. The predefined default is used only on
                // request and only for a new database, the same condition as
                // UseDefaultCmdInputFile.
                commandBuilder.AppendFormat("/com=\"{0}\" ", GetRuntimeCmdInputFile());
            }
            else if(usePredefined && DatabaseStatus == DatabaseStatus.New)
            {
                // The default script is passed as a bare file name without a path.
                commandBuilder.AppendFormat("/com=\"{0}\" ", DefaultCmdInputFile);
            }

            // append the selected licenses.
            commandBuilder.AppendFormat("/licenses={0} ", ActivityHelper.BuildLicenses(this.SelectedLicenses));

            // if execution in background
            if (InputMode == InputMode.Background)
            {
                commandBuilder.Append("/exit");
            }

            return commandBuilder.ToString();
        }

        /// <summary>
        /// Handles the SelectedLicensesCollectionChanged event.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="e">NotifyCollectionChangedEventArgs instance.</param>
        private void SelectedLicensesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The command line is rebuilt before CommandLine is invalidated, so anything that
            // re-reads it gets the new text.
            BuildCommandLine();
            InvalidateProperty(CommandLineProperty);
        }

        /// <summary>
        /// Gets the licenses.
        /// </summary>
        public ObservableCollection<string> Licenses
        {
            get { return _licenses; }
        }

        /// <summary>
        /// Whether the units are set by SetUnitProperties() method.
        /// </summary>
        [Browsable(false)]
        public bool IsSettingUnitProperties { get; private set; }

        /// <summary>
        /// Selected licenses. 
        /// </summary>
        [PropertyOrder(31)]
        [Description("Limit seizure of licenses")]
        [Category("General")]
        [Browsable(true)]
        public StringCollection SelectedLicenses
        {
            get { return GetValue(SelectedLicensesProperty); }
            set { SetValue(SelectedLicensesProperty, value); }
        }

        /// <summary>
        /// Gets or sets the journal file ("*.jnl") to import.
        /// </summary>
        [PropertyOrder(12)]
        [Description("Use Prewad Jnl file")]
        [Browsable(true)]
        [Category("General")]
        public string ImportFile
        {
            get { return GetValue(ImportFileProperty); }
            set { SetValue(ImportFileProperty, value); }
        }

        /// <summary>
        /// Import file filter.
        /// </summary>
        public string ImportFileFilter
        {
            get { return "JNL Files |*.jnl"; }
        }

        /// <summary>
        /// Get the name of the application executable. 
        /// Override this to return an unique value for each kind of activity.
        /// </summary>
        [Browsable(false)]
        public override string ApplicationName
        {
            get { return (SesamApplication.HydroD).ToString(); }
        }

        /// <summary>
        /// Gets default cmd input file name (without path).
        /// </summary>
        [Browsable(false)]
        public override string DefaultCmdInputFile
        {
            get { return "HydroD_Init.js"; }
        }

        /// <summary>
        /// Gets whether use default cmd input file. 
        /// </summary>
        [Browsable(false)]
        public override bool UseDefaultCmdInputFile
        {
            get { return string.IsNullOrWhiteSpace(CmdInputFile) && (DatabaseStatus == DatabaseStatus.New); }
        }

        /// <summary>
        /// Gets the input file patterns that used to find and copy relevant input files to runtime workspace.
        /// </summary>
        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            get
            {
                // A new list is built on each read. These patterns drive
                // GetCopyInputFilesStatements for new databases.
                return new List<string>
                       {
                           "*T#.FEM",
                           "*.pln",
                           "*.mass"
                       };
            }
        }

        /// <summary>
        /// Gets the output files patterns that used to find and copy relevant output files back to job repository.
        /// </summary>
        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get
            {
                // Used both to pick result files in GetOutputSesamFiles and to build the copy-back
                // statements.
                return new List<string>
                       {
                           "*L#.FEM",
                           "*S#.FEM",
                           "*G#.SI?"
                       };
            }
        }

        /// <summary>
        /// Gets or sets the TemperatureUnit property value.
        /// </summary>
        [Browsable(true)]
        [PropertyOrder(3)]
        [Description("Temperature unit of database")]
        [Category("Units")]
        public Temperature TemperatureUnit
        {
            get { return GetValue(TemperatureUnitProperty); }
            set { SetValue(TemperatureUnitProperty, value); }
       }

        /// <summary>
        /// Gets or sets the ForceUnit property value.
        /// </summary>
        [Browsable(true)]
        [PropertyOrder(1)]
        [Description("Force unit of database")]
        [Category("Units")]
        public Force ForceUnit
        {
            get { return GetValue(ForceUnitProperty); }
            set { SetValue(ForceUnitProperty, value); }
        }

        /// <summary>
        /// Gets or sets the LengthUnit property value.
        /// </summary>
        [Browsable(true)]
        [PropertyOrder(2)]
        [Description("Length unit of database")]
        [Category("Units")]
        public string LengthUnit
        {
            get { return GetValue(LengthUnitProperty); }
            set { SetValue(LengthUnitProperty, value); }
        }

        /// <summary>
        /// Gets the value of LengthUnits property.
        /// </summary>
        [Browsable(false)]
        [Description("Length Unit")]
        public string[] LengthUnits
        {
            get { return GetValue(LengthUnitsProperty); }
            private set { SetValue(LengthUnitsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the DatabaseName property value.
        /// </summary>
        [Browsable(true)]
        [PropertyOrder(4)]
        [Description("Database name")]
        [Category("General")]
        public string DatabaseName
        {
            get { return GetValue(DatabaseNameProperty); }
            set { SetValue(DatabaseNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the UnitsPropertiesEnabled property value.
        /// Determines wether others can change the unit properties.
        /// </summary>
        [Browsable(false)]
        public bool UnitsPropertiesEnabled
        {
            get { return GetValue(UnitsPropertiesEnabledProperty); }
            set { SetValue(UnitsPropertiesEnabledProperty, value); }
        }

        /// <summary>
        /// Gets the recent file tag that used to be added in recent file list.
        /// </summary>
        [Browsable(false)]
        public string RecentImporFileTag
        {
            get
            {
                return "HydroD_ImportFile";
            }
        }

        /// <summary>
        /// Indicates whether use ImportFile.
        /// </summary>
        [Browsable(false)]
        public bool IsImportFileEnabled
        {
            get { return GetValue(IsImportFileEnabledProperty); }
            set { SetValue(IsImportFileEnabledProperty, value); }
        }
        
        /// <summary>
        /// Gets the filter that can be used to select the cmd input files. 
        /// Override this for desired filter.
        /// </summary>
        public override string CmdInputFileFilter
        {
            get { return "Script Files |*.js"; }
        }

        #region methods

        /// <summary>
        /// When Name of the activity is changed, this method will be called.
        /// </summary>
        /// <param name="oldName">The old value before Name changed.</param>
        /// <param name="newName">The new value after Name changed.</param>
        protected override void OnNameChanged(string oldName, string newName)
        {
            base.OnNameChanged(oldName, newName);
            // For a new database, the database name follows the activity name, with undo suspended
            // so the derived change is not recorded separately.
            if (DatabaseStatus == DatabaseStatus.New)
            {
                using (SuspendUndo())
                {
                    DatabaseName = newName;
                }
            }

            // Rebuilt for every rename, because for an old database the DatabaseName callback does
            // not fire.
            BuildCommandLine();
        }

        /// <summary>
        /// Prepare the cmd input file.
        /// </summary>
        protected override void PrepareCmdInputFile()
        {
            // If the cmd input file is set.
            if (!String.IsNullOrWhiteSpace(CmdInputFile))
            {
                // Copy the cmd input file into runtime workspace.
                if (UseLocalCmdInputFile)
                {
                    // When a cmd input file is set but not used locally, nothing is copied and no
                    // default script is generated.
                    CopyCmdInputFileToWorkspace();
                }
            }
            else
            {
                // If the database is new, we need to generate the script files.
                if (DatabaseStatus == DatabaseStatus.New)
                {
                    // If the ImportFile property is selected
                    if (!string.IsNullOrWhiteSpace(ImportFile))
                    {

                        // The journal is copied before the default script is generated, so in
                        // local mode ImportFile already names the workspace copy when the script
                        // is built.
                        CopyImportFileToWorkspace();
                    }

                    // Generate the cmdInputFile.
                    GenerateDefaultCmdInputFile();
                }
            }
        }

        /// <summary>
        /// Copies the ImportFile into the activity's workspace.
        /// </summary>
        protected void CopyImportFileToWorkspace()
        {
            // If file not exists. 
            if (!File.Exists(ImportFile))
            {
                throw new Exception("Cannot find the ImportFile, Please select a valid input file for " + Name + ".");
            }

            string importFilePath = Path.GetDirectoryName(ImportFile);
            // The directory gets a trailing backslash before the case-insensitive comparison with
            // Workspace. A file already in the workspace is neither copied nor repointed.
            if (string.Compare(importFilePath.AppendBackslash(), Workspace, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return;
            }
            string fileNmae = Path.GetFileName(ImportFile);
            if (fileNmae == null) return;
            string destFile = Path.Combine(Workspace, fileNmae);
            // In local mode ImportFile is repointed to the copy with undo suspended, so the change
            // is not an undo step. The assignment also runs OnImportFileChanged, which refreshes
            // the property status and regenerates the default cmd input file. Otherwise ImportFile
            // keeps its original path.
            if (UseLocalCmdInputFile)
            {
                CopyFileSilently(ImportFile, destFile);
                using (SuspendUndo())
                {
                    ImportFile = destFile;
                }
            }
            else
            {
                // Copy the file into workspace.
                CopyFileSilently(ImportFile, destFile);
            }
        }

        /// <summary>
        /// Called after the ImportFile changed.
        /// </summary>
        private void OnImportFileChanged()
        {
            SetPropertyStatus();

            // The status is refreshed first, then the default script is regenerated for the new
            // journal path.
            GenerateDefaultCmdInputFile();
        }

        /// <summary>
        /// Get the content of default cmd input file. 
        /// </summary>
        /// <returns></returns>
        /// <see cref="DefaultCmdInputFile"/>
        public override string GetDefaultCmdInputFileContent()
        {
            return HydroDHelper.GetDefaultCmdInputFileContent(this);
        }

        protected override IEnumerable<string> GetCopyInputFilesStatements()
        {
            // For an existing database no copy statements are produced, and null, not an empty
            // sequence, is returned.
            if (!IsDatabaseNew)
            {
                return null;
            }

            // Files go to the working directory when the cmd input file is remote, otherwise to
            // the current workspace. The sequence is lazy.
            return InputFilePatterns.Select(x => GenerateCopyStatement(GenerateRepositoryFileName(x),
                UseRemoteCmdInputFile() ? GenerateWorkingDirectory() : CurrentWorkspaceIdentifier));
        }

        protected override IEnumerable<string> GetCopyOutputFilesStatements()
        {
            // Gives the literal text "FileSearchOption.AllDirectories" for the generated script.
            // Each output pattern becomes, e.g., Copy(<workspace name>, <repository>,
            // CurrentActivity.StartExecutionTime, FileSearchOption.AllDirectories);. ToList makes
            // these statements eager.
            string fileSearchOption = "FileSearchOption." + Enum.GetName(typeof (FileSearchOption), FileSearchOption.AllDirectories);
            return OutputFilePatterns.Select(x =>
                string.Format("Copy({0}, {1}, CurrentActivity.StartExecutionTime, {2});", GenerateWorkspaceFileName(x),
                              JobRepositoryIdentifier, fileSearchOption)).ToList();
        }

        protected override bool IsRunAsBackground()
        {
            return InputMode == InputMode.Background;
        }

        protected override void OnCmdInputFileChanged()
        {
            base.OnCmdInputFileChanged();

            // update the actual property values accoding to the cmd input file.
            SetUnitProperties();
        }

        protected override IEnumerable<string> GetExecutionLogFiles()
        {
            string[] logFilePatterns = new[] { "*.LIS", "*.LOG", "*.MLG", "*.MSG" };
            // Only log files newer than the run's start are returned, sorted by file name alone.
            // The query is lazy and searches the disk when enumerated.
            var returnValue = FileManagerHelper.EnumerateNewFiles(Workspace, logFilePatterns,
                SearchOption.AllDirectories, GetStartExecutionTime())
                .OrderBy(f => f.Name)
                .Select(f => f.FullName);
            return returnValue;
        }

        public override IEnumerable<string> GetOutputSesamFiles()
        {
            List<string> returnValue = new List<string>();
            try
            {
                if (Directory.Exists(Workspace))
                {
                    // Files written since the run started are preferred. Only when none match does
                    // the list fall back to every matching file in the workspace, whatever its
                    // age. Log files are appended after the output files in both cases.
                    var newFiles = FileManagerHelper.EnumerateNewFiles(Workspace, OutputFilePatterns, SearchOption.AllDirectories, GetStartExecutionTime())
                        .OrderBy(f => f.Name)
                        .Select(f => f.FullName);

                    // newFiles is lazy, so the workspace is searched once for Any() and again for
                    // AddRange.
                    if (newFiles.Any())
                    {
                        returnValue.AddRange(newFiles);
                    }
                    else
                    {
                        var files = FileManagerHelper.EnumerateFiles(Workspace, OutputFilePatterns, SearchOption.AllDirectories)
                            .OrderBy(f => f.Name)
                            .Select(f => f.FullName);
                        returnValue.AddRange(files);
                    }
                    returnValue.AddRange(GetExecutionLogFiles());
                }
            }
            catch (Exception e)
            {
                // A failure is logged and whatever was already added is returned, so the list may
                // be partial. A missing workspace yields an empty list.
                Logger.Error("Error occurs when building output files.", e);
            }

            return returnValue;
        }

        /// <summary>
        /// Determines wether the lengthUnit is a valid value. Called when LengthUnit is set.
        /// </summary>
        /// <param name="activity">Activity whose property to be set.</param>
        /// <param name="lengthUnit">LengthUnit to be set.</param>
        /// <param name="args">Validation arguments.</param>
        static void ValidateLengthUnit(HydroDActivity activity, String lengthUnit, ValidationArgs args)
        {
            if (NoNeedToValidate(activity, LengthUnitProperty, lengthUnit)) return;

            // An unlisted unit throws rather than adding a validation error, unlike
            // ValidateDatabaseName.
            if (!activity.LengthUnits.Contains(lengthUnit))
            {
                throw new InvalidOperationException("Invalid value of length unit.");
            }
        }

        /// <summary>
        /// Validates the DatabaseName property.
        /// </summary>
        /// <param name="activity">The HydroDActivity instance.</param>
        /// <param name="databaseName">Database name.</param>
        /// <param name="args">Validation arguments.</param>
        private static void ValidateDatabaseName(HydroDActivity activity, string databaseName, ValidationArgs args)
        {
            // Only null or empty names are rejected; a name made of spaces passes.
            if (string.IsNullOrEmpty(databaseName))
            {
                args.AddError("Database Name can not be null or empty.");
            }
        }

        /// <summary>
        ///   Called when DatabaseName is set.
        /// </summary>
        /// <param name="observableObject"> Instance of HydroDActivity. </param>
        /// <param name="e"> Event argument. </param>
        private static void OnDatabaseNameChanged(ObservableObject observableObject,
            ObservablePropertyChangedEventArgs e)
        {
            // Shared static callback; the cast skips owners of another type.
            HydroDActivity activity = observableObject as HydroDActivity;
            if (activity != null)
            {
                activity.BuildCommandLine();
            }
        }

        /// <summary>
        /// Called when any dependency properties are changed, using this method to update the dependent property values.
        /// Note: don't call this via reflection.
        /// </summary>
        protected sealed override void SetPropertyStatus()
        {
            // Input mode can be switched only when a cmd input file or a journal file is given;
            // with neither, it is forced to Interactive, so a background run (and its trailing
            // /exit) needs a script or a journal. Unit properties and the import file stay
            // editable only for a new database without a cmd input file. Example: an old database
            // with only a journal gives IsInputModeEnabled true, UnitsPropertiesEnabled false and
            // IsImportFileEnabled false.
            var useFileInput = !string.IsNullOrWhiteSpace(CmdInputFile);
            var useJournalInput = !string.IsNullOrWhiteSpace(ImportFile);
            IsInputModeEnabled = useFileInput ? true : useJournalInput;
            if(!useFileInput && !useJournalInput)
            {
                InputMode = InputMode.Interactive;
            }
            UnitsPropertiesEnabled = (DatabaseStatus == DatabaseStatus.New) && !useFileInput;
            IsImportFileEnabled = !useFileInput && DatabaseStatus == DatabaseStatus.New;
        }

        /// <summary>
        /// Collects the the commented properties.
        /// </summary>
        public override void CollectCommentProperties()
        {
            base.CollectCommentProperties();
            // The flag is the negation of the enabled state, so unit and input-mode properties are
            // collected as commented exactly when they are disabled.
            CollectCommentedProperties(!UnitsPropertiesEnabled, ForceUnitProperty, LengthUnitProperty,
                TemperatureUnitProperty);
            CollectCommentedProperties(!IsInputModeEnabled, InputModeProperty);
        }

        /// <summary>
        /// Rules: an old database keeps its units and its messages. With no cmd input file, the
        /// defaults come from the options service. A cmd input file that does not exist leaves the
        /// units unchanged. Otherwise the units are read from the script.
        /// </summary>
        private void SetUnitProperties()
        {
            // If the database already exists, should not set unit properties.
            if (DatabaseStatus == DatabaseStatus.Old) return;

            Messages.Clear();
            if (string.IsNullOrWhiteSpace(CmdInputFile))
            {
                SetDefaultUnitProperties();
                return;
            }
            // If CmdInputFile is not exist.
            if (!File.Exists(CmdInputFile))
            {
                return;
            }
            var unitProperties = HydroDHelper.GetUnitPropertiesFromJs(CmdInputFile);

            // An empty force unit is taken as no units given, so all three fall back to N, "m" and
            // delC even if length or temperature were present.
            if (string.IsNullOrWhiteSpace(unitProperties.Item1))
            {
                ForceUnit = Force.N;
                LengthUnit = DefaultLengthUnit;
                TemperatureUnit = Temperature.delC;
                Messages.Clear();
                AddMessage(string.Format("{0} uses database units according to HydroD defaults.", Name));
            }
            else
            {
                Force forceUnit;
                // Each unit is parsed on its own and falls back to its own default. Parsing is
                // case-sensitive, so text that does not match a member name exactly gets the
                // default.
                ForceUnit = Enum.TryParse(unitProperties.Item1, out forceUnit) ? forceUnit : Force.N;
                Length lengthUnit;

                // The length passes through the Length enum and is stored as text. The LengthUnit
                // setter validates it against LengthUnits and throws when it is not listed there.
                LengthUnit = Enum.TryParse(unitProperties.Item2, out lengthUnit) ? lengthUnit.ToString() : DefaultLengthUnit;
                Temperature temperatureUnit;
                TemperatureUnit = Enum.TryParse(unitProperties.Item3, out temperatureUnit)
                                      ? temperatureUnit
                                      : Temperature.delC;
                // Messages are cleared again after the assignments, so only the summary line below
                // remains.
                Messages.Clear();
                AddMessage(string.Format("{0} uses database units specified in CmdInputFile.", Name));
            }


        }

        private void SetDefaultUnitProperties()
        {
            // If the resolved service is not an OptionsService, the cast yields null and the units
            // stay unchanged.
            var options = ServiceContainer.Current.Resolve<IOptionsService>() as OptionsService;

            if (options == null)
            {
                return;
            }

            var opts = options.Retrieve();
            ForceUnit = opts.Force;
            TemperatureUnit = opts.Temperature;
            LengthUnit = opts.Length.ToString();
        }

        /// <summary>
        /// Open selected ImportFile.
        /// </summary>
        private void EditImportFile()
        {
            // Call the EditFile method, which will find the file in workspace first, and then in repository.
            // The local file need to be copied when ImportFile changed. 
            EditFile(ImportFileProperty, UseLocalCmdInputFile);
        }
        #endregion
    }
}
