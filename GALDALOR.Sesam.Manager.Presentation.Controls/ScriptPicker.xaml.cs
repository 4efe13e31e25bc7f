using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
	public partial class ScriptPicker
	{
		public ScriptPicker()
		{
			InitializeComponent();
		}

		public string FileName
		{
			get { return (string)GetValue(FileNameProperty); }
			set { SetValue(FileNameProperty, value); }
		}
		public static readonly DependencyProperty FileNameProperty =
			DependencyProperty.Register("FileName", typeof(string), typeof(ScriptPicker),
										new UIPropertyMetadata(null, OnFileNameChanged));

		/// <summary>
		/// Decides which of the activity's scripts the workspace copy and the editor change. The
		/// default is PreExecute.
		/// </summary>
		public ScriptType ScriptType
		{
			get { return (ScriptType)GetValue(ScriptTypeProperty); }
			set { SetValue(ScriptTypeProperty, value); }
		}
		public static readonly DependencyProperty ScriptTypeProperty =
			DependencyProperty.Register("ScriptTypeProperty", typeof(ScriptType), typeof(ScriptPicker),
										new UIPropertyMetadata(ScriptType.PreExecute));

		#region Change the appearance of TextBox
		/// <summary>
		/// Scroll the TextBox content to the rightmost position
		/// </summary>
		/// <remarks>
		/// This function can make the tail of text visible when the length of text is longer than TextBox control
		/// </remarks>
		public void RightAlignText()
		{
			// Scrolls as far right as the content allows, so the end of a long path stays visible.
			ScriptPathTextBox.ScrollToHorizontalOffset(Int32.MaxValue);
		}

		/// <summary>
		/// Handler for FileName Change Event
		/// </summary>
		/// <param name="d">ScriptPicker control containing the changing event</param>
		/// <param name="e">Object containing event data</param>
		private static void OnFileNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var picker = d as ScriptPicker;
			if (picker == null) return;

			picker.RightAlignText();

			// Writes the new name back through the FileName binding at once, also when Browse or
			// Edit sets it.
			var bindingExpression = BindingOperations.GetBindingExpression(picker, FileNameProperty);
			if (bindingExpression != null)
			{
				bindingExpression.UpdateSource();
			}
		}
		#endregion

		#region UI event handlers

		/// <summary>
		/// Handler for OnLostFocus event
		/// </summary>
		/// <param name="sender">Entity firing this event</param>
		/// <param name="e">Event argument</param>
		private void OnLostFocus(object sender, RoutedEventArgs e)
		{
			// The text box's value is pushed only when it differs ignoring case, so an edit that
			// only changes case is not pushed.
			var bindingExpression = BindingOperations.GetBindingExpression(ScriptPathTextBox, TextBox.TextProperty);

			if (bindingExpression == null) return;

			if (String.Compare(FileName, ScriptPathTextBox.Text, StringComparison.OrdinalIgnoreCase) != 0)
			{
				bindingExpression.UpdateSource();
			}
		}

		/// <summary>
		/// Handler for Browse Click Event
		/// </summary>
		/// <param name="sender">Entity firing this event</param>
		/// <param name="e">Object containing Event Data</param>
		private void OnBrowseClicked(object sender, RoutedEventArgs e)
		{
			var optionsService = ServiceContainer.Current.Resolve<IOptionsService>();
			var activity = GetActivity(this);
			// Starts in the activity's default input folder when it exists. Otherwise it uses the
			// root workspace from the options.
			var defaultRootFolder = activity != null && Directory.Exists(activity.DefaultInputFilePath) ? activity.DefaultInputFilePath : optionsService.Retrieve().RootWorkspace;

			var dialogService = ServiceContainer.Current.TryResolve<IOpenFileDialogService>();
			// Without an open-file dialog service, Browse does nothing.
			if (dialogService == null)
			{
				return;
			}

			dialogService.Title = "Select Js File";
			dialogService.Filter = "Javascript Files|*.js";
			dialogService.InitialDirectory = defaultRootFolder;

			var selected = dialogService.ShowDialog();
			if (selected == true)
			{
				FileName = dialogService.FileName;
			}
		}

		/// <summary>
		/// Handler for Button Clicked Event
		/// </summary>
		/// <param name="sender">Entity firing this event</param>
		/// <param name="e">Object containing Event Data</param>
		private void OnEditClicked(object sender, RoutedEventArgs e)
		{
			// Can invoke editor only when this picker is inside an activity
			var activity = GetActivity(this);
			if (activity == null)
				return;

			// Copy the original script file to current workspace
			// since the changes in a activity are not expected to be shared among activities
			if (!String.IsNullOrWhiteSpace(this.FileName))
			{
				FileInfo sourceFile;
				try
				{
					// FileInfo throws for a malformed path. The edit is then abandoned with a
					// message.
					sourceFile = new FileInfo(FileName);
				}
				catch (Exception)
				{
					MessageBox.Show(String.Format("Invalid file path.\r\n\r\n{0}", FileName), "Edit file",
						MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				if (!sourceFile.Exists)
				{
					MessageBox.Show(String.Format("Could not find the script file. Please check if it exists.\r\n\r\n{0}", sourceFile.FullName), "Edit file",
						MessageBoxButton.OK, MessageBoxImage.Error);
					return;
				}

				var destinationFilePath = Path.Combine(activity.Workspace, sourceFile.Name);
				// Copies only when the script is not already in this activity's workspace (full
				// paths compared ignoring case). A file of the same name there is deleted first,
				// and the activity is then pointed at the copy.
				if (String.Compare(destinationFilePath, sourceFile.FullName, StringComparison.OrdinalIgnoreCase) != 0)
				{
					IOHelper.DeleteFile(destinationFilePath);
					File.Copy(sourceFile.FullName, destinationFilePath);
					// The copy is made writable so the editor can save to it.
					IOHelper.RemoveReadOnlyAttribute(destinationFilePath);

					if (ScriptType == ScriptType.PreExecute)
					{
						activity.PreExecuteScript = destinationFilePath;
					}
					else
					{
						activity.PostExecuteScript = destinationFilePath;
					}
				}
			}

			// The editor opens even when FileName is empty. It then starts from the generated
			// default script. The window is modal and owned by the main window.
			var editor = new ScriptEditorView
			{
				Width = 960,
				Height = 540,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
				Owner = Application.Current.MainWindow,
				DataContext = new ScriptEditorViewModel(activity, ScriptType,
					ServiceContainer.Current.TryResolve<IMessageBoxService>(), ServiceContainer.Current.TryResolve<ISaveFileDialogService>()),
			};
			editor.ShowDialog();
		}

		/// <summary>
		/// Handler for OnSizeChanged event
		/// </summary>
		/// <param name="sender">Entity firing this event</param>
		/// <param name="e">Event argument</param>
		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			RightAlignText();
		}
		#endregion

		#region Helper methods

		/// <summary>
		/// Get the activity hosting this picker
		/// </summary>
		/// <param name="element">FrameworkElement to be based</param>
		/// <returns>The activity object hosting this picker</returns>
		private static LeafActivity GetActivity(FrameworkElement element)
		{
			if (element == null) return null;

			// Works only when the picker sits in a PropertyGrid item whose instance is a
			// LeafActivity. Otherwise Edit does nothing and Browse falls back to the root
			// workspace.
			var item = element.DataContext as PropertyItem;
			if (item == null) return null;

			var activity = item.Instance as LeafActivity;

			return activity;
		}
		#endregion
	}
}
