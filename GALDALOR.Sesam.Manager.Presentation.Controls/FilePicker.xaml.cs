/*
 * Code-behind for a file-selection control that holds a FileName the user can type, clear, or pick
 * through an open-file dialog service; it also carries an edit command. ControlEnabled is read as
 * bit flags that set the text box's read-only state and the IsClearEnabled, IsBrowseEnabled and
 * IsEditEnabled properties. FileNameChanged re-derives IsEditEnabled whenever the name changes.
 * Browsing takes its services from ServiceContainer.Current, picks a starting folder from
 * InitialDirectory, a recent-file tag or the workspace root, and records the chosen file under
 * that tag. After browsing, resizing or editing, the text is scrolled to its end.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Input;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    [ExcludeFromCodeCoverage]
    public partial class FilePicker
    {
        #region DependencyProperties

        /// <summary>
        /// Defaults to an empty string; every change runs FileNameChanged to recalculate
        /// IsEditEnabled.
        /// </summary>
        private static readonly DependencyProperty
            FileNameProperty = DependencyProperty.Register("FileName", typeof (string), typeof (FilePicker), new PropertyMetadata(string.Empty, FileNameChanged));

        private static readonly DependencyProperty
            FilterProperty = DependencyProperty.Register("Filter", typeof (string), typeof (FilePicker), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty InitialDirectoryProperty =
            DependencyProperty.Register("InitialDirectory", typeof (string), typeof (FilePicker), new UIPropertyMetadata(null));

        private static readonly DependencyProperty
            EditFileCommandProperty = DependencyProperty.Register("EditFileCommand", typeof (ICommand), typeof (FilePicker), new PropertyMetadata(null));

        private static readonly DependencyProperty
            MostRecentBrowsedFileTagProperty = DependencyProperty.Register("MostRecentBrowsedFileTag",
                typeof (string), typeof (FilePicker), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to All. The callback runs only on a change, so a picker left at the default
        /// keeps the individual defaults below (clear and browse on, edit off) until FileName
        /// changes.
        /// </summary>
        private static readonly DependencyProperty
            ControlEnabledProperty =
            DependencyProperty.Register("ControlEnabled", typeof (FilePickerEnableOption), typeof (FilePicker), new PropertyMetadata
                (FilePickerEnableOption.All, ControlEnabledChanged));

        private static readonly DependencyProperty
            IsClearEnabledProperty = DependencyProperty.Register("IsClearEnabled", typeof (bool), typeof (FilePicker), new PropertyMetadata(true));

        private static readonly DependencyProperty
            IsBrowseEnabledProperty = DependencyProperty.Register("IsBrowseEnabled", typeof (bool), typeof (FilePicker), new PropertyMetadata(true));

        /// <summary>
        /// Starts false; with ControlEnabled at All it becomes true only once FileName is
        /// non-blank.
        /// </summary>
        private static readonly DependencyProperty
            IsEditEnabledProperty = DependencyProperty.Register("IsEditEnabled", typeof (bool), typeof (FilePicker), new PropertyMetadata(false));

        private static readonly DependencyProperty
            TextBoxFontWeightProperty = DependencyProperty.Register("TextBoxFontWeight",
                                               typeof (FontWeight), typeof (FilePicker),
                                               new PropertyMetadata(FontWeights.Normal));

        #endregion

        public bool IsClearEnabled
        {
            get { return (bool) GetValue(IsClearEnabledProperty); }
            set { SetValue(IsClearEnabledProperty, value); }
        }

        public bool IsBrowseEnabled
        {
            get { return (bool) GetValue(IsBrowseEnabledProperty); }
            set { SetValue(IsBrowseEnabledProperty, value); }
        }

        public bool IsEditEnabled
        {
            get { return (bool) GetValue(IsEditEnabledProperty); }
            set { SetValue(IsEditEnabledProperty, value); }
        }

        public string FileName
        {
            get { return (string) GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        public string InitialDirectory
        {
            get { return (string) GetValue(InitialDirectoryProperty); }
            set { SetValue(InitialDirectoryProperty, value); }
        }

        public FilePickerEnableOption ControlEnabled
        {
            get { return (FilePickerEnableOption) GetValue(ControlEnabledProperty); }
            set { SetValue(ControlEnabledProperty, value); }
        }

        public string Filter
        {
            get { return (string) GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        /// <summary>
        /// Plain field-backed property, not a dependency property, so it cannot be a binding
        /// target; nothing in this file reads it.
        /// </summary>
        private bool _canEdit = true;
        public bool CanEdit { get { return _canEdit; } set { _canEdit = value; } }

        public FilePicker()
        {
            InitializeComponent();
        }

        public ICommand EditFileCommand
        {
            get { return (ICommand) GetValue(EditFileCommandProperty); }
            set { SetValue(EditFileCommandProperty, value); }
        }

        public FontWeight TextBoxFontWeight
        {
            get { return (FontWeight) GetValue(TextBoxFontWeightProperty); }
            set { SetValue(TextBoxFontWeightProperty, value); }
        }

        public string MostRecentBrowsedFileTag
        {
            get { return (string) GetValue(MostRecentBrowsedFileTagProperty); }
            set { SetValue(MostRecentBrowsedFileTagProperty, value); }
        }

        /// <summary>
        /// Text clear makes jsText read-only, and ClearBtn and BrowseBtn drive their enable
        /// properties. With exactly All, Edit follows whether FileName is non-empty; otherwise the
        /// EditBtn flag decides. Example: Text | BrowseBtn gives an editable text box with browse
        /// on and clear and edit off. Nothing changes when jsText is not found.
        /// </summary>
        private static void ControlEnabledChanged(DependencyObject dependencyObject,
                                                  DependencyPropertyChangedEventArgs
                                                      dependencyPropertyChangedEventArgs)
        {
            var filePicker = dependencyObject as FilePicker;

            // The enum is taken as an int so single bits can be tested with &.
            var enableValue = Convert.ToInt32(dependencyPropertyChangedEventArgs.NewValue);
            if (filePicker != null)
            {
                var textBox = (System.Windows.Controls.TextBox) filePicker.FindName("jsText");
                if (textBox != null)
                {
                    textBox.IsReadOnly = (enableValue & (int) FilePickerEnableOption.Text) == 0;
                    filePicker.IsClearEnabled = (enableValue & (int) FilePickerEnableOption.ClearBtn) != 0;
                    filePicker.IsBrowseEnabled = (enableValue & (int) FilePickerEnableOption.BrowseBtn) != 0;

                    if ((FilePickerEnableOption)dependencyPropertyChangedEventArgs.NewValue == FilePickerEnableOption.All)
                    {
                        filePicker.IsEditEnabled = !string.IsNullOrEmpty(filePicker.FileName);
                    }
                    else
                    {
                        filePicker.IsEditEnabled = (enableValue & (int)FilePickerEnableOption.EditBtn) != 0;
                    }
                }
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||. Edit turns on when the new name is not blank and
        /// ControlEnabled is exactly All, or when ControlEnabled is another combination that
        /// includes EditBtn, whatever the name. Example: All with a name of spaces disables edit,
        /// while EditBtn alone enables it even for an empty name.
        /// </summary>
        private static void FileNameChanged(DependencyObject dependencyObject,
                                            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var filePicker = dependencyObject as FilePicker;

            if (filePicker != null)
            {
                string newFileName = dependencyPropertyChangedEventArgs.NewValue as string;
                if (!string.IsNullOrWhiteSpace(newFileName) && filePicker.ControlEnabled == FilePickerEnableOption.All
                    || (filePicker.ControlEnabled & FilePickerEnableOption.EditBtn) == FilePickerEnableOption.EditBtn &&
                    filePicker.ControlEnabled != FilePickerEnableOption.All)
                {
                    filePicker.IsEditEnabled = true;
                }
                else
                {
                    filePicker.IsEditEnabled = false;
                }
            }
        }

        /// <summary>
        /// The dialog starts in InitialDirectory when it names an existing folder. Otherwise it
        /// starts in the folder last recorded under MostRecentBrowsedFileTag, with the workspace
        /// root from the options service as fallback, or in the root directly when no tag is set.
        /// The dialog service comes from TryResolve, and without one the method returns before
        /// showing anything or scrolling.
        /// </summary>
        private void BrowseClick(object sender, RoutedEventArgs e)
        {
            var recentFileManager = ServiceContainer.Current.Resolve<IRecentFileManager>();
            var optionsService = ServiceContainer.Current.Resolve<IOptionsService>();
            string currentWorkingDirectory = optionsService.Retrieve().RootWorkspace;
            string initialDirFolder;

            if (!string.IsNullOrWhiteSpace(this.InitialDirectory) && Directory.Exists(InitialDirectory))
            {              
                initialDirFolder = InitialDirectory;
            }
            else
            {
                initialDirFolder = string.IsNullOrEmpty(MostRecentBrowsedFileTag) ? currentWorkingDirectory : recentFileManager.GetMostRecentDirectoryOrDefault(MostRecentBrowsedFileTag, currentWorkingDirectory);
            }

            var openFileDialog = ServiceContainer.Current.TryResolve<IOpenFileDialogService>();
            if (openFileDialog == null)
            {
                return;
            }

            openFileDialog.Title = "Select File";
            openFileDialog.Filter = Filter;
            openFileDialog.InitialDirectory = initialDirFolder;

            // GetValueOrDefault turns a null result into false, so only a confirmed choice sets
            // FileName and records it under the tag for the next browse.
            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                FileName = openFileDialog.FileName;

                if (!string.IsNullOrEmpty(MostRecentBrowsedFileTag))
                {
                    recentFileManager.AddRecentFile(MostRecentBrowsedFileTag, FileName);
                }
            }

            //scroll to the end of the text;
            jsText.ScrollToHorizontalOffset(int.MaxValue);
        }

        /// <summary>
        /// Setting an empty string runs FileNameChanged, which disables Edit when ControlEnabled is
        /// All.
        /// </summary>
        private void ClearClick(object sender, RoutedEventArgs e)
        {
            FileName = string.Empty;
        }

        /// <summary>
        /// int.MaxValue asks for the furthest offset, which shows the tail of a long path after
        /// each resize.
        /// </summary>
        private void FilePickerSizeChanged(object sender, SizeChangedEventArgs e)
        {
            jsText.ScrollToHorizontalOffset(int.MaxValue);
        }

        /// <summary>
        /// Scrolls to the end again when editing finishes, so a typed path is shown from its last
        /// part.
        /// </summary>
        private void EndEdit(object sender, RoutedEventArgs e)
        {
            jsText.ScrollToHorizontalOffset(int.MaxValue);
        }
    }
}
