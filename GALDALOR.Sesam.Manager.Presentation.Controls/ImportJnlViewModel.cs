/*
 * Lets the user pick a .jnl file, converts its text through the script conversion service into a
 * .js script held in TranslatedScript, and saves that script to a chosen file. OnBrowse sets
 * SourceFile, which clears any earlier translation. OnTranslate fills TranslatedScript, and OnSave
 * writes it out. The IncludeExecution flag is passed to the converter, and OnIncludeStatusChanged
 * re-runs the translation when the flag changes after a translation exists. Browsing and
 * translating both record the source under one recent-file tag, which both dialogs use to pick
 * their starting directory, falling back to the workspace root from the options.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Model.Services;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
	public class ImportJnlViewModel : ViewModelBase
	{
		/// <summary>
		/// Key under which recent files are stored and looked up; the open and save dialogs both
		/// use it.
		/// </summary>
		private const string RecentTag = "ImportJnl";

		private readonly IOpenFileDialogService _openFileDialog;
		private readonly ISaveFileDialogService _saveFileDialog;
		private readonly IRecentFileManager _recentFileManager;
		private readonly IJobManager _jobManager;
		private readonly IScriptConvertService _scriptConvert;
		private readonly IMessageBoxService _msgBox;

		/// <summary>
		/// Workspace root read once at construction; a later change in the options does not reach
		/// this instance.
		/// </summary>
		private readonly string _defaultLocation;

		public ImportJnlViewModel(IOpenFileDialogService openFileDialog, ISaveFileDialogService saveFileDialog, IRecentFileManager recentFileManager,
			IJobManager jobManager, IScriptConvertService scriptConvert, IMessageBoxService msgBox, IOptionsService optionsService)
		{
			_openFileDialog = openFileDialog;
			_saveFileDialog = saveFileDialog;
			_recentFileManager = recentFileManager;
			_jobManager = jobManager;
			_scriptConvert = scriptConvert;
			_msgBox = msgBox;
			_defaultLocation = optionsService.Retrieve().RootWorkspace;
			BrowseCommand = new DelegateCommand(OnBrowse);
			TranslateCommand = new DelegateCommand(OnTranslate, CanTranslate);
			SaveCommand = new DelegateCommand(OnSave, CanSave);
			IncludeStatusChangedCommand = new DelegateCommand(OnIncludeStatusChanged);
		}

		#region --- Observable Properties ---

		private string _sourceFile;
		public string SourceFile
		{
			get { return _sourceFile; }
			set
			{
				// A new source invalidates the old translation, which also makes CanSave false
				// until the new file is translated.
				if (SetValue(ref _sourceFile, value,() => SourceFile))
				{
					TranslatedScript = string.Empty;
				}
			}
		}

		private string _translatedScript;
		public string TranslatedScript
		{
			get { return _translatedScript; }
			set { SetValue(ref _translatedScript, value, () => TranslatedScript); }
		}

		private bool _includeExecution;
		public bool IncludeExecution
		{
			get { return _includeExecution; }
			set { SetValue(ref _includeExecution, value, () => IncludeExecution); }
		}

		#endregion

		#region --- Commands ---

		public ICommand BrowseCommand { get; private set; }
		public ICommand TranslateCommand { get; private set; }
		public ICommand SaveCommand { get; private set; }
		public ICommand IncludeStatusChangedCommand { get; private set; }

		public void OnBrowse()
		{
			_openFileDialog.Filter = "JNL File(*.jnl)|*.jnl";
			_openFileDialog.Title = "Import JNL";
			_openFileDialog.InitialDirectory = _recentFileManager.GetMostRecentDirectoryOrDefault(RecentTag,_defaultLocation);

			var result = _openFileDialog.ShowDialog();
			// ShowDialog returns a nullable bool; only an explicit true counts as a choice, so
			// cancel or null leaves SourceFile unchanged.
			if (result.HasValue && result.Value)
			{
				SourceFile = _openFileDialog.FileName;
				_recentFileManager.AddRecentFile(RecentTag,SourceFile);
			}
		}

		public void OnTranslate()
		{
			try
			{
				string file = File.ReadAllText(SourceFile);
				// The file is recorded as recent only after it was read, so a failed read does not
				// add it.
				_recentFileManager.AddRecentFile(RecentTag,SourceFile);
				var info = new FileInfo(SourceFile);
				var customOptions = new Dictionary<string, object>()
				{
					{ "IsTranslateMode", true },
					{ "IncludeExecutionCommand", IncludeExecution },
				};

				// The source extension comes from the file itself (for example ".jnl" or ".JNL")
				// and the target is always ".js". The file's directory is passed along, or null
				// when FileInfo has none.
				TranslatedScript = _scriptConvert.Convert(file,
					info.Extension, ".js",
					null,
					customOptions,
					info.Directory == null ? null : info.Directory.FullName);
			}
			catch (FileNotFoundException)
			{
				// FileNotFoundException derives from IOException, so its handler must come before
				// the IOException one to get this more specific message.
				_msgBox.Show(string.Format("{0} does not exist.", SourceFile), "Import JNL", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (IOException)
			{
				_msgBox.Show(string.Format("{0} cannot access.", SourceFile), "Import JNL", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			catch (Exception ex)
			{
				_msgBox.Show(ex.Message, "Import JNL", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		public void OnIncludeStatusChanged()
		{
			// Only re-translates when a translation is already shown; toggling before the first
			// translation just stores the flag for the next run.
			if (!string.IsNullOrWhiteSpace(SourceFile) && !string.IsNullOrWhiteSpace(TranslatedScript))
			{
				OnTranslate();
			}
		}

		protected bool CanTranslate()
		{
			// Case-insensitive, so "Data.JNL" qualifies; a null or blank path fails before
			// EndsWith is reached.
			return !string.IsNullOrWhiteSpace(SourceFile) && SourceFile.EndsWith(".jnl", StringComparison.OrdinalIgnoreCase);
		}

		public void OnSave()
		{
			_saveFileDialog.Filter = "Js File(*.js)|*.js";
			_saveFileDialog.Title = "Import JNL";
			_saveFileDialog.InitialDirectory = _recentFileManager.GetMostRecentDirectoryOrDefault(RecentTag,_defaultLocation);

			var result = _saveFileDialog.ShowDialog();
			if (result.HasValue && result.Value)
			{
				try
				{
					var info = new FileInfo(_saveFileDialog.FileName);
					// An existing target is deleted first and then written anew; a failure in
					// either step is shown in a message box.
					if (info.Exists)
					{
						info.Delete();
					}
					File.WriteAllText(info.FullName, TranslatedScript);
				}
				catch (Exception ex)
				{
					_msgBox.Show(ex.Message, "Import JNL", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		private bool CanSave()
		{
			return !string.IsNullOrWhiteSpace(TranslatedScript);
		}


		#endregion
	}
}
