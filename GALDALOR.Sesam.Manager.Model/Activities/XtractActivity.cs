namespace GALDALOR.Sesam.Manager.Model.Activities
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using GALDALOR.Commons.ObservableModel;
    using GALDALOR.Sesam.Manager.Common;
    using GALDALOR.Sesam.Manager.Model.Utilities;
    using log4net;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

    /// <summary>
    /// Represent xtract command line which bridge result file or FEM file to FEMVIEW database.
    /// Database files and command input file is internal constraint. Source files generally exists outside of workspace.
    /// It will copy necessary database file from source directory to workspace for local process and copy back to repository directory after it completed.
    /// Since database file are binary files, UI should forbid user take any edition on it.
    /// InputItems should hide database file entries while comment editor should not display comment of source files.
    /// Lacking of command and database file may considered as a valid status for this activity because that may happen in execution sequence.
    /// Also to be considered is duplication of backup files and database files which is prefixed by a sequence number.It causes confusion when hash value is generated.
    /// </summary>
    public class XtractActivity : SesamActivity
    {
        // DO NOT CHANGE THE VALUE OF THESE STRING CONSTANTS. This may break compatibility with old jnl file.
        #region Constants

        private const string ResultFileType = "Result file";
        private const string FEMFileType = "FEM-file";
        private const string VTFFileType = "VTF-file";

        #endregion

        #region Static Fields

        /// <summary>
        /// log4net
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// File type property.
        /// </summary>
        private static readonly ObservableProperty<string> FileTypeProperty =
            ObservableProperty.Register<XtractActivity, string>(x => x.FileType, ResultFileType, PropertyMetadataOptions.AffectsRule, OnFileTypeChanged);

        /// <summary>
        /// Identify if file type is enabled.
        /// </summary>
        private static readonly ObservableProperty<bool> IsFileTypeEnabledProperty =
            ObservableProperty.Register<XtractActivity, bool>(x => x.IsFileTypeEnabled, true, PropertyMetadataOptions.Transient);

        /// <summary>
        /// Graphic driver property.
        /// </summary>
        private static readonly ObservableProperty<GraphicDriver> GraphicDriverProperty =
            ObservableProperty.Register<XtractActivity, GraphicDriver>(x => x.GraphicDriver, GALDALOR.Sesam.Manager.Model.Activities.GraphicDriver.Hardware, PropertyMetadataOptions.AffectsRule, OnGraphicDriverChanged);

        /// <summary>
        /// Primary file property.
        /// Relative path is only supported when job has been saved.
        /// </summary>
        private static readonly ObservableProperty<string> PrimaryFileProperty =
            ObservableProperty.Register<XtractActivity, string>(x => x.PrimaryFile, string.Empty, PropertyMetadataOptions.AffectsRule,
                                                                (owner, s, args) => Activity.ValidateFileExtension(s, IOHelper.GetFileExtensionsFromFilter(owner.PrimaryFileFilter), args),
                                                                OnPrimaryFilechanged,
                                                                coerce: (owner, s) => Activity.CoerceRelativePathToJobWorkspace(owner, s, true));

        /// <summary>
        /// Identify if primary file field should be enabled.
        /// </summary>
        private static readonly ObservableProperty<bool> IsPrimaryFileEnableProperty =
            ObservableProperty.Register<XtractActivity, bool>(x => x.IsPrimaryFileEnabled, true, PropertyMetadataOptions.Transient);

        /// <summary>
        /// File filter of primary file.
        /// </summary>
        private static readonly ObservableProperty<string> PrimaryFileFilterProperty =
            ObservableProperty.Register<XtractActivity, string>(x => x.PrimaryFileFilter, "R-files |*.SIF;*.SIN;*.SIU", PropertyMetadataOptions.Transient);

        /// <summary>
        /// Super element number property.
        /// </summary>
        private static readonly ObservableProperty<int> SuperElementNumberProperty =
            ObservableProperty.Register<XtractActivity, int>(x => x.SuperElementNumber, 1, PropertyMetadataOptions.AffectsRule, OnSuperelementChanged);

        /// <summary>
        /// Identify if super element number field should be enabled.
        /// </summary>
        private static readonly ObservableProperty<bool> IsSuperElementNumberEnabledProperty =
            ObservableProperty.Register<XtractActivity, bool>(x => x.IsSuperElementNumberEnabled, true, PropertyMetadataOptions.Transient);

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="XtractActivity"/> class.
        /// </summary>
        public XtractActivity()
        {
            // Runs in the constructor so that the enabled flags and the primary file filter match
            // the initial FileType and CmdInputFile.
            this.SetPropertyStatus();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets ApplicationName.
        /// </summary>
        [Browsable(false)]
        public override string ApplicationName
        {
            get
            {
                return SesamApplication.Xtract.ToString();
            }
        }

        /// <summary>
        ///  Gets default cmd input file.
        /// </summary>
        [Browsable(false)]
        public override string DefaultCmdInputFile
        {
            get
            {
                return "Xtract_in.jnl";
            }
        }

        /// <summary>
        /// Gets a value indicating whether UseDefaultCmdInputFile.
        /// </summary>
        [Browsable(false)]
        public override bool UseDefaultCmdInputFile
        {
            get
            {
                // The default command input file is used whenever CmdInputFile is blank.
                return string.IsNullOrWhiteSpace(this.CmdInputFile);
            }
        }

        /// <summary>
        /// Gets or sets SuperElementNumber.
        /// </summary>
        [Category("General")]
        [Browsable(true)]
        [PropertyOrder(15)]
        [Description("Superelement number - an identifier of the superelement")]
        public int SuperElementNumber
        {
            get
            {
                return this.GetValue(SuperElementNumberProperty);
            }

            set
            {
                this.SetValue(SuperElementNumberProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsSuperElementNumberEnabled.
        /// </summary>
        [Browsable(false)]
        public bool IsSuperElementNumberEnabled
        {
            get
            {
                return this.GetValue(IsSuperElementNumberEnabledProperty);
            }

            set
            {
                this.SetValue(IsSuperElementNumberEnabledProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets PrimaryFile.
        /// </summary>
        [PropertyOrder(19)]
        [Category("General")]
        [Browsable(true)]
        [Description("Primary file to be processed")]
        public string PrimaryFile
        {
            get
            {
                return this.GetValue(PrimaryFileProperty);
            }

            set
            {
                this.SetValue(PrimaryFileProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets PrimaryFileFilter.
        /// </summary>
        [Browsable(false)]
        public string PrimaryFileFilter
        {
            get
            {
                return this.GetValue(PrimaryFileFilterProperty);
            }

            set
            {
                this.SetValue(PrimaryFileFilterProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsPrimaryFileEnabled.
        /// </summary>
        [Browsable(false)]
        public bool IsPrimaryFileEnabled
        {
            get
            {
                return this.GetValue(IsPrimaryFileEnableProperty);
            }

            set
            {
                this.SetValue(IsPrimaryFileEnableProperty, value);
            }
        }

        [Category("General")]
        [Browsable(true)]
        [PropertyOrder(29)]
        [Description("Graphic driver to use")]
        public GraphicDriver GraphicDriver
        {
            get
            {
                return GetValue(GraphicDriverProperty);
            }
            set
            {
                SetValue(GraphicDriverProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets FileType.
        /// </summary>
        [PropertyOrder(18)]
        [Category("General")]
        [Description("File type to be processed")]
        [Browsable(true)]
        public string FileType
        {
            get
            {
                return this.GetValue(FileTypeProperty);
            }

            set
            {
                this.SetValue(FileTypeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsFileTypeEnabled.
        /// </summary>
        [Browsable(false)]
        public bool IsFileTypeEnabled
        {
            get
            {
                return this.GetValue(IsFileTypeEnabledProperty);
            }

            set
            {
                this.SetValue(IsFileTypeEnabledProperty, value);
            }
        }

        /// <summary>
        /// Gets CmdInputFileFilter.
        /// </summary>
        public override string CmdInputFileFilter
        {
            get
            {
                return "JNL Files |*.jnl";
            }
        }

        /// <summary>
        /// Gets FileTypes.
        /// </summary>
        public string[] FileTypes
        {
            get
            {
                // These values must stay equal to the constants that DetectPrimaryFile and
                // UpdatePrimaryFileFilter switch on.
                return new[] { ResultFileType, FEMFileType, VTFFileType };
            }
        }

        /// <summary>
        /// Gets Expected input file patterns, this property is used to search file in workspace.
        /// </summary>
        protected override IEnumerable<string> InputFilePatterns
        {
            get
            {
                return new List<string>
                {
                    "*T#.FEM",
                    "*L#.FEM",
                    "*R#.SI?",
                    "*.vtf"
                };
            }
        }

        /// <summary>
        /// Gets Expected output file patterns, this property is used to search file in workspace.
        /// </summary>
        protected override IEnumerable<string> OutputFilePatterns
        {
            get
            {
                // No workspace files are reported as outputs.
                return new List<string>();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Applies Job default value.
        /// </summary>
        public override void ApplyJobDefaultValue()
        {
            var job = FindJob();
            // The FindJob result is used without a null check; the job's default top superelement
            // number replaces the current one.
            SuperElementNumber = job.DefaultTopSuperElementNumber;

            base.ApplyJobDefaultValue();
        }

        public override string GetDefaultCmdInputFileContent()
        {
            if (string.IsNullOrWhiteSpace(PrimaryFile))
            {
                // Without a primary file the default journal holds only this comment line.
                return "% Primary file is not found.";
            }

            return XtractHelper.GetDefaultCmdInputFileContent(PrimaryFile, Workspace);
        }

        /// <summary>
        /// Get all input files that will be used by task.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<string> GetInputSesamFiles()
        {
            var files = new List<string>();

            try
            {
                if (File.Exists(CmdInputFile))
                {
                    files.Add(CmdInputFile);
                    // primary file will be included as well.
                    var primaryFile = JnlHelper.GetPrimaryFileForOpenCommand(CmdInputFile);
                    // The primary file is taken from the open command in the journal. A relative
                    // path is resolved against Workspace.
                    if (!string.IsNullOrEmpty(primaryFile)
                        && !Path.IsPathRooted(primaryFile))
                    {
                        primaryFile = Path.GetFullPath(Path.Combine(Workspace, primaryFile));
                    }

                    if (File.Exists(primaryFile))
                    {
                        files.Add(primaryFile);
                    }
                }
                else if (File.Exists(PrimaryFile))
                {
                    files.Add(PrimaryFile);
                }
            }
            catch (Exception e)
            {
                // Failures are logged and the files found so far are returned.
                Logger.Error("Error occurs when building input files.", e);
            }

            return files;
        }

        /// <summary>
        /// Perform on plan actions.
        /// </summary>
        /// <param name="needApplyJobValue">if need to apply workspace value from Job Activity.</param>
        public override void OnActivityInserted(bool needApplyJobValue)
        {
            base.OnActivityInserted(needApplyJobValue);

            // Detection runs with undo suspended so that the automatic change does not become an
            // undo step.
            using (SuspendUndo())
            {
                DetectPrimaryFile();
            }
        }

        /// <summary>
        /// Comment invisible input item property.
        /// </summary>
        public override void CollectCommentProperties()
        {
            base.CollectCommentProperties();

            // Each property is collected as commented while its field is disabled.
            this.CollectCommentedProperties(!this.IsSuperElementNumberEnabled, SuperElementNumberProperty);
            this.CollectCommentedProperties(!this.IsFileTypeEnabled, FileTypeProperty);
            this.CollectCommentedProperties(!this.IsPrimaryFileEnabled, PrimaryFileProperty);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Get command line args.
        /// </summary>
        /// <param name="usePredefined">
        /// if user provided cmd input file was not created, activity will create a new command input file with name <see cref="DefaultCmdInputFile"/>.
        ///  activity will use it when user provided command input file is not created.
        /// </param>
        /// <returns>command lined args.</returns>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            var args = new StringBuilder();

            // comm.
            if (!string.IsNullOrWhiteSpace(this.CmdInputFile))
            {
                args.AppendFormat("/COMM=\"{0}\" ", GetRuntimeCmdInputFile());
            }
            else if (usePredefined)
            {
                // Only the bare default name is passed, the same name that PrepareCmdInputFile
                // writes into Workspace.
                args.AppendFormat("/COMM=\"{0}\" ", this.DefaultCmdInputFile);
            }

            // The driver switch is the enum name in lower case; for example, Hardware gives
            // /hardware.
            args.AppendFormat("/{0}", this.GraphicDriver.ToString().ToLower());

            return args.ToString();
        }

        /// <summary>
        /// In some case, Job activity want to change xtract command line file and FEMVIEW database.
        /// Command line file may be changed and therefore it is required that Job activity want to file it to local
        /// before running all activity.
        /// </summary>
        protected override void PrepareCmdInputFile()
        {
            // A user command file is never regenerated; it is only copied locally when requested.
            if (!string.IsNullOrWhiteSpace(this.CmdInputFile))
            {
                if (UseLocalCmdInputFile)
                {
                    this.CopyCmdInputFileToWorkspace();
                }

                return;
            }

            // With no user command file, a default journal is written to the workspace on every
            // run, overwriting any earlier one.
            var defaultCmdInputFileName = Path.Combine(Workspace, DefaultCmdInputFile);
            var content = GetDefaultCmdInputFileContent();
            File.WriteAllText(defaultCmdInputFileName, content);
        }

        /// <summary>
        /// Return a collection of statements that copy input files from repository to workspace.
        /// Please note that if user-defined command input file is provided, no input file should be copied to workspace.
        /// It contains 2 parts.
        /// 1. Primary file.
        /// 2. R-file if primary file is not an SIN file.
        /// </summary>
        /// <returns>copy statements.</returns>
        protected override IEnumerable<string> GetCopyInputFilesStatements()
        {
            // if database is fresh, copy primary file as well as R-file.
            if (string.IsNullOrWhiteSpace(this.CmdInputFile) && this.DatabaseStatus == DatabaseStatus.New)
            {
                // Re-detection can change PrimaryFile before it is copied. A missing file, or one
                // outside the repository, yields null, meaning no copy statements.
                this.DetectPrimaryFile();

                if (!File.Exists(this.PrimaryFile))
                {
                    return null;
                }

                var primaryFile = new FileInfo(this.PrimaryFile);
                // if primary file is not inside repository, no need to copy it.
                if (primaryFile.FullName.StartsWith(this.GetRepository(), StringComparison.OrdinalIgnoreCase))
                {
                    // Must copy primary file to workspace.
                    var primaryFileCopyStatement = GenerateCopyStatement(
                        GenerateRepositoryFileName(primaryFile.Name),
                        CurrentWorkspaceIdentifier,
                        false);

                    var copyStatements = new List<string> { primaryFileCopyStatement };

                    // Copy R file as well if primary file is not a SIN file
                    if (!primaryFile.Extension.Equals(".SIN", StringComparison.OrdinalIgnoreCase))
                    {
                        var rFileCopyStatement = GenerateCopyStatement(
                                GenerateRepositoryFileName("R#H#" + primaryFile.Extension),
                                CurrentWorkspaceIdentifier,
                                false);
                        copyStatements.Add(rFileCopyStatement);
                    }

                    // Update primary file of xtract activity to be the one in workspace.
                    copyStatements.Add(string.Format("CurrentActivity.PrimaryFile = {0};",
                                                     GenerateWorkspaceFileName(primaryFile.Name)));

                    return copyStatements;
                }
            }

            return null;
        }


        protected override void BeforeExecutePreScript()
        {
            if (DatabaseStatus == DatabaseStatus.New)
            {
                // A new database is built from scratch, so database files already in the workspace
                // are deleted first.
                XtractHelper.DeleteDatabaseFiles(Workspace);
            }

            // Without a command input file the journal is generated from PrimaryFile. The run is
            // refused with an exception when no primary file is found after detection.
            if (UseDefaultCmdInputFile)
            {
                DetectPrimaryFile();

                if (!File.Exists(PrimaryFile))
                {
                    throw new Exception("Please specify a valid primary file.");
                }
            }
        }

        /// <summary>
        /// Xtract activity is expected to be running in background mode.
        /// </summary>
        /// <returns>Always True .</returns>
        protected override bool IsRunAsBackground()
        {
            // Runs in background regardless of whether a command input file is set.
            return true;
        }

        /// <summary>
        /// When database status has been changed, some sensible properties should be taken actions.
        ///  like clear primary file.
        /// </summary>
        protected override void OnDatabaseStatusChanged()
        {
            base.OnDatabaseStatusChanged();

            if (this.DatabaseStatus == DatabaseStatus.New)
            {
                // A fresh database starts without a primary file. The empty value makes
                // OnPrimaryFilechanged return early, so SuperElementNumber keeps its value.
                PrimaryFile = string.Empty;
            }
        }


        protected override void UpdatePropertyWhenTaskCompleted()
        {
            // After a completed run the database exists. Later runs therefore see Old and neither
            // delete database files nor copy the primary file again.
            DatabaseStatus = DatabaseStatus.Old;
        }

        /// <summary>
        /// Enable or disable input fields depending on whether a command input file is given.
        /// </summary>
        protected sealed override void SetPropertyStatus()
        {
            var hasCmdInputFile = !string.IsNullOrWhiteSpace(CmdInputFile);
            IsFileTypeEnabled = !hasCmdInputFile;
            IsPrimaryFileEnabled = !hasCmdInputFile;
            // The superelement number is disabled for VTF files, and also whenever a command input
            // file is set.
            IsSuperElementNumberEnabled = !FileType.Equals(VTFFileType) && !hasCmdInputFile;
            UpdatePrimaryFileFilter();
        }

        private static void OnFileTypeChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
        {
            var activity = (XtractActivity)sender;

            // Status is updated first so that PrimaryFileFilter matches the new file type before
            // DetectPrimaryFile assigns a path. PrimaryFile is validated against the extensions of
            // that filter.
            activity.SetPropertyStatus();
            activity.DetectPrimaryFile();
        }

        private static void OnSuperelementChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
        {
            var activity = (XtractActivity)sender;

            activity.DetectPrimaryFile();
        }

        private static void OnGraphicDriverChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
        {
            var activity = (XtractActivity)sender;

            activity.BuildCommandLine();
        }

        private static void OnPrimaryFilechanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
        {
            var activity = (XtractActivity)sender;
            var filePath = e.NewValue as string;

            if (string.IsNullOrWhiteSpace(filePath))
            {
                return;
            }

            if (activity.FileType != VTFFileType)
            {
                // The superelement number is read from the file name, with prefix R for result
                // files and T for FEM files. VTF files are skipped, which matches the disabled
                // superelement field for that type.
                var superelementNumber = SesamFileHelper.GetSuperelementNumberFromFile(Path.GetFileName(filePath), activity.FileType.Equals(ResultFileType) ? "R" : "T");
                // Assigned only on a real difference, because each change of SuperElementNumber
                // runs DetectPrimaryFile, which may replace the chosen primary file.
                if (activity.SuperElementNumber != superelementNumber)
                {
                    activity.SuperElementNumber = superelementNumber;
                }
            }
        }

        /// <summary>
        /// Update PrimaryFile base on other properties when needed.
        /// </summary>
        private void DetectPrimaryFile()
        {
            var repository = GetRepository();

            // Without an existing repository no detection takes place and PrimaryFile is left
            // alone.
            if (!Directory.Exists(repository))
            {
                return;
            }

            // A primary file chosen outside the repository is kept as it is. Only an empty path or
            // one under the repository is re-detected.
            if (!string.IsNullOrWhiteSpace(PrimaryFile) && !PrimaryFile.StartsWith(repository))
            {
                return;
            }

            // Any other FileType leaves PrimaryFile unchanged.
            switch (FileType)
            {
                case ResultFileType:
                    PrimaryFile = SesamFileHelper.FindResultFile(repository, PrimaryFile, SuperElementNumber);
                    break;
                case FEMFileType:
                    PrimaryFile = SesamFileHelper.FindTFile(repository, PrimaryFile, SuperElementNumber);
                    break;
                case VTFFileType:
                    PrimaryFile = SesamFileHelper.FindVTFFile(repository, PrimaryFile);
                    break;
            }
        }

        private void UpdatePrimaryFileFilter()
        {
            switch (FileType)
            {
                case ResultFileType:
                    PrimaryFileFilter = "R-files |*.SIF;*.SIN;*.SIU";
                    break;
                case FEMFileType:
                    PrimaryFileFilter = "FEM Files |*.FEM";
                    break;
                case VTFFileType:
                    PrimaryFileFilter = "VTF Files |*.VTF";
                    break;
            }
        }

        #endregion
    }
}
