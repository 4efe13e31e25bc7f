/*
 * Models one Submod run as a job activity whose settings are observable properties that are saved
 * to XML, journaled and shown in a property grid. AnalysisType picks the mode. In Specify mode the
 * global results file and the sub-model file are built from folder, prefix and top-level number,
 * and a default command input file is generated. In UserDefined mode a user command file is used
 * and the model paths are read from it through SubmodHelper. Changes to AnalysisType and to the
 * superelement scope both run callbacks that recompute the derived enable flags. The file listings
 * and copy statements all derive from the same paths, with GetSubModelPath shared between the
 * output listing and the copy-back step.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using GALDALOR.BRIX.TaskExecution.ExecutionModel;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Commons.ExecutionModel;
using GALDALOR.Sesam.Manager.Model.Utilities;
using log4net;
using StringCollection = GALDALOR.Commons.ObservableModel.StringCollection;
using System.Collections.ObjectModel;
using GALDALOR.Sesam.Manager.Model.Activities;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace GALDALOR.Sesam.Manager.Model.Activities
{

    public class SubmodActivity : SesamActivity
    {
        #region Logger

        /// <summary>
        /// Logger for this type, resolved through reflection on the declaring type; the catch
        /// blocks below log to it instead of letting errors escape.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);



        #endregion

        #region Dependency Properties and validations


        /// <summary>
        /// Defaults to Specify. Its change callback runs OnAnalysisTypeChanged, so every
        /// assignment, including a load from XML, recomputes IsAnalysisTypeSpecify, the
        /// CmdInputFile state and IsSuperelementDataEnabled.
        /// </summary>
        private static readonly ObservableProperty<SubmodAnalysisType> AnalysisTypeProperty
            = ObservableProperty.Register((SubmodActivity x) => x.AnalysisType, SubmodAnalysisType.Specify,
                                          PropertyMetadataOptions.AffectsRender |
                                          PropertyMetadataOptions.Journal |
                                          PropertyMetadataOptions.SaveToXml |
                                          PropertyMetadataOptions.AffectsCollectCommentProperty,
                                          (o, args) => o.OnAnalysisTypeChanged());

        /// <summary>
        /// Derived flag marked IgnoreSerialization, so it is never saved; OnAnalysisTypeChanged
        /// rewrites it and CollectCommentProperties reads it.
        /// </summary>
        private static readonly ObservableProperty<bool> IsAnalysisTypeSpecifyProperty
            = ObservableProperty.Register((SubmodActivity x) => x.IsAnalysisTypeSpecify,
                                          PropertyMetadataOptions.IgnoreSerialization);

        private static readonly ObservableProperty<NodesMatchingType> MatchingOfNodesProperty
            = ObservableProperty.Register((SubmodActivity x) => x.MatchingOfNodes, NodesMatchingType.NodeToElement,
                                          PropertyMetadataOptions.AffectsRender |
                                          PropertyMetadataOptions.Journal |
                                          PropertyMetadataOptions.SaveToXml |
                                          PropertyMetadataOptions.AffectsCollectCommentProperty);

        /// <summary>
        /// Its change callback, OnGlobalSuperelementScopeChanged, keeps IsSuperelementDataEnabled
        /// in step with the chosen scope.
        /// </summary>
        private static readonly ObservableProperty<SuperelementScopeGlobalModel> SuperelementScopeGlobalModelProperty
            = ObservableProperty.Register((SubmodActivity x) => x.SuperelementScopeGlobalModel,
                                          PropertyMetadataOptions.AffectsRender |
                                          PropertyMetadataOptions.Journal |
                                          PropertyMetadataOptions.SaveToXml |
                                          PropertyMetadataOptions.AffectsCollectCommentProperty,
                                          OnGlobalSuperelementScopeChanged);

        /// <summary>
        /// Registered without a default value; the constructor assigns an empty collection.
        /// </summary>
        private static readonly ObservableProperty<StringCollection> ExcludeInSearchProperty =
            ObservableProperty.Register((SubmodActivity x) => x.ExcludeInSearch, PropertyMetadataOptions.AffectsRender |
                                          PropertyMetadataOptions.Journal |
                                          PropertyMetadataOptions.SaveToXml |
                                          PropertyMetadataOptions.AffectsCollectCommentProperty);

        private static readonly ObservableProperty<bool> Mix3And6DoFProperty =
            ObservableProperty.Register((SubmodActivity x) => x.Mix3And6DoF, false,
                                          PropertyMetadataOptions.AffectsRender |
                                          PropertyMetadataOptions.Journal |
                                          PropertyMetadataOptions.SaveToXml |
                                          PropertyMetadataOptions.AffectsCollectCommentProperty);

        /// <summary>
        /// Defaults to 0.1. ValidateCoordinateTolerance runs on each set, so a negative value
        /// raises an exception before it is stored.
        /// </summary>
        private static readonly ObservableProperty<double> CoordinateToleranceProperty
            = ObservableProperty.Register((SubmodActivity x) => x.CoordinateTolerance, 0.1,
                                          PropertyMetadataOptions.AffectsRender |
                                          PropertyMetadataOptions.Journal |
                                          PropertyMetadataOptions.SaveToXml |
                                          PropertyMetadataOptions.AffectsCollectCommentProperty, ValidateCoordinateTolerance);

        /// <summary>
        /// Top-level number spliced into the global results file name, e.g. prefix "G" with level 1
        /// gives "GR1.SIN".
        /// </summary>
        private static readonly ObservableProperty<int> GlobalTopLevelProperty =
            ObservableProperty.Register((SubmodActivity x) => x.GlobalTopLevel, 1,
                                          PropertyMetadataOptions.AffectsRender |
                                          PropertyMetadataOptions.Journal |
                                          PropertyMetadataOptions.SaveToXml |
                                          PropertyMetadataOptions.AffectsCollectCommentProperty);

        /// <summary>
        /// Each assignment passes through CoerceRelativePathToJobWorkspace with the flag true. The
        /// three nulls leave the optional callbacks between the metadata options and the coercion
        /// unset.
        /// </summary>
        private static readonly ObservableProperty<string> GlobalModelPathProperty
            = ObservableProperty.Register((SubmodActivity x) => x.GlobalModelPath, string.Empty,
                                          PropertyMetadataOptions.AffectsRender |
                                          PropertyMetadataOptions.Journal |
                                          PropertyMetadataOptions.SaveToXml |
                                          PropertyMetadataOptions.AffectsCollectCommentProperty,
                                          null, null, null,
                                          (owner, s) => CoerceRelativePathToJobWorkspace(owner, s, true));

        private static readonly ObservableProperty<string> GlobalModelPrefixProperty =
            ObservableProperty.Register((SubmodActivity x) => x.GlobalModelPrefix, string.Empty,
                                          PropertyMetadataOptions.AffectsRender |
                                          PropertyMetadataOptions.Journal |
                                          PropertyMetadataOptions.SaveToXml |
                                          PropertyMetadataOptions.AffectsCollectCommentProperty);

        /// <summary>
        /// Coerced the same way as GlobalModelPath, through CoerceRelativePathToJobWorkspace with
        /// the flag true.
        /// </summary>
        private static readonly ObservableProperty<string> SubModelPathProperty
            = ObservableProperty.Register((SubmodActivity x) => x.SubModelPath, string.Empty,
                                          PropertyMetadataOptions.AffectsRender |
                                          PropertyMetadataOptions.Journal |
                                          PropertyMetadataOptions.SaveToXml |
                                          PropertyMetadataOptions.AffectsCollectCommentProperty,
                                          null, null, null,
                                          (owner, s) => CoerceRelativePathToJobWorkspace(owner, s, true));

        /// <summary>
        /// Top-level number spliced into the sub-model file name, e.g. prefix "S" with level 1
        /// gives "ST1.FEM".
        /// </summary>
        private static readonly ObservableProperty<int> SubModelTopLevelProperty =
            ObservableProperty.Register((SubmodActivity x) => x.SubModelTopLevel, 1,
                                          PropertyMetadataOptions.AffectsRender |
                                          PropertyMetadataOptions.Journal |
                                          PropertyMetadataOptions.SaveToXml |
                                          PropertyMetadataOptions.AffectsCollectCommentProperty);

        private static readonly ObservableProperty<string> SubModelPrefixProperty =
            ObservableProperty.Register((SubmodActivity x) => x.SubModelPrefix, string.Empty,
                                          PropertyMetadataOptions.AffectsRender |
                                          PropertyMetadataOptions.Journal |
                                          PropertyMetadataOptions.SaveToXml |
                                          PropertyMetadataOptions.AffectsCollectCommentProperty);

        private static readonly ObservableProperty<StringCollection> SuperelementTableGlobalModelProperty
            = ObservableProperty.Register((SubmodActivity x) => x.SuperelementTableGlobalModel,
                                          PropertyMetadataOptions.AffectsRender |
                                          PropertyMetadataOptions.Journal |
                                          PropertyMetadataOptions.SaveToXml |
                                          PropertyMetadataOptions.AffectsCollectCommentProperty);

        /// <summary>
        /// Derived enable flag that is not serialized. Both OnAnalysisTypeChanged and
        /// OnGlobalSuperelementScopeChanged write it, so its value depends on both AnalysisType and
        /// the scope.
        /// </summary>
        private static readonly ObservableProperty<bool> IsSuperelementDataEnabledProperty
            = ObservableProperty.Register((SubmodActivity x) => x.IsSuperelementDataEnabled,
                                     PropertyMetadataOptions.IgnoreSerialization);

        /// <summary>
        /// Runs once per type, before first use. It re-registers the inherited DatabaseStatus and
        /// InputMode metadata for this subclass and puts AnalysisType first and CmdInputFile second
        /// in PropertyOrderMap.
        /// </summary>
        static SubmodActivity()
        {
            DatabaseStatusProperty.OverrideMetadata<SubmodActivity>();
            InputModeProperty.OverrideMetadata<SubmodActivity>();
            PropertyOrderMap[AnalysisTypeProperty] = 1;
            PropertyOrderMap[CmdInputFileProperty] = 2;
        }

        #endregion

        /// <summary>
        /// Fixed list of three element type names. SearchTypes returns this same instance on every
        /// call, so edits to it are shared by all callers.
        /// </summary>
        private readonly ObservableCollection<string> _searchTypes = new ObservableCollection<string> { "Beam", "Shell", "Solid" };

        #region Constructor

        /// <summary>
        /// Both collections are created here so a new activity never holds a null list.
        /// SetPropertyStatus runs last so the derived flags match the default Specify mode:
        /// IsAnalysisTypeSpecify is true and CmdInputFile is cleared and disabled.
        /// </summary>
        public SubmodActivity()
        {
            ExcludeInSearch = new StringCollection();
            SuperelementTableGlobalModel = new StringCollection();
            SetPropertyStatus();
        }

        #endregion

        [Description("Type of analysis to do")]
        [Browsable(true)]
        [PropertyOrder(7)]
        [Category("General")]
        public SubmodAnalysisType AnalysisType
        {
            get { return GetValue(AnalysisTypeProperty); }
            set { SetValue(AnalysisTypeProperty, value); }
        }

        /// <summary>
        /// The setter is public, but any later change to AnalysisType overwrites whatever was set
        /// here.
        /// </summary>
        [Browsable(false)]
        public bool IsAnalysisTypeSpecify
        {
            get { return GetValue(IsAnalysisTypeSpecifyProperty); }
            set { SetValue(IsAnalysisTypeSpecifyProperty, value); }
        }

        [Description("Coordinate tolerance")]
        [Category("Specify")]
        [Browsable(true)]
        [PropertyOrder(6)]
        public double CoordinateTolerance
        {
            get { return GetValue(CoordinateToleranceProperty); }
            set { SetValue(CoordinateToleranceProperty, value); }
        }

        [Browsable(true)]
        [Description("Exclude element types in global model when searching for match")]
        [Category("Specify")]
        [PropertyOrder(9)]
        public StringCollection ExcludeInSearch
        {
            get { return GetValue(ExcludeInSearchProperty); }
            set { SetValue(ExcludeInSearchProperty, value); }
        }

        [Category("Specify")]
        [Description("Allow 3 DoFs (solid elements) in sub-model and 6 DoFs (shell) in global")]
        [Browsable(true)]
        [PropertyOrder(8)]
        public bool Mix3And6DoF
        {
            get { return GetValue(Mix3And6DoFProperty); }
            set { SetValue(Mix3And6DoFProperty, value); }
        }

        /// <summary>
        /// Folder only; GetInputSesamFiles and GetSubModelPath join it with GlobalModelPrefix and
        /// GlobalTopLevel to form the file name.
        /// </summary>
        [PropertyOrder(1)]
        [Browsable(true)]
        [Description("Folder of global model results file (.SIN file)")]
        [Category("Specify")]
        public string GlobalModelPath
        {
            get { return GetValue(GlobalModelPathProperty); }
            set { SetValue(GlobalModelPathProperty, value); }
        }


        [PropertyOrder(2)]
        [Description("Prefix of global model results file (.SIN file)")]
        [Category("Specify")]
        [Browsable(true)]
        public string GlobalModelPrefix
        {
            get { return GetValue(GlobalModelPrefixProperty); }
            set { SetValue(GlobalModelPrefixProperty, value); }
        }


        [Description("Number of top level superelement of global model")]
        [Browsable(true)]
        [Category("Specify")]
        [PropertyOrder(0)]
        public int GlobalTopLevel
        {
            get { return GetValue(GlobalTopLevelProperty); }
            set { SetValue(GlobalTopLevelProperty, value); }
        }

        /// <summary>
        /// Folder only; it is joined with SubModelPrefix and SubModelTopLevel to form the .FEM file
        /// path.
        /// </summary>
        [PropertyOrder(4)]
        [Browsable(true)]
        [Category("Specify")]
        [Description("Folder of sub-model file (.FEM file)")]
        public string SubModelPath
        {
            get { return GetValue(SubModelPathProperty); }
            set { SetValue(SubModelPathProperty, value); }
        }

        [Category("Specify")]
        [Description("Prefix of sub-model file (.FEM file)")]
        [Browsable(true)]
        [PropertyOrder(5)]
        public string SubModelPrefix
        {
            get { return GetValue(SubModelPrefixProperty); }
            set { SetValue(SubModelPrefixProperty, value); }
        }

        [Category("Specify")]
        [Browsable(true)]
        [PropertyOrder(3)]
        [Description("Number of top level superelement of sub-model")]
        public int SubModelTopLevel
        {
            get { return GetValue(SubModelTopLevelProperty); }
            set { SetValue(SubModelTopLevelProperty, value); }
        }

        [Category("Specify")]
        [Browsable(true)]
        [PropertyOrder(7)]
        [Description("Matching of sub-model boundary (prescribed) nodes to global model")]
        public NodesMatchingType MatchingOfNodes
        {
            get { return GetValue(MatchingOfNodesProperty); }
            set { SetValue(MatchingOfNodesProperty, value); }
        }

        [Browsable(true)]
        [Description("Superelements of global model to be searched for match")]
        [PropertyOrder(10)]
        [Category("Specify")]
        public SuperelementScopeGlobalModel SuperelementScopeGlobalModel
        {
            get { return GetValue(SuperelementScopeGlobalModelProperty); }
            set { SetValue(SuperelementScopeGlobalModelProperty, value); }
        }

        [Description("Superelements of global model to include/exclude in search")]
        [Category("Specify")]
        [Browsable(true)]
        [PropertyOrder(11)]
        public StringCollection SuperelementTableGlobalModel
        {
            get { return GetValue(SuperelementTableGlobalModelProperty); }
            set { SetValue(SuperelementTableGlobalModelProperty, value); }
        }

        [Browsable(false)]
        public bool IsSuperelementDataEnabled
        {
            get { return GetValue(IsSuperelementDataEnabledProperty); }
            set { SetValue(IsSuperelementDataEnabledProperty, value); }
        }
        
        /// <summary>
        /// Open-file dialog filter in the "description|pattern" form, so only .inp files are
        /// offered.
        /// </summary>
        public override string CmdInputFileFilter
        {
            get
            {
                return "INP Files |*.inp";
            }
        }
        
        public ObservableCollection<string> SearchTypes
        {
            get { return _searchTypes; }
        }

        /// <summary>
        /// After the base insert logic runs, any empty model folder is filled with the repository
        /// folder. Folders that are already set are kept. SuspendUndo keeps these defaults out of
        /// the undo history.
        /// </summary>
        public override void OnActivityInserted(bool needApplyJobValue)
        {
            base.OnActivityInserted(needApplyJobValue);
            var repository = GetRepository();
            using (SuspendUndo())
            {
                if (string.IsNullOrEmpty(GlobalModelPath))
                {
                    GlobalModelPath = repository;
                }

                if (string.IsNullOrEmpty(SubModelPath))
                {
                    SubModelPath = repository;
                }
            }

        }

        /// <summary>
        /// After the base moves the workspace, both model folders are passed through
        /// ActivityHelper.RelevantPathChange. The two branches differ only in whether the
        /// reassignments run inside SuspendUndo.
        /// </summary>
        public override void ChangeWorkspace(string newWorkspace, bool isSuspendUndo = false)
        {
            base.ChangeWorkspace(newWorkspace, isSuspendUndo);

            if (isSuspendUndo)
            {
                using (SuspendUndo())
                {
                    GlobalModelPath = ActivityHelper.RelevantPathChange(this, GlobalModelPath);
                    SubModelPath = ActivityHelper.RelevantPathChange(this, SubModelPath);
                }
            }
            else
            {
                GlobalModelPath = ActivityHelper.RelevantPathChange(this, GlobalModelPath);
                SubModelPath = ActivityHelper.RelevantPathChange(this, SubModelPath);
            }
        }

        #region Implement methods

        [Browsable(false)]
        public override string ApplicationName
        {
            get { return SesamApplication.Submod.ToString(); }
        }

        [Browsable(false)]
        public override string DefaultCmdInputFile
        {
            get
            {
                return "Submod.inp";
            }
        }

        /// <summary>
        /// True only when no command file is named and the mode is not UserDefined. For example,
        /// Specify with a blank CmdInputFile gives true, and UserDefined gives false whatever the
        /// file. OnAnalysisTypeChanged invalidates this property because it depends on
        /// AnalysisType.
        /// </summary>
        [Browsable(false)]
        public override bool UseDefaultCmdInputFile
        {
            get { return string.IsNullOrWhiteSpace(CmdInputFile) && 
                AnalysisType != SubmodAnalysisType.UserDefined; }
        }

        /// <summary>
        /// Hides the inherited property only to attach Browsable(false); reads and writes go
        /// straight to the base.
        /// </summary>
        [Browsable(false)]
        public new DatabaseStatus DatabaseStatus
        {
            get { return base.DatabaseStatus; }
            set { base.DatabaseStatus = value; }
        }

        /// <summary>
        /// Same hiding as DatabaseStatus, here for InputMode.
        /// </summary>
        [Browsable(false)]
        public new InputMode InputMode
        {
            get { return base.InputMode; }
            set { base.InputMode = value; }
        }


        /// <summary>
        /// A new list is built on each read, so callers may change it freely. The ".FEM" pattern
        /// appears in both the input and output lists.
        /// </summary>
        [Browsable(false)]
        protected override IEnumerable<string> InputFilePatterns
        {
            get
            {
                return new List<string>
                    {
                        "*R#.SI?",
                        "*T#.FEM"
                    };
            }
        }

        [Browsable(false)]
        protected override IEnumerable<string> OutputFilePatterns
        {
            get
            {
                return new List<string>
                    {
                        "*T#.FEM"
                    };
            }
        }


        /// <summary>
        /// Lists the existing input files in the order command file, global model, sub-model. In
        /// UserDefined mode, a missing CmdInputFile leaves both paths empty; File.Exists then
        /// returns false for them and the list stays empty. Any exception is logged and the files
        /// gathered so far are returned.
        /// </summary>
        public override IEnumerable<string> GetInputSesamFiles()
        {
            var inputFiles = new List<string>();
            try
            {
                var globalModelPath = string.Empty;
                var subModelPath = string.Empty;

                if (AnalysisType == SubmodAnalysisType.UserDefined)
                {
                    if (File.Exists(CmdInputFile))
                    {
                        inputFiles.Add(CmdInputFile);
                        globalModelPath = SubmodHelper.GetGlobalModelFromInp(CmdInputFile, Workspace);
                        subModelPath = SubmodHelper.GetSubModelFromInp(CmdInputFile, Workspace);
                    }
                }
                else
                {
                    // Specify example: folder "C:\w", prefix " G " and level 2 give
                    // "C:\w\GR2.SIN", because the prefix is trimmed before "R", the level and
                    // ".SIN" are appended.
                    globalModelPath = Path.Combine(GlobalModelPath, GlobalModelPrefix.Trim() + "R" + GlobalTopLevel + ".SIN");
                    subModelPath = Path.Combine(SubModelPath, SubModelPrefix.Trim() + "T" + SubModelTopLevel + ".FEM");
                }

                // Only files that exist on disk are reported, so a path that does not exist yet is
                // silently dropped.
                if (File.Exists(globalModelPath))
                {
                    inputFiles.Add(globalModelPath);
                }

                if (File.Exists(subModelPath))
                {
                    inputFiles.Add(subModelPath);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error occurs when building input files.", e);
            }
            return inputFiles;
        }


        /// <summary>
        /// Reports the sub-model file, if it exists, followed by the execution log files. Errors
        /// are logged and the partial list is returned.
        /// </summary>
        public override IEnumerable<string> GetOutputSesamFiles()
        {
            var outputFiles = new List<string>();
            try
            {
                var outputFile = GetSubModelPath();

                if (File.Exists(outputFile))
                {
                    outputFiles.Add(outputFile);
                }

                outputFiles.AddRange(GetExecutionLogFiles());
            }
            catch (Exception e)
            {
                Logger.Error("Error occurs when building input files.", e);
            }

            return outputFiles;
        }
        
        /// <summary>
        /// Resolves the sub-model path in the same way as GetInputSesamFiles. It returns an empty
        /// string when UserDefined mode has no existing command file.
        /// </summary>
        private string GetSubModelPath()
        {
            var subModelPath = string.Empty;

            if (AnalysisType == SubmodAnalysisType.UserDefined)
            {
                if (File.Exists(CmdInputFile))
                {
                    subModelPath = SubmodHelper.GetSubModelFromInp(CmdInputFile, Workspace);
                }
            }
            else
            {
                subModelPath = Path.Combine(SubModelPath, SubModelPrefix.Trim() + "T" + SubModelTopLevel + ".FEM");
            }

            return subModelPath;
        }
        
        /// <summary>
        /// Builds the statements that copy the sub-model back into the repository. It returns null
        /// when no sub-model path resolves, and an empty list when the file already sits in the
        /// repository under the same name.
        /// </summary>
        protected override IEnumerable<string> GetCopyOutputFilesStatements()
        {
            var subModelPath = GetSubModelPath();
            var repository = GetRepository();

            if (string.IsNullOrWhiteSpace(subModelPath))
            {
                return null;
            }
                
            var subModelFileInfo = new FileInfo(subModelPath);
            // Example: sub-model "C:\work\ST1.FEM" with repository "C:\repo" gives
            // "C:\repo\ST1.FEM". The full names differ, so one copy statement is emitted.
            var outputFile = Path.Combine(repository, subModelFileInfo.Name);
            
            var list = new List<string>();

            // The comparison ignores case, so "C:\Repo\st1.fem" and "C:\repo\ST1.FEM" count as the
            // same file and no copy is generated.
            if (String.Compare(subModelFileInfo.FullName, outputFile, StringComparison.OrdinalIgnoreCase) != 0)
            {
                //copy sub-model from workspace back to repository
                list.Add(GenerateCopyStatement("\"" + subModelFileInfo.FullName + "\"", JobRepositoryIdentifier));
            }

            return list;
        }

        protected override bool IsRunAsBackground()
        {
            return true;
        }

        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            return string.Empty;
        }

        /// <summary>
        /// UserDefined mode copies the user's command file into the workspace only when
        /// UseLocalCmdInputFile is set, and then always calls CopyDefaultInpFileToWorkspace. Every
        /// other mode generates the default command file instead.
        /// </summary>
        protected override void PrepareCmdInputFile()
        {
            if (AnalysisType == SubmodAnalysisType.UserDefined)
            {
                if (UseLocalCmdInputFile)
                {
                    CopyCmdInputFileToWorkspace();
                }
                CopyDefaultInpFileToWorkspace();
            }
            else
            {
                GenerateDefaultCmdInputFile();
            }
        }

        /// <summary>
        /// The default command file text is built by SubmodHelper from this activity's current
        /// property values.
        /// </summary>
        public override string GetDefaultCmdInputFileContent()
        {
            return SubmodHelper.GetDefaultCmdInputFileContent(this);
        }

        /// <summary>
        /// AnalysisType is switched first so its change callback enables CmdInputFile. The
        /// UserDefined branch of that callback does not clear CmdInputFile, so the name assigned
        /// next is kept.
        /// </summary>
        public override void OnDefultCmdInputFileEdited(string newCmdInputFile)
        {
            AnalysisType = SubmodAnalysisType.UserDefined;
            CmdInputFile = newCmdInputFile;
        }
        
        /// <summary>
        /// Applies only in UserDefined mode with an existing command file. Each model path named in
        /// that file that starts with the workspace folder, compared without case, gets a statement
        /// copying the same file name from the repository into the workspace. It returns null when
        /// the mode or file does not apply, or when an error occurs, which is logged.
        /// </summary>
        protected override IEnumerable<string> GetCopyInputFilesStatements()
        {
            if (AnalysisType != SubmodAnalysisType.UserDefined)
            {
                return null;
            }
            
            if (!File.Exists(CmdInputFile))
            {
                return null;
            }

            var list = new List<string>();

            try
            {
                var globalModelPath = SubmodHelper.GetGlobalModelFromInp(CmdInputFile, Workspace);

                if (globalModelPath.StartsWith(Workspace, StringComparison.OrdinalIgnoreCase))
                {
                    var inpFileName = Path.GetFileName(globalModelPath);
                    list.Add(GenerateCopyStatement(GenerateRepositoryFileName(inpFileName), GenerateWorkspaceFileName(inpFileName)));
                }

                var subModelPath = SubmodHelper.GetSubModelFromInp(CmdInputFile, Workspace);

                if (subModelPath.StartsWith(Workspace, StringComparison.OrdinalIgnoreCase))
                {
                    var inpFileName = Path.GetFileName(subModelPath);
                    list.Add(GenerateCopyStatement(GenerateRepositoryFileName(inpFileName), GenerateWorkspaceFileName(inpFileName)));
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error occurs when try to get copy input files statements.", e);
                return null;
            }
            return list;
        }

        #region Update process

        /// <summary>
        /// Sealed, so the constructor's call cannot reach a subclass override; it simply reapplies
        /// the AnalysisType rules.
        /// </summary>
        protected sealed override void SetPropertyStatus()
        {
            OnAnalysisTypeChanged();
        }

        /// <summary>
        /// In Specify mode, CmdInputFile is cleared and locked, and superelement data is enabled
        /// only when the scope is not All; otherwise the earlier value of that flag stays.
        /// UserDefined unlocks CmdInputFile and disables superelement data. Other values only reach
        /// the final invalidation, which refreshes UseDefaultCmdInputFile for every mode.
        /// </summary>
        private void OnAnalysisTypeChanged()
        {
            switch (AnalysisType)
            {
                case SubmodAnalysisType.Specify:
                    IsAnalysisTypeSpecify = true;
                    CmdInputFile = string.Empty;
                    IsCmdInputFileEnabled = false;
                    if (SuperelementScopeGlobalModel != SuperelementScopeGlobalModel.All)
                    {
                        IsSuperelementDataEnabled = true;
                    }
                    break;
                case SubmodAnalysisType.UserDefined:
                    IsAnalysisTypeSpecify = false;
                    IsCmdInputFileEnabled = true;
                    IsSuperelementDataEnabled = false;
                    break;
                default:
                    break;
            }

            InvalidateProperty(UseDefaultCmdInputFileProperty);
        }
        #endregion
        #endregion

        /// <summary>
        /// After the base collection, all Specify-category properties are passed with a condition
        /// that is true whenever the mode is not Specify.
        /// </summary>
        public override void CollectCommentProperties()
        {
            base.CollectCommentProperties();
            CollectCommentedProperties(IsAnalysisTypeSpecify == false,
                CoordinateToleranceProperty, ExcludeInSearchProperty, Mix3And6DoFProperty, GlobalModelPathProperty, GlobalModelPrefixProperty, GlobalTopLevelProperty,
                SubModelPathProperty, SubModelPrefixProperty, SubModelTopLevelProperty, MatchingOfNodesProperty, SuperelementScopeGlobalModelProperty, SuperelementTableGlobalModelProperty);
        }

        /// <summary>
        /// Static change callback that returns without action for senders that are not a
        /// SubmodActivity. All disables superelement data. Include or Exclude enable it only in
        /// Specify mode, and leave it unchanged otherwise.
        /// </summary>
        private static void OnGlobalSuperelementScopeChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
        {
            var owner = sender as SubmodActivity;
            if (owner == null)
            {
                return;
            }
            var value = (SuperelementScopeGlobalModel)e.NewValue;

            switch (value)
            {
                case SuperelementScopeGlobalModel.All:
                    owner.IsSuperelementDataEnabled = false;
                    break;
                case SuperelementScopeGlobalModel.Include:
                case SuperelementScopeGlobalModel.Exclude:
                    if (owner.AnalysisType == SubmodAnalysisType.Specify)
                    {
                        owner.IsSuperelementDataEnabled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns early when NoNeedToValidate says so. Otherwise a negative value throws, e.g.
        /// -0.5 is rejected while 0 and 0.1 pass.
        /// </summary>
        private static void ValidateCoordinateTolerance(SubmodActivity owner, double value, ValidationArgs args)
        {
            if (NoNeedToValidate(owner, CoordinateToleranceProperty, value))
            {
                return;
            }
            if (value < 0d)
            {
                throw new Exception("Coordinate tolerance must be greater than 0.");
            }
        }
    }
}
