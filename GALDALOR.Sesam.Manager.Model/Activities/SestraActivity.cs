/*
 * Configures and runs one Sestra analysis step inside a job. Observable properties hold the
 * analysis type, file folders and prefixes, and solver options; changing AnalysisType runs
 * OnAnalysisTypeChanged, which sets every Is…Enabled flag, rebuilds the command line, revalidates
 * the program version and publishes a change message. Before a run, PrepareCmdInputFile copies or
 * generates the command input file, and the copy-statement methods list FEM inputs to bring from
 * the repository into the workspace and result files to send back. After a run, CheckExecutionLog
 * renames FOR007 and reports errors from SESTRA.LIS, and the Get…SesamFiles methods search the
 * resolved folders. Folder and prefix come from the properties, or for UserDefined from INAM/LNAM
 * entries parsed out of CmdInputFile, and tension-compression runs use a separate executable
 * chosen by a version comparison.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Utilities;
using GALDALOR.Sesam.Manager.Task.Util;
using log4net;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class SestraActivity : SesamActivity
    {
        /// <summary>
        /// The two distributed-load names seed distributedLoads, and the constructor copies both
        /// into StoreForPostprocessing, so a new activity starts with both load kinds selected.
        /// </summary>
        internal const string BeamLoads = "Beam distributed loads";
        internal const string SurfaceLoads = "Surface distributed loads";
        /// <summary>
        /// Command-line argument returned by GetCommandLineArgs for tension-compression runs; the
        /// file it names matches the name DefaultCmdInputFile returns for that analysis type.
        /// </summary>
        internal const string DefaultTensionCompressionParameter = "-InputFile tensioncompression.inp";
        /// <summary>
        /// Keys passed to SestraHelper.GetInputPrefixFromSestraInp to read the input-file prefix
        /// (INAM) and the load-file prefix (LNAM) out of a user-defined command input file.
        /// </summary>
        internal const string INAM = "INAM";
        internal const string LNAM = "LNAM";
        /// <summary>
        /// Name of the command input file for every analysis type except TensionCompression;
        /// PrepareCmdInputFile also writes a file with this name into the workspace for
        /// tension-compression runs.
        /// </summary>
        internal const string SestraInpFile = "Sestra.inp";

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Hides the base AnalysisType registration so this class gets its own default (Static) and
        /// a change callback; every change of the value runs OnAnalysisTypeChanged, which is where
        /// all enable flags and the command line are recomputed.
        /// </summary>
        new private static readonly ObservableProperty<SestraAnalysisType> AnalysisTypeProperty =
            ObservableProperty.Register<SestraActivity, SestraAnalysisType>(x => x.AnalysisType,
                SestraAnalysisType.Static, PropertyMetadataOptions.AffectsBuildCommandLine,
                (o, args) => o.OnAnalysisTypeChanged());

        /// <summary>
        /// Holds the two selectable load names; DistributedLoads returns this same instance, and
        /// the constructor builds StoreForPostprocessing from its first and second entries.
        /// </summary>
        private readonly ObservableCollection<string> distributedLoads = new ObservableCollection<string> {BeamLoads, SurfaceLoads};

        /// <summary>
        /// The final delegate passes each value assigned to InputFilePath through
        /// CoerceRelativePathToJobWorkspace with the flag set to true; OutputFilePath and
        /// LoadFilePath are registered the same way.
        /// </summary>
        private static readonly ObservableProperty<string> InputFilePathProperty =
            ObservableProperty.Register<SestraActivity, string>(x => x.InputFilePath, string.Empty, PropertyMetadataOptions.AffectsBuildCommandLine, null, null,
                null,
                (owner, s) => CoerceRelativePathToJobWorkspace(owner, s, true));

        /// <summary>
        /// Enable flags like this one are registered with PropertyMetadataOptions.None, so changing
        /// them never rebuilds the command line; OnAnalysisTypeChanged sets them and
        /// CollectCommentProperties reads them.
        /// </summary>
        private static readonly ObservableProperty<bool> IsInputFilePathEnabledProperty =
           ObservableProperty.Register<SestraActivity, bool>(x => x.IsInputFilePathEnabled, false,
               PropertyMetadataOptions.None);

        private static readonly ObservableProperty<string> InputFilePrefixProperty =
            ObservableProperty.Register<SestraActivity, string>(x => x.InputFilePrefix, string.Empty,
                PropertyMetadataOptions.AffectsBuildCommandLine);

        private static readonly ObservableProperty<bool> IsInputFilePrefixEnabledProperty =
           ObservableProperty.Register<SestraActivity, bool>(x => x.IsInputFilePrefixEnabled, false,
               PropertyMetadataOptions.None);

        private static readonly ObservableProperty<string> OutputFilePathProperty =
            ObservableProperty.Register<SestraActivity, string>(x => x.OutputFilePath, string.Empty, PropertyMetadataOptions.AffectsBuildCommandLine, null, null, null,
                (owner, s) => CoerceRelativePathToJobWorkspace(owner, s, true));

        private static readonly ObservableProperty<bool> IsOutputFilePathEnabledProperty =
           ObservableProperty.Register<SestraActivity, bool>(x => x.IsOutputFilePathEnabled, false,
               PropertyMetadataOptions.None);

        private static readonly ObservableProperty<string> OutputFilePrefixProperty =
            ObservableProperty.Register<SestraActivity, string>(x => x.OutputFilePrefix, string.Empty,
                PropertyMetadataOptions.AffectsBuildCommandLine);

        private static readonly ObservableProperty<bool> IsOutputFilePrefixEnabledProperty =
           ObservableProperty.Register<SestraActivity, bool>(x => x.IsOutputFilePrefixEnabled, false,
               PropertyMetadataOptions.None);

        private static readonly ObservableProperty<SestraFileType> OutputFileFormatProperty =
            ObservableProperty.Register<SestraActivity, SestraFileType>(x => x.OutputFileFormat, SestraFileType.SIN,
                PropertyMetadataOptions.AffectsBuildCommandLine);

        private static readonly ObservableProperty<bool> IsOutputFileTypeEnabledProperty =
           ObservableProperty.Register<SestraActivity, bool>(x => x.IsOutputFileTypeEnabled, false,
               PropertyMetadataOptions.None);

        /// <summary>
        /// LoadFilePath and LoadFilePrefix have no enable flags of their own;
        /// CollectCommentProperties pairs them with IsInputFilePathEnabled and
        /// IsInputFilePrefixEnabled.
        /// </summary>
        private static readonly ObservableProperty<string> LoadFilePathProperty =
              ObservableProperty.Register<SestraActivity, string>(x => x.LoadFilePath, string.Empty, PropertyMetadataOptions.AffectsBuildCommandLine, null, null, null,
                (owner, s) => CoerceRelativePathToJobWorkspace(owner, s, true));


        private static readonly ObservableProperty<string> LoadFilePrefixProperty =
            ObservableProperty.Register<SestraActivity, string>(x => x.LoadFilePrefix, string.Empty, PropertyMetadataOptions.AffectsBuildCommandLine);

        private static readonly ObservableProperty<bool> DataCheckOnlyProperty =
            ObservableProperty.Register<SestraActivity, bool>(x => x.DataCheckOnly, false,
                PropertyMetadataOptions.AffectsBuildCommandLine);

        private static readonly ObservableProperty<bool> IsDataCheckOnlyEnabledProperty =
            ObservableProperty.Register<SestraActivity, bool>(x => x.IsDataCheckOnlyEnabled, false,
               PropertyMetadataOptions.None);

        private static readonly ObservableProperty<bool> CenterOfGravityProperty =
            ObservableProperty.Register<SestraActivity, bool>(x => x.CenterOfGravity, true,
                PropertyMetadataOptions.AffectsBuildCommandLine);

        private static readonly ObservableProperty<bool> IsCenterOfGravityEnabledProperty =
           ObservableProperty.Register<SestraActivity, bool>(x => x.IsCenterOfGravityEnabled, false,
               PropertyMetadataOptions.None);

        private static readonly ObservableProperty<int> SuperElementNumberProperty =
            ObservableProperty.Register<SestraActivity, int>(x => x.SuperElementNumber, 1,
                PropertyMetadataOptions.AffectsBuildCommandLine);

        /// <summary>
        /// Unlike the other flags this one defaults to true, but the constructor calls
        /// SetPropertyStatus right away, so its starting value comes from OnAnalysisTypeChanged for
        /// the default Static type.
        /// </summary>
        private static readonly ObservableProperty<bool> IsSuperElementNumberEnabledProperty =
           ObservableProperty.Register<SestraActivity, bool>(x => x.IsSuperElementNumberEnabled, true,
               PropertyMetadataOptions.None);

        /// <summary>
        /// Registered without a default value; the constructor assigns a fresh collection holding
        /// both distributed-load names.
        /// </summary>
        private static readonly ObservableProperty<StringCollection> StoreForPostprocessingProperty =
            ObservableProperty.Register<SestraActivity, StringCollection>(x => x.StoreForPostprocessing,
                PropertyMetadataOptions.AffectsBuildCommandLine);

        private static readonly ObservableProperty<bool> IsStoreForPostprocessingEnabledProperty =
           ObservableProperty.Register<SestraActivity, bool>(x => x.IsStoreForPostprocessingEnabled, false,
               PropertyMetadataOptions.None);

        private static readonly ObservableProperty<bool> PileSoilInteractionProperty =
            ObservableProperty.Register<SestraActivity, bool>(x => x.PileSoilInteraction, false,
                PropertyMetadataOptions.AffectsBuildCommandLine);

        private static readonly ObservableProperty<bool> IsPileSoilInteractionEnabledProperty =
           ObservableProperty.Register<SestraActivity, bool>(x => x.IsPileSoilInteractionEnabled, false,
               PropertyMetadataOptions.None);

        private static readonly ObservableProperty<bool> PrintReactionProperty =
            ObservableProperty.Register<SestraActivity, bool>(x => x.PrintReaction, true, PropertyMetadataOptions.AffectsBuildCommandLine);

        private static readonly ObservableProperty<bool> IsPrintReactionEnabledProperty =
           ObservableProperty.Register<SestraActivity, bool>(x => x.IsPrintReactionEnabled, false,
               PropertyMetadataOptions.None);

        private static readonly ObservableProperty<StaticEquationSolver> StaticEquationSolverProperty =
            ObservableProperty.Register<SestraActivity, StaticEquationSolver>(x => x.StaticEquationSolver, StaticEquationSolver.Multifront,
                PropertyMetadataOptions.AffectsBuildCommandLine);

        private static readonly ObservableProperty<bool> IsStaticEquationSolverEnabledProperty =
           ObservableProperty.Register<SestraActivity, bool>(x => x.IsStaticEquationSolverEnabled, false,
               PropertyMetadataOptions.None);

        private static readonly ObservableProperty<int> NumberOfModesProperty =
            ObservableProperty.Register<SestraActivity, int>(x => x.NumberOfModes, 10,
                PropertyMetadataOptions.AffectsBuildCommandLine);

        private static readonly ObservableProperty<bool> IsNumberOfModesEnabledProperty =
           ObservableProperty.Register<SestraActivity, bool>(x => x.IsNumberOfModesEnabled, false,
               PropertyMetadataOptions.None);

        /// <summary>
        /// Shift is kept as a string, not a number, and is enabled only for the Subspace and
        /// MultifrontLanczos eigenvalue solvers.
        /// </summary>
        private static readonly ObservableProperty<string> ShiftProperty =
            ObservableProperty.Register<SestraActivity, string>(x => x.Shift, "",
                PropertyMetadataOptions.AffectsBuildCommandLine);

        private static readonly ObservableProperty<bool> IsShiftEnabledProperty =
           ObservableProperty.Register<SestraActivity, bool>(x => x.IsShiftEnabled, false,
               PropertyMetadataOptions.None);

        private static readonly ObservableProperty<bool> EarthquakeAnalysisProperty =
            ObservableProperty.Register<SestraActivity, bool>(x => x.EarthquakeAnalysis, false,
                PropertyMetadataOptions.AffectsBuildCommandLine);

        private static readonly ObservableProperty<bool> IsEarthquakeAnalysisEnabledProperty =
          ObservableProperty.Register<SestraActivity, bool>(x => x.IsEarthquakeAnalysisEnabled, false,
              PropertyMetadataOptions.None);

        /// <summary>
        /// LanczosTypeChanged runs on every change of the solver, so IsShiftEnabled follows the
        /// solver choice without waiting for an analysis-type change.
        /// </summary>
        private static readonly ObservableProperty<EigenvalueSolver> EigenvalueSolverProperty =
            ObservableProperty.Register<SestraActivity, EigenvalueSolver>(x => x.EigenvalueSolver,
                EigenvalueSolver.MultifrontLanczos, PropertyMetadataOptions.AffectsBuildCommandLine,
                LanczosTypeChanged);

        private static readonly ObservableProperty<bool> IsEigenvalueSolverEnabledProperty =
          ObservableProperty.Register<SestraActivity, bool>(x => x.IsEigenvalueSolverEnabled, false,
              PropertyMetadataOptions.None);

        private static readonly ObservableProperty<string> TCLoadCasesProperty =
           ObservableProperty.Register<SestraActivity, string>(x => x.TCLoadCases,
               PropertyMetadataOptions.AffectsBuildCommandLine);

        private static readonly ObservableProperty<bool> IsTCLoadCasesEnabledProperty =
          ObservableProperty.Register<SestraActivity, bool>(x => x.IsTCLoadCasesEnabled, false,
              PropertyMetadataOptions.None);

        /// <summary>
        /// Threshold for tension-compression support; IsTensionCompressionValid compares
        /// ProgramVersion against it with CompareTo.
        /// </summary>
        private static readonly Version LowestVersionofTensionCompression = new Version(VersionType.Common, "8.5.1", string.Empty);

        /// <summary>
        /// Runs once per type before any instance exists, so the inherited DatabaseStatus and
        /// InputMode metadata overrides and the order entries apply to every SestraActivity.
        /// </summary>
        static SestraActivity()
        {
            DatabaseStatusProperty.OverrideMetadata<SestraActivity>();
            InputModeProperty.OverrideMetadata<SestraActivity>();
            // Gives AnalysisType order 1 and CmdInputFile order 2 in the shared PropertyOrderMap.
            PropertyOrderMap[AnalysisTypeProperty] = 1;
            PropertyOrderMap[CmdInputFileProperty] = 2;
        }

        /// <summary>
        /// Sets the initial postprocessing selection and then the enable flags; SetPropertyStatus
        /// must run last because it calls OnAnalysisTypeChanged, which reads the current
        /// AnalysisType (Static by default) and rebuilds the command line.
        /// </summary>
        public SestraActivity()
        {
            StoreForPostprocessing = new StringCollection
            {
                distributedLoads[0],
                distributedLoads[1]
            };
            SetPropertyStatus();
        }

        [Browsable(false)]
        public override string ApplicationName
        {
            get { return SesamApplication.Sestra.ToString(); }
        }

        /// <summary>
        /// The default name depends on AnalysisType: TensionCompression gives
        /// tensioncompression.inp and every other type gives Sestra.inp. Because it is read at call
        /// time, switching the type changes the name with no stored state.
        /// </summary>
        [Browsable(false)]
        public override string DefaultCmdInputFile
        {
            get
            {
                if (AnalysisType == SestraAnalysisType.TensionCompression)
                {
                    return "tensioncompression.inp";
                }
                return SestraInpFile;
            }
        }

        /// <summary>
        /// True only when no CmdInputFile is set and the type is not UserDefined;
        /// OnAnalysisTypeChanged invalidates this property after each type change so bindings read
        /// it again.
        /// </summary>
        [Browsable(false)]
        public override bool UseDefaultCmdInputFile
        {
            get
            {
                return string.IsNullOrWhiteSpace(CmdInputFile) &&
                       AnalysisType != SestraAnalysisType.UserDefined;
            }
        }

        /// <summary>
        /// Search patterns handed to the base class for input FEM files; GetInputSesamFiles builds
        /// its own prefixed versions of the same three names instead of using these.
        /// </summary>
        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            get
            {
                return new List<string>
                {
                    "*T#.FEM",
                    "*L#.FEM",
                    "*S#.FEM"
                };
            }
        }

        /// <summary>
        /// Result-file patterns for the three output formats; GetOutputSesamFiles and
        /// GetCopyOutputFilesStatements build their own lists, with the superelement number
        /// substituted into the SIN name.
        /// </summary>
        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get
            {
                return new List<string>
                {
                    "*R#.SIF",
                    "*R#.SIN",
                    "*R#.SIU"
                };
            }
        }

        public ObservableCollection<string> DistributedLoads
        {
            get { return distributedLoads; }
        }

        [Description("Type of analysis to do")]
        [Category("General")]
        [Browsable(true)]
        [PropertyOrder(7)]
        public SestraAnalysisType AnalysisType
        {
            get { return GetValue(AnalysisTypeProperty); }
            set { SetValue(AnalysisTypeProperty, value); }
        }

        [Description("Folder of input files")]
        [Category("General")]
        [PropertyOrder(20)]
        [Browsable(true)]
        public string InputFilePath
        {
            get { return GetValue(InputFilePathProperty); }
            set { SetValue(InputFilePathProperty, value); }
        }

        [Category("General")]
        [PropertyOrder(21)]
        [Description("Prefix of input files")]
        [Browsable(true)]
        public string InputFilePrefix
        {
            get { return GetValue(InputFilePrefixProperty); }
            set { SetValue(InputFilePrefixProperty, value); }
        }

        [Browsable(true)]
        [Description("Folder of output files")]
        [PropertyOrder(24)]
        [Category("General")]
        public string OutputFilePath
        {
            get { return GetValue(OutputFilePathProperty); }
            set { SetValue(OutputFilePathProperty, value); }
        }

        [Description("Prefix of output files")]
        [Category("General")]
        [Browsable(true)]
        [PropertyOrder(25)]
        public string OutputFilePrefix
        {
            get { return GetValue(OutputFilePrefixProperty); }
            set { SetValue(OutputFilePrefixProperty, value); }
        }

        [Category("General")]
        [Browsable(true)]
        [PropertyOrder(22)]
        [Description("Folder of load files")]
        public string LoadFilePath
        {
            get { return GetValue(LoadFilePathProperty); }
            set { SetValue(LoadFilePathProperty, value); }
        }

        [PropertyOrder(23)]
        [Category("General")]
        [Description("Prefix of load files")]
        [Browsable(true)]
        public string LoadFilePrefix
        {
            get { return GetValue(LoadFilePrefixProperty); }
            set { SetValue(LoadFilePrefixProperty, value); }
        }

        [Category("General")]
        [PropertyOrder(26)]
        [Description("Format of output (results) file")]
        [Browsable(true)]
        public SestraFileType OutputFileFormat
        {
            get { return GetValue(OutputFileFormatProperty); }
            set { SetValue(OutputFileFormatProperty, value); }
        }

        [PropertyOrder(11)]
        [Category("General")]
        [Description("TensionCompression Load Cases")]
        [Browsable(true)]
        public string TCLoadCases
        {
            get { return GetValue(TCLoadCasesProperty); }
            set { SetValue(TCLoadCasesProperty, value); }
        }


        [Description("Superelement number - an identifier of the superelement")]
        [PropertyOrder(15)]
        [Category("General")]
        [Browsable(true)]
        public int SuperElementNumber
        {
            get { return GetValue(SuperElementNumberProperty); }
            set { SetValue(SuperElementNumberProperty, value); }
        }

        [Description("Print reactions in individual nodes and springs to ground")]
        [PropertyOrder(4)]
        [Category("Static")]
        [Browsable(true)]
        public bool PrintReaction
        {
            get { return GetValue(PrintReactionProperty); }
            set { SetValue(PrintReactionProperty, value); }
        }

        [Category("Static")]
        [Browsable(true)]
        [PropertyOrder(3)]
        [Description("Compute center of gravity")]
        public bool CenterOfGravity
        {
            get { return GetValue(CenterOfGravityProperty); }
            set { SetValue(CenterOfGravityProperty, value); }
        }

        [Category("Static")]
        [Browsable(true)]
        [PropertyOrder(0)]
        [Description("Do data check only")]
        public bool DataCheckOnly
        {
            get { return GetValue(DataCheckOnlyProperty); }
            set { SetValue(DataCheckOnlyProperty, value); }
        }

        [Description("Equation solver to use for static analysis")]
        [PropertyOrder(1)]
        [Category("Static")]
        [Browsable(true)]
        public StaticEquationSolver StaticEquationSolver
        {
            get { return GetValue(StaticEquationSolverProperty); }
            set { SetValue(StaticEquationSolverProperty, value); }
        }

        [Category("Static")]
        [Description("Store distributed loads for postprocessing")]
        [PropertyOrder(5)]
        [Browsable(true)]
        public StringCollection StoreForPostprocessing
        {
            get { return GetValue(StoreForPostprocessingProperty); }
            set { SetValue(StoreForPostprocessingProperty, value); }
        }

        [Description("Do a structure-pile-soil interaction analysis")]
        [PropertyOrder(2)]
        [Category("Static")]
        [Browsable(true)]
        public bool PileSoilInteraction
        {
            get { return GetValue(PileSoilInteractionProperty); }
            set { SetValue(PileSoilInteractionProperty, value); }
        }

        [Description("Prepare for subsequent earthquake analysis")]
        [PropertyOrder(0)]
        [Browsable(true)]
        [Category("Eigenvalue")]
        public bool EarthquakeAnalysis
        {
            get { return GetValue(EarthquakeAnalysisProperty); }
            set { SetValue(EarthquakeAnalysisProperty, value); }
        }

        [Description("Eigenvalue solver to use")]
        [Category("Eigenvalue")]
        [PropertyOrder(1)]
        [Browsable(true)]
        public EigenvalueSolver EigenvalueSolver
        {
            get { return GetValue(EigenvalueSolverProperty); }
            set { SetValue(EigenvalueSolverProperty, value); }
        }

        [Category("Eigenvalue")]
        [PropertyOrder(2)]
        [Description("Number of eigenmodes/eigenvalues to compute")]
        [Browsable(true)]
        public int NumberOfModes
        {
            get { return GetValue(NumberOfModesProperty); }
            set { SetValue(NumberOfModesProperty, value); }
        }

        [Browsable(true)]
        [Category("Eigenvalue")]
        [Description("Shift value for eigenvalue solver")]
        [PropertyOrder(3)]
        public string Shift
        {
            get { return GetValue(ShiftProperty); }
            set { SetValue(ShiftProperty, value); }
        }

        [Browsable(false)]
        public DatabaseStatus DatabaseStatus
        {
            get { return base.DatabaseStatus; }
            set { base.DatabaseStatus = value; }
        }

        [Browsable(false)]
        public InputMode InputMode
        {
            get { return base.InputMode; }
            set { base.InputMode = value; }
        }

        /// <summary>
        /// Picks the program to run. When IsTensionCompressionValid holds, the TCDriver executable
        /// under the install folder is used; otherwise, if the analysis type is allowed for this
        /// version, the current application's executable is used. For example, TensionCompression
        /// with a version of 8.5.1 or higher fails both checks and yields an empty string, which
        /// makes BuildCommandLine clear CommandLine.
        /// </summary>
        [Browsable(false)]
        public override string ExecutablePath
        {
            get
            {
                if (IsTensionCompressionValid(ProgramVersion))
                {
                    return TensionCompressionExeFilePath;
                }

                if (IsAnalysisTypeValid(ProgramVersion))
                {
                    return CurrentApplication == null ? string.Empty : CurrentApplication.ExeFilePath;
                }

                return string.Empty;
            }
        }

        [Browsable(false)]
        public string TensionCompressionExeFilePath
        {
            // Builds the path relative to CurrentApplication.InstallDir; with no current
            // application the result is an empty string rather than a relative path.
            get
            {
                if (CurrentApplication != null)

                    return Path.Combine(CurrentApplication.InstallDir, @"TCDriver\Bin\TensionCompression.exe");

                return string.Empty;
            }
        }

        [Browsable(false)]
        public bool IsDataCheckOnlyEnabled
        {
            get { return GetValue(IsDataCheckOnlyEnabledProperty); }
            set { SetValue(IsDataCheckOnlyEnabledProperty, value); }
        }

        [Browsable(false)]
        public bool IsInputFilePathEnabled
        {
            get { return GetValue(IsInputFilePathEnabledProperty); }
            set { SetValue(IsInputFilePathEnabledProperty, value); }
        }

        [Browsable(false)]
        public bool IsInputFilePrefixEnabled
        {
            get { return GetValue(IsInputFilePrefixEnabledProperty); }
            set { SetValue(IsInputFilePrefixEnabledProperty, value); }
        }

        [Browsable(false)]
        public bool IsOutputFilePathEnabled
        {
            get { return GetValue(IsOutputFilePathEnabledProperty); }
            set { SetValue(IsOutputFilePathEnabledProperty, value); }
        }

        [Browsable(false)]
        public bool IsOutputFilePrefixEnabled
        {
            get { return GetValue(IsOutputFilePrefixEnabledProperty); }
            set { SetValue(IsOutputFilePrefixEnabledProperty, value); }
        }

        [Browsable(false)]
        public bool IsOutputFileTypeEnabled
        {
            get { return GetValue(IsOutputFileTypeEnabledProperty); }
            set { SetValue(IsOutputFileTypeEnabledProperty, value); }
        }

        [Browsable(false)]
        public bool IsSuperElementNumberEnabled
        {
            get { return GetValue(IsSuperElementNumberEnabledProperty); }
            set { SetValue(IsSuperElementNumberEnabledProperty, value); }
        }

        [Browsable(false)]
        public bool IsCenterOfGravityEnabled
        {
            get { return GetValue(IsCenterOfGravityEnabledProperty); }
            set { SetValue(IsCenterOfGravityEnabledProperty, value); }
        }

        [Browsable(false)]
        public bool IsStoreForPostprocessingEnabled
        {
            get { return GetValue(IsStoreForPostprocessingEnabledProperty); }
            set { SetValue(IsStoreForPostprocessingEnabledProperty, value); }
        }

        [Browsable(false)]
        public bool IsPileSoilInteractionEnabled
        {
            get { return GetValue(IsPileSoilInteractionEnabledProperty); }
            set { SetValue(IsPileSoilInteractionEnabledProperty, value); }
        }

        [Browsable(false)]
        public bool IsPrintReactionEnabled
        {
            get { return GetValue(IsPrintReactionEnabledProperty); }
            set { SetValue(IsPrintReactionEnabledProperty, value); }
        }

        [Browsable(false)]
        public bool IsStaticEquationSolverEnabled
        {
            get { return GetValue(IsStaticEquationSolverEnabledProperty); }
            set { SetValue(IsStaticEquationSolverEnabledProperty, value); }
        }

        [Browsable(false)]
        public bool IsNumberOfModesEnabled
        {
            get { return GetValue(IsNumberOfModesEnabledProperty); }
            set { SetValue(IsNumberOfModesEnabledProperty, value); }
        }

        [Browsable(false)]
        public bool IsShiftEnabled
        {
            get { return GetValue(IsShiftEnabledProperty); }
            set { SetValue(IsShiftEnabledProperty, value); }
        }

        [Browsable(false)]
        public bool IsEarthquakeAnalysisEnabled
        {
            get { return GetValue(IsEarthquakeAnalysisEnabledProperty); }
            set { SetValue(IsEarthquakeAnalysisEnabledProperty, value); }
        }

        [Browsable(false)]
        public bool IsEigenvalueSolverEnabled
        {
            get { return GetValue(IsEigenvalueSolverEnabledProperty); }
            set { SetValue(IsEigenvalueSolverEnabledProperty, value); }
        }

        [Browsable(false)]
        public bool IsTCLoadCasesEnabled
        {
            get { return GetValue(IsTCLoadCasesEnabledProperty); }
            set { SetValue(IsTCLoadCasesEnabledProperty, value); }
        }

        /// <summary>
        /// Filter string in the "description|pattern" form used by file dialogs, limiting the
        /// command input file choice to .inp files.
        /// </summary>
        public override string CmdInputFileFilter
        {
            get { return @"INP Files |*.inp"; }
        }

        /// <summary>
        /// Copies job-level defaults into this activity before the base class applies its own: the
        /// top superelement number, and the output format mapped from the job's default file type.
        /// SIF and SIU map directly; any other value, including SIN, falls to the SIN default.
        /// </summary>
        public override void ApplyJobDefaultValue()
        {
            Job job = FindJob();
            SuperElementNumber = job.DefaultTopSuperElementNumber;
            switch (job.DefaultOutputFileType)
            {
                case DefaultFileType.SIF:
                    OutputFileFormat = SestraFileType.SIF;
                    break;
                case DefaultFileType.SIU:
                    OutputFileFormat = SestraFileType.SIU;
                    break;
                default:
                    OutputFileFormat = SestraFileType.SIN;
                    break;
            }
            base.ApplyJobDefaultValue();
        }

        /// <summary>
        /// Prepares the command input file in the workspace before execution. UserDefined returns
        /// early after copying the user's file (only when UseLocalCmdInputFile is set) and the
        /// default inp file, so nothing is generated for it.
        /// </summary>
        protected override void PrepareCmdInputFile()
        {
            // user defined
            if (AnalysisType == SestraAnalysisType.UserDefined)
            {
                if (UseLocalCmdInputFile)
                {
                    CopyCmdInputFileToWorkspace();
                }
                CopyDefaultInpFileToWorkspace();
                return;
            }

            // generated below
            GenerateDefaultCmdInputFile();
            // Tension-compression runs need a second file: the static-analysis content from
            // SestraInputGenerator is written to Sestra.inp in Workspace, overwriting any file of
            // that name, in addition to the default file generated just above.
            if (AnalysisType == SestraAnalysisType.TensionCompression)
            {
                string cmdInputFileContent = SestraInputGenerator.GetStaticCmdInputFileContent(this);
                string cmdInputFilePath = Path.Combine(Workspace, SestraInpFile);
                File.WriteAllText(cmdInputFilePath, cmdInputFileContent);
            }
        }

        /// <summary>
        /// Content generation is delegated to SestraHelper, which receives this activity and so
        /// sees its current property values.
        /// </summary>
        public override string GetDefaultCmdInputFileContent()
        {
            return SestraHelper.GetDefaultCmdInputFileContent(this);
        }

        /// <summary>
        /// Editing the generated content turns the activity into a UserDefined one. The type is set
        /// first so OnAnalysisTypeChanged enables the CmdInputFile editor; for UserDefined it does
        /// not clear CmdInputFile, so the new file name assigned next is kept.
        /// </summary>
        public override void OnDefultCmdInputFileEdited(string newCmdInputFile)
        {
            AnalysisType = SestraAnalysisType.UserDefined;
            CmdInputFile = newCmdInputFile;
        }

        /// <summary>
        /// Adds to the base validation an error when IsAnalysisTypeValid fails, which happens only
        /// for TensionCompression with a version that is not below 8.5.1. OnAnalysisTypeChanged
        /// revalidates ProgramVersion because this result depends on AnalysisType too.
        /// </summary>
        protected override void ValidateVersionNumber(Version value, ValidationArgs args)
        {
            base.ValidateVersionNumber(value, args);

            if (!IsAnalysisTypeValid(value))
            {
                args.AddError(string.Format("The version {0} of {1} does not support TensionCompression analysis.", value, ApplicationName));
            }
        }

        /// <summary>
        /// Returns null for the generated static, eigenvalue and related types, so only UserDefined
        /// and TensionCompression add input-copy statements here.
        /// </summary>
        protected override IEnumerable<string> GetCopyInputFilesStatements()
        {
            if (AnalysisType != SestraAnalysisType.UserDefined && AnalysisType != SestraAnalysisType.TensionCompression
                )
            {
                return null;
            }

            var statements = new List<string>();
            // user defined
            if (AnalysisType == SestraAnalysisType.UserDefined)
            {
                // For UserDefined the INAM and LNAM prefixes are read from CmdInputFile. A prefix
                // without a slash or backslash names files in the repository, so the base input
                // copy is used when INAM is plain; otherwise load files are copied when LNAM is
                // plain. When both prefixes contain a folder the list stays empty.
                string inputPrefix = SestraHelper.GetInputPrefixFromSestraInp(CmdInputFile, INAM);
                string loadPrefix = SestraHelper.GetInputPrefixFromSestraInp(CmdInputFile, LNAM);
                if (!IsDirectory(inputPrefix))
                {
                    statements.AddRange(base.GetCopyInputFilesStatements());
                }
                else if (!IsDirectory(loadPrefix))
                {
                    statements.AddRange(GetCopyLoadFileStatements());
                }
            }
            else
            {
                // TensionCompression copies only the T#.FEM pattern from the repository into the
                // current workspace; the false flag matches the one GetCopyLoadFileStatements
                // passes.
                statements.AddRange(new[]
                    {
                        "*T#.FEM"
                    }.Select(
                        x =>
                            GenerateCopyStatement(GenerateRepositoryFileName(x), CurrentWorkspaceIdentifier, false)));
            }
            return statements;
        }

        /// <summary>
        /// Lists input files for the finished run: the user's command input file for UserDefined
        /// when it exists, then L, S and T FEM files in the resolved input folder, sorted by name.
        /// Any exception is logged and the files gathered so far are returned, so callers never see
        /// a throw from here.
        /// </summary>
        public override IEnumerable<string> GetInputSesamFiles()
        {
            var files = new List<string>();
            try
            {
                if (AnalysisType == SestraAnalysisType.UserDefined && File.Exists(CmdInputFile))
                {
                    files.Add(CmdInputFile);
                }
                Tuple<string, string> path = GetInputFilePathAndPrefix();
                string inputPath = path.Item1;
                string inputPrefix = path.Item2;
                // With a blank prefix the patterns are used bare; with prefix "Jk" they become
                // "JkL#.FEM", "JkS#.FEM" and "JkT#.FEM".
                var searchPatterns = string.IsNullOrWhiteSpace(inputPrefix)
                    ? new[]
                        {
                            "L#.FEM", "S#.FEM",
                            "T#.FEM"
                        }
                    : new[]
                        {
                            inputPrefix + "L#.FEM", inputPrefix + "S#.FEM",
                            inputPrefix + "T#.FEM"
                        };
                if (Directory.Exists(inputPath))
                {
                    // Only the top folder is searched, and FileManagerHelper.EnumerateOldFiles
                    // filters the matches against GetStartExecutionTime; the output side uses
                    // EnumerateNewFiles with the same time.
                    IEnumerable<string> oldFiles = FileManagerHelper.EnumerateOldFiles(inputPath, searchPatterns, SearchOption.TopDirectoryOnly, GetStartExecutionTime()).OrderBy(f => f.Name).Select(f => f.FullName);
                    files.AddRange(oldFiles);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurs when building input files.", ex);
            }
            return files;
        }

        /// <summary>
        /// Lists output files from the resolved output folder plus the execution log files;
        /// exceptions are logged and whatever was collected is returned.
        /// </summary>
        public override IEnumerable<string> GetOutputSesamFiles()
        {
            var files = new List<string>();
            try
            {
                Tuple<string, string> path = GetOutputFilePathAndPrefix();
                string outputPath = path.Item1;
                string outputPrefix = path.Item2;

                // The SIN name carries the actual superelement number while SIF and SIU keep the #
                // pattern. With SuperElementNumber 1 and prefix "Jk" the patterns are "JkR1.SIN",
                // "JkR#.SIF" and "JkR#.SIU"; with a blank prefix they are "R1.SIN", "R#.SIF" and
                // "R#.SIU".
                var searchPatterns = string.IsNullOrWhiteSpace(outputPrefix)
                    ? new[]
                        {
                            "R" + GetSuperelementNumber() + ".SIN",
                            "R#.SIF",
                            "R#.SIU"
                        }
                    : new[]
                        {
                            outputPrefix + "R" + GetSuperelementNumber() + ".SIN",
                            outputPrefix + "R#.SIF",
                            outputPrefix + "R#.SIU"
                        };

                if (Directory.Exists(outputPath))
                {
                    IEnumerable<string> newFiles = FileManagerHelper.EnumerateNewFiles(outputPath, searchPatterns, SearchOption.TopDirectoryOnly, GetStartExecutionTime()).OrderBy(f => f.Name).Select(f => f.FullName);
                    files.AddRange(newFiles);
                }

                files.AddRange(GetExecutionLogFiles());
            }
            catch (Exception ex)
            {
                Logger.Error("Error occurs when building output files.", ex);
            }

            return files;
        }

        /// <summary>
        /// The rename has to come first; error reporting then reads SESTRA.LIS from the workspace.
        /// </summary>
        protected override void CheckExecutionLog()
        {
            RenameFor007ToSestraMnt();
            LogFileHelper.ReportErrors(Path.Combine(Workspace, "SESTRA.LIS"));
        }

        /// <summary>
        /// Returns null when the output folder is the repository folder, comparing full names
        /// without regard to case, so "C:\Repo" and "c:\repo\" count as the same folder after
        /// DirectoryInfo normalises them. Otherwise one copy statement per result name goes from
        /// the workspace to the repository.
        /// </summary>
        protected override IEnumerable<string> GetCopyOutputFilesStatements()
        {
            Tuple<string, string> output = GetOutputFilePathAndPrefix();
            string outputPath = output.Item1;
            string outputPrefix = output.Item2;

            var outputDir = new DirectoryInfo(outputPath);
            var workspaceRepositoryDir = new DirectoryInfo(GetRepository());
            if (
                string.Compare(outputDir.FullName, workspaceRepositoryDir.FullName, StringComparison.OrdinalIgnoreCase) ==
                0)
            {
                return null;
            }

            // Same naming as in GetOutputSesamFiles, so the files copied back are the ones later
            // reported as outputs.
            var names = string.IsNullOrWhiteSpace(outputPrefix)
                ? new List<string>
                    {
                        "R" + GetSuperelementNumber() + ".SIN",
                        "R#.SIF",
                        "R#.SIU"
                    }
                : new List<string>
                    {
                        outputPrefix + "R" + GetSuperelementNumber() + ".SIN",
                        outputPrefix + "R#.SIF",
                        outputPrefix + "R#.SIU"
                    };
            var list = new List<string>();
            list.AddRange(
                names.Select(x => GenerateCopyStatement(GenerateWorkspaceFileName(x), GenerateRepositoryFileName(x), true)));
            return list;
        }

        /// <summary>
        /// Every Sestra run of this activity is reported as a background run.
        /// </summary>
        protected override bool IsRunAsBackground()
        {
            return true;
        }

        /// <summary>
        /// The usePredefined argument is not read. Arguments are added only when
        /// IsTensionCompressionValid holds, so for other types BuildCommandLine produces the
        /// executable followed by one space and nothing else.
        /// </summary>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            if (IsTensionCompressionValid(ProgramVersion))
            {
                return DefaultTensionCompressionParameter;
            }
            return string.Empty;
        }


        /// <summary>
        /// Enables Shift for the Subspace and MultifrontLanczos solvers and disables it for every
        /// other solver. The same rule is applied in the Eigenvalue branch of
        /// OnAnalysisTypeChanged; this callback applies it whenever the solver changes, whatever
        /// the analysis type.
        /// </summary>
        private static void LanczosTypeChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
        {
            var activity = (SestraActivity) sender;
            if (activity.EigenvalueSolver == EigenvalueSolver.Subspace ||
                activity.EigenvalueSolver == EigenvalueSolver.MultifrontLanczos)
            {
                activity.IsShiftEnabled = true;
            }
            else
            {
                activity.IsShiftEnabled = false;
            }
        }

        /// <summary>
        /// Central reaction to a type change: one branch per analysis type sets every enable flag,
        /// and after the switch the command line is rebuilt, UseDefaultCmdInputFile is invalidated,
        /// ProgramVersion is revalidated and a change message is published through the event
        /// aggregator.
        /// </summary>
        private void OnAnalysisTypeChanged()
        {
            switch (AnalysisType)
            {
                // UserDefined keeps CmdInputFile and enables only its editor; every other option
                // is switched off because the user's input file supplies those settings.
                case SestraAnalysisType.UserDefined:
                    IsCmdInputFileEnabled = true;
                    IsPrintReactionEnabled = false;
                    IsSuperElementNumberEnabled = false;
                    IsInputFilePathEnabled = false;
                    IsInputFilePrefixEnabled = false;
                    IsOutputFilePathEnabled = false;
                    IsOutputFilePrefixEnabled = false;
                    IsOutputFileTypeEnabled = false;
                    IsCenterOfGravityEnabled = false;
                    IsDataCheckOnlyEnabled = false;
                    IsStaticEquationSolverEnabled = false;
                    IsStoreForPostprocessingEnabled = false;
                    IsPileSoilInteractionEnabled = false;
                    IsEarthquakeAnalysisEnabled = false;
                    IsEigenvalueSolverEnabled = false;
                    IsNumberOfModesEnabled = false;
                    IsShiftEnabled = false;
                    IsTCLoadCasesEnabled = false;
                    break;
                // The three static types share one branch and clear CmdInputFile so the generated
                // default is used. Pile-soil interaction is the only difference: enabled for
                // StaticReduction and StaticRetracking, disabled for plain Static.
                case SestraAnalysisType.Static:
                case SestraAnalysisType.StaticReduction:
                case SestraAnalysisType.StaticRetracking:
                    CmdInputFile = string.Empty;
                    IsCmdInputFileEnabled = false;
                    IsPrintReactionEnabled = true;
                    IsSuperElementNumberEnabled = true;
                    IsInputFilePathEnabled = true;
                    IsInputFilePrefixEnabled = true;
                    IsOutputFilePathEnabled = true;
                    IsOutputFilePrefixEnabled = true;
                    IsOutputFileTypeEnabled = true;
                    IsCenterOfGravityEnabled = true;
                    IsDataCheckOnlyEnabled = true;
                    IsStaticEquationSolverEnabled = true;
                    IsStoreForPostprocessingEnabled = true;
                    IsPileSoilInteractionEnabled = AnalysisType != SestraAnalysisType.Static;
                    IsEarthquakeAnalysisEnabled = false;
                    IsEigenvalueSolverEnabled = false;
                    IsNumberOfModesEnabled = false;
                    IsShiftEnabled = false;
                    IsTCLoadCasesEnabled = false;
                    break;
                case SestraAnalysisType.Eigenvalue:
                    CmdInputFile = string.Empty;
                    IsCmdInputFileEnabled = false;
                    IsPrintReactionEnabled = false;
                    IsSuperElementNumberEnabled = true;
                    IsInputFilePathEnabled = true;
                    IsInputFilePrefixEnabled = true;
                    IsOutputFilePathEnabled = true;
                    IsOutputFilePrefixEnabled = true;
                    IsOutputFileTypeEnabled = true;
                    IsCenterOfGravityEnabled = false;
                    IsDataCheckOnlyEnabled = false;
                    IsStaticEquationSolverEnabled = false;
                    IsStoreForPostprocessingEnabled = false;
                    IsPileSoilInteractionEnabled = false;
                    IsEarthquakeAnalysisEnabled = true;
                    IsEigenvalueSolverEnabled = true;
                    IsNumberOfModesEnabled = true;
                    // Shift follows the current solver here, matching LanczosTypeChanged, so
                    // switching back to Eigenvalue restores the right state without a solver
                    // change.
                    IsShiftEnabled = EigenvalueSolver == EigenvalueSolver.Subspace ||
                                     EigenvalueSolver == EigenvalueSolver.MultifrontLanczos;
                    IsTCLoadCasesEnabled = false;
                    break;
                // TensionCompression enables the static options plus TCLoadCases and pile-soil
                // interaction.
                case SestraAnalysisType.TensionCompression:
                    CmdInputFile = string.Empty;
                    IsCmdInputFileEnabled = false;
                    IsPrintReactionEnabled = true;
                    IsSuperElementNumberEnabled = true;
                    IsInputFilePathEnabled = true;
                    IsInputFilePrefixEnabled = true;
                    IsOutputFilePathEnabled = true;
                    IsOutputFilePrefixEnabled = true;
                    IsOutputFileTypeEnabled = true;
                    IsCenterOfGravityEnabled = true;
                    IsDataCheckOnlyEnabled = true;
                    IsStaticEquationSolverEnabled = true;
                    IsStoreForPostprocessingEnabled = true;
                    IsPileSoilInteractionEnabled = true;
                    IsEarthquakeAnalysisEnabled = false;
                    IsEigenvalueSolverEnabled = false;
                    IsNumberOfModesEnabled = false;
                    IsShiftEnabled = false;
                    IsTCLoadCasesEnabled = true;
                    // These two assignments come after the earlier true values and win, so the
                    // input and output folders stay disabled for tension-compression while their
                    // prefixes stay enabled.
                    IsInputFilePathEnabled = false;
                    IsOutputFilePathEnabled = false;
                    break;
            }
            // Rebuilding here is needed because the executable and arguments both depend on
            // AnalysisType, even when no property with AffectsBuildCommandLine has changed.
            BuildCommandLine();
            InvalidateProperty(UseDefaultCmdInputFileProperty);
            ValidateProperty(ProgramVersionProperty, ProgramVersion);
            IEventAggregator eventAggregator = GetService<IEventAggregator>();
            eventAggregator.Publish(new ActivityPropertyChangedMessage(this));
        }

        /// <summary>
        /// Sealed so the constructor's call cannot reach a further override; the status is fully
        /// derived from AnalysisType.
        /// </summary>
        protected sealed override void SetPropertyStatus()
        {
            OnAnalysisTypeChanged();
        }

        /// <summary>
        /// After the base properties, each option is passed together with the negation of its
        /// enable flag, so disabled options are marked. The load folder and prefix follow the input
        /// flags, and CmdInputFile is left to the base class.
        /// </summary>
        public override void CollectCommentProperties()
        {
            base.CollectCommentProperties();

            CollectCommentedProperties(!IsSuperElementNumberEnabled, SuperElementNumberProperty);
            CollectCommentedProperties(!IsTCLoadCasesEnabled, TCLoadCasesProperty);
            CollectCommentedProperties(!IsInputFilePathEnabled, InputFilePathProperty);
            CollectCommentedProperties(!IsInputFilePrefixEnabled, InputFilePrefixProperty);
            CollectCommentedProperties(!IsInputFilePathEnabled, LoadFilePathProperty);
            CollectCommentedProperties(!IsInputFilePrefixEnabled, LoadFilePrefixProperty);
            CollectCommentedProperties(!IsOutputFilePathEnabled, OutputFilePathProperty);
            CollectCommentedProperties(!IsOutputFilePrefixEnabled, OutputFilePrefixProperty);
            CollectCommentedProperties(!IsOutputFileTypeEnabled, OutputFileFormatProperty);
            CollectCommentedProperties(!IsCenterOfGravityEnabled, CenterOfGravityProperty);
            CollectCommentedProperties(!IsDataCheckOnlyEnabled, DataCheckOnlyProperty);
            CollectCommentedProperties(!IsPileSoilInteractionEnabled, PileSoilInteractionProperty);
            CollectCommentedProperties(!IsPrintReactionEnabled, PrintReactionProperty);
            CollectCommentedProperties(!IsStaticEquationSolverEnabled, StaticEquationSolverProperty);
            CollectCommentedProperties(!IsStoreForPostprocessingEnabled, StoreForPostprocessingProperty);
            CollectCommentedProperties(!IsEarthquakeAnalysisEnabled, EarthquakeAnalysisProperty);
            CollectCommentedProperties(!IsEigenvalueSolverEnabled, EigenvalueSolverProperty);
            CollectCommentedProperties(!IsNumberOfModesEnabled, NumberOfModesProperty);
            CollectCommentedProperties(!IsShiftEnabled, ShiftProperty);
        }

        /// <summary>
        /// After the base insertion logic, each empty folder property is set to the job repository.
        /// Values already set, for example from a copied activity, are kept, and the assignments
        /// run inside the SuspendUndo scope, which ends when the using block exits.
        /// </summary>
        public override void OnActivityInserted(bool needApplyJobValue)
        {
            base.OnActivityInserted(needApplyJobValue);
            string repository = GetRepository();
            using (SuspendUndo())
            {
                if (string.IsNullOrEmpty(InputFilePath))
                {
                    InputFilePath = repository;
                }
                if (string.IsNullOrEmpty(OutputFilePath))
                {
                    OutputFilePath = repository;
                }
                if (string.IsNullOrEmpty(LoadFilePath))
                {
                    LoadFilePath = repository;
                }
            }
        }

        /// <summary>
        /// After the base workspace change, the three folder properties are rewritten through
        /// ActivityHelper.RelevantPathChange. The two branches differ only in whether the
        /// assignments run inside a SuspendUndo scope, chosen by isSuspendUndo.
        /// </summary>
        public override void ChangeWorkspace(string newWorkspace, bool isSuspendUndo = false)
        {
            base.ChangeWorkspace(newWorkspace, isSuspendUndo);
            if (isSuspendUndo)
            {
                using (SuspendUndo())
                {
                    InputFilePath = ActivityHelper.RelevantPathChange(this, InputFilePath);
                    OutputFilePath = ActivityHelper.RelevantPathChange(this, OutputFilePath);
                    LoadFilePath = ActivityHelper.RelevantPathChange(this, LoadFilePath);
                }
            }
            else
            {
                InputFilePath = ActivityHelper.RelevantPathChange(this, InputFilePath);
                OutputFilePath = ActivityHelper.RelevantPathChange(this, OutputFilePath);
                LoadFilePath = ActivityHelper.RelevantPathChange(this, LoadFilePath);
            }
        }

        /// <summary>
        /// Leaves CommandLine empty instead of building a partial one when there is no version, the
        /// type is not allowed for that version, or the executable path is blank or missing on
        /// disk. The null test must come first because the validity checks call CompareTo on the
        /// version.
        /// </summary>
        public override void BuildCommandLine()
        {
            if (ProgramVersion == null || !IsAnalysisTypeValid(ProgramVersion))
            {
                CommandLine = string.Empty;
                return;
            }

            string exe = ExecutablePath;
            if (string.IsNullOrWhiteSpace(exe) || !File.Exists(exe))
            {
                CommandLine = string.Empty;
                return;
            }

            // Joins the executable and arguments with one space, for example "<exe> -InputFile
            // tensioncompression.inp" for a tension-compression run.
            CommandLine = string.Format("{0} {1}", exe, GetCommandLineArgs());
        }

        /// <summary>
        /// True for every type other than TensionCompression; for TensionCompression it is true
        /// only when IsTensionCompressionValid holds.
        /// </summary>
        private bool IsAnalysisTypeValid(Version value)
        {
            return IsTensionCompressionValid(value) || AnalysisType != SestraAnalysisType.TensionCompression;
        }

        /// <summary>
        /// True only for TensionCompression with a version that compares below 8.5.1; a version
        /// equal to 8.5.1 gives CompareTo 0 and so false. ExecutablePath and GetCommandLineArgs
        /// both branch on this.
        /// </summary>
        private bool IsTensionCompressionValid(Version value)
        {
            return AnalysisType == SestraAnalysisType.TensionCompression &&
                   value.CompareTo(LowestVersionofTensionCompression) < 0;
        }

        /// <summary>
        /// File.Move throws when the destination exists, so an older SESTRA.MNT is deleted first.
        /// Nothing happens when FOR007 is absent, and any failure is logged rather than thrown so
        /// error reporting in CheckExecutionLog still runs.
        /// </summary>
        private void RenameFor007ToSestraMnt()
        {
            string for007File = Path.Combine(Workspace, "FOR007");
            string sestraMnt = Path.Combine(Workspace, "SESTRA.MNT");
            try
            {
                if (File.Exists(for007File))
                {
                    if (File.Exists(sestraMnt))
                    {
                        File.Delete(sestraMnt);
                    }
                    File.Move(for007File, sestraMnt);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Rename FOR007 to SESTRA.MNT failed.", ex);
            }
        }

        /// <summary>
        /// Generated types use the SuperElementNumber property; UserDefined reads the number from
        /// CmdInputFile through SestraHelper, so the property is ignored there.
        /// </summary>
        private int GetSuperelementNumber()
        {
            if (AnalysisType != SestraAnalysisType.UserDefined)
            {
                return SuperElementNumber;
            }
            return SestraHelper.GetSuperelementNumberFromInp(CmdInputFile);
        }

        /// <summary>
        /// Resolves where input files live. UserDefined splits the INAM entry into folder and
        /// prefix relative to Workspace; other types use InputFilePath, or Workspace when it is
        /// blank, with the prefix trimmed of surrounding white space.
        /// </summary>
        private Tuple<string, string> GetInputFilePathAndPrefix()
        {
            string inputPath;
            string inputPrefix;
            if (AnalysisType == SestraAnalysisType.UserDefined)
            {
                string fullPrefix = SestraHelper.GetInputPrefixFromSestraInp(CmdInputFile, INAM);
                Tuple<string, string> path = GetPathAndPrefix(fullPrefix, Workspace);
                inputPath = path.Item1;
                inputPrefix = path.Item2;
            }
            else
            {
                inputPath = string.IsNullOrWhiteSpace(InputFilePath) ? Workspace : InputFilePath;
                inputPrefix = InputFilePrefix.Trim();
            }
            return new Tuple<string, string>(inputPath, inputPrefix);
        }

        /// <summary>
        /// Mirrors GetInputFilePathAndPrefix for outputs; for UserDefined it takes only the prefix
        /// part of the tuple that SestraHelper.GetOutputPrefixAndFormatFromSestraInp returns.
        /// </summary>
        private Tuple<string, string> GetOutputFilePathAndPrefix()
        {
            string outputPath;
            string outputPrefix;
            if (AnalysisType == SestraAnalysisType.UserDefined)
            {
                string fullPrefix = SestraHelper.GetOutputPrefixAndFormatFromSestraInp(CmdInputFile).Item1;
                Tuple<string, string> path = GetPathAndPrefix(fullPrefix, Workspace);
                outputPath = path.Item1;
                outputPrefix = path.Item2;
            }
            else
            {
                outputPath = string.IsNullOrWhiteSpace(OutputFilePath) ? Workspace : OutputFilePath;
                outputPrefix = OutputFilePrefix.Trim();
            }
            return new Tuple<string, string>(outputPath, outputPrefix);
        }

        /// <summary>
        /// Splits a prefix that may contain a folder into folder and file prefix. Blank input gives
        /// rootDir with an empty prefix, and a prefix without a separator gives rootDir with the
        /// prefix unchanged.
        /// </summary>
        private static Tuple<string, string> GetPathAndPrefix(string fullPrefix, string rootDir)
        {
            if (string.IsNullOrWhiteSpace(fullPrefix))
            {
                return new Tuple<string, string>(rootDir, string.Empty);
            }

            // Forward slashes become backslashes so both separators are handled by one split. If
            // none is found, the original string has no slash of either kind and can be returned
            // as is.
            string inputPrefix = fullPrefix.Replace('/', '\\');
            if (!inputPrefix.Contains(@"\"))
            {
                return new Tuple<string, string>(rootDir, fullPrefix);
            }

            // Splits at the last backslash. For "../run/jobA" with rootDir "C:\ws", the folder is
            // "..\run" and the prefix "jobA"; the folder is not rooted, so it becomes the full
            // path of "C:\ws\..\run", which is "C:\run".
            int removeIndex = inputPrefix.LastIndexOf('\\');
            string currentPath = inputPrefix.Substring(0, removeIndex);
            string prefix = inputPrefix.Substring(removeIndex + 1);

            if (!Path.IsPathRooted(currentPath))
            {
                //relative path
                currentPath = Path.GetFullPath(Path.Combine(rootDir, currentPath));
            }
            return new Tuple<string, string>(currentPath, prefix);
        }

        /// <summary>
        /// Copies the L#.FEM load files from the repository into the current workspace;
        /// GetCopyInputFilesStatements uses it for UserDefined when only the load prefix is plain.
        /// </summary>
        private IEnumerable<string> GetCopyLoadFileStatements()
        {
            IEnumerable<string> l = new List<string>
            {
                "*L#.FEM"
            };
            return l.Select(x => GenerateCopyStatement(GenerateRepositoryFileName(x), CurrentWorkspaceIdentifier, false));
        }

        /// <summary>
        /// A prefix counts as naming a folder when it holds either separator: "run/jobA" and
        /// "run\jobA" are folders, "jobA" is not.
        /// </summary>
        private static bool IsDirectory(string inputPrefix)
        {
            return inputPrefix.Contains('\\') || inputPrefix.Contains('/');
        }
    }
}
