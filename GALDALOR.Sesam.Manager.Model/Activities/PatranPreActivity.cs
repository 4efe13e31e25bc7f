/*
 * Runs PatranPre as a workflow activity. It builds the command line from the database status,
 * input mode, command input file and database name, and rebuilds it when the name, input file,
 * input mode or database name change. CreateExecutableTask wraps the run in a composite of three
 * sub-tasks: pre-execution hooks marshalled through a captured synchronization context, the
 * PatranPreActivityTask itself, and post-execution hooks. When the task completes, the newest .db
 * file in the workspace sets DatabaseName. Switching to a new database offers to delete the
 * workspace .db files, while an existing database forces interactive mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using GALDALOR.BRIX.TaskExecution.ExecutionModel;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Utilities;
using GALDALOR.Sesam.Manager.Task;
using log4net;
using System.Threading;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class PatranPreActivity : SesamActivity
    {
        #region Private Fields

        /// <summary>
        /// Compared case-insensitively against FileInfo.Extension when finding the output database,
        /// and appended to DatabaseName to build the -db argument.
        /// </summary>
        private const string DatabasePostfix = ".db";
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion

        #region Public Fields

        #region DatabaseName

        /// <summary>
        /// Defines DatabaseName property
        /// </summary>
        protected static readonly ObservableProperty<string> DatabaseNameProperty = ObservableProperty.Register<PatranPreActivity, string>(
            x => x.DatabaseName, string.Empty,
            OnDatabaseNameChanged);

        #endregion

        #region IsDatabaseNameEnabled

        /// <summary>
        /// Defines IsDatabaseNameEnabled property.
        /// </summary>
        protected static readonly ObservableProperty<bool> IsDatabaseNameEnabledProperty = ObservableProperty.Register<PatranPreActivity, bool>(
            x => x.IsDatabaseNameEnabled);

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Sets the enabled flags to match the database status from the start. SetPropertyStatus is
        /// sealed, so no subclass override runs from this constructor.
        /// </summary>
        public PatranPreActivity()
        {
            SetPropertyStatus();
        }

        #endregion

        #region Properties

        #region Own properties

        #region DatabaseName

        /// <summary>
        /// Each change goes through OnDatabaseNameChanged, which rebuilds the command line.
        /// </summary>
        [Description("Database name")]
        [Category("General")]
        [Browsable(true)]
        [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrder(4)]
        public string DatabaseName
        {
            get
            {
                return GetValue(DatabaseNameProperty);
            }
            set
            {
                SetValue(DatabaseNameProperty, value);
            }
        }

        #endregion

        #region IsDatabaseNameEnabled

        /// <summary>
        /// SetPropertyStatus makes this true only for an existing database; OnDeserializing turns
        /// it on regardless of status.
        /// </summary>
        [Browsable(false)]
        public bool IsDatabaseNameEnabled
        {
            get
            {
                return GetValue(IsDatabaseNameEnabledProperty);
            }
            set
            {
                SetValue(IsDatabaseNameEnabledProperty, value);
            }
        }

        #endregion

        #endregion

        #region Overrides Properties

        [Browsable(false)]
        public override string CmdInputFileFilter
        {
            get { return "SES Files |*.ses"; }
        }


        #endregion

        #endregion

        #region Callbacks

        /// <summary>
        /// Skips the rebuild if no sender is passed.
        /// </summary>
        private static void OnDatabaseNameChanged(PatranPreActivity sender, ObservablePropertyChangedEventArgs observablePropertyChangedEventArgs)
        {
            if (sender != null)
            {
                sender.BuildCommandLine();
            }
        }

        #endregion

        #region Public Methods

        public override void OnDeserializing()
        {
            base.OnDeserializing();
            // Forces the flag on during deserialization without checking the database status.
            IsDatabaseNameEnabled = true;
        }

        public override GALDALOR.BRIX.TaskExecution.ExecutionModel.IExecutableTask CreateExecutableTask(bool hasPrePostAction, IList<Guid> selectedActivities)
        {
            var compositeTask = new CompositeExecutableTask();
            compositeTask.NotifyProgress(TaskProgressNotified, true);
            // Captured once, on the thread that calls CreateExecutableTask. A bare
            // SynchronizationContext's Send invokes the delegate synchronously on the calling
            // thread.
            var syncContext = SynchronizationContext.Current ?? new SynchronizationContext(); // off the UI thread: runs on the worker

            var preExecutionTask = new ExecuteActionTask<object>((scope, o) =>
            {
                var callbackStatus = new CallBackStatus() { Result = CallBackResult.Success };
                // Send blocks until the hooks finish. Exceptions cannot escape the delegate, so
                // they are recorded in callbackStatus and rethrown below on the task's thread,
                // carrying only the message text.
                syncContext.Send(m =>
                {
                    try
                    {
                        PreExecution();
                        if (hasPrePostAction)
                        {
                            OptionalPreExecution();
                        }
                    }
                    catch (Exception ex)
                    {
                        callbackStatus.Result = CallBackResult.Fail;
                        callbackStatus.ErrorMessage = ex.Message;
                    }
                }, null);
                if (callbackStatus.Result == CallBackResult.Fail)
                {
                    throw new Exception(callbackStatus.ErrorMessage);
                }
            });
            // Uses the activity's application name, executable path and expected return code, with
            // SkipApplicationFind set.
            var mainTask = new PatranPreActivityTask
            {

                Application = ApplicationName,
                DefaultExecutableName = ExecutablePath,
                SkipApplicationFind = true,
                ExpectedReturnCode = ExpectedReturnCode
            };
            // Mirrors the pre-execution task: PostExecution always runs, OptionalPostExecution
            // only when hasPrePostAction is true, and a failure is rethrown by message.
            var postExecutionTask = new ExecuteActionTask<object>((scope, o) =>
            {
                var callbackStatus = new CallBackStatus() { Result = CallBackResult.Success };
                syncContext.Send(m =>
                {
                    try
                    {
                        PostExecution();
                        if (hasPrePostAction)
                        {
                            OptionalPostExecution();
                        }
                    }
                    catch (Exception ex)
                    {
                        callbackStatus.Result = CallBackResult.Fail;
                        callbackStatus.ErrorMessage = ex.Message;
                    }
                }, null);
                if (callbackStatus.Result == CallBackResult.Fail)
                {
                    throw new Exception(callbackStatus.ErrorMessage);
                }
            });
            // Added in run order: pre-execution hooks, then PatranPre, then post-execution hooks.
            compositeTask.AddSubTask(preExecutionTask);
            compositeTask.AddSubTask(mainTask);
            compositeTask.AddSubTask(postExecutionTask);
            return compositeTask;
        }

        #endregion

        #region Protected Methods

        #region Handle with property

        protected override void OnCmdInputFileChanged()
        {
            base.OnCmdInputFileChanged();

            // A new database built from a user input file drops any earlier DatabaseName. Clearing
            // it already triggers a rebuild through the property callback; BuildCommandLine below
            // covers the case where nothing was cleared.
            if (!string.IsNullOrWhiteSpace(CmdInputFile) && DatabaseStatus == DatabaseStatus.New)
            {
                DatabaseName = string.Empty;
            }

            BuildCommandLine();
        }

        protected override void OnNameChanged(string oldName, string newName)
        {
            base.OnNameChanged(oldName, newName);
            // For a new database run in background, the database name follows the activity name.
            // The change is made inside a SuspendUndo scope, which the using block closes even on
            // exception.
            if (DatabaseStatus == DatabaseStatus.New && InputMode == InputMode.Background)
            {
                using (SuspendUndo())
                {
                    DatabaseName = newName;
                }
            }

            BuildCommandLine();
        }

        protected override void InputModeChanged(InputMode oldValue, InputMode newValue)
        {
            base.InputModeChanged(oldValue, newValue);

            BuildCommandLine();
        }

        protected override void OnDatabaseStatusChanged()
        {
            base.OnDatabaseStatusChanged();

            // A new database may prompt to delete existing .db files. An existing database is
            // switched to interactive mode, because GetCommandLineArgs emits the background -b
            // form only for new databases.
            if (IsDatabaseNew)
            {
                RemoveDbFiles();
            }
            else
            {
                InputMode = InputMode.Interactive;
            }
        }

        #endregion

        /// <summary>
        /// With an input file, it is copied only when UseLocalCmdInputFile is set. Without one, a
        /// default file is generated for a new database, and nothing is prepared for an existing
        /// one.
        /// </summary>
        protected override void PrepareCmdInputFile()
        {
            if (!string.IsNullOrWhiteSpace(CmdInputFile))
            {
                if (UseLocalCmdInputFile)
                {
                    CopyCmdInputFileToWorkspace();
                }
            }
            else
            {
                if (DatabaseStatus == DatabaseStatus.New)
                {
                    GenerateDefaultCmdInputFile();
                }
            }
        }

        public override string GetDefaultCmdInputFileContent()
        {
            return PatranPreHelper.GetDefaultCmdInputFileContent(this);
        }

        public override string ApplicationName
        {
            get { return SesamApplication.PatranPre.ToString(); }
        }

        public override string DefaultCmdInputFile
        {
            // For example, Name "Model1" gives "Model1_InputFile.ses".
            get { return Name + "_InputFile.ses"; }
        }

        [Browsable(false)]
        public override bool UseDefaultCmdInputFile
        {
            get
            {
                // Matches the case in which PrepareCmdInputFile generates the default file.
                return String.IsNullOrWhiteSpace(CmdInputFile) && DatabaseStatus == DatabaseStatus.New;
            }
        }

        /// <summary>
        /// Traced outputs: background with a new database gives -stdout info.txt -sfp -b
        /// "&lt;runtime input file&gt;". Interactive with a new database and no input file gives
        /// -stdout -sfp "Model1_InputFile.ses" with a trailing space. An existing database with
        /// DatabaseName "Model1" gives -stdout -sfp -db "Model1.db" in either input mode.
        /// </summary>
        protected override string GetCommandLineArgs(bool usePredefined = false)
        {
            var args = new StringBuilder();

            if (IsRunAsBackground() && DatabaseStatus == DatabaseStatus.New)
            {
               args.Append("-stdout info.txt -sfp ");
               args.AppendFormat("-b \"{0}\"", GetRuntimeCmdInputFile());
            }
            else
            {
                args.Append("-stdout -sfp ");
                if (DatabaseStatus == DatabaseStatus.New)
                {
                    if (!string.IsNullOrWhiteSpace(CmdInputFile))
                    {
                        args.AppendFormat("\"{0}\" ", GetRuntimeCmdInputFile());
                    }
                    else
                    {
                        args.AppendFormat("\"{0}\" ", DefaultCmdInputFile);
                    }

                }
                else
                {
                    args.AppendFormat("-db \"{0}\"", DatabaseName + DatabasePostfix);
                }
            }

            return args.ToString();
        }

        protected override IEnumerable<string> InputFilePatterns
        {
            get
            {
                // No input file patterns are declared.
                var inputFiles = new List<string>();

                return inputFiles;
            }
        }

        protected override IEnumerable<string> OutputFilePatterns
        {
            get
            {
                return new List<string> { "*T#.FEM" };
            }
        }

        protected override bool IsRunAsBackground()
        {
            return InputMode == InputMode.Background;
        }

        protected override void UpdatePropertyWhenTaskCompleted()
        {
            base.UpdatePropertyWhenTaskCompleted();
            // Only a file name comes back, not a full path. FileInfo is used here just to take
            // Name, and the extension is then stripped. For example, "Model1.db" becomes "Model1",
            // which also triggers a command line rebuild.
            var databaseName = GetOutputDatabase();
            if (!string.IsNullOrEmpty(databaseName))
            {
                var dbInFo = new FileInfo(databaseName);
                DatabaseName = GetFileNameWithoutExtension(dbInFo.Name);
            }

        }

        protected sealed override void SetPropertyStatus()
        {
            // A new database disables the name and enables the input mode choice; an existing
            // database does the reverse.
            IsDatabaseNameEnabled = !IsDatabaseNew;
            IsInputModeEnabled = IsDatabaseNew;
        }

        #endregion

        #region Private Methods

        private string GetOutputDatabase()
        {
            // Looks only at the top level of Workspace, which must exist. Files are ordered newest
            // LastWriteTime first, and the first one with a .db extension, in any case, is
            // returned. Returns null when there is none.
            var dbFile = Directory.EnumerateFiles(Workspace)
                .Select(s => new FileInfo(s))
                .OrderByDescending(f => f.LastWriteTime)
                .FirstOrDefault(f=> f.Extension.Equals(DatabasePostfix, StringComparison.OrdinalIgnoreCase));

            if (dbFile == null)
            {
                return null;
            }
            return dbFile.Name;
        }

        private string GetFileNameWithoutExtension(string fileName)
        {
            // Cuts at the last dot, so "a.b.db" gives "a.b". A name without a dot would give -1
            // and make Substring throw; the only caller passes .db file names.
            var position = fileName.LastIndexOf(".", StringComparison.OrdinalIgnoreCase);
            return fileName.Substring(0, position);
        }

        #endregion

        protected void RemoveDbFiles()
        {
            // Returns quietly if there is no workspace to clean.
            if (!Directory.Exists(Workspace))
            {
                return;
            }

            // Searches every subdirectory, unlike GetOutputDatabase, which reads only the top
            // level.
            var dbFiles =FileManagerHelper.EnumerateFiles(Workspace,"*.db",SearchOption.AllDirectories).ToList();
            // The confirmation appears only when .db files exist. Answering anything but Yes
            // deletes nothing.
            if (dbFiles.Any() && GetService<IMessageBoxService>().Show("Are you sure you want to delete all the db files under the workspace?", "Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question, false) == DialogResult.Yes)
            {
                foreach (var dbFile in dbFiles)
                {
                    IOHelper.DeleteFileInfo(dbFile);
                }
            }
        }
    }
}
