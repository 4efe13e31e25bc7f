/*
 * Describes one activity that runs the program named by SesamApplication.Presel, with a database
 * name and a superelement number that go straight into its command line. Changes to either value
 * rebuild the command line through the property callbacks registered in the static constructor.
 * While the database status is New, renaming the activity also renames the database, with undo
 * suspended. UpgradeActivity fills in an empty database name from Name. Input copy statements are
 * produced only for a new database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using GALDALOR.Sesam.Manager.Model;
using log4net;
using GALDALOR.Commons.ObservableModel;
using System.Linq.Expressions;
using System.Reflection;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class PreselActivity : SesamActivity
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly ObservableProperty<int> SuperElementNumberProperty;
        private static readonly ObservableProperty<bool> IsSuperElementNumberEnabledProperty;
        private static readonly ObservableProperty<string> DatabaseNameProperty;
        
        /// <summary>
        /// SuperElementNumber defaults to 1 and DatabaseName has no explicit default. Both are
        /// undoable, affect the command, and copy their default when a job is created. Each one
        /// rebuilds the command line when it changes, and DatabaseName also has a validator.
        /// </summary>
        static PreselActivity()
        {
            SuperElementNumberProperty = ObservableProperty.Register<PreselActivity, int>(x => x.SuperElementNumber, 1, PropertyMetadataOptions.Undoable | PropertyMetadataOptions.ValueImpactCommand | PropertyMetadataOptions.CopyDefaultValueOnCreatingJob, SupperElementChanged);
            IsSuperElementNumberEnabledProperty = ObservableProperty.Register<PreselActivity, bool>(x => x.IsSuperElementNumberEnabled, true, PropertyMetadataOptions.SensitiveToStatusChange);
            DatabaseNameProperty = ObservableProperty.Register<PreselActivity, string>(x => x.DatabaseName, PropertyMetadataOptions.Undoable | PropertyMetadataOptions.ValueImpactCommand | PropertyMetadataOptions.CopyDefaultValueOnCreatingJob, ValidateDatabaseName, OnDatabaseNameChanged);
        }

        public PreselActivity()
        {
            this.SetPropertyStatus();
        }        

        #region  Properties
            
        [Category("General"), Description("Superelement number - an identifier of the superelement"), Browsable(true), PropertyOrder(15)]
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

        [Category("General"), Description("Database name"), Browsable(true), PropertyOrder(4)]
        public string DatabaseName
        {
            get { return GetValue(DatabaseNameProperty); }
            set { SetValue(DatabaseNameProperty, value); }
        }

        #endregion

        #region OverridedMembers

        public override string CmdInputFileFilter
        {
            get
            {
                return "JNL Files |*.jnl";
            }
        }

        /// <summary>
        /// Takes the job's DefaultTopSuperElementNumber before the base defaults are applied. The
        /// assignment fires SupperElementChanged, which rebuilds the command line.
        /// </summary>
        public override void ApplyJobDefaultValue()
        {
            var job = FindJob();
            SuperElementNumber = job.DefaultTopSuperElementNumber;
            base.ApplyJobDefaultValue();
        }

        protected override void PrepareCmdInputFile()
        {
            if (!string.IsNullOrWhiteSpace(this.CmdInputFile) && this.UseLocalCmdInputFile)
            {
                this.CopyCmdInputFileToWorkspace();
            }
        }

        /// <summary>
        /// Only a new database gets input copy statements, and they come from the base class.
        /// Otherwise this returns null.
        /// </summary>
        protected override IEnumerable<string> GetCopyInputFilesStatements()
        {
            if (!this.IsDatabaseNew)
            {
                return null;
            }

            return base.GetCopyInputFilesStatements();
        }

        [Browsable(false)]
        public override string ApplicationName
        {
            get { return SesamApplication.Presel.ToString(); }
        }

        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            get
            {
                return new List<string> { "*T#.FEM" };
            }
        }

        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get
            {
                return new List<string> { "*T#.FEM" };
            }
        }

        protected override bool IsRunAsBackground()
        {
            return this.InputMode == InputMode.Background;
        }

        /// <summary>
        /// Example: DatabaseName a"b, no command file, Interactive mode, status New and
        /// superelement 1 give /NAME="ab" /INTER=PICK /STAT=New /WRITE-SUPER=1
        /// /PL-FO=WINDOWS-PRINTER. Quotes are stripped so the name cannot end the quoted value
        /// early. A null name produces /NAME="".
        /// </summary>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            StringBuilder commandLine = new StringBuilder();
            string databaseName = this.DatabaseName == null ? null : this.DatabaseName.Replace("\"", string.Empty);
            commandLine.AppendFormat("/NAME=\"{0}\" ", databaseName);

            if (!string.IsNullOrEmpty(this.CmdInputFile))
            {
                commandLine.AppendFormat("/COMM=\"{0}\" ", this.GetRuntimeCmdInputFile());
            }

            commandLine.AppendFormat("/INTER={0} ", this.InputMode == InputMode.Interactive ? "PICK" : "LINE /FORCED-EXIT");
            commandLine.AppendFormat("/STAT={0} ", this.DatabaseStatus);
            commandLine.AppendFormat("/WRITE-SUPER={0} ", this.SuperElementNumber);
            commandLine.Append("/PL-FO=WINDOWS-PRINTER");

            return commandLine.ToString();
        }

        /// <summary>
        /// Sealed because the constructor calls it. Same rule as the other activities: no command
        /// file means Interactive mode with its control disabled.
        /// </summary>
        protected sealed override void SetPropertyStatus()
        {
            bool commandFileSpecified = !string.IsNullOrWhiteSpace(this.CmdInputFile);
            IsInputModeEnabled = commandFileSpecified;

            if (!commandFileSpecified)
            {
                InputMode = InputMode.Interactive;
            }
        }

        public override void CollectCommentProperties()
        {
            base.CollectCommentProperties();

            // InputMode is reported as commented while its control is disabled.
            CollectCommentedProperties(!IsInputModeEnabled
                , InputModeProperty);
        }

        #endregion

        #region Valdations

        /// <summary>
        /// Uses a direct cast, so it assumes the property was only registered on PreselActivity.
        /// </summary>
        private static void SupperElementChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
        {
            var m = (PreselActivity)sender;
            m.BuildCommandLine();
        }

        /// <summary>
        /// Only null or empty names fail. A name made only of spaces passes here, although
        /// UpgradeActivity treats one as missing.
        /// </summary>
        private static void ValidateDatabaseName(PreselActivity activity, string databaseName, ValidationArgs args)
        {
            if (string.IsNullOrEmpty(databaseName))
            {
                args.AddError("Database Name can not be null or empty.");
            }
        }

        private static void OnDatabaseNameChanged(ObservableObject observableObject, ObservablePropertyChangedEventArgs e)
        {
            PreselActivity preselActivity = observableObject as PreselActivity;
            if (preselActivity != null)
            {
                preselActivity.BuildCommandLine();
            }
        }

        #endregion

        /// <summary>
        /// Runs after the base upgrade. An activity saved without a database name takes its own
        /// Name.
        /// </summary>
        protected override void UpgradeActivity()
        {
            base.UpgradeActivity();

            if (string.IsNullOrWhiteSpace(this.DatabaseName))
            {
                this.DatabaseName = this.Name;
            }
        }

        /// <summary>
        /// Only while DatabaseStatus is New is the database name kept equal to the activity name.
        /// SuspendUndo keeps that derived change from being recorded as a separate undo step. The
        /// command line is rebuilt afterwards whatever the status.
        /// </summary>
        protected override void OnNameChanged(string oldName, string newName)
        {
            base.OnNameChanged(oldName, newName);

            if (this.DatabaseStatus == DatabaseStatus.New)
            {
                using (SuspendUndo())
                {
                    this.DatabaseName = this.Name;
                }
            }
          
            this.BuildCommandLine();
        }
    }
}
