/*
 * Models a Sesam activity that launches FatigueManager, shows its settings in a property grid and
 * turns them into a command line. Each setting that feeds the command line calls BuildCommandLine
 * when it changes, and DatabaseName also copies itself into ResultsFileName. SetPropertyStatus
 * decides which settings are enabled. Only Background input mode enables the results file,
 * parallel runs and selected-only options, and a new database forces Interactive mode and disables
 * the input-mode choice. GetCommandLineArgs then chooses one of two argument layouts by input
 * mode, stripping double quotes from the names before it quotes them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using GALDALOR.Commons.ObservableModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class FatigueManagerActivity : SesamActivity
    {
        #region override ObservableProperty

        /// <summary>
        /// Defaults to 1, and its registered callback rebuilds the command line, where the count is
        /// the second background argument.
        /// </summary>
        private static readonly ObservableProperty<int> NumberOfParallelRunsProperty =
            ObservableProperty.Register<FatigueManagerActivity, int>(x => x.NumberOfParallelRuns, 1,
                                                                     PropertyMetadataOptions.None, (sender, args) => sender.BuildCommandLine());

        /// <summary>
        /// The enabled flags default to true, but the constructor calls SetPropertyStatus, so a new
        /// instance starts with them matching its input mode.
        /// </summary>
        private static readonly ObservableProperty<bool> IsNumberOfParallelRunsEnabledProperty =
            ObservableProperty.Register<FatigueManagerActivity, bool>(x => x.IsNumberOfParallelRunsEnabled, true,
                                                                      PropertyMetadataOptions.PropagateEffects);

        private static readonly ObservableProperty<bool> RunSelectedOnlyProperty =
            ObservableProperty.Register<FatigueManagerActivity, bool>(x => x.RunSelectedOnly, false,
                                                                      PropertyMetadataOptions.None, (sender, args) => sender.BuildCommandLine());

        private static readonly ObservableProperty<bool> IsRunSelectedOnlyEnabledProperty =
            ObservableProperty.Register<FatigueManagerActivity, bool>(x => x.IsRunSelectedOnlyEnabled, true,
                                                                      PropertyMetadataOptions.PropagateEffects);

        private static readonly ObservableProperty<string> ResultsFileNameProperty =
            ObservableProperty.Register<FatigueManagerActivity, string>(x => x.ResultsFileName, string.Empty,
                                                                        PropertyMetadataOptions.None, null, (sender, args) => sender.BuildCommandLine());

        private static readonly ObservableProperty<bool> IsResultsFileNameEnabledProperty =
            ObservableProperty.Register<FatigueManagerActivity, bool>(x => x.IsResultsFileNameEnabled, true,
                                                                      PropertyMetadataOptions.PropagateEffects);

        /// <summary>
        /// No default is given here. ValidateDatabaseName rejects null or empty names, and
        /// OnDatabaseNameChanged copies the name into ResultsFileName.
        /// </summary>
        private static readonly ObservableProperty<string> DatabaseNameProperty =
            ObservableProperty.Register<FatigueManagerActivity, string>(x => x.DatabaseName, PropertyMetadataOptions.None,
                                                                        ValidateDatabaseName, OnDatabaseNameChanged);
        #endregion

        static FatigueManagerActivity()
        {
            CmdInputFileProperty.OverrideMetadata<FatigueManagerActivity>();
            UseLocalCmdInputFileProperty.OverrideMetadata<FatigueManagerActivity>();
            DatabaseStatusProperty.OverrideMetadata<FatigueManagerActivity>();
        }

        public FatigueManagerActivity()
        {
            SetPropertyStatus();
        }

        /// <summary>
        /// Sealed, so the call from the constructor cannot reach an override in a further derived
        /// class. Order matters: the input mode is forced before the flags are read from it, so a
        /// new database always ends with all three background settings disabled.
        /// </summary>
        protected sealed override void SetPropertyStatus()
        {
            IsInputModeEnabled = !IsDatabaseNew;
            if (IsDatabaseNew)
            {
                // The forced switch to Interactive is made inside the SuspendUndo scope, as are
                // the other automatic changes in this class.
                using (SuspendUndo())
                {
                InputMode = InputMode.Interactive;
                }
            }

            var enabled = InputMode == InputMode.Background;
            IsResultsFileNameEnabled = enabled;
            IsNumberOfParallelRunsEnabled = enabled;
            IsRunSelectedOnlyEnabled = enabled;
        }

        #region Expose ObservableProperty

        [Category("Background")]
        [Description("Number of parallel runs")]
        [Browsable(true)]
        [PropertyOrder(0)]
        public int NumberOfParallelRuns
        {
            get { return GetValue(NumberOfParallelRunsProperty); }
            set { SetValue(NumberOfParallelRunsProperty, value); }
        }

        [Category("Background")]
        [Description("Run only on the selected items")]
        [Browsable(true)]
        [PropertyOrder(1)]
        public bool RunSelectedOnly
        {
            get { return GetValue(RunSelectedOnlyProperty); }
            set { SetValue(RunSelectedOnlyProperty, value); }
        }

        [Category("General")]
        [Description("FatigueManager results file name")]
        [Browsable(true)]
        [PropertyOrder(14)]
        public string ResultsFileName
        {
            get { return GetValue(ResultsFileNameProperty); }
            set { SetValue(ResultsFileNameProperty, value); }
        }

        [Browsable(false)]
        public bool IsNumberOfParallelRunsEnabled
        {
            get { return GetValue(IsNumberOfParallelRunsEnabledProperty); }
            private set { SetValue(IsNumberOfParallelRunsEnabledProperty, value); }
        }

        [Browsable(false)]
        public bool IsRunSelectedOnlyEnabled
        {
            get { return GetValue(IsRunSelectedOnlyEnabledProperty); }
            private set { SetValue(IsRunSelectedOnlyEnabledProperty, value); }
        }

        [Browsable(false)]
        public bool IsResultsFileNameEnabled
        {
            get { return GetValue(IsResultsFileNameEnabledProperty); }
            private set { SetValue(IsResultsFileNameEnabledProperty, value); }
        }

        [Category("General")]
        [Description("Database name")]
        [Browsable(true)]
        [PropertyOrder(4)]
        public string DatabaseName
        {
            get { return GetValue(DatabaseNameProperty); }
            set { SetValue(DatabaseNameProperty, value); }
        }

        #endregion

        #region Hide properties

        [Browsable(false)]
        public override string ApplicationName { get { return SesamApplication.FatigueManager.ToString(); } }

        /// <summary>
        /// Both wrappers are redeclared only to add Browsable(false) and keep them out of the grid;
        /// get and set pass straight to the base property.
        /// </summary>
        [Browsable(false)]
        public string CmdInputFile
        {
            get { return base.CmdInputFile; }
            set { base.CmdInputFile = value; }
        }

        [Browsable(false)]
        public bool UseLocalCmdInputFile
        {
            get { return base.UseLocalCmdInputFile; }
            set { base.UseLocalCmdInputFile = value; }
        }

        /// <summary>
        /// Returns a new empty list on each call, so this activity declares no input file patterns;
        /// the output patterns below are empty too.
        /// </summary>
        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            get { return new List<string>(); }
        }

        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get { return new List<string>(); }
        }

        #endregion

        #region Over write property changed methods

        /// <summary>
        /// While the database is still New, renaming the activity renames the database and results
        /// file to match, so renaming to Jacket gives Jacket for both. Once the database exists the
        /// names stay as they are, but the command line is rebuilt in either case.
        /// </summary>
        protected override void OnNameChanged(string oldName, string newName)
        {
            base.OnNameChanged(oldName, newName);
            if (DatabaseStatus == DatabaseStatus.New)
            {
                using (SuspendUndo())
                {
                    DatabaseName = newName;
                    ResultsFileName = DatabaseName;
                }
            }
            BuildCommandLine();
        }

        #endregion

        #region Provide validations and converters

        private static void ValidateDatabaseName(FatigueManagerActivity activity, string databaseName,
                                                 ValidationArgs args)
        {
            // Only null and empty fail, so a name made only of spaces passes.
            if (string.IsNullOrEmpty(databaseName))
                args.AddError("Database Name can not be null or empty.");
        }
        private static void OnDatabaseNameChanged(ObservableObject observableObject, ObservablePropertyChangedEventArgs e)
        {
            // The callback is static, so the sender is cast back, and any other sender type is
            // ignored. The results file follows the database name, so a DatabaseName of Jacket
            // yields "Jacket.txt" in the background arguments.
            var activity = observableObject as FatigueManagerActivity;
            if (activity != null)
            {
                using (activity.SuspendUndo())
                {
                    activity.ResultsFileName = activity.DatabaseName;
                }
                activity.BuildCommandLine();
            }
        }

        #endregion

        #region override

        protected override bool IsRunAsBackground()
        {
            return InputMode == InputMode.Background;
        }

        /// <summary>
        /// Any mode other than Interactive takes the background layout. For example, Interactive
        /// with DatabaseStatus New and DatabaseName Jacket gives /New "Jacket.xml". Background with
        /// Jacket, 4 parallel runs, RunSelectedOnly true and results file Jacket gives "Jacket.xml"
        /// 4 1 "Jacket.txt". A null name formats as empty, giving ".xml". usePredefined is not
        /// read.
        /// </summary>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            var argsBuilder = new StringBuilder();
            if (InputMode == InputMode.Interactive)
                argsBuilder.AppendFormat("/{0} \"{1}.xml\"", DatabaseStatus, StripQuotes(DatabaseName));
            else
                argsBuilder.AppendFormat("\"{0}.xml\" {1} {2} \"{3}.txt\"", StripQuotes(DatabaseName), NumberOfParallelRuns,
                                         RunSelectedOnly ? 1 : 0, StripQuotes(ResultsFileName));
            return argsBuilder.ToString();
        }

        /// <summary>
        /// Removes embedded double quotes so a name cannot close the quotes that the layout puts
        /// around it; null stays null.
        /// </summary>
        private static string StripQuotes(string value)
        {
            return value == null ? null : value.Replace("\"", string.Empty);
        }

        /// <summary>
        /// The base handling runs first, then the enabled flags are recomputed for the new mode.
        /// </summary>
        protected override void InputModeChanged(InputMode oldValue, InputMode newValue)
        {
            base.InputModeChanged(oldValue, newValue);
            SetPropertyStatus();
        }

        /// <summary>
        /// Empty, so no command input file is prepared for this activity.
        /// </summary>
        protected override void PrepareCmdInputFile()
        {
        }

        /// <summary>
        /// Each property is paired with whether it is currently disabled, so in Interactive mode
        /// the three background properties all go in with true.
        /// </summary>
        public override void CollectCommentProperties()
        {
            base.CollectCommentProperties();

            CollectCommentedProperties(!IsResultsFileNameEnabled, ResultsFileNameProperty);
            CollectCommentedProperties(!IsNumberOfParallelRunsEnabled, NumberOfParallelRunsProperty);
            CollectCommentedProperties(!IsRunSelectedOnlyEnabled, RunSelectedOnlyProperty);

            CollectCommentedProperties(!IsInputModeEnabled, InputModeProperty);
        }

        #endregion
    }
}
