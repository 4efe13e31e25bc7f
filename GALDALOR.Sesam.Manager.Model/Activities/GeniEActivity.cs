/*
 * Configures and launches a GeniE run as a Sesam activity. Its observable properties (units,
 * superelement number, database name, import XML file and licenses) feed GetCommandLineArgs.
 * Change callbacks on those properties rebuild the command line, recompute which properties are
 * editable and re-read the database units from the script or XML file. Before a run,
 * PrepareCmdInputFile either copies the user's script into the workspace, or copies the import
 * file and calls GenerateDefaultCmdInputFile for a new database. After a run,
 * GetCopyOutputFilesStatements emits Move/Copy statements for the FEM results, and
 * GetOutputSesamFiles lists them, preferring files written since execution started.
 */
#region Namespaces

#region Using Directives

using GALDALOR.Commons.ComponentModel;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Utilities;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Collections.Specialized;
using System.Text;
using System.Windows.Input;
using System.IO;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using StringCollection = GALDALOR.Commons.ObservableModel.StringCollection;

#endregion

#endregion

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class GeniEActivity : SesamActivity
    {
        /// <summary>
        /// Fallback length unit for when a script or XML file yields no parsable length, or when
        /// units fall back to GeniE defaults. It is a string because LengthUnit is a string checked
        /// against LengthUnits.
        /// </summary>
        private const string DefaultLengthUnit = "m";

        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Starts at 1 until ApplyJobDefaultValue replaces it with the job's
        /// DefaultSuperElementNumber.
        /// </summary>
        private static readonly ObservableProperty<int> SuperElementNumberProperty =
            ObservableProperty.Register<GeniEActivity, int>(
                x => x.SuperElementNumber,
                1,
                PropertyMetadataOptions.AffectsUndo | PropertyMetadataOptions.AffectsExecutionCache | PropertyMetadataOptions.AffectsSerialization);

        /// <summary>
        /// This and the other enable flags carry only LazyLoadingValue, not the undo or
        /// serialization flags. SetPropertyStatus recomputes them from CmdInputFile, ImportFile and
        /// DatabaseStatus.
        /// </summary>
        private static readonly ObservableProperty<bool> IsSuperElementNumberEnabledProperty =
            ObservableProperty.Register<GeniEActivity, bool>(
                x => x.IsSuperElementNumberEnabled,
                true,
                PropertyMetadataOptions.LazyLoadingValue);

        private static readonly ObservableProperty<bool> UnitsPropertiesEnabledProperty =
            ObservableProperty.Register<GeniEActivity, bool>(
                x => x.UnitsPropertiesEnabled,
                true,
                PropertyMetadataOptions.LazyLoadingValue);

        /// <summary>
        /// Registered with a default of true and no metadata options, unlike the unit properties
        /// beside it.
        /// </summary>
        private static readonly ObservableProperty<bool> EnableTolerantModellingProperty =
            ObservableProperty.Register<GeniEActivity, bool>(
                x => x.EnableTolerantModelling,
                true);

        /// <summary>
        /// Has no default value here. ValidateLengthUnit throws if a value is not among the
        /// LengthUnits names.
        /// </summary>
        private static readonly ObservableProperty<string> LengthUnitProperty =
            ObservableProperty.Register<GeniEActivity, string>(
                x => x.LengthUnit,
                PropertyMetadataOptions.AffectsUndo | PropertyMetadataOptions.AffectsExecutionCache | PropertyMetadataOptions.AffectsSerialization,
                ValidateLengthUnit);

        private static readonly ObservableProperty<Force> ForceUnitProperty =
            ObservableProperty.Register<GeniEActivity, Force>(
                x => x.ForceUnit,
                Force.N,
                PropertyMetadataOptions.AffectsUndo | PropertyMetadataOptions.AffectsExecutionCache | PropertyMetadataOptions.AffectsSerialization);

        private static readonly ObservableProperty<Temperature> TemperatureUnitProperty =
            ObservableProperty.Register<GeniEActivity, Temperature>(
                x => x.TemperatureUnit,
                Temperature.delC,
                PropertyMetadataOptions.AffectsUndo | PropertyMetadataOptions.AffectsExecutionCache | PropertyMetadataOptions.AffectsSerialization);

        /// <summary>
        /// Filled once by the constructor and used by ValidateLengthUnit as the list of allowed
        /// length unit names.
        /// </summary>
        protected static readonly ObservableProperty<string[]> LengthUnitsProperty =
            ObservableProperty.Register<GeniEActivity, string[]>(
                x => x.LengthUnits,
                PropertyMetadataOptions.LazyLoadingValue);

        /// <summary>
        /// Assigning a new collection rebuilds the command line, since the licenses go into the
        /// /licenses argument.
        /// </summary>
        private static readonly ObservableProperty<StringCollection> SelectedLicensesProperty =
            ObservableProperty.Register<GeniEActivity, StringCollection>(
                x => x.SelectedLicenses,
                PropertyMetadataOptions.AffectsUndo | PropertyMetadataOptions.AffectsExecutionCache | PropertyMetadataOptions.AffectsSerialization,
                (activity, e) => activity.BuildCommandLine());

        /// <summary>
        /// DatabaseName must be non-empty, and each change rebuilds the command line through
        /// OnDatabaseNameChanged.
        /// </summary>
        private static readonly ObservableProperty<string> DatabaseNameProperty =
            ObservableProperty.Register<GeniEActivity, string>(
                x => x.DatabaseName,
                                PropertyMetadataOptions.AffectsUndo | PropertyMetadataOptions.AffectsExecutionCache | PropertyMetadataOptions.AffectsSerialization,
                                ValidateDatabaseName,
                                OnDatabaseNameChanged);

        /// <summary>
        /// Defaults to empty and only accepts the .xml extension. Each value passes through
        /// CoerceRelativePathToJobWorkspace, and each change runs OnImportFileChanged.
        /// </summary>
        private static readonly ObservableProperty<string> ImportFileProperty =
            ObservableProperty.Register<GeniEActivity, string>(
                x => x.ImportFile,
                string.Empty,
                PropertyMetadataOptions.AffectsUndo | PropertyMetadataOptions.AffectsExecutionCache | PropertyMetadataOptions.AffectsSerialization,
                (owner, s, args) => Activity.ValidateFileExtension(s, new[] { ".xml" }, args),
                (owner, e) => owner.OnImportFileChanged(),
                null,
                (owner, s) => CoerceRelativePathToJobWorkspace(owner, s, true));

        private static readonly ObservableProperty<bool> IsImportFileEnabledProperty =
            ObservableProperty.Register<GeniEActivity, bool>(
                x => x.IsImportFileEnabled,
                true,
                PropertyMetadataOptions.LazyLoadingValue);

        public ICommand EditImportFileCommand { get; set; }

        private readonly ObservableCollection<string> _licenses;

        public GeniEActivity()
        {
            // Allowed length units are the names of the Length enum, so LengthUnit always holds an
            // enum name as a string.
            LengthUnits = Enum.GetNames(typeof(Length));
        }

        /// <summary>
        /// Builds the GeniE arguments in a fixed order: quoted database name, status switch,
        /// optional script, licenses, then optional /exit. For example, DatabaseName "Jacket",
        /// status New, no CmdInputFile, usePredefined true and interactive mode gives "Jacket" /new
        /// /com="GeniE_Init.js" /licenses=… followed by the BuildLicenses output.
        /// </summary>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            var cmdLineArgs = new StringBuilder();
            cmdLineArgs.AppendFormat("\"{0}\" ", DatabaseName);
            cmdLineArgs.AppendFormat("/{0} ", DatabaseStatus.ToString().ToLower());
            // A user script always wins. The predefined script is used only when asked for and the
            // database is new; an existing database without a script gets no /com switch.
            if (!string.IsNullOrWhiteSpace(CmdInputFile))
            {
                cmdLineArgs.AppendFormat("/com=\"{0}\" ", GetRuntimeCmdInputFile());
            }
            else if (usePredefined && DatabaseStatus == DatabaseStatus.New)
            {
                cmdLineArgs.AppendFormat("/com=\"{0}\" ", DefaultCmdInputFile);
            }

            cmdLineArgs.AppendFormat("/licenses={0} ", ActivityHelper.BuildLicenses(SelectedLicenses));

            // Appended last and without a trailing space. SetPropertyStatus forces Interactive
            // mode when no script is set, so background mode needs a script.
            if (InputMode == InputMode.Background)
            {
                cmdLineArgs.Append("/exit");
            }

            return cmdLineArgs.ToString();
        }

        /// <summary>
        /// Besides rebuilding, this invalidates CommandLineProperty so anything bound to the
        /// command line reads the new value.
        /// </summary>
        private void SelectedLicensesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BuildCommandLine();
            InvalidateProperty(CommandLineProperty);
        }

        [Browsable(false)]
        public ObservableCollection<string> Licenses
        {
            get { return _licenses; }
        }

        [PropertyOrder(31)]
        [Description("Limit seizure of licenses")]
        [Browsable(true)]
        [Category("General")]
        public StringCollection SelectedLicenses
        {
            get { return GetValue(SelectedLicensesProperty); }
            set { SetValue(SelectedLicensesProperty, value); }
        }

        [Browsable(false)]
        public override string ApplicationName
        {
            get { return SesamApplication.GeniE.ToString(); }
        }

        [Browsable(false)]
        public override string DefaultCmdInputFile
        {
            get { return "GeniE_Init.js"; }
        }

         [Browsable(false)]
        public override bool UseDefaultCmdInputFile
        {
            get
            {
                // Same condition PrepareCmdInputFile uses to decide whether to generate the
                // default script.
                return string.IsNullOrWhiteSpace(CmdInputFile) && DatabaseStatus == DatabaseStatus.New;
            }
        }

        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            // No input file patterns; the script and import file are reported by
            // GetInputSesamFiles instead.
            get { return new List<string>(); }
        }

        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            // Patterns used by GetOutputSesamFiles to find results in the workspace.
            // GetCopyOutputFilesStatements uses these two plus a third pattern.
            get { return new List<string> { "*T#.FEM", "*L#.FEM" }; }
        }

        [Browsable(true)]
        [PropertyOrder(3)]
        [Description("Temperature unit of database")]
        [Category("Units")]
        public Temperature TemperatureUnit
        {
            get { return GetValue(TemperatureUnitProperty); }
            set { SetValue(TemperatureUnitProperty, value); }
        }

        [Description("Force unit of database")]
        [PropertyOrder(1)]
        [Category("Units")]
        [Browsable(true)]
        public Force ForceUnit
        {
            get { return GetValue(ForceUnitProperty); }
            set { SetValue(ForceUnitProperty, value); }
        }

        [PropertyOrder(2)]
        [Description("Length unit of database")]
        [Category("Units")]
        [Browsable(true)]
        public string LengthUnit
        {
            get { return GetValue(LengthUnitProperty); }
            set { SetValue(LengthUnitProperty, value); }
        }

        [Description("Superelement number - an identifier of the superelement")]
        [Browsable(true)]
        [PropertyOrder(15)]
        [Category("General")]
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

        [PropertyOrder(0)]
        [Browsable(true)]
        [Description("Switch on tolerant modelling")]
        [Category("Units")]
        public bool EnableTolerantModelling
        {
            get { return GetValue(EnableTolerantModellingProperty); }
            set { SetValue(EnableTolerantModellingProperty, value); }
        }

        [Browsable(false)]
        [Description("Length Unit")]
        public string[] LengthUnits
        {
            get { return GetValue(LengthUnitsProperty); }
            private set { SetValue(LengthUnitsProperty, value); }
        }

        [PropertyOrder(4)]
        [Category("General")]
        [Description("Database name")]
        [Browsable(true)]
        public string DatabaseName
        {
            get { return GetValue(DatabaseNameProperty); }
            set { SetValue(DatabaseNameProperty, value); }
        }

        [Description("XML-file to be imported into GeniE")]
        [PropertyOrder(12)]
        [Browsable(true)]
        [Category("General")]
        public string ImportFile
        {
            get { return GetValue(ImportFileProperty); }
            set { SetValue(ImportFileProperty, value); }
        }

        [Browsable(false)]
        public bool IsImportFileEnabled
        {
            get { return GetValue(IsImportFileEnabledProperty); }
            set { SetValue(IsImportFileEnabledProperty, value); }
        }

        [Browsable(false)]
        public bool UnitsPropertiesEnabled
        {
            get { return GetValue(UnitsPropertiesEnabledProperty); }
            set { SetValue(UnitsPropertiesEnabledProperty, value); }
        }

        [Browsable(false)]
        public string RecentImporFileTag
        {
            get { return "GeniE_ImportFile"; }
        }

        public override string CmdInputFileFilter
        {
            get { return "Script Files |*.js"; }
        }

        public string ImportFileFilter
        {
            get { return "XML Files |*.xml"; }
        }

        protected override void OnNameChanged(string oldName, string newName)
        {
            // Base rename handling runs first. For a new database, DatabaseName then follows the
            // activity name, assigned under SuspendUndo.
            base.OnNameChanged(oldName, newName);
            if (DatabaseStatus == DatabaseStatus.New)
            {
                using (SuspendUndo())
                {
                    DatabaseName = newName;
                }
            }

            // Rebuilt whatever the database status is.
            BuildCommandLine();
        }

        protected override void PrepareCmdInputFile()
        {
            // With a user script, only that script is handled: it is copied when
            // UseLocalCmdInputFile is set, the import file is not copied and no default script is
            // generated.
            if (!string.IsNullOrWhiteSpace(CmdInputFile))
            {
                if (UseLocalCmdInputFile)
                {
                    CopyCmdInputFileToWorkspace();
                }

                return;
            }

            if (IsImportFileEnabled && !string.IsNullOrWhiteSpace(ImportFile))
            {
                // The import file is copied into the workspace before the default script is
                // generated for a new database.
                CopyImportFileToWorkspace();
            }

            if (DatabaseStatus == DatabaseStatus.New)
            {
                GenerateDefaultCmdInputFile();
            }
        }

        public override string GetDefaultCmdInputFileContent()
        {
            // Content is produced by GeniEHelper from this activity's current properties.
            return GeniEHelper.GetDefaultCmdInputFileContent(this);
        }

        public override void ApplyJobDefaultValue()
        {
            var job = FindJob();
            // The job's default superelement number is set before the base class applies its own
            // job defaults.
            SuperElementNumber = job.DefaultSuperElementNumber;
            
            base.ApplyJobDefaultValue();
        }

        private void CopyImportFileToWorkspace()
        {
            // A missing import file stops preparation with an exception that names this activity.
            if (!File.Exists(ImportFile))
            {
                throw new Exception("Cannot find the ImportFile, please select a valid input file for " + Name + ".");
            }

            // If the input file is already in workspace, no need to copy, and directly return.
            var directoryName = Path.GetDirectoryName(ImportFile);
            // AppendBackslash makes "C:\ws" and "C:\ws\" compare as equal, and the comparison
            // ignores case. Files already in Workspace are left where they are.
            if (string.Compare(IOHelper.AppendBackslash(directoryName), Workspace, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return;
            }

            var fileName = Path.GetFileName(ImportFile);
            var fileInWorkspace = Path.Combine(Workspace, fileName);
            // After copying, ImportFile is pointed at the workspace copy under SuspendUndo. That
            // assignment still runs the coercion and OnImportFileChanged.
            CopyFileSilently(ImportFile, fileInWorkspace);

            using (SuspendUndo())
            {
                ImportFile = fileInWorkspace;
            }
        }

        protected override IEnumerable<string> GetCopyOutputFilesStatements()
        {
            // Result patterns handled after a run. Example: with a remote script there are 3 Move
            // statements for these patterns, 5 more for the extra file types and then 3 Copy
            // statements, 11 in total; otherwise only the 3 Copy statements.
            var outputFiles = new List<string> { "*T#.FEM", "*L#.FEM", "*R#.SI?"};

            // Produces the literal text "FileFilter.IgnoreTimestampPrefix" to embed in the
            // generated statements.
            var ignoreTimestampPrefix = "FileFilter." + Enum.GetName(typeof(FileFilter), FileFilter.IgnoreTimestampPrefix);
            var statements = new List<string>();
            if (UseRemoteCmdInputFile())
            {
                // Remote runs first move results from the working directory into the current
                // workspace, so the Copy statements below find them there.
                statements.AddRange(outputFiles.Select(x => string.Format("Move({0}, {1}, {2});", GenerateWorkingDirectoryFileName(x), CurrentWorkspaceIdentifier, ignoreTimestampPrefix)).ToList());
                var extraFileTypes = new List<string> { "*.xml", "*.xsl", "*.csv", "*.LIS", "*.htm" };
                statements.AddRange(extraFileTypes.Select(x => string.Format("Move({0}, {1}, CurrentActivity.StartExecutionTime);", GenerateWorkingDirectoryFileName(x), CurrentWorkspaceIdentifier)).ToList());
            }

            // Always emitted: copies the results from the workspace to the job repository.
            statements.AddRange(outputFiles.Select(x => string.Format("Copy({0}, {1}, {2});", GenerateWorkspaceFileName(x), JobRepositoryIdentifier, ignoreTimestampPrefix)).ToList());
            return statements;
        }

        protected override bool IsRunAsBackground()
        {
            return InputMode == InputMode.Background;
        }

        protected override void OnCmdInputFileChanged()
        {
            base.OnCmdInputFileChanged();
            // A new script can declare different database units, so they are read again after the
            // base handling.
            SetUnitProperties();
        }

        private void OnImportFileChanged()
        {
            // Editability is recomputed first, so the command line and the units are worked out
            // against the new enable flags.
            SetPropertyStatus();
            BuildCommandLine();
            SetUnitProperties();
        }

        public override IEnumerable<string> GetInputSesamFiles()
        {
            var files = new List<string>();
            // Only files that exist are listed. An exception is logged and whatever was collected
            // so far is returned.
            try
            {
                if (File.Exists(CmdInputFile))
                {
                    files.Add(CmdInputFile);
                }
                if (File.Exists(ImportFile))
                {
                    files.Add(ImportFile);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurs when building input files.", ex);
            }
            return files;
        }

        public override IEnumerable<string> GetOutputSesamFiles()
        {
            var files = new List<string>();
            try
            {
                // A missing workspace gives an empty list. Errors are logged rather than thrown.
                if (Directory.Exists(Workspace))
                {
                    // If FEM files is from the execution of this activity, it would be preferred when building the output files.
                    var willBeCopiedFiles = FileManagerHelper.EnumerateNewFiles(Workspace, OutputFilePatterns, SearchOption.TopDirectoryOnly, GetStartExecutionTime())
                                                                .Where(f => !FileManagerHelper.IsFileWithTimestampPrefix(Path.GetFileNameWithoutExtension(f.Name)))
                                                                .OrderBy(f => f.Name)
                                                                .Select(f => f.FullName);
                    // willBeCopiedFiles is a deferred query, so Any and AddRange each enumerate
                    // the workspace. Files created since execution started win; otherwise every
                    // matching file is listed, in both cases without timestamp-prefixed names and
                    // sorted by name.
                    if (willBeCopiedFiles.Any())
                    {
                        files.AddRange(willBeCopiedFiles);
                    }
                    else
                    {
                        willBeCopiedFiles = FileManagerHelper.EnumerateFiles(Workspace, OutputFilePatterns, SearchOption.TopDirectoryOnly)
                                                                .Where(f => !FileManagerHelper.IsFileWithTimestampPrefix(Path.GetFileNameWithoutExtension(f.Name)))
                                                                .OrderBy(f => f.Name)
                                                                .Select(f => f.FullName);
                        files.AddRange(willBeCopiedFiles);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurs when building output files.", ex);
            }
            return files;
        }

        private static void ValidateLengthUnit(GeniEActivity activity, string lengthUnit, ValidationArgs args)
        {
            // NoNeedToValidate can skip the check. Otherwise a name outside LengthUnits throws
            // instead of adding a validation error.
            if (NoNeedToValidate(activity, LengthUnitProperty, lengthUnit))
            {
                return;
            }

            if (activity.LengthUnits.Contains(lengthUnit) == false)
            {
                throw new InvalidOperationException("Invalid value of length unit.");
            }
        }

        private static void ValidateDatabaseName(GeniEActivity activity, string databaseName, ValidationArgs args)
        {
            if (NoNeedToValidate(activity, DatabaseNameProperty, databaseName))
            {
                return;
            }

            // Only null or empty fails; a whitespace-only name passes.
            if (string.IsNullOrEmpty(databaseName))
            {
                args.AddError("Database Name can not be null or empty.");
            }
        }

        protected override void OnDatabaseStatusChanged()
        {
            base.OnDatabaseStatusChanged();

            // Switching to a new database offers to delete existing FEM results from the
            // workspace.
            if (DatabaseStatus == DatabaseStatus.New)
            {
                RemoveFemFiles();
            }
        }

        private static void OnDatabaseNameChanged(ObservableObject observableObject, ObservablePropertyChangedEventArgs e)
        {
            // A static change callback, so the owner is cast back before the command line is
            // rebuilt.
            var activity = observableObject as GeniEActivity;
            if (activity != null)
            {
                activity.BuildCommandLine();
            }
        }

        /// <summary>
        /// Rules: input mode is editable only with a script, and without one it is forced to
        /// Interactive. The import file is enabled only for a new database without a script. Units
        /// and superelement number are editable only for a new database with neither file. Example:
        /// New, ImportFile set, no script gives import enabled, units and superelement disabled.
        /// </summary>
        protected sealed override void SetPropertyStatus()
        {
            var inputFileSpecified = !string.IsNullOrWhiteSpace(CmdInputFile);
            var importFileSpecified = !string.IsNullOrWhiteSpace(ImportFile);
            IsInputModeEnabled = inputFileSpecified ? true : false;
            if (!inputFileSpecified)
            {
                InputMode = InputMode.Interactive;
            }

            IsImportFileEnabled = (inputFileSpecified == false) && (DatabaseStatus == DatabaseStatus.New);
            UnitsPropertiesEnabled = DatabaseStatus == DatabaseStatus.New && !inputFileSpecified && !importFileSpecified;
            IsSuperElementNumberEnabled = DatabaseStatus == DatabaseStatus.New && !inputFileSpecified && !importFileSpecified;
        }

        public override void CollectCommentProperties()
        {
            base.CollectCommentProperties();
            // Each disabled group is passed with its properties, so what is collected follows the
            // flags that SetPropertyStatus set.
            CollectCommentedProperties(!UnitsPropertiesEnabled, ForceUnitProperty, LengthUnitProperty, TemperatureUnitProperty);
            CollectCommentedProperties(!IsSuperElementNumberEnabled, SuperElementNumberProperty);
            CollectCommentedProperties(!IsInputModeEnabled, InputModeProperty);
        }

        private void SetUnitProperties()
        {
            // Units of an existing database are not touched, and the message list is not cleared
            // either.
            if (DatabaseStatus == DatabaseStatus.Old)
            {
                return;
            }

            Messages.Clear();

            // With neither file set, units come from the application options instead of GeniE
            // defaults.
            if (string.IsNullOrWhiteSpace(CmdInputFile) && string.IsNullOrWhiteSpace(ImportFile))
            {
                SetDefaultUnitProperties();
                return;
            }

            Tuple<string, string, string> unitProperties = null;
            var message = string.Empty;
            // The script is read before the import file, so it wins when both exist. Each unit
            // that does not parse falls back on its own to N, m or delC.
            if (File.Exists(CmdInputFile))
            {
                unitProperties = GeniEHelper.GetUnitPropertiesFromJs(CmdInputFile);
                message = string.Format("{0} uses database units specified in CmdInputFile.", Name);

                Force force;
                ForceUnit = Enum.TryParse(unitProperties.Item1, out force) ? force : Force.N;

                Length length;
                LengthUnit = Enum.TryParse(unitProperties.Item2, out length) ? length.ToString() : DefaultLengthUnit;

                Temperature temperature;
                TemperatureUnit = Enum.TryParse(unitProperties.Item3, out temperature) ? temperature : Temperature.delC;
            }
            else if (File.Exists(ImportFile))
            {
                unitProperties = GeniEHelper.GetUnitPropertiesFromXml(ImportFile);
                message = string.Format("{0} uses database units specified in ImportFile.", Name);

                Force force;
                ForceUnit = Enum.TryParse(unitProperties.Item1, out force) ? force : Force.N;

                Length length;
                LengthUnit = Enum.TryParse(unitProperties.Item2, out length) ? length.ToString() : DefaultLengthUnit;

                Temperature temperature;
                TemperatureUnit = Enum.TryParse(unitProperties.Item3, out temperature) ? temperature : Temperature.delC;
            }

            // Success is judged only by the force value. Example: a file where the force is
            // missing but the length parses still resets all three units and reports GeniE
            // defaults. The same happens when a path is set but neither file exists, leaving
            // unitProperties null.
            if (unitProperties != null && !string.IsNullOrEmpty(unitProperties.Item1))
            {
                AddMessage(message);
            }
            else
            {
                ForceUnit = Force.N;
                LengthUnit = DefaultLengthUnit;
                TemperatureUnit = Temperature.delC;
                AddMessage(string.Format("{0} uses database units according to GeniE defaults.", Name));
            }
        }

        private void SetDefaultUnitProperties()
        {
            // If the resolved service is not an OptionsService, the units stay as they are.
            var service = ServiceContainer.Current.Resolve<IOptionsService>() as OptionsService;
            if (service == null)
            {
                return;
            }

            var options = service.Retrieve();
            ForceUnit = options.Force;
            TemperatureUnit = options.Temperature;
            LengthUnit = options.Length.ToString();
        }

        protected void RemoveFemFiles()
        {
            if (!Directory.Exists(Workspace))
            {
                return;
            }

            // Searches subdirectories too, and only for the "*T#.FEM" pattern. Without a workspace
            // or without matches, no prompt is shown.
            var femFiles = FileManagerHelper.EnumerateFiles(Workspace, "*T#.FEM", SearchOption.AllDirectories).ToList();
            if (!femFiles.Any())
            {
                return;
            }

            // Files are deleted only after the user answers Yes; any other answer keeps them all.
            if (GetService<IMessageBoxService>()
                .Show("Are you sure you want to delete all the FEM files under the workspace?",
                    "Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question, false) == DialogResult.Yes)
            {
                foreach (var file in femFiles)
                {
                    IOHelper.DeleteFileInfo(file);
                }
            }
        }

        private void EditImportFile()
        {
            EditFile(ImportFileProperty, UseLocalCmdInputFile);
        }
    }
}
