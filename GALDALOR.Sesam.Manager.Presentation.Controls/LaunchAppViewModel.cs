/*
 * Holds a working directory, starting at the workspace root from the options, that the user can
 * change by typing or through a folder browser. Every assignment through the property passes
 * CheckWorkingDirectory, which offers to create a missing folder. A declined or failed creation
 * leaves the previous value in place.
 */
using System;
using System.IO;
using System.Windows.Input;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
	public class LaunchAppViewModel : Observable
	{
		public ICommand BrowseCommand { get; private set; }

		private string _workingDirectory;
		private readonly IOptionsService _optionsService;
		public string WorkingDirectory
		{
			get { return _workingDirectory; }
			set
				{
					// A rejected value returns before SetValue, so the field keeps the old
					// directory and no change is raised.
					if (!CheckWorkingDirectory(value))
						return;

					SetValue(ref _workingDirectory, value, () => WorkingDirectory);
				}
		}

		private readonly IFolderDialogService _folderDialogService;
		private readonly IMessageBoxService _messageBoxService;

		public LaunchAppViewModel(IOptionsService optionsService, IFolderDialogService folderDialogService, IMessageBoxService messageBoxService)
		{
			_optionsService = optionsService;
			_folderDialogService = folderDialogService;
			_messageBoxService = messageBoxService;
			// Written to the field directly, so the startup directory is neither checked nor
			// created.
			_workingDirectory = _optionsService.Retrieve().RootWorkspace;
			BrowseCommand = new DelegateCommand(Browse);
		}

		private void Browse()
		{
			_folderDialogService.Description = "Please select a folder.";
			_folderDialogService.ShowNewFolderButton = true;
			// Opens the browser at the current directory; a confirmed choice goes through the
			// property setter and its folder check.
			_folderDialogService.SelectedPath = WorkingDirectory;
			var result = _folderDialogService.ShowDialog();
			if (result.HasValue && result.Value)
			{
				string folderName = _folderDialogService.SelectedPath;
				WorkingDirectory = folderName;
			}
		}

		private bool CheckWorkingDirectory(string dir)
		{
			if (Directory.Exists(dir))
				return true;

			// Returns true for an existing folder, or for a missing one that the user agrees to
			// create and that is then created. Otherwise it returns false, after showing the
			// reason when creation failed.
			var dialogResult = _messageBoxService.Show(
					string.Format("The folder '{0}' does not exist. Do you want to create this folder?", dir),
					"Create folder",
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Warning);
			if (dialogResult != DialogResult.Yes)
				return false;
			try
			{
				Directory.CreateDirectory(dir);
				return true;
			}
			catch (Exception ex)
			{
				_messageBoxService.Show(
					string.Format("Create folder '{0}' failed.\r\n\r\n{1}", dir, ex.Message),
					"Create folder",
					MessageBoxButtons.OK,
					MessageBoxIcon.Stop);
				return false;
			}
		}
	}
}
