/*
 * Runs a JavaScript command file through the script manager against the job that owns this
 * activity. CmdInputFile and UseLocalCmdInputFile are observable properties; the file is validated
 * against the `*.js` filter, and when a local copy is wanted it is copied into the workspace and
 * the property is repointed at the copy. CreateExecutableTask builds a composite task of two
 * sub-tasks, preparation and execution, each of which marshals its work onto a captured
 * synchronization context. Failures on that context are recorded in a shared status object and
 * rethrown as exceptions on the task side. The inherited pre/post-execute script and workspace
 * properties are hidden from the property grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Input;
using GALDALOR.BRIX.TaskExecution.ExecutionModel;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Sesam.Manager.Model.Script;
using GALDALOR.Sesam.Manager.Task;
using log4net;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using GALDALOR.Sesam.Manager.Common;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    public class JsImportActivity : LeafActivity
    {
        private const string JsFileFilter = "Script Files |*.js";

        private static readonly ILog Logger;
        /// <summary>
        ///     Observable property to expose the property 'CmdInputFile' over the data bus.
        /// </summary>
        protected static readonly ObservableProperty<string> CmdInputFileProperty;

        /// <summary>
        ///     Observable property to expose the property 'UseLocalCmdInputFile' over the data bus.
        /// </summary>
        protected static readonly ObservableProperty<bool> UseLocalCmdInputFileProperty;

        static JsImportActivity()
        {
            Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            // The default is an empty string, and values are checked by ValidateCmdInputFile. The
            // last argument hands each value, with its owner, to CoerceRelativePathToJobWorkspace.
            CmdInputFileProperty = ObservableProperty.Register<JsImportActivity, string>(
                x => x.CmdInputFile, 
                String.Empty, 
                PropertyMetadataOptions.Nullable | PropertyMetadataOptions.Relevant,
                ValidateCmdInputFile, 
                null,
                null, 
                (owner, s) => CoerceRelativePathToJobWorkspace(owner, s));

            // Defaults to true, so the command file is copied into the workspace during
            // preparation unless the user turns this off.
            UseLocalCmdInputFileProperty =
                ObservableProperty.Register<JsImportActivity, bool>(x => x.UseLocalCmdInputFile, true,
                                                                    PropertyMetadataOptions.Nullable |
                                                                    PropertyMetadataOptions.Relevant);

            PreExecuteScriptProperty.OverrideMetadata<JsImportActivity>();
            PostExecuteScriptProperty.OverrideMetadata<JsImportActivity>();
            DisablePostExecuteScriptProperty.OverrideMetadata<JsImportActivity>();
            DisablePreExecuteScriptProperty.OverrideMetadata<JsImportActivity>();
            WorkspaceProperty.OverrideMetadata<JsImportActivity>();
        }

        /// <summary>
        ///     Gets or sets the edit command of the command input file.
        /// </summary>
        public ICommand EditCmdInputFileCommand { get; set; }

        /// <summary>
        ///     Gets or sets the file that contains commands to be read at start
        ///     of execution.
        /// </summary>
        [Browsable(true)]
        [Description("File with commands to be read at start of execution")]
        [Category("General")]
        [PropertyOrder(9)]
        public string CmdInputFile
        {
            get { return GetValue(CmdInputFileProperty); }
            set { SetValue(CmdInputFileProperty, value); }
        }

        [Description("Use local copy of command input file.")]
        [Category("General")]
        [Browsable(true)]
        [PropertyOrder(10)]
        public bool UseLocalCmdInputFile
        {
            get { return GetValue(UseLocalCmdInputFileProperty); }
            set { SetValue(UseLocalCmdInputFileProperty, value); }
        }

        [Browsable(false)]
        public bool IsCmdInputFileEnabled
        {
            get { return true; }
        }
        
        /// <summary>
        /// Allow overriding parent's property in order to remove visible attribute.
        /// </summary>
        [Browsable(false)]
        public string PreExecuteScript
        {
            get { return base.PreExecuteScript; }
            set { base.PreExecuteScript = value; }
        }

        /// <summary>
        /// Allow overriding parent's property in order to remove visible attribute.
        /// </summary>
        [Browsable(false)]
        public bool DisablePreExecuteScript
        {
            get { return base.DisablePreExecuteScript; }
            set { base.DisablePreExecuteScript = value; }
        }

        /// <summary>
        /// Allow overriding parent's property in order to remove visible attribute.
        /// </summary>
        [Browsable(false)]
        public string PostExecuteScript
        {
            get { return base.PostExecuteScript; }
            set { base.PostExecuteScript = value; }
        }

        /// <summary>
        /// Allow overriding parent's property in order to remove visible attribute.
        /// </summary>
        [Browsable(false)]
        public bool DisablePostExecuteScript
        {
            get { return base.DisablePostExecuteScript; }
            set { base.DisablePostExecuteScript = value; }
        }

        [Browsable(false)]
        public string CmdInputFileFilter
        {
            get { return JsFileFilter; }
        }

        [Browsable(false)]
        public string RecentCmdInputFileTag
        {
            get
            {
                return "JsImportActivity_CmdInputFile";
            }
        }

        [Browsable(false)]
        public override string Workspace
        {
            get { return base.Workspace; }
            set { base.Workspace = value; }
        }

        /// <summary>
        /// Takes the allowed extensions from the same filter string offered in the file dialog, so
        /// the two cannot drift apart, and validates the value's extension against them.
        /// </summary>
        private static void ValidateCmdInputFile(JsImportActivity owner, string value, ValidationArgs args)
        {
            var exts = IOHelper.GetFileExtensionsFromFilter(JsFileFilter);
            ValidateFileExtension(value, exts, args);
        }

        /// <summary>
        /// Does nothing when no file is set or a local copy is not wanted. In that case
        /// ExecuteScript reads the file from its original location.
        /// </summary>
        private void PrepareCmdInputFile()
        {
            if (!string.IsNullOrWhiteSpace(CmdInputFile) && UseLocalCmdInputFile)
            {
                CopyCmdInputFileToWorkspace();
            }
        }

        /// <summary>
        /// Throws rather than copying, so a missing file stops preparation with a message naming
        /// this activity.
        /// </summary>
        private void CheckCmdInputFile()
        {
            if (!File.Exists(CmdInputFile))
            {
                throw new Exception("Cannot find the CmdInputFile, Please select a valid input file for " + Name + ".");
            }
        }

        /// <summary>
        /// Existence is checked first, so a missing file fails here and not inside the copy.
        /// </summary>
        private void CopyCmdInputFileToWorkspace()
        {
            CheckCmdInputFile();

            var sourceFolder = Path.GetDirectoryName(CmdInputFile);
            // The source folder is given a trailing backslash before the case-insensitive
            // comparison, so the match assumes Workspace is stored in that same form. For example,
            // `C:\ws\a.js` gives `C:\ws\`, which matches a Workspace of `C:\ws\`, and then nothing
            // is copied.
            if (string.Compare(IOHelper.AppendBackslash(sourceFolder), Workspace, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return;
            }

            var file = Path.GetFileName(CmdInputFile);
            var destinationFile = Path.Combine(Workspace, file);

            CopyFileSilently(CmdInputFile, destinationFile);

            // The repointing happens while undo is suspended. Because CmdInputFile now names the
            // copy, ExecuteScript later reads `<Workspace>\a.js` rather than the original.
            using (SuspendUndo())
            {
                CmdInputFile = destinationFile;
            }
        }

        /// <summary>
        /// Unlike CopyCmdInputFileToWorkspace, this checks by comparing the full path with
        /// Workspace plus the file name. It does not check that the file exists, and it repoints
        /// the property without suspending undo. When UseLocalCmdInputFile is false the original
        /// path is left in place.
        /// </summary>
        public void OnCmdInputFileEditing()
        {
            if (string.IsNullOrWhiteSpace(CmdInputFile))
            {
                return;
            }

            var info = new FileInfo(CmdInputFile);
            var workspacePath = Path.Combine(Workspace, info.Name);
            if (string.Compare(CmdInputFile, workspacePath, StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Not need to copy
                return;
            }
            if (UseLocalCmdInputFile)
            {
                CopyFile(CmdInputFile, workspacePath);
                CmdInputFile = workspacePath;
            }
        }

        /// <summary>
        /// The returned composite holds preparation, then execution. Both lambdas ignore their
        /// scope and context arguments and work only on this activity's state.
        /// </summary>
        public override IExecutableTask CreateExecutableTask(bool hasPrePostAction, IList<Guid> selectedActivities)
        {
            var task = new CompositeExecutableTask();
            task.NotifyProgress(TaskProgressNotified, true);

            // Get the current synchronization context so the new task can be executed in UI thread.
            var syncContext = SynchronizationContext.Current ?? new SynchronizationContext(); // off the UI thread: runs on the worker

            // Send blocks until the delegate finishes, so the status object is final when it is
            // checked below. Only the exception message crosses back; the original exception type
            // and stack trace are replaced by a plain Exception.
            var preExecuteTask = new ExecuteActionTask<object>((scope, o) =>
            {
                var status = new CallBackStatus { Result = CallBackResult.Success };

                syncContext.Send(m =>
                {
                    try
                    {
                        PreExecution();
                        
                        // OptionalPreExecution, and with it copying the command file into the
                        // workspace, runs only when the caller asks for pre/post actions.
                        // PreExecution always runs.
                        if (hasPrePostAction)
                        {
                            OptionalPreExecution();
                        }
                    }
                    catch (Exception e)
                    {
                        status.Result = CallBackResult.Fail;
                        status.ErrorMessage = e.Message;
                    }
                }, null);

                if (status.Result == CallBackResult.Fail)
                {
                    throw new Exception(status.ErrorMessage);
                }
            });

            // Reads CmdInputFile when it runs. Any repointing done during preparation therefore
            // decides which file's text is executed.
            var executeTask = new ExecuteActionTask<object>((scope, o) =>
            {
                var status = new CallBackStatus { Result = CallBackResult.Success };

                syncContext.Send(m =>
                {
                    try
                    {
                        ExecuteScript();
                    }
                    catch (Exception e)
                    {
                        status.Result = CallBackResult.Fail;
                        status.ErrorMessage = e.Message;
                    }
                }, null);

                if (status.Result == CallBackResult.Fail)
                {
                    throw new Exception(status.ErrorMessage);
                }
            });
            // Preparation is added before execution, because the copy it may make changes the path
            // that the execute step reads.
            task.AddSubTask(preExecuteTask);
            task.AddSubTask(executeTask);
            return task;
        }

        /// <summary>
        /// Returns a new empty object; nothing in this class reads the context.
        /// </summary>
        public override object CreateContext(IList<Guid> selectedActivities)
        {
            return new object();
        }

        protected override void OptionalPreExecution()
        {
            PrepareCmdInputFile();
        }

        /// <summary>
        /// The whole file is read as one string and run against the Uid of the owning job found by
        /// FindJob. Whether commands are logged comes from the user options.
        /// </summary>
        private void ExecuteScript()
        {
            var options = GetService<IOptionsService>().Retrieve();
            var toLog = options.LoggingCommands;
            var content = File.ReadAllText(CmdInputFile);

            bool actionResult;
            string error;
            // Script logging is suppressed for this activity's Uid only while Execute runs;
            // disposing the scope ends the suppression even if Execute throws.
            using (new SuppressScriptLoggingScope(Uid))
            {
                actionResult = ScriptManager.Execute(FindJob().Uid, content, out error, toLog);
            }
            // A false result is turned into an exception carrying the script manager's error text.
            // The execute task then catches it and rethrows it by message.
            if (!actionResult)
            {
                throw new InvalidOperationException(error);
            }
        }

        /// <summary>
        /// Delegates to EditFile with the property itself, not its value, together with the current
        /// local-copy choice.
        /// </summary>
        private void EditCmdInputFile()
        {
            EditFile(CmdInputFileProperty, UseLocalCmdInputFile);
        }
    }
}
