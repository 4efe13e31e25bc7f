/*
 * Gives leaf activities script hooks around execution, workspace moves and file editing.
 * Pre-execution runs BeforeExecutePreScript, the pre script and AfterExecutePreScript, then stamps
 * StartExecutionTime. Post-execution runs the matching post hooks and then
 * UpdatePropertyWhenTaskCompleted with undo suspended. Renaming or re-pointing the workspace is
 * coerced through a Yes/No prompt when the old workspace holds files. The change handlers then
 * copy the old folder and rewrite attachment paths. Properties marked as commented are written to
 * generated scripts as commented-out setters, except StartExecutionTime, which is dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Commons.ObservableModel.Serialization;
using GALDALOR.Commons.ObservableModel.Utilities;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model.Script;
using GALDALOR.Sesam.Manager.Model.Utilities;
using log4net;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    /// <summary>
    /// This class represents a leaf task in the job tree in the SESAM application.
    /// This task does not own any other activities.
    /// </summary>
    public abstract class LeafActivity : Activity, ICustomScriptSerialize
    {
        /// <summary>
        /// Used only by CopyFileSilently to record copy failures.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds the notepad process started by the latest EditFile call; each call replaces it,
        /// and its Exited event is wired to EditFileProcessFinished.
        /// </summary>
        private Process _postEditProcess;

        [Browsable(false)]
        public bool SuppressFileOperation { get; set; }

        /// <summary>
        /// Orders properties by their PropertyOrderMap rank when both are mapped; for example,
        /// ranks 3 and 1 give 2, placing x after y. If either one is unmapped, it falls back to an
        /// ordinal comparison of names.
        /// </summary>
        public class LeafActivityPropertyComparer : IComparer<ObservableProperty>
        {
            public int Compare(ObservableProperty x, ObservableProperty y)
            {
                if (PropertyOrderMap.ContainsKey(x) && PropertyOrderMap.ContainsKey(y))
                {
                    return PropertyOrderMap[x] - PropertyOrderMap[y];
                }
                return String.Compare(x.Name, y.Name, StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Static and shared by every instance and subclass; nothing in this class adds entries, so
        /// with an empty map the comparer sorts purely by name.
        /// </summary>
        protected static Dictionary<ObservableProperty, int> PropertyOrderMap = new Dictionary<ObservableProperty, int>();

        #region PreExecuteScriptProperty

        /// <summary>
        /// Gets or sets a value that specifies whether to disable the script statement for pre-post-executions.
        /// This is a dependency property.
        /// </summary>
        /// <value><c>true</c> if true; otherwise <c>false</c>.</value>
        [Category("Script")]
        [PropertyOrder(0)]
        [Description("Disable the scripted commands to be executed prior to program execution")]
        public bool DisablePreExecuteScript
        {
            get { return GetValue(DisablePreExecuteScriptProperty); }
            set { SetValue(DisablePreExecuteScriptProperty, value); }
        }

        /// <summary>
        /// Identifies the <seealso cref="DisablePreExecuteScript"/> dependency property.
        /// </summary>
        protected static readonly ObservableProperty<bool> DisablePreExecuteScriptProperty =
            Register<LeafActivity, bool>(
                x => x.DisablePreExecuteScript,
                defaultValue: false,
                options: VisibleProperty);

        /// <summary>
        /// Gets or sets a value that specifies the script statement for pre-post-executions.
        /// This is a dependency property.
        /// </summary>
        /// <value>The scripte statement.</value>
        /// <example>This demonstrates how to set a pre-execute script.
        /// <code lang="C#">
        /// 	PreExecuteScript = @"c:\scripts\pre-execute.js";
        /// </code></example>
        [Category("Script")]
        [PropertyOrder(1)]
        [Description("Scripted commands to be executed prior to program execution. If empty, will use default.")]
        public string PreExecuteScript
        {
            get { return GetValue(PreExecuteScriptProperty); }
            // Values pass through ValidateFileExtension against ".js" and
            // CoerceRelativePathToJobWorkspace; a blank value makes ExecutePreScript use
            // GenerateDefaultPreExecuteScript instead of reading a file.
            set { SetValue(PreExecuteScriptProperty, value); }
        }

        /// <summary>
        /// Identifies the <seealso cref="PreExecuteScript"/> dependency property.
        /// </summary>
        protected static readonly ObservableProperty<string> PreExecuteScriptProperty =
            Register<LeafActivity, string>(
                x => x.PreExecuteScript,
                defaultValue: String.Empty,
                options: VisibleProperty,
                validateValue: ((owner, s, args) => ValidateFileExtension(s, new[] { ".js" }, args)),
                coerceValue: ((owner, s) => CoerceRelativePathToJobWorkspace(owner, s)));

        /// <summary>
        /// Gets or sets a value that specifies whether to disable the script statement for pre-post-executions.
        /// This is a dependency property.
        /// </summary>
        /// <value><c>true</c> if true; otherwise <c>false</c>.</value>
        [Category("Script")]
        [PropertyOrder(2)]
        [Description("Disable the scripted commands to be executed subsequent to program execution")]
        public bool DisablePostExecuteScript
        {
            get { return GetValue(DisablePostExecuteScriptProperty); }
            set { SetValue(DisablePostExecuteScriptProperty, value); }
        }

        /// <summary>
        /// Identifies the <seealso cref="DisablePostExecuteScript"/> dependency property.
        /// </summary>
        protected static readonly ObservableProperty<bool> DisablePostExecuteScriptProperty =
            Register<LeafActivity, bool>(
                x => x.DisablePostExecuteScript,
                defaultValue: false,
                options: VisibleProperty);

        /// <summary>
        /// Gets or sets a value that specifies the script statement for pre-post-executions.
        /// This is a dependency property.
        /// </summary>
        /// <value>The scripte statement.</value>
        /// <example>This demonstrates how to set a pre-execute script.
        /// <code lang="C#">
        /// 	PostExecuteScript = @"c:\scripts\post-execute.js";
        /// </code></example>
        [Category("Script")]
        [PropertyOrder(3)]
        [Description("Scripted commands to be executed subsequent to program execution.If empty, will use default.")]
        public string PostExecuteScript
        {
            get { return GetValue(PostExecuteScriptProperty); }
            // Registered with the same .js validation and relative-path coercion as
            // PreExecuteScript; blank means GenerateDefaultPostExecuteScript is used.
            set { SetValue(PostExecuteScriptProperty, value); }
        }

        /// <summary>
        /// Identifies the <seealso cref="PostExecuteScript"/> dependency property.
        /// </summary>
        protected static readonly ObservableProperty<string> PostExecuteScriptProperty =
            Register<LeafActivity, string>(
                x => x.PostExecuteScript,
                defaultValue: String.Empty,
                options: VisibleProperty,
                validateValue: ((owner, s, args) => ValidateFileExtension(s, new[] { ".js" }, args)),
                coerceValue: ((owner, s) => CoerceRelativePathToJobWorkspace(owner, s)));

        #endregion

        /// <summary>
        /// Returns the text run when PreExecuteScript is blank; the empty default is still passed
        /// to ScriptManager unless the script is disabled.
        /// </summary>
        public virtual string GenerateDefaultPreExecuteScript()
        {
            return String.Empty;
        }

        public virtual string GenerateDefaultPostExecuteScript()
        {
            return String.Empty;
        }

        /// <summary>
        /// Accepts the name without prompting when the workspace it implies already matches the
        /// current one. Otherwise the user is asked to confirm before files are moved. For example,
        /// with parent workspace "C:\J" and name "A", the candidate is "C:\J\A\".
        /// </summary>
        protected override string CoerceName(string baseValue)
        {
            var parent = GetRelationalParent<Activity>();
            if (parent != null)
            {
                var currentWorkspaceName = IOHelper.AppendBackslash(Workspace);
                var newWorkspaceName =IOHelper.AppendBackslash(Path.Combine(parent.Workspace, baseValue));

                // Both paths end in a backslash and are compared case-insensitively, so "C:\J\a"
                // and "C:\J\A\" count as the same.
                if (String.Compare(currentWorkspaceName, newWorkspaceName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return baseValue;
                }

                // No prompt while initializing or when the current workspace has no files, since
                // there is nothing to copy.
                if (!IsInitializing && !IsWorkspaceEmpty())
                {
                    var msg = String.Format("{0}'s workspace will be changed to '{1}'.\r\n\r\n", Name, newWorkspaceName);
                    msg +=
                        String.Format("The files from old workspace '{0}'\r\n" +
                                      "will be copied to new workspace '{1}'.\r\n" +
                                      "Files with same name will be overwritten.\r\n\r\n" +
                                      "Do you want to continue to change the name?",
                                      currentWorkspaceName,
                                      newWorkspaceName);

                    if (GetService<IMessageBoxService>().Show(msg, "Change Name", MessageBoxButtons.YesNo,
                                                              MessageBoxIcon.Question) == DialogResult.No)
                    {
                        // Answering No returns the committed name, which cancels the rename.
                        return GetCommittedValue(NameProperty);
                    }
                }
            }
            return baseValue;
        }

        protected override void OnNameChanged(string oldName, string newName)
        {
            base.OnNameChanged(oldName, newName);

            // A blank old name means this is the first assignment, so no workspace move is made.
            if (String.IsNullOrWhiteSpace(oldName))
            {
                return; // loading the job, do nothing.
            }

            var parent = GetRelationalParent<Activity>();
            if (parent == null)
            {
                return; // loading activity
            }
            // The old workspace is captured before ChangeWorkspace so UpdateAttachmentsPath still
            // receives the previous prefix.
            var oldWorkspace = Workspace;
            var newWorkspace = IOHelper.AppendBackslash(Path.Combine(parent.Workspace, newName));
            ChangeWorkspace(newWorkspace, true);
            UpdateAttachmentsPath(oldWorkspace, newWorkspace);
        }

        /// <summary>
        /// Builds a new collection rather than editing in place, then assigns it once. Attachments
        /// not under the old workspace are kept unchanged.
        /// </summary>
        protected override void UpdateAttachmentsPath(string oldWorkspace, string newWorkspace)
        {
            var newAttachments = new StringCollection();

            foreach (var attachment in Attachments)
            {
                if (attachment.StartsWith(oldWorkspace, StringComparison.OrdinalIgnoreCase))
                {
                    // Regex.Escape makes backslashes and dots literal. The replacement is
                    // case-insensitive and hits every occurrence of the old path in the
                    // attachment, not only the leading one.
                    var newAttachment = Regex.Replace(attachment, Regex.Escape(oldWorkspace), newWorkspace,
                                                      RegexOptions.IgnoreCase);

                    newAttachments.Add(newAttachment);
                }
                else
                {
                    newAttachments.Add(attachment);
                }
            }

            // The reassignment runs inside SuspendUndo so the path rewrite is applied as part of
            // the rename rather than as a separate edited value.
            using (SuspendUndo())
            {
                Attachments = newAttachments;
            }
            base.UpdateAttachmentsPath(oldWorkspace, newWorkspace);
        }

        /// <summary>
        /// The requested path is first resolved through CoerceRelativePathToJobWorkspace and given
        /// a trailing backslash. It is accepted silently when it equals the parent workspace
        /// combined with the committed name.
        /// </summary>
        protected override string CoerceWorkspace(string baseValue)
        {
            var newWorkspace = IOHelper.AppendBackslash(CoerceRelativePathToJobWorkspace(this, baseValue));

            var parent = GetRelationalParent<Activity>();
            if (parent != null)
            {
                var currentWorkspace = IOHelper.AppendBackslash(Path.Combine(parent.Workspace, GetCommittedValue(NameProperty)));

                if (String.Compare(currentWorkspace, newWorkspace, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return newWorkspace; // always use backslash as workspace in suffix.
                }
            }

            // This prompt also applies to activities without a parent, and is skipped while
            // initializing or when the workspace has no files.
            if (!IsInitializing && !IsWorkspaceEmpty())
            {
                var msg =
                    String.Format("The files from old workspace '{0}'\r\n" +
                                  "will be copied to new workspace '{1}'.\r\n" +
                                  "Files with same name will be overwritten.\r\n\r\n" +
                                  "Do you want to continue to change the workspace?",
                                  Workspace,
                                  newWorkspace);

                if (GetService<IMessageBoxService>().Show(msg, "Change Workspace", MessageBoxButtons.YesNo,
                                                          MessageBoxIcon.Question) == DialogResult.No)
                {
                    // Answering No keeps the committed workspace.
                    return GetCommittedValue(WorkspaceProperty);
                }
            }
            return newWorkspace; // always use backslash as workspace in suffix.
        }

        /// <summary>
        /// Copies the old workspace folder into the new one after the base handling. This happens
        /// only when a job is found, an old workspace existed and the job is not initializing, so
        /// opening a job copies nothing.
        /// </summary>
        protected override void OnWorkspaceChanged(string oldWorkspace, string newWorkspace)
        {
            base.OnWorkspaceChanged(oldWorkspace, newWorkspace);


            var job = FindJob();
            if (job == null)
            {
                return;
            }

            // only copy file when not opening job.
            if (!string.IsNullOrWhiteSpace(oldWorkspace) && !job.IsInitializing)
            {
                IOHelper.CopyFolder(oldWorkspace, newWorkspace, null, false);
            }
        }

        /// <summary>
        /// Gets the default input <see cref="FilePath"/> for this instance.
        /// </summary>
        /// <value>The default input file path.</value>
        [Browsable(false)]
        public string DefaultInputFilePath
        {
            // Empty when the activity is not attached to a job; otherwise it is the job's
            // InputFileLocation.
            get
            {
                var job = FindJob();
                if (job == null)
                {
                    return String.Empty;
                }

                return job.InputFileLocation;
            }
        }

        /// <summary>
        /// Gets or sets the last start execution time.
        /// </summary>
        /// <value>The start execution time.</value>
        [Browsable(false)]
        public string StartExecutionTime
        {
            get { return GetValue(StartExecutionTimeProperty); }
            // The registered propertyChanged callback invalidates TooltipProperty on each change,
            // so the tooltip is rebuilt with the new time.
            set { SetValue(StartExecutionTimeProperty, value); }
        }

        /// <summary>
        /// Identifies the <seealso cref="StartExecutionTime"/> dependency property.
        /// </summary>
        private static readonly ObservableProperty<string> StartExecutionTimeProperty =
            Register<LeafActivity, string>(
                x => x.StartExecutionTime,
                defaultValue: String.Empty,
                options: OptionalProperty,
                propertyChanged: (sender, args) => sender.InvalidateProperty(TooltipProperty));

        /// <summary>
        /// Gets the <see cref="System.Windows.FrameworkElement.ToolTip">ToolTip</see> for this activity.
        /// </summary>
        /// <value>The description for a given object.</value>
        public override string Tooltip
        {
            // Appends the last execution time to Description, adding a line break only when the
            // description is non-blank. For example, an empty description with time T yields "Last
            // execution time: T.".
            get
            {
                var tooltip = Description;

                if (!String.IsNullOrEmpty(StartExecutionTime))
                {
                    if (!String.IsNullOrWhiteSpace(tooltip))
                    {
                        tooltip += "\r\n";
                    }
                    tooltip += string.Format("Last execution time: {0}.", StartExecutionTime);
                }

                return tooltip;
            }
        }

        /// <summary>
        /// Falls back to the current time when no start was stamped. DateTime.Parse uses the
        /// current culture and throws FormatException if the stored string cannot be read back.
        /// </summary>
        protected DateTime GetStartExecutionTime()
        {
            var startDateTime = (String.IsNullOrEmpty(StartExecutionTime))
                                  ? DateTime.Now
                                  : DateTime.Parse(StartExecutionTime);

            return startDateTime;
        }

        protected virtual void BeforeExecutePreScript()
        {
        }

        /// <summary>
        /// A blank PreExecuteScript selects the generated default; otherwise the whole file is
        /// read, and File.ReadAllText throws if it is missing.
        /// </summary>
        protected void ExecutePreScript()
        {
            if (DisablePreExecuteScript)
            {
                return;
            }

            var text = String.IsNullOrWhiteSpace(PreExecuteScript)
                           ? GenerateDefaultPreExecuteScript()
                           : File.ReadAllText(PreExecuteScript);
            
            // Every case-sensitive occurrence of the token "CurrentActivity" is replaced,
            // including inside longer words.
            text = text.Replace("CurrentActivity", Name);

            // The LoggingCommands option is read on each run and passed to ScriptManager with the
            // job's Uid.
            var isLogging = GetService<IOptionsService>().Retrieve().LoggingCommands;
            string message;
            // A failed script surfaces as InvalidOperationException carrying ScriptManager's
            // message, which aborts the rest of the calling sequence.
            if (!ScriptManager.ExecutePrePostScript(FindJob().Uid, text, isLogging, out message))
            {
                throw new InvalidOperationException(message);
            }
        }

        protected virtual void AfterExecutePreScript()
        { }

        protected virtual void BeforeExecutePostScript()
        {
        
        }

        /// <summary>
        /// Mirrors ExecutePreScript, using the post-execution flag, path and default generator.
        /// </summary>
        protected void ExecutePostScript()
        {
            if (DisablePostExecuteScript)
            {
                return;
            }

            var text = String.IsNullOrWhiteSpace(PostExecuteScript)
                ? GenerateDefaultPostExecuteScript()
                : File.ReadAllText(PostExecuteScript);
            
            text = text.Replace("CurrentActivity", Name);

            var isLogging = GetService<IOptionsService>().Retrieve().LoggingCommands;
            string message;
            if (!ScriptManager.ExecutePrePostScript(FindJob().Uid, text, isLogging, out message))
            {
                throw new InvalidOperationException(message);
            }
        }

        protected virtual void AfterExecutePostScript()
        {
        }

        protected virtual void PreExecution()
        {
        }

        /// <summary>
        /// Runs the pre-script hooks in order, then blocks the calling thread for one second before
        /// stamping StartExecutionTime. If the script throws, no time is recorded.
        /// </summary>
        protected virtual void OptionalPreExecution()
        {
            BeforeExecutePreScript();
            ExecutePreScript();
            AfterExecutePreScript();

            System.Threading.Thread.Sleep(1000);
            // The timestamp is set with script logging suppressed for this ServiceLifetimeID and
            // formatted with DateTimeFromat, the string GetStartExecutionTime later parses.
            using (new SuppressScriptLoggingScope(ServiceLifetimeID))
            {
                StartExecutionTime = DateTime.Now.ToString(LeafActivity.DateTimeFromat);
            }
        }

        protected virtual void PostExecution()
        { }

        /// <summary>
        /// With LoggingCommands off, the whole post sequence, including
        /// UpdatePropertyWhenTaskCompleted, runs inside a logging-suppression scope; with it on,
        /// the sequence runs unwrapped.
        /// </summary>
        protected virtual void OptionalPostExecution()
        {
            var isLogging = GetService<IOptionsService>().Retrieve().LoggingCommands;
            if (isLogging)
            {
                RunPostExecution();
            }
            else
            {
                using (new SuppressScriptLoggingScope(ServiceLifetimeID))
                {
                    RunPostExecution();
                }
            }
        }

        /// <summary>
        /// If ExecutePostScript throws, AfterExecutePostScript and UpdatePropertyWhenTaskCompleted
        /// are skipped.
        /// </summary>
        private void RunPostExecution()
        {
            BeforeExecutePostScript();
            ExecutePostScript();
            AfterExecutePostScript();

            // Completion-time property updates are made with undo suspended.
            using (SuspendUndo())
            {
                UpdatePropertyWhenTaskCompleted();
            }
        }

        protected virtual void UpdatePropertyWhenTaskCompleted()
        {
        }

        protected virtual void EditFileProcessFinished(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Relative names are resolved against the job's workspace, not the activity's. A blank or
        /// missing file shows an error box and returns without launching anything.
        /// </summary>
        protected virtual void EditFile(ObservableProperty fileNameProperty, bool useLocalCmdInputFile)
        {
            var fileName = GetValue(fileNameProperty).ToString();
            if (!Path.IsPathRooted(fileName))
            {
                fileName = IOHelper.ParsePath(FindJob().Workspace, fileName);
            }

            if (!File.Exists(fileName))
            {
                var msg = String.IsNullOrWhiteSpace(fileName)
                              ? "Please select a file before editing."
                              : String.Format("The file '{0}' does not exist.\r\nPlease check it.", fileName);

                var msgService = GetService<IMessageBoxService>();
                msgService.Show(msg, "Edit", MessageBoxButtons.Ok, MessageBoxIcon.Error);

                return;
            }

            var originalFile = new FileInfo(fileName);
            var editFileName = fileName;

            // When requested, the file is copied into this activity's workspace through the
            // undo-aware CopyFile, and the property is repointed to the copy. This is skipped when
            // the file already sits there.
            if (useLocalCmdInputFile)
            {
                editFileName = Path.Combine(Workspace, originalFile.Name);
                if (String.Compare(editFileName, fileName, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    CopyFile(fileName, editFileName);
                    SetValue(fileNameProperty, editFileName);
                }
            }

            var editFile = new FileInfo(editFileName);
            // Read-only is cleared so the editor can save.
            if (editFile.IsReadOnly)
            {
                editFile.IsReadOnly = false;
            }

            // Notepad is started without waiting. Because EnableRaisingEvents is set,
            // EditFileProcessFinished runs when it exits, on a thread-pool thread unless a
            // synchronizing object is assigned.
            _postEditProcess = new Process
                                   {
                                       StartInfo = new ProcessStartInfo("notepad.exe", editFileName)
                                                       {
                                                           ErrorDialog = false
                                                       },
                                       EnableRaisingEvents = true
                                   };
            _postEditProcess.Exited += EditFileProcessFinished;
            _postEditProcess.Start();
        }

        /// <summary>
        /// Passes BeginUndoScope a lambda that repeats the same copy, then copies and calls
        /// Complete; if Copy throws, Complete is never reached.
        /// </summary>
        protected void CopyFile(string sourceFile, string destFile)
        {
            var fileManager = GetService<IFileManager>();
            using (var undo = BeginUndoScope(() => fileManager.Copy(sourceFile, destFile)))
            {
                fileManager.Copy(sourceFile, destFile);

                undo.Complete();
            }
        }

        protected void CopyFileSilently(string source, string destination)
        {
            // Copying a file onto itself would make File.Copy throw, so identical paths, compared
            // case-insensitively, are skipped.
            if (String.Compare(source, destination, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return;
            }

            try
            {
                File.Copy(source, destination, true);

                // The destination's attributes are reset to Normal so a read-only source does not
                // produce a read-only copy.
                File.SetAttributes(destination, FileAttributes.Normal); // To avoid ready-only file.
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so callers cannot tell whether the copy
                // happened.
                Logger.Error("Error occurs when building input files.", e);
            }
        }

        public override void CollectCommentProperties()
        {
            base.CollectCommentProperties();

            // StartExecutionTime is always marked as commented for this activity's Uid, on top of
            // whatever the base adds.
            CollectCommentedProperties(true, StartExecutionTimeProperty);
        }

        /// <summary>
        /// Registers the properties under this activity's Uid only when isComment is true; false
        /// makes the call a no-op.
        /// </summary>
        protected void CollectCommentedProperties(bool isComment, params ObservableProperty[] observableProperties)
        {
            if (isComment)
            {
                ScriptSerializeHelper.CollectCommentProperties(Uid, observableProperties);
            }
        }

        #region ICustomScriptSerialize
        /// <summary>
        /// Leaves scripts for unmarked properties untouched. A marked StartExecutionTime is dropped
        /// as an empty string, and other marked properties are prefixed with "//-N/A " to comment
        /// them out.
        /// </summary>
        string ICustomScriptSerialize.CustomPropertySetterScript(ObservableProperty observableProperty, string script)
        {
            if (ScriptSerializeHelper.GetCommentProperties(Uid).Contains(observableProperty))
            {
                if (observableProperty.Equals(StartExecutionTimeProperty))
                {
                    return string.Empty;
                }

                return string.Format("//-N/A {0}", script);
            }
            return script;
        }

        #endregion

        #region IComparable
        /// <summary>
        /// Returns a new comparer on each call; all of them read the same static PropertyOrderMap.
        /// </summary>
        public IComparer<ObservableProperty> GetPropertyComparer()
        {
            return new LeafActivityPropertyComparer();
        }
        #endregion
    }
}
