/*
 * A user control for choosing and editing the command input file of whatever activity is set in
 * OwnerActivity. The text box's binding is pushed to its source on focus loss only when the text
 * differs from FileName. The text is also scrolled to its end on each resize, so the end of a long
 * path stays visible. Browse and Edit clicks dispatch on the activity's runtime type,
 * SesamActivity or JsImportActivity, to helpers that pick a starting folder, show the open-file
 * dialog, record recent files or open the file for editing. The four services are resolved once in
 * the constructor and shared by every handler.
 */
namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using GALDALOR.Commons.ComponentModel;
    using GALDALOR.Sesam.Manager.Common;
    using GALDALOR.Sesam.Manager.Model;
    using GALDALOR.Sesam.Manager.Model.Activities;

    public partial class CmdInputFilePicker : UserControl
    {
        #region Private Fields

        /// <summary>
        /// Read for RootWorkspace, the last-resort starting folder of the browse dialog.
        /// </summary>
        private readonly IOptionsService _optionsService;
        /// <summary>
        /// Keeps recent files per tag; used both to suggest the starting folder and to record each
        /// chosen file.
        /// </summary>
        private readonly IRecentFileManager _recentFileManager;
        /// <summary>
        /// A single dialog service instance whose Title, Filter and InitialDirectory are set again
        /// before every ShowDialog, so one activity's settings do not carry over to the next
        /// browse.
        /// </summary>
        private readonly IOpenFileDialogService _openFileDialogService;
        private readonly IMessageBoxService _messageBoxService;

        #endregion

        #region Dependency Properties

        /// <summary>
        /// FileName defaults to an empty string, so the comparison in OnLostFocus has a non-null
        /// value when nothing has been assigned.
        /// </summary>
        private static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(string), typeof(CmdInputFilePicker), new FrameworkPropertyMetadata(string.Empty));

        private static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(string), typeof(CmdInputFilePicker), new FrameworkPropertyMetadata(string.Empty));

        private static readonly DependencyProperty TextFontWeightProperty = DependencyProperty.Register("TextFontWeight", typeof(FontWeight), typeof(CmdInputFilePicker), new UIPropertyMetadata(System.Windows.FontWeights.Normal));

        private static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(CmdInputFilePicker), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Null by default; with no activity, or one of neither handled type, the Browse and Edit
        /// buttons do nothing.
        /// </summary>
        private static readonly DependencyProperty OwnerActivityProperty = DependencyProperty.Register("OwnerActivity", typeof(Activity), typeof(CmdInputFilePicker), new PropertyMetadata(null));
        #endregion

        #region Constructor

        public CmdInputFilePicker()
        {
            this.InitializeComponent();

            // Resolved after InitializeComponent; the services must already be registered in
            // ServiceContainer.Current when the control is created.
            this._optionsService = ServiceContainer.Current.Resolve<IOptionsService>();
            this._recentFileManager = ServiceContainer.Current.Resolve<IRecentFileManager>();
            this._openFileDialogService = ServiceContainer.Current.Resolve<IOpenFileDialogService>();
            this._messageBoxService = ServiceContainer.Current.Resolve<IMessageBoxService>();
        }

        #endregion

        #region Public Properties

        public Activity OwnerActivity
        {
            get { return (Activity)this.GetValue(OwnerActivityProperty); }
            set { this.SetValue(OwnerActivityProperty, value); }
        }

        public string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public FontWeight TextFontWeight
        {
            get { return (FontWeight)GetValue(TextFontWeightProperty); }
            set { SetValue(TextFontWeightProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Asking for the largest possible offset pushes the view to the far right, leaving the end
        /// of a long path in view.
        /// </summary>
        public void RightAlignText()
        {
            this.FilePathTextBox.ScrollToHorizontalOffset(int.MaxValue);
        }
         
        #endregion

        #region Event Handlers
        /// <summary>
        /// Pushes typed text to the bound source only when it differs from FileName ignoring case;
        /// retyping C:\Data\a.txt as c:\data\A.TXT leaves the source untouched. Without a binding
        /// on Text there is nothing to push.
        /// </summary>
        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            var filePathTextBoxBinding = this.FilePathTextBox.GetBindingExpression(TextBox.TextProperty);
            if (filePathTextBoxBinding == null)
            {
                return;
            }

            if (string.Compare(this.FileName, this.FilePathTextBox.Text, StringComparison.OrdinalIgnoreCase) != 0)
            {
                filePathTextBoxBinding.UpdateSource();
            }
        }

        /// <summary>
        /// Re-applied after every width change so the end of the path stays in view.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.RightAlignText();
        }

        /// <summary>
        /// The two type checks run one after the other; an activity of neither type opens no
        /// dialog.
        /// </summary>
        private void OnBrowseClicked(object sender, RoutedEventArgs e)
        {
            var sesamActivity = this.OwnerActivity as SesamActivity;
            if (sesamActivity != null)
            {
                BrowseSesamCmdInputFile(sesamActivity);
            }

            var jsImportActivity = this.OwnerActivity as JsImportActivity;
            if (jsImportActivity != null)
            {
                BrowseJsImportCmdInputFile(jsImportActivity);
            }
        }

        private void BrowseSesamCmdInputFile(SesamActivity sesamActivity)
        {
            // Starting folder priority: DefaultInputFilePath if that directory exists, else the
            // most recent directory stored under the activity's tag with RootWorkspace as its
            // fallback, else RootWorkspace.
            string initialDir = _optionsService.Retrieve().RootWorkspace;
            if (Directory.Exists(sesamActivity.DefaultInputFilePath))
            {
                initialDir = sesamActivity.DefaultInputFilePath;
            }
            else if (!string.IsNullOrWhiteSpace(sesamActivity.RecentCmdInputFileTag))
            {
                initialDir = _recentFileManager.GetMostRecentDirectoryOrDefault(sesamActivity.RecentCmdInputFileTag, initialDir);
            }

            _openFileDialogService.Title = "Select File";
            _openFileDialogService.Filter = sesamActivity.CmdInputFileFilter;
            _openFileDialogService.InitialDirectory = initialDir; 

            var result = _openFileDialogService.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true counts as acceptance, so
            // cancel or null leaves CmdInputFile unchanged.
            if (result == true)
            {
                sesamActivity.CmdInputFile = _openFileDialogService.FileName;

                // The chosen file is recorded under the tag only when a tag exists, which lets the
                // next browse start from that file's folder.
                if (!string.IsNullOrEmpty(sesamActivity.RecentCmdInputFileTag))
                {
                    _recentFileManager.AddRecentFile(sesamActivity.RecentCmdInputFileTag, _openFileDialogService.FileName);
                }
            }
        }

        /// <summary>
        /// Same folder choice and dialog flow as BrowseSesamCmdInputFile, applied to a
        /// JsImportActivity.
        /// </summary>
        private void BrowseJsImportCmdInputFile(JsImportActivity jsImportActivity)
        {
            string initialDir = _optionsService.Retrieve().RootWorkspace;
            if (Directory.Exists(jsImportActivity.DefaultInputFilePath))
            {
                initialDir = jsImportActivity.DefaultInputFilePath;
            }
            else if (!string.IsNullOrWhiteSpace(jsImportActivity.RecentCmdInputFileTag))
            {
                initialDir = _recentFileManager.GetMostRecentDirectoryOrDefault(jsImportActivity.RecentCmdInputFileTag, initialDir);
            }

            _openFileDialogService.Title = "Select File";
            _openFileDialogService.Filter = jsImportActivity.CmdInputFileFilter;
            _openFileDialogService.InitialDirectory = initialDir; 

            var result = _openFileDialogService.ShowDialog();
            if (result == true)
            {
                jsImportActivity.CmdInputFile = _openFileDialogService.FileName;

                if (!string.IsNullOrEmpty(jsImportActivity.RecentCmdInputFileTag))
                {
                    _recentFileManager.AddRecentFile(jsImportActivity.RecentCmdInputFileTag, _openFileDialogService.FileName);
                }
            }
        }

        private void OnEditClicked(object sender, RoutedEventArgs e)
        {
            var sesamActivity = this.OwnerActivity as SesamActivity;
            if (sesamActivity != null)
            {
                EditSesamCmdInputFile(sesamActivity);
            }
            var jsImportActivity = this.OwnerActivity as JsImportActivity;
            if (jsImportActivity != null)
            {
                EditJsImportCmdInputFile(jsImportActivity);
            }
        }

        /// <summary>
        /// Three outcomes. With no file set and UseDefaultCmdInputFile on, the default content
        /// opens in a modal FileEditorView given the activity's OnDefultCmdInputFileEdited
        /// callback. With no file and no default, a warning is shown. With an existing file,
        /// OnCmdInputFileEditing runs and the file opens in notepad.exe as a separate process. Any
        /// exception ends in a warning naming the activity.
        /// </summary>
        private void EditSesamCmdInputFile(SesamActivity sesamActivity)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(sesamActivity.CmdInputFile))
                {
                    if (sesamActivity.UseDefaultCmdInputFile)
                    {
                        var viewModel = new FileEditorViewModel(sesamActivity.Name + "'s CmdInputFile",
                            sesamActivity.GetDefaultCmdInputFileContent(),
                            sesamActivity.CmdInputFileFilter,
                            sesamActivity.Workspace,
                            sesamActivity.DefaultCmdInputFile,
                            sesamActivity.OnDefultCmdInputFileEdited);

                        var window = new FileEditorView() { DataContext = viewModel };
                        window.ShowDialog();
                    }
                    else
                    {
                        _messageBoxService.Show("Please specify a CmdInputFile before editing.",
                            "Edit", MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
                    }
                }
                else
                {
                    if (!File.Exists(sesamActivity.CmdInputFile))
                    {
                        _messageBoxService.Show(string.Format("The CmdInputFile '{0}' is not found.", 
                            sesamActivity.CmdInputFile),
                            "Edit", MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
                        // Returning here skips OnCmdInputFileEditing, so the activity is notified
                        // only when the file exists.
                        return;
                    }
                    sesamActivity.OnCmdInputFileEditing();

                    // Quotes keep a path with spaces as one argument; ErrorDialog false suppresses
                    // the system error dialog, so a start failure reaches the user only through
                    // the catch below.
                    var process = new Process
                    {
                        StartInfo = new ProcessStartInfo("notepad.exe", "\"" + sesamActivity.CmdInputFile + "\"")
                        {
                            ErrorDialog = false
                        }
                    };
                    // Start does not wait for the editor to close, so the file can change after
                    // this method has returned.
                    process.Start();
                }
            }
            catch (Exception ex)
            {
                string message = string.Format("Error occurs when editing the CmdInputFile of '{0}'.\r\n\r\nDetails:\r\n{1}",
                    sesamActivity.Name, ex.Message);
                _messageBoxService.Show(message, "Edit",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
            }
        }

        /// <summary>
        /// Unlike the Sesam path there is no default-file fallback: an empty CmdInputFile only
        /// yields a warning. An existing file opens modally in the in-app FileEditorView after
        /// OnCmdInputFileEditing runs.
        /// </summary>
        private void EditJsImportCmdInputFile(JsImportActivity jsImportActivity)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(jsImportActivity.CmdInputFile))
                {
                    _messageBoxService.Show("Please specify a CmdInputFile before editing.",
                        "Edit", MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
                }
                else
                {
                    if (!File.Exists(jsImportActivity.CmdInputFile))
                    {
                        _messageBoxService.Show(string.Format("The CmdInputFile '{0}' is not found.", jsImportActivity.CmdInputFile),
                            "Edit", MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
                        return;
                    }

                    jsImportActivity.OnCmdInputFileEditing();

                    var viewModel = new FileEditorViewModel(jsImportActivity.Name + "'s CmdInputFile", null, jsImportActivity.CmdInputFile);
                    var window = new FileEditorView() { DataContext = viewModel };
                    window.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                string message = string.Format("Error occurs when editing the CmdInputFile of '{0}'.\r\n\r\nDetails:\r\n{1}",
                    jsImportActivity.Name, ex.Message);
                _messageBoxService.Show(message, "Edit",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning, false);
            }
        }

        #endregion
    }
}
