/*
 * Base activity that runs an external program chosen by version, keeping its command line, its
 * pre- and post-execute copy scripts and a command input file in step with a workspace. Statically
 * registered observable properties drive the work: changes to version, input mode, database status
 * or command input file each lead to BuildCommandLine, which joins ExecutablePath (resolved
 * through CurrentApplication from ProgramVersion and the application service) with arguments
 * supplied by subclasses. CreateExecutableTask chains a pre-action, the process task and a
 * post-action, with the two actions sent through a captured SynchronizationContext. After a
 * completed task the database status becomes Old and the input file is moved into
 * PreviousCmdInputFile; switching back to New restores it.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;

using GALDALOR.ApplicationVersionManager.Core;
using GALDALOR.BRIX.TaskExecution.ExecutionModel;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Commons.ObservableModel;
using GALDALOR.Commons.ObservableModel.UndoRedo;
using GALDALOR.Sesam.Commons.ExecutionModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Task;

using log4net;

using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

using IOHelper = GALDALOR.Sesam.Manager.Common.IOHelper;

#endregion

namespace GALDALOR.Sesam.Manager.Model.Activities
{
	public abstract class SesamActivity : LeafActivity
	{
		#region Constants

		/// <summary>
		/// Quoted literal used as the copy target in generated post-execute statements; the
		/// embedded quotes make it a string literal inside the script text.
		/// </summary>
		protected const string JobRepositoryIdentifier = "\"_repository\"";

		/// <summary>
		/// Unquoted, so the script evaluates it as an expression for the activity's workspace
		/// rather than as text.
		/// </summary>
		protected const string CurrentWorkspaceIdentifier = "CurrentActivity.Workspace";

		#endregion
		#region Static Fields

		/// <summary>
		/// Values are checked against the extensions in CmdInputFileFilter, pass through
		/// CoerceRelativePathToJobWorkspace before storage, and trigger
		/// CmdInputFilePropertyChanged, which rebuilds the command line.
		/// </summary>
		protected static readonly ObservableProperty<string> CmdInputFileProperty =
			ObservableProperty.Register<SesamActivity, string>(
				x => x.CmdInputFile,
				string.Empty,
				PropertyMetadataOptions.AffectsExecuteScript | PropertyMetadataOptions.RequiresSerialization,
				ValidateCmdInputFile,
				CmdInputFilePropertyChanged,
				null,
				(owner, s) => CoerceRelativePathToJobWorkspace(owner, s, true));

		protected static readonly ObservableProperty<string> CommandLineProperty =
			ObservableProperty.Register<SesamActivity, string>(
				x => x.CommandLine,
				string.Empty,
				PropertyMetadataOptions.None);

		protected static readonly ObservableProperty<string> CurrentVersionDescriptionProperty =
			ObservableProperty.Register<SesamActivity, string>(
				x => x.CurrentVersionDescription,
				string.Empty,
				PropertyMetadataOptions.None);

		protected static readonly ObservableProperty<DatabaseStatus> DatabaseStatusProperty =
			ObservableProperty.Register<SesamActivity, DatabaseStatus>(
				x => x.DatabaseStatus,
				DatabaseStatus.New,
				PropertyMetadataOptions.AffectsExecuteScript | PropertyMetadataOptions.RequiresSerialization,
				DatabaseStatusPropertyChanged);

		protected static readonly ObservableProperty<InputMode> InputModeProperty =
			ObservableProperty.Register<SesamActivity, InputMode>(
				x => x.InputMode,
				InputMode.Interactive,
				PropertyMetadataOptions.AffectsExecuteScript | PropertyMetadataOptions.RequiresSerialization,
				InputModePropertyChanged);

		protected static readonly ObservableProperty<bool> IsCmdInputFileEnabledProperty =
			ObservableProperty.Register<SesamActivity, bool>(
				x => x.IsCmdInputFileEnabled,
				true,
				PropertyMetadataOptions.None);

		protected static readonly ObservableProperty<bool> IsCmdInputFileUnderWorkspaceProperty =
			ObservableProperty.Register<SesamActivity, bool>(
				x => x.IsCmdInputFileUnderWorkspace,
				true,
				PropertyMetadataOptions.None);

		/// <summary>
		/// Holds the input file that was cleared after a completed run, so it can be restored when
		/// the database is switched back to New.
		/// </summary>
		protected static readonly ObservableProperty<string> PreviousCmdInputFileProperty =
			ObservableProperty.Register<SesamActivity, string>(
				x => x.PreviousCmdInputFile,
				string.Empty,
				PropertyMetadataOptions.DoNotTransactional | PropertyMetadataOptions.RequiresSerialization);

		/// <summary>
		/// Registered without a default value; the constructor sets it. Validation only adds a
		/// warning when the version is not in Versions, and a change rebuilds both the version
		/// description and the command line.
		/// </summary>
		protected static readonly ObservableProperty<Version> ProgramVersionProperty = ObservableProperty
			.Register<SesamActivity, Version>(
				x => x.ProgramVersion,
				PropertyMetadataOptions.AffectsExecuteScript | PropertyMetadataOptions.RequiresSerialization,
				(o, v, arg) => o.ValidateVersionNumber(v, arg),
				CurrentVersionChanged);

		protected static readonly ObservableProperty<bool> UseDefaultCmdInputFileProperty =
			ObservableProperty.Register<SesamActivity, bool>(
				x => x.UseDefaultCmdInputFile,
				false,
				PropertyMetadataOptions.None);

		protected static readonly ObservableProperty<bool> UseLocalCmdInputFileProperty =
			ObservableProperty.Register<SesamActivity, bool>(
				x => x.UseLocalCmdInputFile,
				true,
				PropertyMetadataOptions.AffectsExecuteScript | PropertyMetadataOptions.RequiresSerialization);

		private static readonly ObservableProperty<bool> HasNoCmdInputFileProperty =
			ObservableProperty.Register<SesamActivity, bool>(
				x => x.HasNoCmdInputFile,
				true,
				PropertyMetadataOptions.None);

		private static readonly ObservableProperty<bool> IsInputModeEnabledProperty =
			ObservableProperty.Register<SesamActivity, bool>(x => x.IsInputModeEnabled, false, PropertyMetadataOptions.None);

		/// <summary>
		/// One logger shared by all instances, named after the declaring type.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#endregion
		#region Fields

		private readonly ISesamApplicationService _sesamApplicationService;

		#endregion
		#region Constructors

		protected SesamActivity()
		{
			// Must be assigned before InitializeProgramVersion, because setting ProgramVersion
			// runs ValidateVersionNumber and CurrentVersionChanged, and both query this service.
			_sesamApplicationService = ServiceContainer.Current.Resolve<ISesamApplicationService>();

			// Initialize the ProgramVersion at the beginning, so that we could build the name
			// of the executable file in BuildCommandLine() method based on the ProgramVersion.
			InitializeProgramVersion();
		}

		#endregion
		#region Public Properties

		/// <summary>
		/// Gets or sets the file defining the program flow.
		/// </summary>
		[PropertyOrder(9)]
		[Browsable(true)]
		[Description("File with commands to be read at start of execution")]
		[Category("General")]
		public string CmdInputFile
		{
			get { return GetValue(CmdInputFileProperty); }
			set { SetValue(CmdInputFileProperty, value); }
		}

		[Browsable(false)]
		public virtual string CmdInputFileFilter { get { return string.Empty; } }

		/// <summary>
		/// Gets the full command line for executing the application. The command line needs to be kept up to
		/// date according to the change of the properties related to the command line.
		/// </summary>
		/// <value>
		/// The full command line for executing the application.
		/// </value>
		[Category("General")]
		[Description("Execution command with command line arguments")]
		[Browsable(true)]
		[PropertyOrder(33)]
		public string CommandLine
		{
			get { return GetValue(CommandLineProperty); }
			protected set { SetValue(CommandLineProperty, value); }
		}

		[Browsable(false)]
		public string CurrentVersionDescription
		{
			get { return GetValue(CurrentVersionDescriptionProperty); }
			set { SetValue(CurrentVersionDescriptionProperty, value); }
		}

		/// <summary>
		/// Gets or sets the status (new or old) of the database.
		/// </summary>
		[Description("Database status - New will overwrite existing, Old will open existing")]
		[Category("General")]
		[PropertyOrder(5)]
		public virtual DatabaseStatus DatabaseStatus
		{
			get { return GetValue(DatabaseStatusProperty); }
			set { SetValue(DatabaseStatusProperty, value); }
		}

		[Browsable(false)]
		public virtual string DefaultCmdInputFile { get { return string.Empty; } }

		[Browsable(false)]
		public virtual string ExecutablePath
		{
			get
			{
				// CurrentApplication is null when ProgramVersion is null or no installed
				// application matches; the empty string then makes BuildCommandLine clear
				// CommandLine.
				return CurrentApplication == null
					? string.Empty
					: CurrentApplication.ExeFilePath;
			}
		}

		[Browsable(false)]
		public bool HasNoCmdInputFile
		{
			get { return GetValue(HasNoCmdInputFileProperty); }
			set { SetValue(HasNoCmdInputFileProperty, value); }
		}

		/// <summary>
		/// Gets or sets the mode of input.
		/// </summary>
		[Category("General")]
		[Browsable(true)]
		[PropertyOrder(27)]
		[Description("Mode of input, interactive or other")]
		public InputMode InputMode
		{
			get { return GetValue(InputModeProperty); }
			set { SetValue(InputModeProperty, value); }
		}

		[Browsable(false)]
		public bool IsCmdInputFileEnabled
		{
			get { return GetValue(IsCmdInputFileEnabledProperty); }
			set { SetValue(IsCmdInputFileEnabledProperty, value); }
		}

		[Browsable(false)]
		public bool IsCmdInputFileUnderWorkspace
		{
			get
			{
				// An empty path counts as being under the workspace, so no warning state is raised
				// before a file is chosen.
				if (string.IsNullOrWhiteSpace(CmdInputFile))
				{
					return true;
				}

				var jobParent = FindJob();
				if (jobParent == null)
				{
					// Without a parent job, the check uses the activity's own Workspace and the
					// default StartsWith comparison; the job branch ignores case.
					return CmdInputFile.StartsWith(Workspace);
				}

				return CmdInputFile.StartsWith(jobParent.Workspace, StringComparison.OrdinalIgnoreCase);
			}
		}

		[Browsable(false)]
		public bool IsDatabaseNew { get { return DatabaseStatus == Model.DatabaseStatus.New; } }

		[Browsable(false)]
		public bool IsInputModeEnabled
		{
			get { return GetValue(IsInputModeEnabledProperty); }
			set { SetValue(IsInputModeEnabledProperty, value); }
		}

		[Browsable(false)]
		public string PreviousCmdInputFile
		{
			get { return GetValue(PreviousCmdInputFileProperty); }
			set { SetValue(PreviousCmdInputFileProperty, value); }
		}

		/// <summary>
		/// Gets or sets the program version.
		/// </summary>
		[Browsable(true)]
		[Category("General")]
		[Description("Program version to execute")]
		[PropertyOrder(30)]
		public Version ProgramVersion
		{
			get { return GetValue(ProgramVersionProperty); }
			set { SetValue(ProgramVersionProperty, value); }
		}

		[Browsable(false)]
		public string RecentCmdInputFileTag { get { return ApplicationName + "_CmdInputFile"; } }

		/// <summary>
		/// Gets or sets a value indicating whether this instance use default cmd input file.
		/// </summary>
		[Browsable(false)]
		public virtual bool UseDefaultCmdInputFile
		{
			get { return GetValue(UseDefaultCmdInputFileProperty); }
			set { SetValue(UseDefaultCmdInputFileProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to use local copy of command input file.
		/// </summary>
		/// <remarks>Only command line program uses it.</remarks>
		[Description("Use local copy of command input file.")]
		[Browsable(true)]
		[PropertyOrder(10)]
		[Category("General")]
		public bool UseLocalCmdInputFile
		{
			get { return GetValue(UseLocalCmdInputFileProperty); }
			set { SetValue(UseLocalCmdInputFileProperty, value); }
		}

		[Browsable(false)]
		public IList<Version> Versions
		{
			get
			{
				// Concrete installed versions, sorted, are listed first; symbolic entries are then
				// inserted at the front.
				var versions =
					_sesamApplicationService.FindApplications(ApplicationName)
						.Select(app => new Version(VersionType.Common, app.VersionNumber, app.Platform))
						.ToList();
				versions.Sort();

				var defaultApplition = _sesamApplicationService.GetDefaultApplication(ApplicationName);
				var latestApplication = _sesamApplicationService.GetLatestApplication(ApplicationName);
				// With neither a default nor a latest application, only the sorted concrete list
				// is returned, which is usually empty.
				if (defaultApplition == null && latestApplication == null)
				{
					Logger.ErrorFormat("No versions of {0} is found.", ApplicationName);
					return versions;
				}

				// Example: with three installs and a default, the result is [DefaultInAVM,
				// LatestInAVM, v1, v2, v3]; without a default it is [LatestInAVM, v1, v2, v3].
				if (defaultApplition == null)
				{
					Logger.ErrorFormat("No default version of {0} is found.", ApplicationName);
					versions.Insert(0, new Version(VersionType.LatestInAVM, string.Empty, string.Empty));
				}
				else
				{
					versions.Insert(0, new Version(VersionType.DefaultInAVM, string.Empty, string.Empty));
					versions.Insert(1, new Version(VersionType.LatestInAVM, string.Empty, string.Empty));
				}

				return versions;
			}
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets the application name.
		/// </summary>
		/// <value>The application name.</value>
		[Browsable(false)]
		public abstract string ApplicationName { get; }

		[Browsable(false)]
		protected abstract IEnumerable<string> InputFilePatterns { get; }

		[Browsable(false)]
		protected abstract IEnumerable<string> OutputFilePatterns { get; }

		[Browsable(false)]
		protected Application CurrentApplication
		{
			get
			{
				// Returns null when ProgramVersion is null or nothing matches; symbolic types ask
				// the service directly.
				var application = default(Application);
				if (ProgramVersion != null)
				{
					switch (ProgramVersion.Type)
					{
						case VersionType.DefaultInAVM:
							application = _sesamApplicationService.GetDefaultApplication(ApplicationName);
							break;

						case VersionType.LatestInAVM:
							application = _sesamApplicationService.GetLatestApplication(ApplicationName);
							break;

						default:
							// A concrete version must match both VersionNumber and Platform
							// exactly; the first match wins.
							application = _sesamApplicationService.FindApplications(ApplicationName).FirstOrDefault(
								app =>
								app.VersionNumber == ProgramVersion.VersionNumber && app.Platform == ProgramVersion.Platform);
							break;
					}
				}

				return application;
			}
		}

		[Browsable(false)]
		protected virtual int ExpectedReturnCode { get { return 0; } }

		#endregion
		#region Public Methods and Operators

		public virtual void ApplyJobDefaultValue() {  }

		public virtual void BuildCommandLine()
		{
			// Both guards leave CommandLine empty rather than stale when no executable can be
			// resolved.
			if (ProgramVersion == null)
			{
				CommandLine = string.Empty;
				return;
			}

			var executablePath = ExecutablePath;
			if (string.IsNullOrWhiteSpace(executablePath))
			{
				CommandLine = string.Empty;
				return;
			}

			// Example: ExecutablePath "C:\bin\prog.exe" and arguments "/a" give "C:\bin\prog.exe
			// /a".
			CommandLine = executablePath + " " + GetCommandLineArgs();
		}

		public override object CreateContext(IList<Guid> selectedActivities)
		{
			// Uses the predefined form of the arguments and runs in Workspace, which is what lets
			// GetRuntimeCmdInputFile pass a bare file name.
			return new SesamExecutableContext { Name = ApplicationName, Arguments = GetCommandLineArgs(true), WorkingDirectory = Workspace };
		}

		public override IExecutableTask CreateExecutableTask(bool hasPrePostAction, IList<Guid> selectedActivities)
		{
			var task = new CompositeExecutableTask();
			task.NotifyProgress(this.TaskProgressNotified, true);
			var syncContext = SynchronizationContext.Current ?? new SynchronizationContext(); // off the UI thread: runs on the worker
			// Runs PreExecution, plus OptionalPreExecution only when hasPrePostAction is true, on
			// the captured context; Send blocks the worker until the callback finishes.
			var blockBefore = new ExecuteActionTask<object>((scope, o) =>
			{
				var status = new CallBackStatus {Result = CallBackResult.Success};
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
						// The exception is caught inside the callback and recorded, then rethrown
						// on the task's thread as a plain Exception carrying only the message, so
						// the original type and stack trace are not kept.
						status.Result = CallBackResult.Fail;
						status.ErrorMessage = ex.Message;
					}
				}, null);
				if (status.Result == CallBackResult.Fail)
				{
					throw new Exception(status.ErrorMessage);
				}
			});
			// SkipApplicationFind makes the task use the path already resolved from
			// ProgramVersion; the return code to accept comes from the overridable
			// ExpectedReturnCode, 0 by default.
			var processTask = new SesamExecutableTask<SesamExecutableContext>
			                  	{
			                  		Application = ApplicationName,
			                  		DefaultExecutableName = ExecutablePath,
			                  		SkipApplicationFind= true,
			                  		ExpectedReturnCode = ExpectedReturnCode
			                  	};
			var blockAfter = new ExecuteActionTask<object>((scope, o) =>
			{
				// Mirrors the pre-action: PostExecution always, OptionalPostExecution only with
				// hasPrePostAction, with failures turned into a message-only exception.
				var status = new CallBackStatus { Result = CallBackResult.Success };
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
						status.Result = CallBackResult.Fail;
						status.ErrorMessage = ex.Message;
					}
				}, null);
				if (status.Result == CallBackResult.Fail)
				{
					throw new Exception(status.ErrorMessage);
				}
			});
			// The order of the sub-tasks sets the run order: preparation, then the process, then
			// the log checks.
			task.AddSubTask(blockBefore);
			task.AddSubTask(processTask);
			task.AddSubTask(blockAfter);
			return task;
		}

		/// <summary>
		/// Sealed, so subclasses change the script through GetCopyOutputFilesStatements. Example:
		/// pattern "*.OUT" gives Copy(CurrentActivity.Workspace + "*.OUT", "_repository",
		/// CurrentActivity.StartExecutionTime); with one statement per line.
		/// </summary>
		public sealed override string GenerateDefaultPostExecuteScript()
		{
			// A null statement list becomes an empty script instead of failing in string.Join.
			var statements = GetCopyOutputFilesStatements() ?? Enumerable.Empty<string>();
			return string.Join(Environment.NewLine, statements);
		}

		/// <summary>
		/// Example: input pattern "*.IN" gives Copy(@"_repository\*.IN",
		/// CurrentActivity.Workspace);, copying from the repository into the workspace.
		/// </summary>
		public sealed override string GenerateDefaultPreExecuteScript()
		{
			var statements = GetCopyInputFilesStatements() ?? Enumerable.Empty<string>();
			return string.Join(Environment.NewLine, statements);
		}

		public virtual string GetDefaultCmdInputFileContent() { return null; }

		public virtual IEnumerable<string> GetInputSesamFiles()
		{
			var files = new List<string>();
			try
			{
				// The command input file comes first when it exists, even if it lies outside the
				// workspace.
				if (File.Exists(CmdInputFile))
				{
					files.Add(CmdInputFile);
				}

				if (Directory.Exists(Workspace))
				{
					// Adds files matching InputFilePatterns that FileManagerHelper reports as old
					// relative to the execution start time, ordered by name.
					var inputFiles = FileManagerHelper.EnumerateOldFiles(
						Workspace,
						InputFilePatterns,
						SearchOption.TopDirectoryOnly,
						GetStartExecutionTime())
						.OrderBy(f => f.Name)
						.Select(f => f.FullName);
					files.AddRange(inputFiles);
				}
			}
			catch (Exception ex)
			{
				// Errors are logged, not thrown, so callers get whatever was gathered before the
				// failure.
				Logger.Error("Error occurs when getting input files.", ex);
			}

			return files;
		}

		public virtual IEnumerable<string> GetOutputSesamFiles()
		{
			var files = new List<string>();
			try
			{
				if (Directory.Exists(Workspace))
				{
					// Output files are those new since the start time, ordered by name, followed
					// by the execution log files.
					var outputFiles = FileManagerHelper.EnumerateNewFiles(
						Workspace,
						OutputFilePatterns,
						SearchOption.TopDirectoryOnly,
						GetStartExecutionTime())
						.OrderBy(f => f.Name)
						.Select(f => f.FullName);
					files.AddRange(outputFiles);
					files.AddRange(GetExecutionLogFiles());
				}
			}
			catch (Exception ex)
			{
				Logger.Error("Error occurs when getting output files.", ex);
			}

			return files;
		}

		/// <summary>
		/// A property counts as present unless the runtime type's metadata marks it
		/// Browsable(false).
		/// </summary>
		public bool HasDatabaseStatus() { return HasProperty(DatabaseStatusProperty); }

		public bool HasInputMode() { return HasProperty(InputModeProperty); }

		public override void OnActivityInserted(bool needApplyJobValue)
		{
			base.OnActivityInserted(needApplyJobValue);

			// Option-driven initial values and job defaults are applied inside SuspendUndo.
			using (SuspendUndo())
			{
				var optionsService = ServiceContainer.Current.Resolve<IOptionsService>();
				UseLocalCmdInputFile = optionsService.Retrieve().UseLocalCmdFile;

				if (needApplyJobValue)
				{
					ApplyJobDefaultValue();
				}
			}
		}

		/// <summary>
		/// This method will be called when the user invokes ok/cancel/help.
		/// </summary>
		public void OnCmdInputFileEditing()
		{
			// Called when the editor closes. It is a no-op when no file is set or the file already
			// sits at the same name in Workspace (compared ignoring case).
			if (string.IsNullOrWhiteSpace(CmdInputFile))
			{
				return;
			}

			var oldFileInfo = new FileInfo(CmdInputFile);
			var newCopyFileName = Path.Combine(Workspace, oldFileInfo.Name);
			if (string.Compare(CmdInputFile, newCopyFileName, StringComparison.OrdinalIgnoreCase) == 0)
			{
				return;
			}

			// Example: "D:\in\a.jnl" with Workspace "C:\ws\" is copied to "C:\ws\a.jnl" and the
			// property is repointed to it; with UseLocalCmdInputFile off, the path is left as it
			// is.
			if (UseLocalCmdInputFile)
			{
				CopyFile(CmdInputFile, newCopyFileName);

				CmdInputFile = newCopyFileName;
			}
		}

		public virtual void OnDefultCmdInputFileEdited(string newCmdInputFile)
		{
			CmdInputFile = newCmdInputFile;
		}

		/// <summary>
		/// Called when the activity has been deserialized.
		/// </summary>
		public override void OnDeserialized()
		{
			base.OnDeserialized();

			// Derived property flags are recomputed from the loaded values, since property
			// callbacks may not have reflected them during loading.
			SetPropertyStatus();
		}

		public void Refresh()
		{
			// Recomputes both derived strings, e.g. after installed applications change.
			BuildCurrentVersionDescription();
			BuildCommandLine();
		}

		public override void RemoveOutputFiles()
		{
			// Deletes only output-pattern files reported as new since the start time; the list is
			// materialised before any file is deleted.
			var outputFiles = FileManagerHelper.EnumerateNewFiles(
				Workspace, 
				OutputFilePatterns, 
				SearchOption.TopDirectoryOnly, 
				GetStartExecutionTime()).ToList();
			foreach (var fileInfo in outputFiles)
			{
				IOHelper.DeleteFileInfo(fileInfo);
			}
		}

		#endregion
		#region Methods

		protected virtual IEnumerable<string> GetCopyInputFilesStatements()
		{
			// One copy statement per input pattern, from the job repository into the current
			// workspace.
			return InputFilePatterns.Select(x => GenerateCopyStatement(GenerateRepositoryFileName(x), CurrentWorkspaceIdentifier));
		}

		protected virtual IEnumerable<string> GetCopyOutputFilesStatements()
		{
			return OutputFilePatterns.Select(
				x => GenerateCopyStatement(GenerateWorkspaceFileName(x), JobRepositoryIdentifier, true));
		}

		protected virtual IEnumerable<string> GetExecutionLogFiles()
		{
			// Fixed log extensions searched in the workspace top folder, limited to files new
			// since the start time.
			var logPatterns = new[] { "*.LIS", "*.LOG", "*.MLG", "*.MSG" };
			return FileManagerHelper.EnumerateNewFiles(
				Workspace,
				logPatterns,
				SearchOption.TopDirectoryOnly,
				GetStartExecutionTime())
				.OrderBy(f => f.Name)
				.Select(f => f.FullName);
		}

		/// <summary>
		/// True only when the local copy is off, a file is set and its folder differs from
		/// Workspace. Example: "D:\in\a.jnl" against "C:\ws\" gives true. The folder gets a
		/// trailing backslash, so a match needs Workspace to end with one too.
		/// </summary>
		protected bool UseRemoteCmdInputFile()
		{
			return !UseLocalCmdInputFile
			       && !string.IsNullOrWhiteSpace(CmdInputFile)
			       &&
			       !string.Equals(IOHelper.AppendBackslash(Path.GetDirectoryName(CmdInputFile)), Workspace,
			                      StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// When we copy something from json file repository to workspace, we need to add a "\"
		/// between the folder location of json file and the foder location of workspace.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>
		/// The full file name.
		/// </returns>
		protected string GenerateWorkspaceFileName(string name)
		{
			// Example: "*.OUT" yields the script text CurrentActivity.Workspace + "*.OUT".
			return string.Format("CurrentActivity.Workspace + \"{0}\"", name);
		}

		/// <summary>
		/// When we copy something from json file repository to workspace, we need to add a "\"
		/// between the folder location of json file and the foder location of workspace.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>
		/// The full file name.
		/// </returns>
		protected string GenerateWorkingDirectoryFileName(string name)
		{
			// Builds a verbatim literal from the input file's folder, e.g. CmdInputFile
			// "D:\in\a.jnl" and name "b.txt" give @"D:\in\b.txt".
			return string.Format("@\"{0}{1}\"", GetWorkingDirectory(), name);
		}

		protected string GenerateWorkingDirectory()
		{
			return string.Format("@\"{0}\"", GetWorkingDirectory());
		}

		private string GetWorkingDirectory()
		{
			// The working directory derives from CmdInputFile's folder, not from Workspace.
			return IOHelper.AppendBackslash(Path.GetDirectoryName(CmdInputFile));
		}
		protected static string GenerateRepositoryFileName(string name)
		{
			// Example: "a.txt" gives @"_repository\a.txt", a path relative to the repository.
			return string.Format("@\"_repository\\{0}\"", name);
		}

		protected static string GenerateCopyStatement(string source, string target, bool isCopyNewest = false)
		{
			// When isCopyNewest is set, StartExecutionTime is added as a third argument to the
			// generated call.
			return string.Format(
				"Copy({0}, {1}{2});",
				source,
				target,
				isCopyNewest ? ", CurrentActivity.StartExecutionTime" : string.Empty);
		}

		protected static string GenerateMoveStatement(string source, string target, bool isCopyNewest = false)
		{
			// Same shape as GenerateCopyStatement, emitting Move instead of Copy.
			return string.Format(
				"Move({0}, {1}{2});",
				source,
				target,
				isCopyNewest ? ", CurrentActivity.StartExecutionTime" : string.Empty);
		}

		protected void CopyDefaultInpFileToWorkspace()
		{
			// Throws when no file is set or the file is missing; the copy is then stored under the
			// DefaultCmdInputFile name, not under the source name.
			CheckCmdInputFile();

			var target = Path.Combine(Workspace, DefaultCmdInputFile);
			CopyFileSilently(CmdInputFile, target);
		}

		protected override void AfterExecutePreScript()
		{
			// PrepareCmdInputFile runs in both branches; the LoggingCommands option only decides
			// whether script logging is suppressed around it. The base step runs afterwards.
			var config = GetService<IOptionsService>();

			if (config.Retrieve().LoggingCommands)
			{
				PrepareCmdInputFile();
			}
			else
			{
				using (new SuppressScriptLoggingScope(this.ServiceLifetimeID))
				{
					PrepareCmdInputFile();
				}
			}
			base.AfterExecutePreScript();
		}

		protected void CheckCmdInputFile()
		{
			if (string.IsNullOrWhiteSpace(CmdInputFile))
			{
				// The message names the activity so the user can tell which step lacks a file.
				throw new InvalidOperationException(string.Format("Please specify the CmdInputFile of {0}.", Name));
			}

			if (!File.Exists(CmdInputFile))
			{
				throw new InvalidOperationException(string.Format("The CmdInputFile '{0}' is not found.", CmdInputFile));
			}
		}

		protected virtual void CheckExecutionLog() { }

		protected void CopyCmdInputFileToWorkspace()
		{
			CheckCmdInputFile();

			// No copy is made when the file's folder, with a trailing backslash and compared
			// ignoring case, equals Workspace.
			var fullDirectory = Path.GetDirectoryName(CmdInputFile);
			if (string.Compare(
				IOHelper.AppendBackslash(fullDirectory), Workspace, StringComparison.OrdinalIgnoreCase) == 0)
			{
				return;
			}

			var fileName = Path.GetFileName(CmdInputFile);
			var target = Path.Combine(Workspace, fileName);
			CopyFileSilently(CmdInputFile, target);

			// Repointing under SuspendUndo still fires CmdInputFilePropertyChanged, so the command
			// line is rebuilt with the workspace copy.
			using (SuspendUndo())
			{
				CmdInputFile = target;
			}
		}

		protected virtual void GenerateDefaultCmdInputFile()
		{
			// Activities without a default file name skip generation.
			if (string.IsNullOrWhiteSpace(DefaultCmdInputFile))
			{
				return;
			}

			var target = Path.Combine(Workspace, DefaultCmdInputFile);
			var content = GetDefaultCmdInputFileContent();
			// Writes into Workspace and overwrites any existing file of that name.
			File.WriteAllText(target, content);
		}

		protected abstract string GetCommandLineArgs(bool usePredefined = false);

		protected string GetRuntimeCmdInputFile()
		{
			// A remote file is passed by full path; a local one by bare name, e.g. "C:\ws\a.jnl"
			// becomes "a.jnl", which resolves because the process runs in Workspace.
			if (!UseLocalCmdInputFile)
			{
				return CmdInputFile;
			}

			return Path.GetFileName(CmdInputFile);
		}

		protected abstract bool IsRunAsBackground();

		protected abstract void PrepareCmdInputFile();

		protected virtual void InputModeChanged(InputMode oldValue, InputMode newValue) { }

		protected virtual void OnCmdInputFileChanged()
		{
			// Property flags are updated before the command line is rebuilt.
			SetPropertyStatus();
			BuildCommandLine();
		}

		protected virtual void OnDatabaseStatusChanged()
		{
			SetPropertyStatus();
			BuildCommandLine();
		}

		protected override void OnNameChanged(string oldName, string newName)
		{
			base.OnNameChanged(oldName, newName);
			// The command line is rebuilt after the base has handled the rename.
			BuildCommandLine();
		}

		protected override void OnWorkspaceChanged(string oldWorkspace, string newWorkspace)
		{
			base.OnWorkspaceChanged(oldWorkspace, newWorkspace);

			// The file follows the workspace only when it lies inside the old one and the database
			// is not Old. Example: "C:\ws1\a.jnl" with old "C:\ws1" and new "C:\ws2" becomes
			// "C:\ws2\a.jnl"; the trailing backslash keeps "C:\ws10\..." from matching.
			if (!string.IsNullOrEmpty(CmdInputFile) && !string.IsNullOrEmpty(oldWorkspace))
			{
				var oldWs = IOHelper.AppendBackslash(oldWorkspace);
				if (CmdInputFile.StartsWith(oldWs, StringComparison.OrdinalIgnoreCase)
					&& DatabaseStatus != DatabaseStatus.Old)
				{
					var oldCmdFileInfo = new FileInfo(CmdInputFile);
					CmdInputFile = Path.Combine(newWorkspace, oldCmdFileInfo.Name);
				}
			}
		}

		protected override void PostExecution()
		{
			// The base check does nothing; subclasses override CheckExecutionLog to inspect the
			// logs after a run.
			CheckExecutionLog();
		}

		protected virtual void SetPropertyStatus() { }

		protected override void UpdatePropertyWhenTaskCompleted()
		{
			base.UpdatePropertyWhenTaskCompleted();

			// Only activities exposing DatabaseStatus are changed. Setting Old fires its callback
			// first; IsDatabaseNew is false there, so nothing is restored before the file is
			// backed up and cleared.
			if (HasProperty(DatabaseStatusProperty))
			{
				DatabaseStatus = DatabaseStatus.Old;
				// back up CMD input file to PreviousCmdInputFile property
				PreviousCmdInputFile = CmdInputFile;
				CmdInputFile = string.Empty;
			}
		}

		protected virtual void ValidateVersionNumber(Version value, ValidationArgs args)
		{
			// A version missing from Versions gives a warning, not an error, so the saved value
			// stays assignable.
			if (value != null && !this.Versions.Contains(value))
			{
				args.AddWarning(string.Format("The version {0} of {1} is not installed on this computer.", value, this.ApplicationName));
			}
		}

		private static void CmdInputFilePropertyChanged(
			SesamActivity activity, ObservablePropertyChangedEventArgs e)
		{
			// The missing-file warning is sent only when the activity belongs to a job, since the
			// message is keyed by the job's Uid.
			if (!string.IsNullOrWhiteSpace(activity.CmdInputFile)
			    && !File.Exists(activity.CmdInputFile)
			    && activity.FindJob() != null)
			{
				activity.GetService<IMessageListCache>().WriteMessage(
					activity.FindJob().Uid,
					new MessageItem
					{
						Description = string.Format("The CmdInputFile '{0}' does not exist.", activity.CmdInputFile),
						Source = activity.Name,
						Type = MessageType.Warning
					});
			}

			// Derived state is rebuilt before the dependent properties are invalidated.
			activity.OnCmdInputFileChanged();
			activity.InvalidateProperty(UseDefaultCmdInputFileProperty);
			activity.InvalidateProperty(IsCmdInputFileUnderWorkspaceProperty);
		}

		private static void CurrentVersionChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
		{
			var ins = (SesamActivity) sender;
			ins.BuildCurrentVersionDescription();
			ins.BuildCommandLine();
		}

		private static void DatabaseStatusPropertyChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
		{
			var instance = (SesamActivity) sender;
			instance.OnDatabaseStatusChanged();
			instance.InvalidateProperty(UseDefaultCmdInputFileProperty);

			// Returning to New restores the backed-up file when HasNoCmdInputFile is set and a
			// backup exists, except for XtractActivity; the assignment fires the input file
			// callback in turn.
			if (instance.IsDatabaseNew && instance.HasNoCmdInputFile
			    && !string.IsNullOrWhiteSpace(instance.PreviousCmdInputFile) && !(instance is XtractActivity))
			{
				instance.CmdInputFile = instance.PreviousCmdInputFile;
			}
			instance.BuildCommandLine();
		}

		private static void InputModePropertyChanged(ObservableObject sender, ObservablePropertyChangedEventArgs e)
		{
			var ins = (SesamActivity) sender;
			// The observable event carries boxed values, cast back to InputMode for the virtual
			// hook.
			ins.InputModeChanged((InputMode) e.OldValue, (InputMode) e.NewValue);
			ins.BuildCommandLine();
		}

		private static void ValidateCmdInputFile(SesamActivity owner, string value, ValidationArgs args)
		{
			// An empty value is accepted; otherwise the extension must be one listed in
			// CmdInputFileFilter.
			if (string.IsNullOrWhiteSpace(value))
			{ 
				return;
			}

			var availableExtensions = IOHelper.GetFileExtensionsFromFilter(owner.CmdInputFileFilter);
			ValidateFileExtension(value, availableExtensions, args);
		}

		/// <summary>
		/// Symbolic versions are resolved to the installed application they currently name; an
		/// unresolved one gives an empty description.
		/// </summary>
		private void BuildCurrentVersionDescription()
		{
			Version version = null;
			if (ProgramVersion != null)
			{
				if (ProgramVersion.Type == VersionType.DefaultInAVM)
				{
					var app = _sesamApplicationService.GetDefaultApplication(ApplicationName);
					version = app == null
					          	? null
					          	: new Version(VersionType.DefaultInAVM, app.VersionNumber, app.Platform);
				}
				else if (ProgramVersion.Type == VersionType.LatestInAVM)
				{
					var app = _sesamApplicationService.GetLatestApplication(ApplicationName);
					version = app == null
					          	? null
					          	: new Version(VersionType.LatestInAVM, app.VersionNumber, app.Platform);
				}
				else
				{
					version = ProgramVersion;
				}
			}

			// Example: version "2.1" with platform "x64" gives "2.1 (x64)", and an empty platform
			// gives "2.1".
			CurrentVersionDescription = version == null
			                            	? string.Empty
			                            	: string.Format(
												"{0}{1}",
			                            		version.VersionNumber,
												string.IsNullOrEmpty(version.Platform)
													? string.Empty
													: " (" + version.Platform + ")");
		}

		/// <summary>
		/// Gets the default version.
		/// </summary>
		/// <returns></returns>
		private Version GetDefaultVersion()
		{
			var app = _sesamApplicationService.GetDefaultApplication(ApplicationName);
			if (app != null)
			{
				return new Version(VersionType.Common, app.VersionNumber, app.Platform);
			}

			return null;
		}

		private bool HasProperty<TProperty>(ObservableProperty<TProperty> property)
		{
			// Reads the Browsable attribute from the property's metadata for the runtime type, so
			// a subclass can hide an inherited property.
			var browsable =
				property.DefaultMetadata.GetAttributes(GetType()).OfType<BrowsableAttribute>().FirstOrDefault();
			if (browsable == null)
			{
				return true;
			}

			return browsable.Browsable;
		}

		/// <summary>
		/// Initializes the program version.
		/// </summary>
		private void InitializeProgramVersion()
		{
			var config = ServiceContainer.Current.Resolve<IOptionsService>();

			// Initialize the program version
			var defaultVersionType = config.Retrieve().DefaultProgramVersion;
			if (ProgramVersion != null && ProgramVersion.Type == defaultVersionType)
			{
				// Probably it is under the process of deserializing, not initializing
				return;
			}

			switch (defaultVersionType)
			{
				case VersionType.DefaultInAVM:
				case VersionType.LatestInAVM:
					ProgramVersion = new Version(defaultVersionType);
					break;
				case VersionType.Common:
					ProgramVersion = GetDefaultVersion();
					break;
				default:
					// An unrecognised option value makes the constructor throw.
					throw new InvalidEnumArgumentException(
						string.Format("Invalid DefaultProgramVersion '{0}'.", defaultVersionType));
			}
		}

		#endregion
	}
}
