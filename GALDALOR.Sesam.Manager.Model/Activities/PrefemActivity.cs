/*
 * Models the activity that runs Prefem, holding a superelement number and a database name as
 * observable properties and turning them into a command line. No default command file is
 * generated: PrepareCmdInputFile only copies a user-given .jnl into the workspace when
 * UseLocalCmdInputFile holds, and GetCopyInputFilesStatements always returns an empty list.
 * Changes to the database name, the superelement number or the activity name all rebuild the
 * command line. SetPropertyStatus makes InputMode editable only when a command file is given and
 * otherwise forces Interactive mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Common;
using log4net;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class PrefemActivity : SesamActivity
    {
        #region Constructor, Properties and methods

        public PrefemActivity()
        {
            this.SetPropertyStatus();
        }

        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #region Properties

        [Category("General")]
        [Description("Superelement number - an identifier of the superelement")]
        [PropertyOrder(15)]
        [Browsable(true)]
        public int SuperElementNumber
        {
            get { return this.GetValue(SuperElementNumberProperty); }
            set { this.SetValue(SuperElementNumberProperty, value); }
        }

        /// <summary>
        /// Defaults to 1. Each change rebuilds the command line, because the value is written out
        /// as /WRITE-SUPER.
        /// </summary>
        private static readonly ObservableProperty<int> SuperElementNumberProperty =
            ObservableProperty.Register<PrefemActivity, int>(x => x.SuperElementNumber,
                1,
                PropertyMetadataOptions.EnableTracking | PropertyMetadataOptions.AffectsArrange,
                SupperElementChanged);

        [Browsable(false)]
        public bool IsSuperElementNumberEnabled
        {
            get { return this.GetValue(IsSuperElementNumberEnabledProperty); }
            set { this.SetValue(IsSuperElementNumberEnabledProperty, value); }
        }

        private static readonly ObservableProperty<bool> IsSuperElementNumberEnabledProperty =
            ObservableProperty.Register<PrefemActivity, bool>(x => x.IsSuperElementNumberEnabled,
                        true, PropertyMetadataOptions.SuppressTracking);

        [Category("General")]
        [PropertyOrder(4)]
        [Description("Database name")]
        [Browsable(true)]
        public string DatabaseName
        {
            get { return GetValue(DatabaseNameProperty); }
            set { SetValue(DatabaseNameProperty, value); }
        }

        private static readonly ObservableProperty<string> DatabaseNameProperty =
            ObservableProperty.Register<PrefemActivity, string>(x => x.DatabaseName,
                PropertyMetadataOptions.EnableTracking | PropertyMetadataOptions.AffectsArrange,
                ValidateDatabaseName,
                OnDatabaseNameChanged);

        #endregion Properties

        #region Methods

        public override void ApplyJobDefaultValue()
        {
            Job job = this.FindJob();
            // Takes the job's DefaultSuperElementNumber, whereas Postresp_time uses
            // DefaultTopSuperElementNumber.
            SuperElementNumber = job.DefaultSuperElementNumber;
            base.ApplyJobDefaultValue();
        }

        public override string CmdInputFileFilter
        {
            get { return "JNL Files |*.jnl"; }
        }

        protected override void PrepareCmdInputFile()
        {
            // With no command file nothing is prepared, since this activity has no default .jnl to
            // generate.
            if (!string.IsNullOrWhiteSpace(CmdInputFile) 
                && UseLocalCmdInputFile)
            {
                //Copy the specified .jnl (or .dpt, .par) file to current workspace
                CopyCmdInputFileToWorkspace();
            }
        }

        protected override IEnumerable<string> GetCopyInputFilesStatements()
        {
            // Returns an empty list rather than null, so no input files are ever copied for
            // Prefem.
            return new List<string>();
        }

        [Browsable(false)]
        override public string ApplicationName
        {
            get { return SesamApplication.Prefem.ToString(); }
        }

        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            get { return new List<string>(); }
        }

        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            // Prefem declares FEM output files matching this pattern and no input patterns.
            get { return new List<string> { "*T#.FEM" }; }
        }

        protected override bool IsRunAsBackground()
        {
            return this.InputMode == InputMode.Background;
        }

        /// <summary>
        /// Example: DatabaseName "Db", no command file, Background mode, status New, superelement 3
        /// gives: /NAME="Db" /INTER=LINE /FORCED-EXIT /STAT=New /WRITE-SUPER=3
        /// /PL-FO=WINDOWS-PRINTER. Because of IsNullOrEmpty, a whitespace-only CmdInputFile still
        /// emits /COMM.
        /// </summary>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("/NAME=\"{0}\" ", DatabaseName);

            if (!string.IsNullOrEmpty(CmdInputFile))
            {
                sb.AppendFormat("/COMM=\"{0}\" ", GetRuntimeCmdInputFile());
            }

            // Non-interactive runs also get /FORCED-EXIT, appended after LINE.
            sb.AppendFormat("/INTER={0} ", (this.InputMode == InputMode.Interactive) ? "PICK" : "LINE /FORCED-EXIT");
            sb.AppendFormat("/STAT={0} ", this.DatabaseStatus);
            sb.AppendFormat("/WRITE-SUPER={0} ", SuperElementNumber);
            sb.Append("/PL-FO=WINDOWS-PRINTER");
            return sb.ToString();
        }

        /// <summary>
        /// Make sure that only basic properties are available to UI for Continue (as pre-condition) and Restart (as pre-condition)
        /// </summary>
        protected sealed override void SetPropertyStatus()
        {
            bool isUseAdvancedCommandInputFile = !string.IsNullOrWhiteSpace(CmdInputFile);
            // Recomputes the same test as isUseAdvancedCommandInputFile, so InputMode is editable
            // exactly when a command file is set.
            IsInputModeEnabled = !string.IsNullOrWhiteSpace(CmdInputFile);
            if (!isUseAdvancedCommandInputFile)
                InputMode = InputMode.Interactive;
        }

        private static void ValidateDatabaseName(PrefemActivity activity, String databaseName,
            ValidationArgs args)
        {
            if (String.IsNullOrEmpty(databaseName))
                args.AddError("Database Name can not be null or empty.");
        }

        private static void OnDatabaseNameChanged(ObservableObject observableObject,
                                                  ObservablePropertyChangedEventArgs e)
        {
            PrefemActivity activity = observableObject as PrefemActivity;
            if (activity == null)
                return;
            activity.BuildCommandLine();
        }

        protected override void UpgradeActivity()
        {
            base.UpgradeActivity();
            if (string.IsNullOrWhiteSpace(DatabaseName))
            {
                DatabaseName = Name;
            }
        }

        public override void CollectCommentProperties()
        {
            base.CollectCommentProperties();
            // Only InputMode is collected here, as this activity has no enable flag for the
            // superelement number.
            CollectCommentedProperties(!IsInputModeEnabled, InputModeProperty);
        }

        /// <summary>
        /// Unlike Postresp_time, a new superelement number only rebuilds the command line and
        /// starts no file detection.
        /// </summary>
        private static void SupperElementChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
        {
            var activity = (PrefemActivity)sender;
            activity.BuildCommandLine();
        }

        protected override void OnNameChanged(string oldName, string newName)
        {
            base.OnNameChanged(oldName, newName);
            // The database name tracks the activity name only while the database is new. It is set
            // under SuspendUndo so the change adds no undo step.
            if (this.DatabaseStatus == DatabaseStatus.New)
            {
                using (this.SuspendUndo())
                {
                    DatabaseName = Name;
                }
            }
            BuildCommandLine();
        }

        #endregion Methods

        #endregion Constructor, Properties and methods
    }
}
