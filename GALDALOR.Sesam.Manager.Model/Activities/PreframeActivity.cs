/*
 * Configures a Preframe run as a Sesam activity: it keeps the database name and superelement
 * number as observable, serializable properties and turns them into the Preframe command line.
 * Changes to the database name, the superelement number or the activity name each call
 * BuildCommandLine, so the arguments follow those edits. The job supplies the default superelement
 * number. When no command input file is set, the input mode is locked to interactive. A local
 * command input file is copied into the workspace before a run, and *T#.FEM is the only output
 * pattern.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using GALDALOR.Commons.ObservableModel;
using log4net;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class PreframeActivity : SesamActivity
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
            ObservableProperty.Register<PreframeActivity, int>(
                x => x.SuperElementNumber,
                1,
                PropertyMetadataOptions.IsViewModel | PropertyMetadataOptions.IsSerializable | PropertyMetadataOptions.SendOnChanged,
                SupperElementChanged);

        /// <summary>
        /// Defaults to true, and nothing in this class changes it.
        /// </summary>
        private static readonly ObservableProperty<bool> IsSuperElementNumberEnabledProperty =
            ObservableProperty.Register<PreframeActivity, bool>(x => x.IsSuperElementNumberEnabled, true, PropertyMetadataOptions.IsNotifyDependencyChanged);

        /// <summary>
        /// Registered without a default value. ValidateDatabaseName reports null or empty names,
        /// and OnDatabaseNameChanged rebuilds the command line, because /NAME carries this value.
        /// </summary>
        private static readonly ObservableProperty<string> DatabaseNameProperty =
            ObservableProperty.Register<PreframeActivity, string>(
                x => x.DatabaseName,
                PropertyMetadataOptions.IsViewModel | PropertyMetadataOptions.IsSerializable | PropertyMetadataOptions.SendOnChanged,
                ValidateDatabaseName,
                OnDatabaseNameChanged);

        /// <summary>
        /// SetPropertyStatus is sealed in this class, so this constructor call runs exactly this
        /// version and no subclass override.
        /// </summary>
        public PreframeActivity()
        {
            SetPropertyStatus();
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


        [PropertyOrder(4)]
        [Category("General")]
        [Browsable(true)]
        [Description("Database name")]
        public string DatabaseName
        {
            get { return GetValue(DatabaseNameProperty); }
            set { SetValue(DatabaseNameProperty, value); }
        }

        [Browsable(false)]
        public bool IsSuperElementNumberEnabled
        {
            get { return GetValue(IsSuperElementNumberEnabledProperty); }
            set { SetValue(IsSuperElementNumberEnabledProperty, value); }
        }

        public override string CmdInputFileFilter
        {
            get
            {
                return @"JNL Files |*.jnl";
            }
        }

        /// <summary>
        /// Setting SuperElementNumber here fires SupperElementChanged, which rebuilds the command
        /// line before the base applies its own job defaults.
        /// </summary>
        public override void ApplyJobDefaultValue()
        {
            Job job = FindJob();
            SuperElementNumber = job.DefaultSuperElementNumber;

            base.ApplyJobDefaultValue();
        }

        /// <summary>
        /// A file is copied only when a command file is set and it is marked local. Unlike Stofat,
        /// no default journal is ever generated.
        /// </summary>
        protected override void PrepareCmdInputFile()
        {
            if (!string.IsNullOrWhiteSpace(CmdInputFile) && UseLocalCmdInputFile)
            {
                CopyCmdInputFileToWorkspace();
            }
        }

        /// <summary>
        /// Preframe needs no repository files copied into the workspace, so no copy statements are
        /// produced.
        /// </summary>
        protected override IEnumerable<string> GetCopyInputFilesStatements()
        {
            return new List<string>();
        }

        [Browsable(false)]
        public override string ApplicationName
        {
            get { return SesamApplication.Preframe.ToString(); }
        }

        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            get
            {
                return new List<string>();
            }
        }

        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get
            {
                return new List<string>
                           {
                               @"*T#.FEM"
                           };
            }
        }

        protected override bool IsRunAsBackground()
        {
            return InputMode == InputMode.Background;
        }

        /// <summary>
        /// Example: DatabaseName "Frame1", no command file, Interactive mode, status New and
        /// superelement 1 give /NAME="Frame1" /INTER=PICK /STAT=New /WRITE-SUPER=1
        /// /PL-FO=WINDOWS-PRINTER. The status is written as the enum member's name.
        /// </summary>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            var builder = new StringBuilder();

            builder.AppendFormat("/NAME=\"{0}\" ", DatabaseName);
            if (!string.IsNullOrEmpty(CmdInputFile))
            {
                builder.AppendFormat("/COMM=\"{0}\" ", GetRuntimeCmdInputFile());
            }

            // Every mode other than Interactive, including Background, runs in line mode with
            // /FORCED-EXIT appended.
            builder.AppendFormat("/INTER={0} ", InputMode == InputMode.Interactive ? "PICK" : "LINE /FORCED-EXIT");
            builder.AppendFormat("/STAT={0} ", DatabaseStatus);
            builder.AppendFormat("/WRITE-SUPER={0} ", SuperElementNumber);
            builder.Append("/PL-FO=WINDOWS-PRINTER");
            return builder.ToString();
        }

        /// <summary>
        /// The input mode can be edited only when a command file exists. Otherwise it is reset to
        /// Interactive on every call, so an earlier Background choice does not survive clearing the
        /// command file.
        /// </summary>
        protected sealed override void SetPropertyStatus()
        {
            bool isInCmdFile = !string.IsNullOrWhiteSpace(CmdInputFile);

            IsInputModeEnabled = isInCmdFile;
            if (!isInCmdFile)
            {
                InputMode = InputMode.Interactive;
            }
        }

        private static void ValidateDatabaseName(PreframeActivity activity, string databaseName, ValidationArgs args)
        {
            if (string.IsNullOrEmpty(databaseName))
            {
                args.AddError("Database Name can not be null or empty.");
            }
        }

        /// <summary>
        /// The 'as' cast with a null check means a sender of another type is ignored rather than
        /// throwing.
        /// </summary>
        private static void OnDatabaseNameChanged(ObservableObject observableObject, ObservablePropertyChangedEventArgs e)
        {
            var activity = observableObject as PreframeActivity;
            if (activity != null)
            {
                activity.BuildCommandLine();
            }
        }

        /// <summary>
        /// After the base upgrade, a blank database name is filled from the activity name; for
        /// example, an activity "Frame1" gets DatabaseName "Frame1". That assignment fires
        /// OnDatabaseNameChanged.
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
        /// For a new database, the database name follows the activity name, so renaming "A" to "B"
        /// sets DatabaseName to "B". In any other status, the old database name is kept. The
        /// command line is rebuilt in both cases.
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
        /// InputMode is collected as a commented property exactly when its editor is disabled,
        /// which means no command file is set.
        /// </summary>
        public override void CollectCommentProperties()
        {
            CollectCommentedProperties(!IsInputModeEnabled, InputModeProperty);
        }

        /// <summary>
        /// The cast throws if the sender is not a PreframeActivity. The command line is rebuilt
        /// because /WRITE-SUPER carries this number.
        /// </summary>
        private static void SupperElementChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
        {
            PreframeActivity stofatActivity = (PreframeActivity)sender;
            stofatActivity.BuildCommandLine();
        }
    }
}
