/*
 * Models a SESAM activity that runs the DeepC application against a database, with properties for
 * the database name, database units and selected license features. Changes to the activity name,
 * the database name or the license selection each call BuildCommandLine, and GetCommandLineArgs
 * builds the argument string from the current state. SetPropertyStatus uses CmdInputFile and
 * DatabaseStatus to decide whether units and input mode are editable. When the cmd file changes,
 * SetUnitProperties reads the units from it through DeepCHelper. For a new database with no cmd
 * file, a default script is generated before the run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Commons.ObservableModel.Utilities;
using System.Collections.ObjectModel;
using GALDALOR.Sesam.Manager.Model.Utilities;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class DeepCActivity : SesamActivity
    {
        /// <summary>
        /// Field initializers run before this body, so _licenses already holds its five entries
        /// when they are copied. All five start out selected.
        /// </summary>
        public DeepCActivity()
        {
            // LengthUnits is assigned before LengthUnit because ValidateLengthUnit checks the new
            // value against this list, and "m" has to be found in it.
            LengthUnits = new[] { "cm", "ft", "in", "mm", "m" };
            LengthUnit = DefaultLengthUnit;

            // The selection is a separate collection from _licenses, so deselecting an entry does
            // not remove it from the available list.
            var licenses = new StringCollection();
            licenses.Add(this._licenses[0]);
            licenses.Add(this._licenses[1]);
            licenses.Add(this._licenses[2]);
            licenses.Add(this._licenses[3]);
            licenses.Add(this._licenses[4]);

            SelectedLicenses = licenses;
            // Only this collection instance gets the handler, which covers in-place adds and
            // removes. If the whole collection is replaced, the change callback on
            // SelectedLicensesProperty rebuilds the command line instead.
            SelectedLicenses.CollectionChanged += SelectedLicensesCollectionChanged;

            // Sets the initial editability from the starting CmdInputFile and DatabaseStatus.
            SetPropertyStatus();
        }

        [Browsable(false)]
        public bool IsSettingUnitProperties { get; private set; }

        /// <summary>
        /// Gets the list of available licenses.
        /// </summary>
        [Browsable(false)]
        public ObservableCollection<string> Licenses
        {
            get { return _licenses; }
        }

        /// <summary>
        /// Gets or sets the selected items of licenses.
        /// </summary>
        [Description("Limit seizure of licenses")]
        [Category("General")]
        [PropertyOrder(31)]
        [Browsable(true)]
        public StringCollection SelectedLicenses
        {
            get { return GetValue(SelectedLicensesProperty); }
            set { SetValue(SelectedLicensesProperty, value); }
        }

        /// <summary>
        /// Gets the name of the SESAM application.
        /// </summary>
        [Browsable(false)]
        public override string ApplicationName
        {
            get { return SesamApplication.DeepC.ToString(); }
        }

        /// <summary>
        /// Default cmd file name
        /// </summary>
        [Browsable(false)]
        public override string DefaultCmdInputFile
        {
            get { return "DeepC_Init.js"; }
        }

        /// <summary>
        /// Whether to use default cmd file
        /// </summary>
        [Browsable(false)]
        public override bool UseDefaultCmdInputFile
        {
            // True only when no cmd file is set and the database is new. An existing database
            // never gets the default script.
            get { return string.IsNullOrWhiteSpace(CmdInputFile) && DatabaseStatus == DatabaseStatus.New; }
        }

        /// <summary>
        /// Patterns of input file
        /// </summary>
        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            get { return new List<string> { "*T#.FEM", "*G#.SI?" }; }
        }

        /// <summary>
        /// Patterns of output file
        /// </summary>
        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get { return new List<string>(); }
        }

        /// <summary>
        /// Gets the Temperature unit of database.
        /// </summary>
        [Browsable(true)]
        [Category("Units")]
        [PropertyOrder(3)]
        [Description("Temperature unit of database")]
        public Temperature TemperatureUnit
        {
            get { return GetValue(TemperatureUnitProperty); }
            set { SetValue(TemperatureUnitProperty, value); }
        }

        /// <summary>
        /// Gets the Force unit of database.
        /// </summary>
        [PropertyOrder(1)]
        [Browsable(true)]
        [Description("Force unit of database, Only N and KN are valid")]
        [Category("Units")]
        public Force ForceUnit
        {
            get { return GetValue(ForceUnitProperty); }
            set { SetValue(ForceUnitProperty, value); }
        }

        /// <summary>
        /// Gets the Length unit of database.
        /// </summary>
        [Description("Length unit of database, Only m is valid")]
        [Category("Units")]
        [PropertyOrder(2)]
        [Browsable(true)]
        public string LengthUnit
        {
            get { return GetValue(LengthUnitProperty); }
            set { SetValue(LengthUnitProperty, value); }
        }

        /// <summary>
        /// Gets the list of Supported Length units for Deep-C.
        /// </summary>
        [Browsable(false)]
        [Description("Length Unit")]
        public string[] LengthUnits
        {
            get { return GetValue(LengthUnitsProperty); }
            private set { SetValue(LengthUnitsProperty, value); }
        }

        /// <summary>
        /// Gets or sets the name of the database.
        /// </summary>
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
        /// Set by SetPropertyStatus. It is true only for a new database with no cmd file, and
        /// CollectCommentProperties reads it.
        /// </summary>
        [Browsable(false)]
        public bool UnitsPropertiesEnabled
        {
            get { return GetValue(UnitsPropertiesEnabledProperty); }
            set { SetValue(UnitsPropertiesEnabledProperty, value); }
        }

        public override string CmdInputFileFilter
        {
            get { return "Script Files |*.js"; }
        }

        protected override void OnNameChanged(string oldName, string newName)
        {
            base.OnNameChanged(oldName, newName);
            // While the database is still new, its name follows the activity name, and the
            // assignment runs inside a SuspendUndo() scope. For an existing database, DatabaseName
            // is left alone.
            if (DatabaseStatus == DatabaseStatus.New)
            {
                using (SuspendUndo())
                {
                    DatabaseName = newName;
                }
            }

            // Rebuilt in both cases, including when DatabaseName did not change.
            BuildCommandLine();
        }

        protected override IEnumerable<string> GetCopyInputFilesStatements()
        {
            // For an existing database, null is returned rather than an empty sequence.
            if (!IsDatabaseNew) return null;

            // Yields one copy statement per input pattern, so two here. The target is the
            // generated working directory when a remote cmd file is used, otherwise
            // CurrentWorkspaceIdentifier. Select is lazy, so UseRemoteCmdInputFile is evaluated
            // when the caller enumerates.
            var statements = InputFilePatterns.Select(x => GenerateCopyStatement(GenerateRepositoryFileName(x), UseRemoteCmdInputFile() ? GenerateWorkingDirectory() : CurrentWorkspaceIdentifier));
            return statements;
        }

        /// <summary>
        /// Copy or generate cmd input file
        /// </summary>
        protected override void PrepareCmdInputFile()
        {
            if (!string.IsNullOrWhiteSpace(CmdInputFile))
            {
                // A cmd file that is not local is left where it is and only referenced.
                if (UseLocalCmdInputFile)
                {
                    CopyCmdInputFileToWorkspace();
                }

                // Returning here means a user-chosen cmd file always takes precedence over the
                // generated default.
                return;
            }

            // Without a cmd file, a default script is written only for a new database. An existing
            // database gets no script.
            if (DatabaseStatus == DatabaseStatus.New)
            {
                GenerateDefaultCmdInputFile();
            }
        }

        public override string GetDefaultCmdInputFileContent()
        {
            return DeepCHelper.GetDefaultCmdInputFileContent(this);
        }

        protected override bool IsRunAsBackground()
        {
            return InputMode == InputMode.Background;
        }

        protected override void OnCmdInputFileChanged()
        {
            base.OnCmdInputFileChanged();

            SetUnitProperties();
        }

        /// <summary>
        /// The arguments are built in a fixed order: quoted database name, status switch, optional
        /// /com, /features, then optional /exit. Each switch except /exit is followed by a space.
        /// For example, with DatabaseName Run1, status New, no cmd file, usePredefined true and
        /// Workspace C:\ws, the result starts "Run1" /new /com="C:\ws\DeepC_Init.js" /features=
        /// followed by the license string.
        /// </summary>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            var commandLine = new StringBuilder();
            commandLine.AppendFormat("\"{0}\" ", DatabaseName);
            // The enum name in lower case becomes the switch, for example New gives /new and Old
            // gives /old.
            commandLine.AppendFormat("/{0} ", DatabaseStatus.ToString().ToLower());
            // A set cmd file wins over the predefined default. The default path is used only when
            // the caller asks for it and the database is new.
            if (!string.IsNullOrEmpty(CmdInputFile))
            {
                commandLine.AppendFormat("/com=\"{0}\" ", GetRuntimeCmdInputFile());
            }
            else if (usePredefined && DatabaseStatus == DatabaseStatus.New)
            {
                commandLine.AppendFormat("/com=\"{0}\" ", Path.Combine(Workspace, DefaultCmdInputFile));
            }

            // The switch is written even when the selection is empty, with whatever
            // ActivityHelper.BuildLicenses returns for it.
            commandLine.AppendFormat("/features={0} ", ActivityHelper.BuildLicenses(SelectedLicenses));
            // Added only in background mode. Since SetPropertyStatus forces Interactive when no
            // cmd file is set, /exit normally accompanies a /com script.
            if (InputMode == InputMode.Background)
                commandLine.Append("/exit");

            return commandLine.ToString();
        }

        /// <summary>
        /// Handles in-place edits to the selected licenses. It refreshes the command line and then
        /// invalidates CommandLineProperty so the new value is re-evaluated.
        /// </summary>
        private void SelectedLicensesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            BuildCommandLine();
            InvalidateProperty(CommandLineProperty);
        }

        /// <summary>
        /// An unknown unit such as "km" fails the membership test. Unlike the database-name check,
        /// this throws InvalidOperationException instead of adding a validation error.
        /// </summary>
        private static void ValidateLengthUnit(DeepCActivity activity, string lengthUnit, ValidationArgs args)
        {
            if (NoNeedToValidate(activity, LengthUnitProperty, lengthUnit)) return;

            if (!activity.LengthUnits.Contains(lengthUnit))
            {
                throw new InvalidOperationException("Invalid value of length unit.");
            }
        }

        private static void ValidateDatabaseName(DeepCActivity activity, string databaseName, ValidationArgs args)
        {
            if (NoNeedToValidate(activity, DatabaseNameProperty, databaseName)) return;

            // Only null or "" is reported. A name made only of spaces passes this check.
            if (String.IsNullOrEmpty(databaseName))
            {
                args.AddError("Database Name can not be null or empty.");
            }
        }

        /// <summary>
        /// Change callback for DatabaseName. Objects that are not a DeepCActivity are ignored.
        /// </summary>
        private static void OnDatabaseNameChanged(ObservableObject observableObject, ObservablePropertyChangedEventArgs e)
        {
            var node = observableObject as DeepCActivity;
            if (node != null)
            {
                node.BuildCommandLine();
            }
        }

        /// <summary>
        /// Derives editability from the current CmdInputFile and DatabaseStatus. The constructor
        /// calls it, so it runs on the initial state.
        /// </summary>
        protected sealed override void SetPropertyStatus()
        {
            var isUsingCmdFile = !string.IsNullOrWhiteSpace(CmdInputFile);
            // Input mode can be changed only when a cmd file is set. Without one, it is reset to
            // Interactive at the time this runs.
            IsInputModeEnabled = isUsingCmdFile;
            if (!isUsingCmdFile)
                InputMode = InputMode.Interactive;

            // Units are editable only for a new database without a cmd file. Otherwise they come
            // from the script or from the existing database.
            UnitsPropertiesEnabled = DatabaseStatus == DatabaseStatus.New && !isUsingCmdFile;
        }

        public override void CollectCommentProperties()
        {
            base.CollectCommentProperties();

            // The first argument is true when the listed properties are disabled, so the three
            // unit properties are passed together and input mode is passed separately.
            CollectCommentedProperties(!UnitsPropertiesEnabled, ForceUnitProperty, LengthUnitProperty, TemperatureUnitProperty);
            CollectCommentedProperties(!IsInputModeEnabled, InputModeProperty);
        }

        /// <summary>
        /// Sets the unit properties.
        /// </summary>
        private void SetUnitProperties()
        {
            // An existing database keeps its units, and its messages are not cleared.
            if (DatabaseStatus == DatabaseStatus.Old) return;

            Messages.Clear();

            // With no cmd file, the units fall back to m, N and delC, and no message is added.
            if (string.IsNullOrWhiteSpace(CmdInputFile))
            {
                LengthUnit = DefaultLengthUnit;
                ForceUnit = Force.N;
                TemperatureUnit = Temperature.delC;

                return;
            }

            // A path that does not exist on disk leaves the units as they were, but the messages
            // have already been cleared.
            if (!File.Exists(CmdInputFile))
            {
                return;
            }

            // Item1, Item2 and Item3 hold the force, length and temperature texts read from the
            // script.
            var cmdUnitInfoTuple = DeepCHelper.GetUnitPropertiesFromJs(CmdInputFile);

            // An empty force text is taken to mean the script declares no units, so all three
            // defaults are applied and a message says so.
            if (String.IsNullOrWhiteSpace(cmdUnitInfoTuple.Item1))
            {
                ForceUnit = Force.N;
                LengthUnit = DefaultLengthUnit;
                TemperatureUnit = Temperature.delC;

                Messages.Clear();

                AddMessage(String.Format("{0} uses database units according to DeepC defaults.", Name));
                return;
            }

            Force tempForce;
            // Each unit falls back on its own. For example, an unparsable force text gives Force.N
            // while valid length and temperature texts are still used. This Enum.TryParse overload
            // is case-sensitive, and it also accepts numeric strings.
            ForceUnit = Enum.TryParse(cmdUnitInfoTuple.Item1, out tempForce) ? tempForce : Force.N;

            Length tempLength;
            // The length is parsed against the Length enum and stored as the enum name, so the
            // stored text follows that enum's spelling.
            LengthUnit = Enum.TryParse(cmdUnitInfoTuple.Item2, out tempLength) ? tempLength.ToString() : DefaultLengthUnit;

            Temperature tempTemp;
            TemperatureUnit = Enum.TryParse(cmdUnitInfoTuple.Item3, out tempTemp) ? tempTemp : Temperature.delC;

            Messages.Clear();

            AddMessage(String.Format("{0} uses database units specified in CmdInputFile.", Name));
        }

        /// <summary>
        /// Used by the constructor and by every fallback in SetUnitProperties.
        /// </summary>
        private const string DefaultLengthUnit = "m";

        /// <summary>
        /// The order matters: the constructor copies these entries by index 0 to 4.
        /// </summary>
        private readonly ObservableCollection<string> _licenses = new ObservableCollection<string>
                                                                     {
                                                                         "Coupled",
                                                                         "Fatigue",
                                                                         "Anchor",
                                                                         "Riser",
                                                                         "Code check",
                                                                     };

        /// <summary>
        /// Defaults to true, and the DoNotInvalidate option is passed for this flag.
        /// </summary>
        private static readonly ObservableProperty<bool> UnitsPropertiesEnabledProperty =
            ObservableProperty.Register<DeepCActivity, bool>(
            x => x.UnitsPropertiesEnabled,
            true, PropertyMetadataOptions.DoNotInvalidate);

        /// <summary>
        /// Identifies the Length unit.
        /// </summary>
        private static readonly ObservableProperty<string> LengthUnitProperty =
            ObservableProperty.Register<DeepCActivity, string>(
                x => x.LengthUnit, PropertyMetadataOptions.Validate, ValidateLengthUnit);

        /// <summary>
        /// Identifies the Force unit.
        /// </summary>
        private static readonly ObservableProperty<Force> ForceUnitProperty =
            ObservableProperty.Register<DeepCActivity, Force>(
                x => x.ForceUnit, Force.N);

        /// <summary>
        /// Identifies the Temperature unit.
        /// </summary>
        private static readonly ObservableProperty<Temperature> TemperatureUnitProperty =
            ObservableProperty.Register<DeepCActivity, Temperature>(
                x => x.TemperatureUnit, Temperature.delC);

        /// <summary>
        /// Identifies the collection of Supported Length units for Deep-C.
        /// </summary>
        protected static readonly ObservableProperty<string[]> LengthUnitsProperty =
            ObservableProperty.Register<DeepCActivity, string[]>(x => x.LengthUnits, PropertyMetadataOptions.DoNotInvalidate);

        /// <summary>
        /// Identifies the selected licenses.
        /// </summary>
        private static readonly ObservableProperty<StringCollection> SelectedLicensesProperty =
            ObservableProperty.Register<DeepCActivity, StringCollection>(
                x => x.SelectedLicenses, PropertyMetadataOptions.Validate, (activity, e) =>
                    {
                        // Runs when SelectedLicenses is replaced as a whole. In-place edits go
                        // through SelectedLicensesCollectionChanged instead.
                        activity.BuildCommandLine();
                    });

        /// <summary>
        /// Identifies the DatabaseName Property.
        /// </summary>
        private static readonly ObservableProperty<string> DatabaseNameProperty =
            ObservableProperty.Register<DeepCActivity, string>(
                x => x.DatabaseName, PropertyMetadataOptions.Validate, ValidateDatabaseName, OnDatabaseNameChanged);
    }
}
