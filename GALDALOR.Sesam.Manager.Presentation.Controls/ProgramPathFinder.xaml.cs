using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using GALDALOR.BRIX.Explorer;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    [ExcludeFromCodeCoverage]
    public partial class ProgramPathFinder
    {
        private bool _isFindViewOpened;
        /// <summary>
        /// Every Path change, whether from the dialogs or from the binding, scrolls the text box to
        /// its end.
        /// </summary>
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register("Path",
            typeof(string), typeof(ProgramPathFinder), new PropertyMetadata(null, OnPathChanged));

        public static readonly DependencyProperty FilterProperty = DependencyProperty.Register("Filter",
            typeof(string), typeof(ProgramPathFinder));

        public static readonly DependencyProperty InitialDirectoryProperty =
            DependencyProperty.Register("InitialDirectory", typeof(string), typeof(ProgramPathFinder), new PropertyMetadata(null));

        public ProgramPathFinder()
        {
            InitializeComponent();
        }

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }

        public string Filter
        {
            get { return (string)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        public string InitialDirectory
        {
            get { return (string)GetValue(InitialDirectoryProperty); }
            set { SetValue(InitialDirectoryProperty, value); }
        }

        private static void OnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = d as ProgramPathFinder;
            if (me != null)
            {
                me.RightAlignText();
            }
        }

        private void OnBrowseBtnClicked(object sender, RoutedEventArgs e)
        {
            //Open in the initial directory if it is set, otherwise in the program files folder.
            string folder = InitialDirectory;
            if (string.IsNullOrWhiteSpace(folder))
            {
                folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            }
            var openFileDialog = ServiceContainer.Current.TryResolve<IOpenFileDialogService>();
            openFileDialog.Title = "Select File";
            openFileDialog.Filter = Filter;
            openFileDialog.InitialDirectory = folder;
            // A dismissed dialog (null result) counts as false and keeps the current Path.
            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                Path = openFileDialog.FileName;
            }
        }

        private void OnFindBtnClicked(object sender, RoutedEventArgs e)
        {
            // Lets the user pick one of the installed applications (AvmFinderView) and takes its program file.
            var viewModel = new AvmFinderViewModel(ServiceContainer.Current.Resolve<ISesamApplicationService>(), ProgramPathTextBox.Text);
            // The flag is set before the dialog and cleared in finally. This makes
            // ProgramPathTextBox_OnLostFocus skip its source update while the find view is open,
            // even if the dialog throws.
            _isFindViewOpened = true;
            try
            {
                var modalDialogs = ServiceContainer.Current.Resolve<IModalDialogs>();
                // Path changes only when the dialog returns true and an application was selected.
                if (modalDialogs.ShowDialog("Find Program", viewModel, new AvmFinderView()) && viewModel.SelectedApplication != null)
                {
                    Path = viewModel.SelectedApplication.ExeFilePath;
                }
            }
            finally
            {
                _isFindViewOpened = false;
            }
        }

        /// <summary>
        /// There are 2 situations. If user input again after input a value and RightAlignText once, there will be no track of text change
        /// and source update. In this case, We need to detect the text change.
        /// The other situation is input text and press enter. Source is updated and the found file is blue colored,
        /// now if we click on the box again and press enter(no text change), source will not be updated.The solution is adding
        /// a OnLostFocus to the box.
        /// </summary>
        private void ProgramPathTextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            //After showing the find view, the focus goes back to the program path text box; the source is not
            //updated then, as that would call RightAlignText().
            if (_isFindViewOpened)
                return;

            var bindingExpression = ProgramPathTextBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);

            if (bindingExpression != null)
                bindingExpression.UpdateSource();
        }

        private void ProgramPathTextBox_OnKeyUp(object sender, KeyEventArgs e)
        {
            // Return pushes the typed text to the bound source even when the text has not changed.
            // Setting e.Handled stops further handling of the key.
            if (e.Key == Key.Return)
            {
                var bindingExpression = ProgramPathTextBox.GetBindingExpression(System.Windows.Controls.TextBox.TextProperty);

                if (bindingExpression != null)
                    bindingExpression.UpdateSource();

                e.Handled = true;
            }
        }

        private void RightAlignText()
        {
            // int.MaxValue asks for the furthest possible horizontal offset, so the end of a long
            // path stays in view.
            ProgramPathTextBox.ScrollToHorizontalOffset(int.MaxValue);
        }

        private void ProgramPathTextBox_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Without this, resizing would lose the right alignment.
            RightAlignText();
        }
    }
}
