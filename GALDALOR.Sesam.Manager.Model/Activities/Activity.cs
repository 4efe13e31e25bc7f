/*
 * Abstract base for the steps of a job model: it keeps observable, validated, undo-aware
 * properties, binds itself as a script variable under its name, and runs itself through the task
 * execution service. Property writes pass through the registered validate, coerce and change
 * callbacks. A name change moves the script variable binding, and a workspace change is resolved
 * against the root Job's workspace and reported to the JobManager. The root Job is reached by
 * walking relational parents with FindAncestor, and it is the scope for services, saving and
 * message logging. Run and Execute build execution data for every activity this one covers.
 * RunInternal then saves the job, queues a pending task and polls until it stops, and the
 * completion callbacks stamp the job, save it and write a message.
 */
namespace GALDALOR.Sesam.Manager.Model.Activities
{
    #region [using directives]

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Threading;
    using GALDALOR.BRIX.TaskExecution.ExecutionModel;
    using GALDALOR.Commons.ComponentModel;
    using GALDALOR.Commons.ObservableModel;
    using GALDALOR.Commons.ObservableModel.Scripting;
    using GALDALOR.Commons.ObservableModel.UndoRedo;
    using GALDALOR.Sesam.Commons.ExecutionModel;
    using GALDALOR.Sesam.Manager.Common;
    using GALDALOR.Sesam.Manager.Model.Script;
    using GALDALOR.Sesam.Manager.Model.Utilities;
    using log4net;
    using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

    #endregion

    /// <summary>
    /// State lives in registered observable properties read and written through GetValue/SetValue,
    /// so every assignment runs the callbacks given at registration; subclasses become runnable by
    /// supplying CreateExecutableTask and CreateContext.
    /// </summary>
    public abstract class Activity : RelationalObject, IScriptableObject, ISupportInitialize, ISupportsCustomDeserialization
    {
        #region [private fields]

        /// <summary>
        /// HH is the 24-hour field, so afternoon times format as 13 to 23 rather than with an AM/PM
        /// marker.
        /// </summary>
        protected const string DateTimeFromat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Logged by the completed, aborted and faulted callbacks when FindJob returns null; each
        /// of them then returns without stamping or saving any job and without writing to the
        /// message cache.
        /// </summary>
        private const string ErrorMessage_FailToFindJob = "Fatal error occurs: Fail to get job from activity. The job is modified when the activity is running.";

        #region [Properties]

        /// <summary>
        /// Validation and coercion run only when the proposed name differs ordinally from the
        /// committed one, so re-assigning the committed name adds no errors. The change callback
        /// fires only on a real ordinal change, and CoerceNameCommand supplies the undo text for a
        /// rename; the options carry neither SerializedAttribute nor NotifyUndoRedoStack.
        /// </summary>
        public static readonly ObservableProperty<string> NameProperty =
            ObservableProperty.Register<Activity, string>(
                x => x.Name,
                string.Empty,
                PropertyMetadataOptions.NotifyModelChanged | PropertyMetadataOptions.NotifyDataErrorInfoChanged,
                (owner, s, args) =>
                {
                    // Ordinal comparison is case-sensitive: with "Copy1" committed, setting
                    // "copy1" is validated, and ValidateName's duplicate scan skips this
                    // activity's own UniqueID, so that scan does not reject it.
                    if (string.CompareOrdinal(owner.GetCommittedValue(NameProperty), s) != 0)
                    {
                        owner.ValidateName(s, args);
                    }
                },
                (owner, e) =>
                {
                    if (string.CompareOrdinal((string)e.OldValue, (string)e.NewValue) != 0)
                    {
                        owner.OnNameChanged((string)e.OldValue, (string)e.NewValue);
                    }
                },
                CoerceNameCommand,
                (owner, s) => string.CompareOrdinal(owner.GetCommittedValue(NameProperty), s) != 0
                                  ? owner.CoerceName(s)
                                  : s);

        /// <summary>
        /// The change callback invalidates TooltipProperty because the base Tooltip getter returns
        /// Description, so anything bound to Tooltip re-reads it after an edit.
        /// </summary>
        private static readonly ObservableProperty<string> DescriptionProperty =
            ObservableProperty.Register<Activity, string>(
                x => x.Description,
                string.Empty,
                PropertyMetadataOptions.SerializedAttribute | PropertyMetadataOptions.NotifyModelChanged | PropertyMetadataOptions.NotifyUndoRedoStack,
                (sender, args) => sender.InvalidateProperty(TooltipProperty));

        /// <summary>
        /// The static ValidateWorkspace and CoerceWorkspace handle validation and coercion, and no
        /// undo description is supplied. The change callback compares case-insensitively, so going
        /// from "C:\Work\" to "c:\work\" does not reach OnWorkspaceChanged.
        /// </summary>
        protected static readonly ObservableProperty<string> WorkspaceProperty =
            ObservableProperty.Register<Activity, string>(
                x => x.Workspace,
                string.Empty,
                PropertyMetadataOptions.SerializedAttribute | PropertyMetadataOptions.NotifyModelChanged | PropertyMetadataOptions.NotifyDataErrorInfoChanged,
                ValidateWorkspace,
                (owner, e) =>
                {
                    if (string.Compare((string)e.OldValue, (string)e.NewValue, StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        owner.OnWorkspaceChanged((string)e.OldValue, (string)e.NewValue);
                    }
                },
                null,
                CoerceWorkspace);

        /// <summary>
        /// OnStatusChanged derives IsRunning and IsWorkspaceEnabled from every new status, so those
        /// two follow Status instead of being set separately during a run.
        /// </summary>
        protected static readonly ObservableProperty<RunningStatus> StatusProperty =
            ObservableProperty.Register<Activity, RunningStatus>(
                x => x.Status,
                RunningStatus.NotStarted,
                PropertyMetadataOptions.NotifyModelChanged | PropertyMetadataOptions.AffectsState,
                OnStatusChanged);

        private static readonly ObservableProperty<bool> IsRunningProperty =
            ObservableProperty.Register<Activity, bool>(
                x => x.IsRunning,
                false,
                PropertyMetadataOptions.NotifyModelChanged);

        /// <summary>
        /// Starts true; OnStatusChanged sets it false as soon as Status leaves NotStarted and true
        /// again on a reset.
        /// </summary>
        protected static readonly ObservableProperty<bool> IsWorkspaceEnabledProperty =
            ObservableProperty.Register<Activity, bool>(
                x => x.IsWorkspaceEnabled,
                true,
                PropertyMetadataOptions.NotifyModelChanged | PropertyMetadataOptions.AffectsState);

        protected static readonly ObservableProperty<string> TooltipProperty =
            ObservableProperty.Register<Activity, string>(
                x => x.Tooltip,
                string.Empty,
                PropertyMetadataOptions.NotifyModelChanged);

        /// <summary>
        /// Registered without a default value; the constructor assigns the collection and
        /// subscribes to its changes.
        /// </summary>
        private static readonly ObservableProperty<StringCollection> AttachmentsProperty =
            ObservableProperty.Register<Activity, StringCollection>(
                x => x.Attachments);

        protected static readonly ObservableProperty<ObservableCollection<string>> MessagesProperty =
            ObservableProperty.Register<Activity, ObservableCollection<string>>(
                x => x.Messages,
                PropertyMetadataOptions.NotifyModelChanged);

        /// <summary>
        /// Serialized and undoable; OnIsActiveChanged runs only when the value actually flips.
        /// OnActivityInserted copies it from the parent, and CanRun and RunInternal refuse inactive
        /// activities.
        /// </summary>
        protected static readonly ObservableProperty<bool> IsActiveProperty =
            ObservableProperty.Register<Activity, bool>(
                x => x.IsActive,
                true,
                PropertyMetadataOptions.SerializedAttribute | PropertyMetadataOptions.NotifyModelChanged | PropertyMetadataOptions.NotifyUndoRedoStack,
                null,
                (owner, statusArgs) =>
                {
                    if ((bool)statusArgs.OldValue != (bool)statusArgs.NewValue)
                    {
                        owner.OnIsActiveChanged();
                    }
                });

        /// <summary>
        /// The default -1 means no timeout. RunInternal subtracts 100 on each 100 ms poll, so the
        /// value acts as milliseconds, and any value of zero or below disables the countdown.
        /// </summary>
        private static readonly ObservableProperty<long> ExecutionTimeoutProperty =
            ObservableProperty.Register<Activity, long>(
                x => x.ExecutionTimeout,
                -1,
                PropertyMetadataOptions.SerializedAttribute | PropertyMetadataOptions.NotifyModelChanged | PropertyMetadataOptions.NotifyUndoRedoStack);

        #endregion

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="Activity" /> class.
        /// </summary>
        protected Activity()
        {
            // BeginInit/EndInit mark the initial collection assignments as initialization rather
            // than as user edits.
            BeginInit();
            Attachments = new StringCollection();
            // Every add or remove then publishes an AttachmentsCollectionChangedMessage through
            // NotifyAttachmentsChanged; OnDeserialized hooks the collection that is present after
            // deserialization.
            Attachments.CollectionChanged += AttachmentsOnCollectionChanged;
            Messages = new ObservableCollection<string>();
            EndInit();
        }

        /// <summary>
        /// Scope used when resolving services. If the root ancestor is a Job, its lifetime ID is
        /// used; otherwise it falls back to the job manager's current job Uid, or to
        /// JobManager.GlobalId when there is no current job, as with an activity not yet inserted
        /// into a job.
        /// </summary>
        protected override Guid ServiceLifetimeID
        {
            get
            {
                var job = FindAncestor(this) as Job;
                if (job != null)
                {
                    return job.ServiceLifetimeID;
                }

                var jobManager = ServiceContainer.Current.Resolve<IJobManager>();
                return jobManager.CurrentJob == null
                           ? JobManager.GlobalId
                           : jobManager.CurrentJob.Uid;
            }
        }

        #region [Basic properties]
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [PropertyOrder(0)]
        [Category("General")]
        [Description("Name")]
        [Browsable(true)]
        public string Name
        {
            get { return GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [PropertyOrder(1)]
        [Category("General")]
        [Description("Optional description")]
        [Browsable(true)]
        public string Description
        {
            get { return GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        [PropertyOrder(6)]
        [Category("General")]
        [Description("Workspace folder")]
        [Browsable(true)]
        public virtual string Workspace
        {
            get { return GetValue(WorkspaceProperty); }
            set { SetValue(WorkspaceProperty, value); }
        }

        [Browsable(false)]
        public virtual bool IsWorkspaceEnabled
        {
            get { return GetValue(IsWorkspaceEnabledProperty); }
            set { SetValue(IsWorkspaceEnabledProperty, value); }
        }

        [Browsable(false)]
        public RunningStatus Status
        {
            get { return GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }

        [Browsable(false)]
        public bool IsRunning
        {
            get { return GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }

        [Browsable(false)]
        public ObservableCollection<string> Messages
        {
            get { return GetValue(MessagesProperty); }
            set { SetValue(MessagesProperty, value); }
        }

        /// <summary>
        /// Read-only view of UniqueID; only ResetUid assigns a new one.
        /// </summary>
        [Browsable(false)]
        public Guid Uid
        {
            get { return UniqueID; }
        }

        /// <summary>
        /// The base tooltip is the description, which is why DescriptionProperty invalidates
        /// TooltipProperty; overrides that depend on other properties must invalidate it
        /// themselves.
        /// </summary>
        [Browsable(false)]
        public virtual string Tooltip
        {
            get { return Description; }
        }

        [Browsable(false)]
        public bool IsActive
        {
            get { return GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        [Browsable(false)]
        public StringCollection Attachments
        {
            get { return GetValue(AttachmentsProperty); }
            set { SetValue(AttachmentsProperty, value); }
        }

        protected virtual void OnIsActiveChanged()
        {
        }

        /// <summary>
        /// The setter assigns Name only when it differs. It passes the previous name to
        /// OnScriptNameInitialized so the script variable can still be bound when the name is first
        /// set during initialization.
        /// </summary>
        public string ScriptableName
        {
            get { return Name; }
            set
            {
                if (Name != value)
                {
                    string nameBeforeSet = Name;
                    Name = value;
                    OnScriptNameInitialized(nameBeforeSet, Name);
                }
            }
        }

        /// <summary>
        /// Only when the previous name was null or empty and the object is initializing does this
        /// call OnNameChanged("", newName). Because the old name is blank, that call only binds
        /// newName and unbinds nothing.
        /// </summary>
        private void OnScriptNameInitialized(string oldName, string newName)
        {
            if (string.IsNullOrEmpty(oldName) && IsInitializing)
            {
                OnNameChanged(string.Empty, newName);
            }
        }
        #endregion

        protected virtual void UpgradeActivity()
        {
        }

        /// <summary>
        /// The new Guid changes both Equals and GetHashCode, so an activity stored in a hash-based
        /// collection will no longer be found under its old hash after this call.
        /// </summary>
        public virtual void ResetUid()
        {
            UniqueID = Guid.NewGuid();
        }

        /// <summary>
        /// Raises a re-read of IsWorkspaceEnabled, so bindings pick up a value computed by an
        /// overriding getter even when the stored property did not change.
        /// </summary>
        public void NotitfyIsWorkspaceEnabledChanged()
        {
            InvalidateProperty(IsWorkspaceEnabledProperty);
        }

        /// <summary>
        /// Checks the committed workspace, not a pending edit. A blank path or a missing folder
        /// counts as empty; otherwise any file in any subfolder makes it non-empty, while a tree of
        /// empty folders still counts as empty.
        /// </summary>
        public virtual bool IsWorkspaceEmpty()
        {
            string path = GetCommittedValue(WorkspaceProperty);

            if (string.IsNullOrWhiteSpace(path))
            {
                return true;
            }

            var dir = new DirectoryInfo(path);
            if (!dir.Exists)
            {
                return true;
            }

            return !dir.EnumerateFiles("*.*", SearchOption.AllDirectories).Any();
        }

        /// <summary>
        /// The folder is created up front only when a Job root exists and is not initializing, or
        /// when the path is rooted. For a relative path, DirectoryInfo.FullName resolves against
        /// the process's current directory, not the job workspace.
        /// </summary>
        public virtual void ChangeWorkspace(string newWorkspace, bool isSuspendUndo = false)
        {
            Job job = FindJob();
            if (!string.IsNullOrEmpty(newWorkspace))
            {
                var di = new DirectoryInfo(newWorkspace);

                // Job.IsInitializing will be set after suspendUndo block completed if it is being loaded.
                // Job.IsInitializing will be set after Activity initialized if it is created.
                if ((job != null && !job.IsInitializing) || Path.IsPathRooted(newWorkspace))
                {
                    // Ensure that target folder exists
                    IOHelper.EnsureFolderExists(di.FullName);
                }
            }

            // With a blank current workspace, the change is reported to TraceWorkspace before the
            // assignment below runs the property's own change callback.
            if (string.IsNullOrWhiteSpace(Workspace))
            {
                TraceWorkspace(Workspace, newWorkspace);
            }

            // With isSuspendUndo set, the assignment happens inside SuspendUndo, so the
            // NotifyUndoRedoStack flag on Workspace records no undo entry for this change.
            if (isSuspendUndo)
            {
                using (SuspendUndo())
                {
                    Workspace = newWorkspace;
                }
            }
            else
            {
                Workspace = newWorkspace;
            }
        }

        /// <summary>
        /// Requires a current CompositeActivity parent. The Remove and the Insert share one undo
        /// transaction, and Complete is reached only if both succeed. The index applies after
        /// removal: moving A to 2 in [A,B,C] gives [B,C] and then [B,C,A].
        /// </summary>
        public void MoveTo(int index, CompositeActivity newParent)
        {
            Activity nu = this;
            using (UndoTransactionScope undo =
                BeginUndoScope(() => MoveTo(index, newParent)))
            {
                CompositeActivity oldParent =
                    GetRelationalParent<CompositeActivity>();
                oldParent.Activities.Remove(nu);
                newParent.Activities.Insert(index, nu);
                undo.Complete();
            }
        }

        /// <summary>
        /// Returns silently when the root is not a Job. A relative new path is joined to the job
        /// workspace, so with "D:\Jobs\J1" and "out" it becomes "D:\Jobs\J1\out" before a backslash
        /// is appended; the old path is passed on unchanged.
        /// </summary>
        public void TraceWorkspace(string oldWorkspace, string newWorkspace)
        {
            Job owner = FindJob();

            if (owner == null)
            {
                return;
            }

            // Convert to full path for compatible with ActivityWorkspaceChanged.OldWorkspace/NewWorkspace)
            if (!string.IsNullOrWhiteSpace(newWorkspace) && !Path.IsPathRooted(newWorkspace))
            {
                newWorkspace = Path.Combine(owner.Workspace, newWorkspace);
            }

            // TryResolve followed by a cast to the concrete JobManager: a missing service, or an
            // IJobManager of another type, skips tracing.
            var jobManager = ServiceContainer.Current.TryResolve<IJobManager>() as JobManager;
            if (jobManager != null)
            {
                jobManager.TraceWorkspaceChanges(owner, Uid, oldWorkspace, IOHelper.AppendBackslash(newWorkspace));
            }
        }

        #region [Name]

        /// <summary>
        /// Checks run in order. An unchanged name passes. A blank name gets one error and stops.
        /// Outside initialization, the name is checked against existing script variables, or, if
        /// none matches, case-insensitively against the job's other activities. The
        /// ActivityHelper.IsValidName errors are then appended, so a duplicate can report several
        /// errors at once.
        /// </summary>
        public virtual void ValidateName(string newName, ValidationArgs args)
        {
            if (string.CompareOrdinal(GetCommittedValue(NameProperty), newName) == 0)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(newName))
            {
                args.AddError("The name cannot be empty or blank.");
                return;
            }

            if (!IsInitializing)
            {
                IScriptingService scriptingService = GetService<IScriptingService>();
                if (scriptingService != null && scriptingService.HasVariable(newName))
                {
                    args.AddError("The name has already been used.");
                }
                else
                {
                    var jobModel = FindJob();
                    if (jobModel != null)
                    {
                        // The selector x => x asks the job for the activity objects themselves;
                        // the check below skips this activity by UniqueID so that a case-only
                        // rename of itself passes.
                        IList<Activity> nameList = jobModel.GetAllActivityProperties<Activity>(x => x);
                        if (nameList.Any(x => UniqueID != x.UniqueID && string.Compare(newName, x.Name, StringComparison.OrdinalIgnoreCase) == 0))
                        {
                            args.AddError("The name has already been used.");
                        }
                    }
                }
            }

            var errors = new List<string>();
            if (!ActivityHelper.IsValidName(newName, errors))
            {
                foreach (string error in errors)
                {
                    args.AddError(error);
                }
            }
        }

        /// <summary>
        /// Builds the undo text as a script call with the old name unquoted and the new one quoted:
        /// renaming A1 to B2 yields Rename(A1, "B2"). When no IScriptBuilder is available it
        /// returns null instead.
        /// </summary>
        private static UndoDescription CoerceNameCommand(Activity activity, string oldName, string newName)
        {
            IScriptBuilder scriptBuilder = activity.GetService<IScriptBuilder>();
            if (scriptBuilder != null)
            {
                string script = string.Format("Rename({0}, \"{1}\")", oldName, newName);
                return new UndoDescription(script, "Rename Activity");
            }

            return null;
        }

        /// <summary>
        /// Hook for subclasses to adjust a proposed name; the static coerce callback calls it only
        /// when the name differs from the committed one.
        /// </summary>
        protected virtual string CoerceName(string baseValue)
        {
            return baseValue;
        }

        /// <summary>
        /// Moves the script variable: the old name is unbound only when it is not blank, then the
        /// new name is bound to this activity. Without a scripting service, nothing is bound.
        /// </summary>
        protected virtual void OnNameChanged(string oldName, string newName)
        {
            if (string.CompareOrdinal(oldName, newName) == 0)
            {
                return;
            }

            IScriptingService scriptingService = GetService<IScriptingService>();
            if (scriptingService != null)
            {
                if (!string.IsNullOrWhiteSpace(oldName))
                {
                    scriptingService.UnbindVariable(oldName);
                }

                scriptingService.BindVariable(newName, this);
            }
        }
        #endregion

        #region [Workspace]

        /// <summary>
        /// Both values get a trailing backslash before an ordinal case-insensitive comparison, so
        /// "C:\W" against a committed "c:\w\" counts as unchanged. Otherwise the IOHelper path
        /// syntax check runs first, and the virtual overload receives the backslash-appended form.
        /// </summary>
        private static void ValidateWorkspace(Activity owner, string s, ValidationArgs args)
        {
            string workspace = IOHelper.AppendBackslash(s);
            string committedWorkspace = IOHelper.AppendBackslash(owner.GetCommittedValue(WorkspaceProperty));
            if (string.Compare(committedWorkspace, workspace, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return;
            }

            string errorMessage;
            if (!IOHelper.IsValidPath(workspace, out errorMessage))
            {
                args.AddError(errorMessage);
                return;
            }

            owner.ValidateWorkspace(workspace, args);
        }

        /// <summary>
        /// Rejects a blank value and a bare "\". A relative path is resolved against the job
        /// workspace, and a rooted result is created on disk as part of validation; any exception
        /// from that becomes the single error below.
        /// </summary>
        protected virtual void ValidateWorkspace(string newWorkspace, ValidationArgs args)
        {
            if (string.IsNullOrWhiteSpace(newWorkspace) ||
                string.Compare(newWorkspace.Trim(), "\\", StringComparison.OrdinalIgnoreCase) == 0)
            {
                args.AddError("Cannot use root path as workspace.");
                return;
            }

            try
            {
                string fullPath = CoerceRelativePathToJobWorkspace(this, newWorkspace);
                if (!string.IsNullOrWhiteSpace(fullPath) && Path.IsPathRooted(fullPath))
                {
                    IOHelper.EnsureFolderExists(fullPath);
                }
            }
            catch (Exception)
            {
                args.AddError("The folder cannot be created.");
            }
        }

        /// <summary>
        /// When the value is unchanged apart from case or a trailing backslash, the committed value
        /// is returned so no change is raised; otherwise the virtual CoerceWorkspace decides the
        /// stored value.
        /// </summary>
        private static string CoerceWorkspace(Activity owner, string s)
        {
            string newWorkspace = IOHelper.AppendBackslash(s);
            string committedWorkspace = IOHelper.AppendBackslash(owner.GetCommittedValue(WorkspaceProperty));
            return string.Compare(
                       newWorkspace,
                       committedWorkspace,
                       StringComparison.OrdinalIgnoreCase) != 0
                       ? owner.CoerceWorkspace(s)
                       : committedWorkspace;
        }

        /// <summary>
        /// A relative value becomes absolute against the job workspace, for example "D:\Jobs\J1"
        /// and "out" give "D:\Jobs\J1\out" plus the appended backslash. Without a Job root, the
        /// value stays relative.
        /// </summary>
        protected virtual string CoerceWorkspace(string baseValue)
        {
            var ret = CoerceRelativePathToJobWorkspace(this, baseValue);
            ret = IOHelper.AppendBackslash(ret);
            return ret;
        }

        /// <summary>
        /// Overrides should keep calling the base so the JobManager still receives the workspace
        /// trace.
        /// </summary>
        protected virtual void OnWorkspaceChanged(string oldWorkspace, string newWorkspace)
        {
            TraceWorkspace(oldWorkspace, newWorkspace);
        }
        #endregion

        /// <summary>
        /// Does nothing when no IScriptingService is available; the same holds for UnbindVariable
        /// below.
        /// </summary>
        protected void BindVariable(string variableName, object obj)
        {
            IScriptingService scriptingService = GetService<IScriptingService>();
            if (scriptingService != null)
            {
                scriptingService.BindVariable(variableName, obj);
            }
        }

        protected void UnbindVariable(string variableName)
        {
            IScriptingService scriptingService = GetService<IScriptingService>();
            if (scriptingService != null)
            {
                scriptingService.UnbindVariable(variableName);
            }
        }

        /// <summary>
        /// Returns null when the root of the parent chain is some other activity, for example in a
        /// detached subtree, so callers have to handle a missing job.
        /// </summary>
        public Job FindJob()
        {
            Activity root = FindAncestor(this);
            return root as Job;
        }

        /// <summary>
        /// Climbs GetRelationalParent&lt;Activity&gt; until there is none and returns the topmost
        /// activity, or the argument itself when it has no parent; the argument must not be null.
        /// </summary>
        public static Activity FindAncestor(Activity acitvity)
        {
            Activity ret = acitvity;
            while (ret.GetRelationalParent<Activity>() != null)
            {
                ret = ret.GetRelationalParent<Activity>();
            }

            return ret;
        }

        /// <summary>
        /// The base ignores resetChilden and assigns NotStarted only when the status differs, so an
        /// activity already reset raises no change.
        /// </summary>
        public virtual void ResetStatus(bool resetChilden = false)
        {
            if (Status != RunningStatus.NotStarted)
            {
                Status = RunningStatus.NotStarted;
            }
        }

        public virtual void RemoveOutputFiles()
        {
        }

        /// <summary>
        /// An activity inserted under an inactive parent becomes inactive too; a root activity
        /// keeps its own value.
        /// </summary>
        public virtual void OnActivityInserted(bool needApplyJobValue)
        {
            var parent = GetRelationalParent<Activity>();
            if (parent != null)
            {
                IsActive = parent.IsActive;
            }
        }

        /// <summary>
        /// A NewValue that is not a RunningStatus is treated as NotStarted. Running gives IsRunning
        /// true and the workspace disabled; Completed or Failed give both false; NotStarted gives
        /// IsRunning false and the workspace enabled.
        /// </summary>
        private static void OnStatusChanged(Activity activity, ObservablePropertyChangedEventArgs e)
        {
            var status = e.NewValue is RunningStatus ? (RunningStatus)e.NewValue : RunningStatus.NotStarted;

            activity.IsRunning = status == RunningStatus.Running;
            activity.IsWorkspaceEnabled = status == RunningStatus.NotStarted;
        }

        /// <summary>
        /// After loading, the activity binds its name as a script variable if the name is set, runs
        /// the upgrade hook, then hooks the Attachments collection present at that point.
        /// </summary>
        public virtual void OnDeserialized()
        {
            if (!string.IsNullOrWhiteSpace(Name))
            {
                BindVariable(Name, this);
            }

            UpgradeActivity();

            Attachments.CollectionChanged += AttachmentsOnCollectionChanged;
        }

        private void AttachmentsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            NotifyAttachmentsChanged();
        }

        /// <summary>
        /// The message carries no details, so subscribers must re-read the attachments; without an
        /// event aggregator nothing is published.
        /// </summary>
        protected void NotifyAttachmentsChanged()
        {
            var eventAggregator = GetService<IEventAggregator>();
            if (eventAggregator != null)
            {
                eventAggregator.Publish(new AttachmentsCollectionChangedMessage());
            }
        }

        /// <summary>
        /// The base only announces a change; subclasses that store attachment paths under the
        /// workspace rewrite them here.
        /// </summary>
        protected virtual void UpdateAttachmentsPath(string oldWorkspace, string newWorkspace)
        {
            NotifyAttachmentsChanged();
        }

        public virtual void OnDeserializing()
        {
        }

        /// <summary>
        /// Equality needs the same Name, the exact same runtime type and the same Uid, so renaming
        /// an activity changes what it equals. GetHashCode uses only UniqueID, which stays
        /// consistent because equal activities share it.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Activity))
            {
                return false;
            }

            var activity = (Activity)obj;
            return Name == activity.Name && GetType() == activity.GetType() && Uid == activity.Uid;
        }

        public override int GetHashCode()
        {
            return UniqueID.GetHashCode();
        }

        /// <summary>
        /// Compares with the default equality comparer, which for strings is ordinal: "A" against a
        /// committed "a" returns false, so validation still runs.
        /// </summary>
        protected static bool NoNeedToValidate<TProperty>(Activity owner, ObservableProperty<TProperty> propertyName, TProperty newValue)
        {
            TProperty committedValue = owner.GetCommittedValue(propertyName);
            return EqualityComparer<TProperty>.Default.Equals(committedValue, newValue);
        }

        /// <summary>
        /// The base returns a one-element list for this activity alone. Run, IsRunningOrHold and
        /// OnExecutionAborted use this list as the set of activities an operation covers.
        /// </summary>
        public virtual IList<T> GetAllActivityProperties<T>(Func<Activity, T> propertySelector)
        {
            return new List<T>() { propertySelector(this) };
        }

        /// <summary>
        /// The overwrite dialog appears only when the target exists; Yes and YesToAll delete it,
        /// copy the file over and swap the path in Attachments. Any other answer leaves the files
        /// and the list unchanged. The undo scope completes either way, and the return value tells
        /// whether the copy happened.
        /// </summary>
        public virtual bool CopyAttachmentTo(string oldAttachmentPath, string newAttachmentPath)
        {
            var fileManager = GetService<IFileManager>();
            var service = GetService<IOverwriteFileDialogService>();
            var attachmentCopied = false;

            using (UndoTransactionScope undo = BeginUndoScope(() => fileManager.Copy(oldAttachmentPath, newAttachmentPath)))
            {
                KeepDialogResult res = File.Exists(newAttachmentPath) ? service.ShowDialog("Copy File", oldAttachmentPath, newAttachmentPath) : KeepDialogResult.Yes;
                if (res == KeepDialogResult.Yes || res == KeepDialogResult.YesToAll)
                {
                    IOHelper.DeleteFile(newAttachmentPath);
                    File.Copy(oldAttachmentPath, newAttachmentPath, true);
                    Attachments.Remove(oldAttachmentPath);
                    Attachments.Add(newAttachmentPath);
                    attachmentCopied = true;
                }

                undo.Complete();
            }

            return attachmentCopied;
        }

        /// <summary>
        /// The message always goes to the local list, and also to the message cache under the job's
        /// Uid when both a cache and a Job root exist.
        /// </summary>
        protected void AddMessage(string message)
        {
            Messages.Add(message);

            IMessageListCache cache = ServiceContainer.Current.TryResolve<IMessageListCache>();
            if (cache != null && FindJob() != null)
            {
                cache.WriteMessage(FindJob().Uid, new MessageItem { Description = message, Source = Name, Type = MessageType.Message });
            }
        }

        /// <summary>
        /// Returns an empty string when the root is not a Job; a non-blank repository folder is
        /// created on disk as a side effect.
        /// </summary>
        protected string GetRepository()
        {
            var owner = FindAncestor(this) as Job;
            string repository = owner == null ? string.Empty : owner.Repository;
            if (!string.IsNullOrWhiteSpace(repository))
            {
                IOHelper.EnsureFolderExists(repository);
            }

            return repository;
        }

        /// <summary>
        /// Both paths get a trailing backslash before IOHelper.RelativePathTo computes the path
        /// from the workspace to the repository. An empty repository returns an empty string.
        /// </summary>
        protected static string GetRepositoryRelativeToWorkspace(Activity activity)
        {
            string repository = activity.GetRepository();

            if (repository == string.Empty)
            {
                return string.Empty;
            }

            string workspace = activity.Workspace;
            string relativePath = IOHelper.RelativePathTo(IOHelper.AppendBackslash(workspace), IOHelper.AppendBackslash(repository));
            relativePath = IOHelper.AppendBackslash(relativePath);

            return relativePath;
        }

        /// <summary>
        /// Checks the root ancestor rather than the direct parent, and the activity's own state
        /// when it has no parent.
        /// </summary>
        protected static bool IsParentInitializing(Activity activity)
        {
            var parent = FindAncestor(activity);
            return parent.IsInitializing;
        }

        /// <summary>
        /// A blank value passes. Path.GetExtension may throw ArgumentException on invalid
        /// characters, which becomes one error. The match is case-insensitive and includes the dot:
        /// "a.TXT" gives ".TXT", which matches ".txt", while a name without an extension gives ""
        /// and passes only if the list contains "".
        /// </summary>
        protected static void ValidateFileExtension(string value, IEnumerable<string> extensions, ValidationArgs args)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            string extension;

            try
            {
                extension = Path.GetExtension(value);
            }
            catch (ArgumentException)
            {
                args.AddError("The path contains one or more invalid characters.");
                return;
            }

            if (!extensions.Contains(extension ?? string.Empty, StringComparer.OrdinalIgnoreCase))
            {
                args.AddError("The extension of path is not allowed.");
            }
        }

        /// <summary>
        /// A blank root returns the value unchanged, as does a blank value when keepEmptyValue is
        /// true. Otherwise a relative value is combined and normalized: root "D:\Jobs" with
        /// "..\out" gives "D:\out". With keepEmptyValue false, "" becomes the full root path.
        /// </summary>
        protected static string CoerceRelativePath(string root, string baseValue, bool keepEmptyValue = true)
        {
            if (string.IsNullOrWhiteSpace(root))
            {
                return baseValue;
            }

            if (keepEmptyValue && string.IsNullOrWhiteSpace(baseValue))
            {
                return baseValue;
            }

            if (!Path.IsPathRooted(baseValue))
            {
                return Path.GetFullPath(Path.Combine(root, baseValue));
            }

            return baseValue;
        }

        /// <summary>
        /// Without a Job root, the value is returned unchanged, so relative paths stay relative.
        /// </summary>
        protected static string CoerceRelativePathToJobWorkspace(Activity owner, string baseValue, bool keepEmptyValue = true)
        {
            Job job = owner.FindJob();
            if (job == null)
            {
                return baseValue;
            }

            return CoerceRelativePath(job.Workspace, baseValue, keepEmptyValue);
        }

        #region Script property history

        public virtual void CollectCommentProperties()
        {
        }

        /// <summary>
        /// Passes this activity's Uid to ScriptSerializeHelper.CloseCommentProprties.
        /// </summary>
        public virtual void CloseCommentProperties()
        {
            ScriptSerializeHelper.CloseCommentProprties(Uid);
        }
        #endregion

        [Browsable(false)]
        public long ExecutionTimeout
        {
            get { return GetValue(ExecutionTimeoutProperty); }
            set { SetValue(ExecutionTimeoutProperty, value); }
        }

        /// <summary>
        /// An inactive activity can never run; an active one can run only while no unstopped task
        /// covers any of its activities.
        /// </summary>
        public bool CanRun()
        {
            if (!IsActive)
            {
                return false;
            }
            else
            {
                return !IsRunningOrHold();
            }
        }

        /// <summary>
        /// True when any task that has not stopped shares a Uid with this activity's set. If a task
        /// owned by job J covers {J, A, B}, then A reports true, which blocks nested runs. It
        /// resolves ITaskExecutionService without a null check.
        /// </summary>
        public bool IsRunningOrHold()
        {
            ITaskExecutionService taskExecutionService = GetService<ITaskExecutionService>();

            return taskExecutionService.GetTasks().Where(t => !t.IsStopped).Any(
                t => t.Owner.GetAllActivityProperties(x => x.Uid).Intersect(GetAllActivityProperties(x => x.Uid)).Any());
        }

        /// <summary>
        /// Run passes hasPrepostAction true and Execute passes false; otherwise they are identical.
        /// Each covered Uid gets an ActivityExecutionData, and only this activity's entry logs
        /// commands. ToDictionary throws if the list repeats a Uid.
        /// </summary>
        public Task Run()
        {
            Dictionary<Guid, ActivityExecutionData> executionData = GetAllActivityProperties(x => x.Uid).ToDictionary(x => x, x => new ActivityExecutionData(x));
            executionData[Uid].IsLoggingCommands = true;

            return RunInternal(true, executionData);
        }

        public Task Execute()
        {
            Dictionary<Guid, ActivityExecutionData> executionData = GetAllActivityProperties(x => x.Uid).ToDictionary(x => x, x => new ActivityExecutionData(x));
            executionData[Uid].IsLoggingCommands = true;

            return RunInternal(false, executionData);
        }

        public abstract IExecutableTask CreateExecutableTask(bool hasPrePostAction, IList<Guid> selectedActivities);

        public abstract object CreateContext(IList<Guid> selectedActivities);

        /// <summary>
        /// Blocks until the task stops. It throws if the activity is inactive, saves the job first
        /// (which may throw), queues and starts the task, then polls every 100 ms. The countdown
        /// runs only when ExecutionTimeout is positive and the ExecutionTimeoutOn option is set: a
        /// timeout of 250 goes 150, 50, -50 and aborts after the third poll.
        /// </summary>
        public Task RunInternal(bool hasPrepostAction, IDictionary<Guid, ActivityExecutionData> executionData, string description = null)
        {
            if (!IsActive)
            {
                throw new InvalidOperationException("The activity cannot be executed since it is inactive.");
            }

            // Save the job since the job might be modified after the last save.
            SaveJobBeforeExecution();

            Task pendingTask = CreatePendingTask(hasPrepostAction, executionData, description);

            var taskExecutionService = GetService<ITaskExecutionService>();
            taskExecutionService.ExecuteTask(pendingTask);

            long timeToWait = ExecutionTimeout;
            bool isTimed = ExecutionTimeout > 0;
            var optionsService = ServiceContainer.Current.Resolve<IOptionsService>();

            while (!pendingTask.IsStopped)
            {
                System.Threading.Thread.Sleep(100);
                // The option is re-read on every poll, so switching it during a run starts or
                // pauses the countdown without resetting it.
                if (isTimed && optionsService.Retrieve().ExecutionTimeoutOn)
                {
                    timeToWait -= 100;
                    if (timeToWait <= 0)
                    {
                        pendingTask.Abort();
                        break;
                    }
                }

                // The Background-priority dispatcher call with UpdateLayout lets pending UI work
                // be processed between polls while this method blocks.
                Application.Current.Dispatcher.Invoke(
                    DispatcherPriority.Background,
                    new Action(delegate { Application.Current.MainWindow.UpdateLayout(); }));
            }

            return pendingTask;
        }

        /// <summary>
        /// Both factory methods receive the same list of covered Uids. The completed, faulted and
        /// aborted callbacks are registered here, and the returned task is only queued; RunInternal
        /// starts it.
        /// </summary>
        public Task CreatePendingTask(bool hasPrePostAction, IDictionary<Guid, ActivityExecutionData> executionData, string description = null)
        {
            IExecutableTask executableTask = CreateExecutableTask(hasPrePostAction, executionData.Keys.ToList());
            object context = CreateContext(executionData.Keys.ToList());
            ITaskExecutionService taskExecutionService = GetService<ITaskExecutionService>();

            Task task = taskExecutionService.AddPendingTask(
                this,
                executableTask,
                context,
                executionData,
                description,
                OnExecutionCompleted,
                OnExecutionFaulted,
                OnExecutionAborted,
                null);
            return task;
        }

        /// <summary>
        /// Stamps the job with the local time and the OS user name, saves it, then writes a
        /// completion message under the job's Uid.
        /// </summary>
        protected virtual void OnExecutionCompleted(object o)
        {
            Job job = FindJob();
            if (job == null)
            {
                Logger.Error(ErrorMessage_FailToFindJob);
                return;
            }

            job.LastExecutedTime = DateTime.Now;
            job.LastExecutedBy = Environment.UserName;

            var jobManager = GetService<IJobManager>();
            jobManager.SaveJob(job);

            var messageItem = new MessageItem { Type = MessageType.Message, Description = "The activity run is completed.", Source = Name };

            GetService<IMessageListCache>().WriteMessage(FindJob().Uid, messageItem);
        }

        /// <summary>
        /// First marks as Failed every covered activity still Running, before the job lookup, so
        /// statuses are corrected even without a Job root; then it stamps and saves the job like
        /// the other callbacks.
        /// </summary>
        protected virtual void OnExecutionAborted(Task task)
        {
            IEnumerable<Activity> abortedActivities =
                task.Owner.GetAllActivityProperties(x => x).Where(x => x.Status == RunningStatus.Running);
            foreach (Activity ab in abortedActivities)
            {
                ab.Status = RunningStatus.Failed;
            }

            Job job = FindJob();
            if (job == null)
            {
                Logger.Error(ErrorMessage_FailToFindJob);
                return;
            }

            job.LastExecutedTime = DateTime.Now;
            job.LastExecutedBy = Environment.UserName;

            var jobManager = GetService<IJobManager>();
            jobManager.SaveJob(job);

            var messageItem = new MessageItem { Type = MessageType.Error, Description = "The activity run is aborted.", Source = Name };

            GetService<IMessageListCache>().WriteMessage(FindJob().Uid, messageItem);
        }

        /// <summary>
        /// The message text comes from GetBaseException, so the innermost exception's message is
        /// reported rather than any wrapper's.
        /// </summary>
        protected virtual void OnExecutionFaulted(Exception exception)
        {
            Job job = FindJob();
            if (job == null)
            {
                Logger.Error(ErrorMessage_FailToFindJob);
                return;
            }

            job.LastExecutedTime = DateTime.Now;
            job.LastExecutedBy = Environment.UserName;

            var jobManager = GetService<IJobManager>();
            jobManager.SaveJob(job);

            var messageItem = new MessageItem
                {
                    Type = MessageType.Error,
                    Description = exception.GetBaseException().Message,
                    Source = Name
                };

            GetService<IMessageListCache>().WriteMessage(FindJob().Uid, messageItem);
        }

        /// <summary>
        /// Maps progress events onto Status, which in turn updates IsRunning and
        /// IsWorkspaceEnabled. Started also logs the Run command; Failed and Exception both map to
        /// Failed, and any other event type leaves Status unchanged.
        /// </summary>
        protected virtual void TaskProgressNotified(object task, object context, TaskProgressEventType eventType, double progress, string message, object attachment = null)
        {
            switch (eventType)
            {
                case TaskProgressEventType.ProgressStarted:
                    Status = RunningStatus.Running;
                    LogExecutionCommand();
                    break;

                case TaskProgressEventType.ProgressCompleted:
                    Status = RunningStatus.Completed;
                    break;

                case TaskProgressEventType.ProgressFailed:
                case TaskProgressEventType.Exception:
                    Status = RunningStatus.Failed;
                    break;
            }
        }

        /// <summary>
        /// When the options allow it and this activity's execution data asks for it, the logger
        /// receives a built call of Run on this activity's name.
        /// </summary>
        protected virtual void LogExecutionCommand()
        {
            if (ScriptManager.IsScriptServiceRunning(ServiceLifetimeID))
            {
                // Job loading.
                return;
            }

            var optionsService = GetService<IOptionsService>();
            var scriptBuilder = GetService<IScriptBuilder>();
            var scriptLogger = GetService<IScriptLogger>();

            bool loggingCommands = optionsService.Retrieve().LoggingCommands;
            if (loggingCommands && NeedToLogCommands())
            {
                string invokeScript = scriptBuilder.BuildMethodCallStatement(Name, "Run");
                scriptLogger.Append(invokeScript);
            }
        }

        /// <summary>
        /// Uses the first executing task whose data contains this Uid. With no such task it logs;
        /// otherwise it follows the flag, so in a run started on job J only J's flag is true and
        /// child A's start is not logged.
        /// </summary>
        private bool NeedToLogCommands()
        {
            ITaskExecutionService taskExecutionService = GetService<ITaskExecutionService>();
            IEnumerable<Task> executingTasks = taskExecutionService.GetTasks().Where(t => t.Status == TaskStatus.Executing);
            Task runningTask = executingTasks.FirstOrDefault(t => t.ExecutionData.ContainsKey(Uid));
            return runningTask == null || runningTask.ExecutionData[Uid].IsLoggingCommands;
        }

        /// <summary>
        /// Requires a Job root. Errors or warnings trigger one revalidation, and if any remain it
        /// throws, so no task is created; otherwise the job is always saved before the task is
        /// queued.
        /// </summary>
        private void SaveJobBeforeExecution()
        {
            var job = FindJob();
            bool hasErrors = job.HasError || job.HasWarning;
            if (hasErrors)
            {
                job.Validate();
                hasErrors = job.HasError || job.HasWarning;
                if (hasErrors)
                {
                    throw new InvalidOperationException("The errors or warnings in the job must be fixed before running '" + Name + "'.");
                }
            }

            var jobManager = ServiceContainer.Current.Resolve<IJobManager>();
            jobManager.SaveJob(job);
        }
    }
}
