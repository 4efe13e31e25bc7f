/*
 * Models a job as the root composite activity, holding job-wide defaults for child activities and
 * audit data as registered observable properties. It keeps the job's name and its workspace folder
 * in step. Renaming the job moves the workspace to a sibling folder. Changing the workspace
 * renames the job to the folder name, renames the three job files (.xml, .js, .smproj) and moves
 * child workspaces along. After deserialization it wires the job into the scripting services.
 * Identity, hashing and service lifetime all rest on UniqueID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Commons.ObservableModel.Scripting;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Model.Messages;
using GALDALOR.Sesam.Manager.Model.Script;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using IServiceProvider = GALDALOR.Commons.ComponentModel.IServiceProvider;

namespace GALDALOR.Sesam.Manager.Model
{
    public class Job : CompositeActivity
    {
        #region Constants
        /// <summary>
        /// Name of the subfolder under Workspace that Repository points to.
        /// </summary>
        internal const string RepositoryFolderName = "_repository";
        #endregion

        #region Job properties
        private static readonly ObservableProperty<string> TemplateProperty =
            ObservableProperty.Register<Job, string>(x => x.Template);

        /// <summary>
        /// The audit dates and user names below are registered with PropertyMetadataOptions.None,
        /// not the LinkToDirtyFlag and IsNotUndoable options used by the job settings further down.
        /// </summary>
        private static readonly ObservableProperty<DateTime> LastModifiedDateProperty =
            ObservableProperty.Register<Job, DateTime>(x => x.LastModifiedDate, PropertyMetadataOptions.None);

        private static readonly ObservableProperty<DateTime> LastAccessedDateProperty =
            ObservableProperty.Register<Job, DateTime>(x => x.LastAccessedDate, PropertyMetadataOptions.None);

        private static readonly ObservableProperty<DateTime> LastExecutedTimeProperty =
            ObservableProperty.Register<Job, DateTime>(x => x.LastExecutedTime, PropertyMetadataOptions.None);

        private static readonly ObservableProperty<DateTime> CreatedDateProperty =
            ObservableProperty.Register<Job, DateTime>(x => x.CreatedDate, PropertyMetadataOptions.None);

        private static readonly ObservableProperty<string> LastModifiedByProperty =
            ObservableProperty.Register<Job, string>(x => x.LastModifiedBy, PropertyMetadataOptions.None);

        private static readonly ObservableProperty<string> LastAccessedByProperty =
            ObservableProperty.Register<Job, string>(x => x.LastAccessedBy, PropertyMetadataOptions.None);

        /// <summary>
        /// Any change to LastExecutedBy invalidates TooltipProperty, so bound views read Tooltip
        /// again.
        /// </summary>
        private static readonly ObservableProperty<string> LastExecutedByProperty =
            ObservableProperty.Register<Job, string>(x => x.LastExecutedBy, PropertyMetadataOptions.None,
                                                (sender, args) => sender.InvalidateProperty(TooltipProperty));

        private static readonly ObservableProperty<string> CreatedByProperty =
            ObservableProperty.Register<Job, string>(x => x.CreatedBy, PropertyMetadataOptions.None);

        private static readonly ObservableProperty<JobStatus> JobStatusProperty =
            ObservableProperty.Register<Job, JobStatus>(x => x.JobStatus);

        /// <summary>
        /// Defaults to an empty string; every change publishes a JobCommentsChangedMessage through
        /// OnCommentsChanged.
        /// </summary>
        private static readonly ObservableProperty<string> CommentsProperty =
            ObservableProperty.Register<Job, string>(x => x.Comments, string.Empty,
                                                     PropertyMetadataOptions.LinkToDirtyFlag |
                                                     PropertyMetadataOptions.IsNotUndoable,
                                                     OnCommentsChanged);

        /// <summary>
        /// CoeceInputFileLocation is passed as the last argument, after three nulls, so each
        /// assigned value is normalized by it before it is stored.
        /// </summary>
        private static readonly ObservableProperty<string> InputFileLocationProperty =
            ObservableProperty.Register<Job, string>(x => x.InputFileLocation, string.Empty,
                                                     PropertyMetadataOptions.LinkToDirtyFlag |
                                                     PropertyMetadataOptions.IsNotUndoable,
                                                     null,
                                                     null,
                                                     null,
                                                     CoeceInputFileLocation);

        /// <summary>
        /// Starts false and is not undoable; NotifyModelDirty sets it to true when the model
        /// reports a change.
        /// </summary>
        private static readonly ObservableProperty<bool> IsDirtyProperty =
            ObservableProperty.Register<Job, bool>(x => x.IsDirty, false, PropertyMetadataOptions.IsNotUndoable);

        /// <summary>
        /// Defaults to 1; OnDefaultSuperElementNumberChanged carries DefaultTopSuperElementNumber
        /// along while the two values still match.
        /// </summary>
        private static readonly ObservableProperty<int> DefaultSuperElementNumberProperty =
            ObservableProperty.Register<Job, int>(x => x.DefaultSuperElementNumber, 1,
                                                  PropertyMetadataOptions.LinkToDirtyFlag |
                                                  PropertyMetadataOptions.IsNotUndoable,
                                                  OnDefaultSuperElementNumberChanged);

        private static readonly ObservableProperty<int> DefaultTopSuperElementNumberProperty =
            ObservableProperty.Register<Job, int>(x => x.DefaultTopSuperElementNumber, 1,
                                                  PropertyMetadataOptions.LinkToDirtyFlag |
                                                  PropertyMetadataOptions.IsNotUndoable);

        /// <summary>
        /// Defaults to DefaultFileType.SIN.
        /// </summary>
        private static readonly ObservableProperty<DefaultFileType> DefaultOutputFileTypeProperty =
            ObservableProperty.Register<Job, DefaultFileType>(x => x.DefaultOutputFileType, DefaultFileType.SIN,
                                                  PropertyMetadataOptions.LinkToDirtyFlag |
                                                  PropertyMetadataOptions.IsNotUndoable);

        private static readonly ObservableProperty<int> DefaultSuperElementKeyProperty =
            ObservableProperty.Register<Job, int>(x => x.DefaultSuperElementKey, 1,
                                                  PropertyMetadataOptions.LinkToDirtyFlag |
                                                  PropertyMetadataOptions.IsNotUndoable);

        /// <summary>
        /// Filled from VersionHelper in the constructor, so every new job records the running
        /// version number.
        /// </summary>
        private static readonly ObservableProperty<string> SesamManagerVersionProperty =
            ObservableProperty.Register<Job, string>(x => x.SesamManagerVersion, string.Empty,
                                                     PropertyMetadataOptions.LinkToDirtyFlag |
                                                     PropertyMetadataOptions.IsNotUndoable);
        #endregion

        #region Constructors

        /// <summary>
        /// Clears IsDirty first, then assigns the version between BeginInit and EndInit, and calls
        /// Activate only after that. The scripting service is not wired here; that happens in
        /// OnDeserialized.
        /// </summary>
        public Job()
        {
            IsDirty = false;
            BeginInit();
            SesamManagerVersion = VersionHelper.GetVersionNumber();
            EndInit();
            Activate();
        }
        #endregion

        #region properties
        [PropertyOrder(2)]
        [Category("Default ")]
        [Browsable(true)]
        [Description("The default value for SuperElementNumber for GeniE, Prefem and Preframe activities")]
        public int DefaultSuperElementNumber
        {
            get { return GetValue(DefaultSuperElementNumberProperty); }
            set { SetValue(DefaultSuperElementNumberProperty, value); }
        }

        [PropertyOrder(3)]
        [Category("Default ")]
        [Browsable(true)]
        [Description("The default value for SuperElementNumber for all activities except GeniE, Prefem and Preframe")]
        public int DefaultTopSuperElementNumber
        {
            get { return GetValue(DefaultTopSuperElementNumberProperty); }
            set { SetValue(DefaultTopSuperElementNumberProperty, value); }
        }

        [PropertyOrder(0)]
        [Category("Default ")]
        [Browsable(true)]
        [Description("The default output file type for Sestra activities")]
        public DefaultFileType DefaultOutputFileType
        {
            get { return GetValue(DefaultOutputFileTypeProperty); }
            set { SetValue(DefaultOutputFileTypeProperty, value); }
        }

        [PropertyOrder(1)]
        [Category("Default ")]
        [Browsable(true)]
        [Description("The default value for SuperElementKey for Stofat and Framework activities")]
        public int DefaultSuperElementKey
        {
            get { return GetValue(DefaultSuperElementKeyProperty); }
            set { SetValue(DefaultSuperElementKeyProperty, value); }
        }

        [Browsable(false)]
        public string SesamManagerVersion
        {
            get { return GetValue(SesamManagerVersionProperty); }
            set { SetValue(SesamManagerVersionProperty, value); }
        }

        [Browsable(false)]
        public string Comments
        {
            get { return GetValue(CommentsProperty); }
            set { SetValue(CommentsProperty, value); }
        }

        [Browsable(false)]
        public string LastExecutedBy
        {
            get { return GetValue(LastExecutedByProperty); }
            set { SetValue(LastExecutedByProperty, value); }
        }

        [Browsable(false)]
        public string LastAccessedBy
        {
            get { return GetValue(LastAccessedByProperty); }
            set { SetValue(LastAccessedByProperty, value); }
        }

        [Browsable(false)]
        public string LastModifiedBy
        {
            get { return GetValue(LastModifiedByProperty); }
            set { SetValue(LastModifiedByProperty, value); }
        }

        [Browsable(false)]
        public string CreatedBy
        {
            get { return GetValue(CreatedByProperty); }
            set { SetValue(CreatedByProperty, value); }
        }

        [Browsable(false)]
        public DateTime LastExecutedTime
        {
            get { return GetValue(LastExecutedTimeProperty); }
            set { SetValue(LastExecutedTimeProperty, value); }
        }

        [Browsable(false)]
        public DateTime LastAccessedDate
        {
            get { return GetValue(LastAccessedDateProperty); }
            set { SetValue(LastAccessedDateProperty, value); }
        }

        [Browsable(false)]
        public DateTime LastModifiedDate
        {
            get { return GetValue(LastModifiedDateProperty); }
            set { SetValue(LastModifiedDateProperty, value); }
        }

        [Browsable(false)]
        public DateTime CreatedDate
        {
            get { return GetValue(CreatedDateProperty); }
            set { SetValue(CreatedDateProperty, value); }
        }

        [Browsable(false)]
        public string PreviousWorkspace { get; set; }

        //RTC 109001: JobName is not the only criteria to decide for a job
        public string WorkflowFile
        {
            get
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(Workspace);
                string fileName = string.Format("{0}.xml", directoryInfo.Name);
                return Path.Combine(Workspace, fileName);
            }
        }

        [Browsable(false)]
        public string Template
        {
            get { return GetValue(TemplateProperty); }
            set { SetValue(TemplateProperty, value); }
        }

        [Browsable(false)]
        public bool IsDirty
        {
            get { return GetValue(IsDirtyProperty); }
            set { SetValue(IsDirtyProperty, value); }
        }

        [PropertyOrder(8)]
        [Browsable(true)]
        [Description("The default input file location")]
        [Category("General")]
        public string InputFileLocation
        {
            get { return GetValue(InputFileLocationProperty); }
            set { SetValue(InputFileLocationProperty, value); }
        }

        [PropertyOrder(2)]
        [Browsable(true)]
        [Category("General")]
        public JobStatus JobStatus
        {
            get { return GetValue(JobStatusProperty); }
            set { SetValue(JobStatusProperty, value); }
        }

        /// <summary>
        /// Empty when no workspace is set; otherwise it is the "_repository" folder inside the
        /// workspace.
        /// </summary>
        public string Repository
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Workspace))
                {
                    return string.Empty;
                }
                else
                {
                    return Path.Combine(Workspace, RepositoryFolderName);
                }
            }
        }

        /// <summary>
        /// Gets a list of job files.
        /// </summary>
        public IList<string> JobFiles
        {
            // Reads the committed workspace and name rather than values that are still pending
            // validation.
            get { return GetJobFiles(GetCommittedValue(WorkspaceProperty), GetCommittedValue(NameProperty)); }
        }

        #region Property change handler
        /// <summary>
        /// Moves the top number only while it still equals the old value. With both at 1, setting
        /// this to 5 makes the top number 5; with the top number at 3, it stays 3.
        /// </summary>
        private static void OnDefaultSuperElementNumberChanged(Job job, ObservablePropertyChangedEventArgs e)
        {
            var oldValue = (int)e.OldValue;
            if (job.DefaultTopSuperElementNumber == oldValue)
                job.DefaultTopSuperElementNumber = job.DefaultSuperElementNumber;
        }
        #endregion

        /// <summary>
        /// A blank path becomes an empty string. Any other path is passed through
        /// Activity.CoerceRelativePathToJobWorkspace with the owner job, and a trailing backslash
        /// is added so the value is always a folder path.
        /// </summary>
        private static string CoeceInputFileLocation(Activity owner, string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return string.Empty;
            return
                IOHelper.AppendBackslash(
                    Activity.CoerceRelativePathToJobWorkspace(owner, s, true));
        }

        #endregion

        #region Methods override

        /// <summary>
        /// Base deserialization runs first, so the job and its activities are fully restored before
        /// they are bound into scripting.
        /// </summary>
        public override void OnDeserialized()
        {
            base.OnDeserialized();

            InitializeScriptingService();
        }

        /// <summary>
        /// Base validation runs first; a name already used by another job in the same parent folder
        /// adds one more error.
        /// </summary>
        public override void ValidateName(string newName, ValidationArgs args)
        {
            base.ValidateName(newName, args);

            if (IsJobNameExists(newName))
            {
                args.AddError(string.Format("The job '{0}' already exists. Please choose another name.", newName));
            }
        }

        /// <summary>
        /// Returns false when no workspace is set, when IJobManager cannot be resolved from
        /// ServiceContainer.Current, or when the workspace has no parent folder. Otherwise it
        /// passes the name, this job's UniqueID and the full path of the workspace's parent folder
        /// to IJobManager.IsJobNameExists.
        /// </summary>
        private bool IsJobNameExists(string jobName)
        {
            if (string.IsNullOrWhiteSpace(Workspace))
            {
                return false;
            }

            var jobManager = ServiceContainer.Current.Resolve<IJobManager>();
            if (jobManager == null)
            {
                return false;
            }

            var dirInfo = new DirectoryInfo(Workspace).Parent;
            if (dirInfo == null)
            {
                return false;
            }
            else if (jobManager.IsJobNameExists(jobName, UniqueID, dirInfo.FullName))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// An ordinal-equal name does nothing. Otherwise the scripting variable is moved from the
        /// old name to the new one.
        /// </summary>
        protected override void OnNameChanged(string oldName, string newName)
        {
            if (string.CompareOrdinal(oldName, newName) == 0)
            {
                return;
            }

            var scriptingService = GetService<IScriptingService>();
            if (scriptingService != null)
            {
                if (!string.IsNullOrWhiteSpace(oldName))
                {
                    scriptingService.UnbindVariable(oldName);
                }

                scriptingService.BindVariable(newName, this);
            }

            // A first naming (old name blank) only binds the scripting variable and moves no
            // folders.
            if (string.IsNullOrWhiteSpace(oldName))
            {
                return;
            }

            // The comparison ignores case, so renaming "pile" to "Pile" leaves the folder where it
            // is. For Workspace "C:\Jobs\A\" and new name "B", the workspace becomes "C:\Jobs\B\"
            // and attachment paths are rewritten from the old folder to the new one. If this
            // workspace change reaches OnWorkspaceChanged, the folder name there already equals
            // the name, so no second rename follows.
            var dirInfo = new DirectoryInfo(Workspace);
            if (string.Compare(dirInfo.Name, newName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return;
            }

            var newDir = IOHelper.AppendBackslash(Path.Combine(dirInfo.Parent.FullName, newName));
            var oldDir = Workspace;
            this.ChangeWorkspace(newDir, true);
            UpdateAttachmentsPath(oldDir, newDir);
        }

        /// <summary>
        /// A relative path is rejected before base validation runs. A blank path stops after base
        /// validation.
        /// </summary>
        protected override void ValidateWorkspace(string newWorkspace, ValidationArgs args)
        {
            if (!string.IsNullOrWhiteSpace(newWorkspace) && !Path.IsPathRooted(newWorkspace))
            {
                args.AddError("Relative path is not allowed.");
                return;
            }

            base.ValidateWorkspace(newWorkspace, args);
            if (string.IsNullOrWhiteSpace(newWorkspace))
            {
                return;
            }

            // Since OnWorkspaceChanged renames the job to the new folder's name, that name must
            // pass the same checks as a direct rename. Moving a job named "Pile" to
            // "D:\Work\Pile2\" requires "Pile2" to be a valid name and unused by other jobs in
            // "D:\Work".
            string jobName = GetCommittedValue(NameProperty);
            string dirName = new DirectoryInfo(newWorkspace).Name;
            //Job name can be changed along with workspace changing.
            //But in the condition that the new name is valid and not exists.
            if (string.Compare(jobName, dirName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return;
            }
            if (!Model.Utilities.ActivityHelper.IsValidName(dirName, null))
            {
                args.AddError("Change workspace will also change job's name, but the name is invalid.");
            }
            else if (IsJobNameExists(dirName))
            {
                args.AddError(string.Format("Change workspace will also change job's name, but job '{0}' already exists.", dirName));
            }
        }

        /// <summary>
        /// Returns true when no committed workspace is set, when the folder does not exist, or when
        /// every file in it, subfolders included, is one of the three job files (compared ignoring
        /// case). An empty folder also gives true, since All is true for no files. A folder with
        /// only Pile.xml and Pile.js is empty; any other file makes it non-empty.
        /// </summary>
        public override bool IsWorkspaceEmpty()
        {
            string workspace = GetCommittedValue(WorkspaceProperty);
            if (string.IsNullOrWhiteSpace(workspace))
            {
                return true;
            }

            var dirInfo = new DirectoryInfo(workspace);
            if (dirInfo.Exists)
            {
                var files = dirInfo.EnumerateFiles("*.*", SearchOption.AllDirectories);
                // A null job name makes GetJobFiles use the folder name.
                var jobFiles = GetJobFiles(workspace, null);
                return files.All(file => jobFiles.Contains(file.FullName, StringComparer.OrdinalIgnoreCase));
            }
            return true;
        }

        /// <summary>
        /// Gets the tooltip of the activity.
        /// </summary>
        public override string Tooltip
        {
            get
            {
                string tooltip = Description;
                if (LastExecutedTime != DateTime.MinValue)
                {
                    if (!string.IsNullOrWhiteSpace(tooltip))
                    {
                        tooltip += "\r\n";
                    }
                    tooltip += string.Format("Last execution time: {0}.", LastExecutedTime.ToString(DateTimeFromat));
                }
                return tooltip;
            }
        }

        /// <summary>
        /// Does nothing if either path is blank. Each of the three job files named after the old
        /// folder is renamed to the new folder's name inside newWorkspace, and files that don't
        /// exist are skipped. For "C:\Jobs\A\" to "C:\Jobs\B\", "C:\Jobs\A\A.xml" becomes
        /// "C:\Jobs\B\B.xml".
        /// </summary>
        public static void RenameJobFiles(string oldWorkspace, string newWorkspace)
        {
            if (string.IsNullOrWhiteSpace(oldWorkspace) || string.IsNullOrWhiteSpace(newWorkspace))
            {
                return;
            }

            var oldDirInfo = new DirectoryInfo(oldWorkspace);
            var newDirInfo = new DirectoryInfo(newWorkspace);
            string oldDirNmae = oldDirInfo.Name;
            string newDirName = newDirInfo.Name;

            string oldFile = Path.Combine(oldWorkspace, oldDirNmae + ".xml");
            if (File.Exists(oldFile))
            {
                IOHelper.RenameFile(oldFile, Path.Combine(newWorkspace, newDirName + ".xml"));
            }

            oldFile = Path.Combine(oldWorkspace, oldDirNmae + ".js");
            if (File.Exists(oldFile))
            {
                IOHelper.RenameFile(oldFile, Path.Combine(newWorkspace, newDirName + ".js"));
            }

            oldFile = Path.Combine(oldWorkspace, oldDirNmae + ".smproj");
            if (File.Exists(oldFile))
            {
                IOHelper.RenameFile(oldFile, Path.Combine(newWorkspace, newDirName + ".smproj"));
            }
        }

        /// <summary>
        /// Called when the Workspace property changed.
        /// </summary>
        /// <param name="oldWorkspace">The old workspace.</param>
        /// <param name="newWorkspace">The new workspace.</param>
        protected override void OnWorkspaceChanged(string oldWorkspace, string newWorkspace)
        {
            // PreviousWorkspace is recorded only for a real move: the old value must be non-blank
            // and differ from the new one, ignoring case.
            TraceWorkspace(oldWorkspace, newWorkspace);

            //If old workspace is empty, perhaps this is the initializing time (just create the new job).
            //not need(and can not) to record the previous workspace.
            if (!string.IsNullOrWhiteSpace(oldWorkspace)
                && !oldWorkspace.Equals(newWorkspace, StringComparison.OrdinalIgnoreCase))
            {
                PreviousWorkspace = oldWorkspace;
            }

            // Setting Name under SuspendUndo keeps the job name equal to the folder name. In
            // OnNameChanged the folder name then already matches, so the workspace is not moved
            // again.
            string jobName = GetCommittedValue(NameProperty);
            string dirName = new DirectoryInfo(newWorkspace).Name;
            //Change workspace should change the job name.
            if (string.Compare(jobName, dirName, StringComparison.OrdinalIgnoreCase) != 0)
            {
                using (SuspendUndo())
                {
                    Name = dirName;
                }
            }

            // The target folder is created before any files are renamed or child workspaces are
            // moved into it.
            IOHelper.EnsureFolderExists(newWorkspace);

            // Steps that need an old location are skipped on first assignment.
            if (!string.IsNullOrWhiteSpace(oldWorkspace))
            {
                RenameJobFiles(oldWorkspace, newWorkspace);
                // Only direct children whose workspace starts with the old path are moved. Each
                // one is placed at newWorkspace plus its own Name, so "C:\Jobs\A\Run1\" becomes
                // "C:\Jobs\B\Run1\" whatever its old subpath was.
                foreach (var activity in Activities)
                {
                    if (activity.Workspace.StartsWith(oldWorkspace))
                    {
                        var newActivityWorkspace = IOHelper.AppendBackslash(Path.Combine(newWorkspace, activity.Name));
                        activity.ChangeWorkspace(newActivityWorkspace, true);
                    }
                }
            }

            // Tells bindings to read IsWorkspaceEnabled again now that the workspace has changed.
            InvalidateProperty(IsWorkspaceEnabledProperty);
        }

        /// <summary>
        /// Gets a list of job files according to job name and workspace.
        /// </summary>
        /// <param name="workspace">The workspace.</param>
        /// <param name="jobName">Name of the job.<remarks>If it's <see langword="null"/> or empty, we will use the workspace's folder name instead.</remarks></param>
        /// <returns></returns>
        public static IList<string> GetJobFiles(string workspace, string jobName)
        {
            if (string.IsNullOrWhiteSpace(jobName))
            {
                DirectoryInfo info= new DirectoryInfo(workspace);
                jobName = info.Name;
            }
            // There are all the files that we should make sure they will not be deleted before a job deletion.
            return new List<string>{
                Path.Combine(workspace, jobName + ".js"),
                Path.Combine(workspace, jobName + ".xml"),
                Path.Combine(workspace, jobName + ".smproj")};
        }
        #endregion

        #region protected methods
        /// <summary>
        /// The lifetime of the job's services is keyed on UniqueID, so ClearAllServices works by
        /// setting that ID to Guid.Empty.
        /// </summary>
        protected override Guid ServiceLifetimeID
        {
            get { return UniqueID; }
        }
        #endregion

        /// <summary>
        /// Calls ResetUid on each direct child activity; the job's own Uid is not changed here.
        /// </summary>
        public override void ResetUid()
        {
            foreach (Activity activity in Activities)
            {
                activity.ResetUid();
            }
        }

        #region Equals & GetHashCode
        /// <summary>
        /// Two Job instances are equal when their UniqueID values match, whatever their other
        /// state. Any two jobs cleared by ClearAllServices also compare equal, since both IDs are
        /// Guid.Empty.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Job))
            {
                return false;
            }
            var other = (Job) obj;
            return UniqueID.Equals(other.UniqueID);
        }

        public override int GetHashCode()
        {
            return UniqueID.GetHashCode();
        }
        #endregion

        #region Job unique ID and ViewUid
        /// <summary>
        /// Gets the view uid.
        /// </summary>
        /// <value>The view uid.</value>
        public string ViewUid
        {
            get
            {
                return string.Concat("Job", Uid.GetHashCode()).Replace('-', '_');
            }
        }
        #endregion

        /// <summary>
        /// Any dirty notification from the model marks the whole job dirty after base handling.
        /// </summary>
        protected override void NotifyModelDirty(RelationalObject sourceObject)
        {
            base.NotifyModelDirty(sourceObject);
            IsDirty = true;
        }

        /// <summary>
        /// Starts the recursive check at the job itself, which is handled as a composite.
        /// </summary>
        public bool HasActivityRunning()
        {
            return this.IsActivityRunning(this);
        }

        /// <summary>
        /// SesamActivity and GeneralActivity answer with their own IsRunning flag. Composites are
        /// true if any child, at any depth, is running. Any other activity type counts as not
        /// running.
        /// </summary>
        private bool IsActivityRunning(Activity activity)
        {
            var sesamActivity = activity as SesamActivity;
            var generalActivity = activity as GeneralActivity;
            if (sesamActivity != null || generalActivity != null)
            {
                return activity.IsRunning;
            }

            var ca = activity as CompositeActivity;
            if (ca != null)
            {
                return ca.Activities.Any(this.IsActivityRunning);
            }

            return false;
        }

        /// <summary>
        /// Resolved through GetService on each read; it can be null, which
        /// InitializeScriptingService checks for.
        /// </summary>
        public IScriptingService ScriptingService
        {
            get { return this.GetService<IScriptingService>(); }
        }


        /// <summary>
        /// Converts the job's workspace to be absolute.
        /// </summary>
        public void UseAbsolutePath()
        {
            Model.Utilities.ActivityHelper.UseAbsolutePath(this);
            //RTC 49080: After job serialized, change to absolute path by using Task Manager, the C#/Python Editor should refresh.
            RefreshCurrentActivity();
        }

        /// <summary>
        /// Returns early when no scripting service is registered. Otherwise it binds the job as
        /// "this" and registers every public, non-abstract ObservableObject-derived type or enum
        /// from the model assembly as a well-known type. The builder, environment and file manager
        /// services are used without null checks, so they must be registered whenever the scripting
        /// service is.
        /// </summary>
        public void InitializeScriptingService()
        {
            IScriptingService scriptingService = this.ScriptingService;
            if (scriptingService == null)
            {
                return;
            }

            scriptingService.BindVariable("this", this);

            //Register the public observable types and enums of the model as well known types.
            Type observableObjectType = typeof(ObservableObject);
            Assembly assembly = typeof(Activity).Assembly;
            foreach (var type in assembly.GetTypes())
            {
                bool includeInherited = observableObjectType.IsAssignableFrom(type);
                if (type.IsPublic && !type.IsAbstract && (includeInherited || type.IsEnum))
                {
                    this.ScriptingService.AddWellKnownType(type);
                }
            }

            // The Id is set only when the logger is the concrete ScriptLogger type.
            ScriptLogger scriptLogger = this.GetService<IScriptLogger>() as ScriptLogger;
            if (scriptLogger != null)
            {
                scriptLogger.Id = this.Uid;
            }

            //#4623 - Ensure that we are using the same job instance to build wrapper's scripting environment.
            IScriptBuilder scriptBuilder = this.GetService<IScriptBuilder>();

            // Registers Version with the script builder as the lambda x => new Version(x.Type,
            // x.VersionNumber, x.Platform), built from the three-argument constructor and the
            // matching property getters.
            ParameterExpression v = Expression.Parameter(typeof(Version), "x");
            NewExpression newVersion = Expression.New(typeof(Version).GetConstructor(new[] { typeof(VersionType), typeof(string), typeof(string) }),
                                                       Expression.Property(v, typeof(Version).GetMethod("get_Type")),
                                                       Expression.Property(v, typeof(Version).GetMethod("get_VersionNumber")),
                                                       Expression.Property(v, typeof(Version).GetMethod("get_Platform")));
            scriptBuilder.RegisterType<Version>(Expression.Lambda<Func<Version, Version>>(newVersion, v));

            // The environment and file manager are tied to this job, through This and UniqueID,
            // before they are added as global objects.
            IScriptingEnvironment scriptingEnvironment = GetService<IScriptingEnvironment>();
            scriptingEnvironment.This = this;
            IFileManager fileManager = this.GetService<IFileManager>();
            fileManager.Id = this.UniqueID;

            scriptingService.AddGlobalObject(scriptingEnvironment);
            scriptingService.AddGlobalObject(fileManager);
        }

        /// <summary>
        /// Clears all services used by this <see cref="Job"/>.
        /// </summary>
        public void ClearAllServices()
        {
            UniqueID = Guid.Empty;
        }

        #region Event handlers

        /// <summary>
        /// Resolves the event aggregator from ServiceContainer.Current rather than from the job's
        /// own services. The published message carries the changed job.
        /// </summary>
        private static void OnCommentsChanged(ObservableObject observableObject, ObservablePropertyChangedEventArgs e)
        {
            var job = observableObject as Job;
            var aggregator = ServiceContainer.Current.Resolve<IEventAggregator>();
            aggregator.Publish(new JobCommentsChangedMessage(job));
        }
        #endregion

        /// <summary>
        /// Publishes an ActivityPropertyChangedMessage for the job manager's current activity, and
        /// only when one is set.
        /// </summary>
        private void RefreshCurrentActivity()
        {
            IEventAggregator eventAggregator = this.GetService<IEventAggregator>();
            IJobManager jobManager = this.GetService<IJobManager>();
            if (jobManager.CurrentActivity != null)
            {
                eventAggregator.Publish(new ActivityPropertyChangedMessage(jobManager.CurrentActivity));
            }
        }
    }
}
