/*
 * Edits a copy of the application options in a dialog. The constructor loads the options once and
 * copies each value into a backing field, and the bindable properties change only those fields.
 * OnOK writes them all back to the loaded Options object and saves it. CanOK enables OK only while
 * at least one edited value differs from the loaded options, so each property setter raises
 * CanExecuteChanged on OKCommand when its value changes. Both folder properties first pass
 * CheckFolder, which can create a missing folder, and both browse commands share one reflective
 * helper.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using GALDALOR.BRIX.Explorer;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Presentation.Core;
using System.Linq.Expressions;
using System.IO;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
	public class OptionsViewModel : ViewModelBase
	{
		/// <summary>
		/// Options as loaded: the baseline for CanOK and the object that OnOK updates and saves.
		/// </summary>
		private readonly Options _options;
		private readonly IOptionsService _optionsService;
		private readonly IFolderDialogService _folderDialogService;
		private readonly IMessageBoxService _messageBoxService;

		public OptionsViewModel(IOptionsService optionsService, IFolderDialogService folderDialogService, IMessageBoxService messageBoxService)
		{
			_optionsService = optionsService;
			_folderDialogService = folderDialogService;
			_messageBoxService = messageBoxService;
			_options = _optionsService.Retrieve();
			RootWorkspaceBrowseCommand = new DelegateCommand(OnBrowseRootWorkspace);
			DocumentFolderBrowseCommand = new DelegateCommand(OnBrowseDocumentFolder);
			OKCommand = new DelegateCommand(OnOK, CanOK);
			CancelCommand = new DelegateCommand(OnCancel);
			// Fields are set directly rather than through the properties, so the loaded folders
			// are not checked and no change events fire during construction.
			_rootWorkspace = _options.RootWorkspace;
			_documentFolder = _options.DocumentFolder;
			_documentFolderType = _options.DocumentFolderType;
			_loggingCommands = _options.LoggingCommands;
			_jobViewStyle = _options.JobViewStyle;
			_useRelativePath = _options.UseRelativePath;
			_useLocalCmdFile = _options.UseLocalCmdFile;
			_showRecentJobsCount = _options.ShowRecentJobsCount;
			_force = _options.Force;
			_temperature = _options.Temperature;
			_length = _options.Length;
			_defaultProgramVersion = _options.DefaultProgramVersion;
		}

		#region --- Commands ---
		public DelegateCommand RootWorkspaceBrowseCommand { get; private set; }
		public DelegateCommand DocumentFolderBrowseCommand { get; private set; }
		public DelegateCommand OKCommand { get; private set; }
		public DelegateCommand CancelCommand { get; private set; }
		#endregion

		#region --- Observerable Properties ---

		/// <summary>
		/// Null while the dialog is open; OnOK sets it to true and OnCancel to false.
		/// </summary>
		private bool? _dialogResult;
		public bool? DialogResult
		{
			get { return _dialogResult; }
			set { SetValue(ref _dialogResult, value, () => DialogResult); }
		}

		private JobViewStyle _jobViewStyle;
		public JobViewStyle JobViewStyle
		{
			get { return _jobViewStyle; }
			set { if (SetValue(ref _jobViewStyle, value, () => JobViewStyle)) OKCommand.RaiseCanExecuteChanged(); }
		}
		public IEnumerable<string> JobViewStyles
		{
			// The two style choices offered to the view, as the enum's description strings.
			get { return new[]{EnumExtensions.Description(JobViewStyle.Grid), EnumExtensions.Description(JobViewStyle.Tree)}; }			
		}

		private bool _loggingCommands;
		public bool LoggingCommands
		{
			get { return _loggingCommands; }
			set { if (SetValue(ref _loggingCommands, value, () => LoggingCommands)) OKCommand.RaiseCanExecuteChanged(); }
		}

		private string _rootWorkspace;
		public string RootWorkspace
		{
			get { return _rootWorkspace; }
			set
			{
				// A missing folder that is not created is rejected, leaving the previous value and
				// the OK state unchanged.
				if (!CheckFolder(value))
					return;

				if (SetValue(ref _rootWorkspace, value, () => RootWorkspace))
				{
					OKCommand.RaiseCanExecuteChanged();
				}
			}
		}

		private string _documentFolder;
		public string DocumentFolder
		{
			get { return _documentFolder; }
			set
			{
				if (!CheckFolder(value))
					return;

				if (SetValue(ref _documentFolder, value, () => DocumentFolder))
				{
					OKCommand.RaiseCanExecuteChanged();
				}
			}
		}

		private DocumentFolderOption _documentFolderType;
		public DocumentFolderOption DocumentFolderType
		{
			get { return _documentFolderType; }
			set 
			{
				if (SetValue(ref _documentFolderType, value, () => DocumentFolderType))
				{
					OKCommand.RaiseCanExecuteChanged();
					// IsDocumentFolderTextEnable is derived from DocumentFolderType, so its change
					// is announced here as well.
					RaisePropertyChanged("IsDocumentFolderTextEnable");
				}
			}
		}

		public IEnumerable<string> DocumentFolderTypes
		{
			get { return new[] { EnumExtensions.Description(DocumentFolderOption.InWorkflowDirectory), EnumExtensions.Description(DocumentFolderOption.InResultsDirectory), EnumExtensions.Description(DocumentFolderOption.Customize) }; }
		}

		public bool IsDocumentFolderTextEnable
		{
			// Has no field of its own: true only when DocumentFolderType is Customize.
			get { return DocumentFolderType == DocumentFolderOption.Customize; }
		}
		
		private int _showRecentJobsCount;
		public int ShowRecentJobsCount
		{
			get { return _showRecentJobsCount; }
			set { if (SetValue(ref _showRecentJobsCount, value, () => ShowRecentJobsCount)) OKCommand.RaiseCanExecuteChanged();}
		}

		private bool _useRelativePath;
		public bool UseRelativePath
		{
			get { return _useRelativePath; }
			set { if (SetValue(ref _useRelativePath, value, () => UseRelativePath))OKCommand.RaiseCanExecuteChanged(); }
		}

		private bool _useLocalCmdFile;
		public bool UseLocalCmdFile
		{
			get { return _useLocalCmdFile; }
			set { if (SetValue(ref _useLocalCmdFile, value, () => UseLocalCmdFile))OKCommand.RaiseCanExecuteChanged();}
		}

		private Force _force;
		public Force Force
		{
			get { return _force; }
			set{ if (SetValue(ref _force, value, () => Force)) OKCommand.RaiseCanExecuteChanged();}
		}

		private Temperature _temperature;
		public Temperature Temperature
		{
			get { return _temperature; }
			set{ if (SetValue(ref _temperature, value, () => Temperature)) OKCommand.RaiseCanExecuteChanged();}
		}

		private Length _length;
		public Length Length
		{
			get { return _length; }
			set { if (SetValue(ref _length, value, () => Length)) OKCommand.RaiseCanExecuteChanged(); }
		}

		private VersionType _defaultProgramVersion;
		public VersionType DefaultProgramVersion
		{
			get
			{
				return _defaultProgramVersion;
			}
			set
			{
				if (SetValue(ref _defaultProgramVersion, value, () => DefaultProgramVersion))
				{
					OKCommand.RaiseCanExecuteChanged();
				}
			}
		}

		public IEnumerable<string> DefaultProgramVersions
		{
			get
			{
				return new string[] { 
					EnumExtensions.Description(VersionType.Development), 
					EnumExtensions.Description(VersionType.Quality), 
					EnumExtensions.Description(VersionType.Stable) 
				};
			}
		}

		#endregion

		#region --- Commands Methods ---

		/// <summary>
		/// Reads and writes the property named by the expression through reflection, so one helper
		/// serves both folder properties. The write runs that property's setter, including
		/// CheckFolder and the OK state update. For example, OnBrowse(() =&gt; RootWorkspace) opens
		/// at the current RootWorkspace and, on confirmation, assigns the chosen folder to
		/// RootWorkspace.
		/// </summary>
		private void OnBrowse(Expression<Func<string>> expression)
		{
			var pi = ExpressionUtilities.GetPropertyInfo(expression);

			_folderDialogService.Description = "Please select a folder.";
			_folderDialogService.ShowNewFolderButton = true;
			// If the property value is not a string, the browser gets null as its starting path.
			_folderDialogService.SelectedPath = (pi.GetValue(this, null) as string);
			var result = _folderDialogService.ShowDialog();
			if (result.HasValue && result.Value)
			{
				string folderName = _folderDialogService.SelectedPath;
				pi.SetValue(this, folderName, null);
			}
		}

		private void OnOK()
		{
			// Copies every edited value into the loaded options; after this the baseline matches,
			// so CanOK would return false.
			_options.RootWorkspace = RootWorkspace;
			_options.DocumentFolder = DocumentFolder;
			_options.DocumentFolderType = DocumentFolderType;
			_options.LoggingCommands = LoggingCommands;
			_options.JobViewStyle = JobViewStyle;
			_options.UseRelativePath = UseRelativePath;
			_options.UseLocalCmdFile = UseLocalCmdFile;
			_options.ShowRecentJobsCount = ShowRecentJobsCount;
			_options.Force = Force;
			_options.Temperature = Temperature;
			_options.Length = Length;
			_options.DefaultProgramVersion = DefaultProgramVersion;

			// Saving happens before DialogResult is set, so an exception from Save leaves the
			// dialog result unset.
			_optionsService.Save(_options);
			DialogResult = true;
		}

		private bool CanOK()
		{
			// Compares all twelve edited values with the loaded options. If ShowRecentJobsCount
			// goes from 10 to 5, OK is enabled; setting it back to 10 disables OK again, as long
			// as nothing else differs. Folder paths are compared with the string operator, which
			// is case-sensitive, so retyping a path in other casing also enables OK.
			return (_options.RootWorkspace != RootWorkspace
				  || _options.DocumentFolderType != DocumentFolderType
				  || _options.DocumentFolder != DocumentFolder
				  || _options.UseRelativePath != UseRelativePath
				  || _options.UseLocalCmdFile != UseLocalCmdFile
				  || _options.LoggingCommands != LoggingCommands
				  || _options.JobViewStyle != JobViewStyle
				  || _options.ShowRecentJobsCount != ShowRecentJobsCount
				  || _options.Force != Force
				  || _options.Temperature != Temperature
				  || _options.Length != Length
				  || _options.DefaultProgramVersion != DefaultProgramVersion);
		}

		private bool CheckFolder(string folderName)
		{
			// Returns true for an existing folder, or for a missing one that the user agrees to
			// create and that is then created; a refusal or a creation error returns false.
			if (Directory.Exists(folderName))
				return true;

			var dialogResult = _messageBoxService.Show(
					string.Format("The folder '{0}' does not exist. Do you want to create this folder?", folderName),
					"Create folder",
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Warning);
			// Fully qualified because this class has its own DialogResult property, which would
			// otherwise be found instead of the enum.
			if (dialogResult != GALDALOR.Sesam.Manager.Common.DialogResult.Yes)
				return false;
			try
			{
				Directory.CreateDirectory(folderName);
				return true;
			}
			catch (Exception ex)
			{
				_messageBoxService.Show(
					string.Format("Create folder '{0}' failed.\r\n\r\n{1}",folderName,ex.Message),
					"Create folder",
					MessageBoxButtons.OK,
					MessageBoxIcon.Stop);
				return false;
			}
		}

		private void OnBrowseRootWorkspace()
		{
			OnBrowse(() => RootWorkspace);
		}

		private void OnBrowseDocumentFolder()
		{
			OnBrowse(() => DocumentFolder);
		}

		private void OnCancel()
		{
			// Only sets the result; nothing is written back, so any edits are dropped.
			DialogResult = false;
		}

		#endregion
	}
}
