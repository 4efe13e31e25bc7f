/*
 * Code-behind for the main ribbon window, which forwards lifecycle and docking events to a
 * ShellViewModel in the DataContext. On a DataContext change it gives the view model the DockSite;
 * on load, closing and closed it calls the view model's load, close-check and close hooks. The
 * docking handlers keep the view manager's active content and active document in step with the
 * dock site, and they send document closes through it. The full-window command flips the view
 * manager's full-screen flag and reports the flag back to checkable ribbon controls.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Docking;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Win
{
    /// <summary>
    /// <para>
    /// Interaction logic for ShellView.xaml
    /// </para>
    /// </summary>
    public partial class ShellView : RibbonWindow
    {
        public ShellView()
        {
            InitializeComponent();

            // Binding the built-in ToggleFullWindow command on the window lets any control inside
            // it that issues the command reach these two handlers.
            CommandBindings.Add(new CommandBinding(ApplicationCommands.ToggleFullWindow, ToggleFullWindowExecute, ToggleFullWindowCanExecute));
            DataContextChanged += OnDataContextChanged;
            Loaded += ShellViewLoaded;
            Closed += ShellViewClosed;
            Closing += ShellViewClosing;
        }

        /// <summary>
        /// Loaded, Closing and Closed cast the DataContext directly, so they throw if no
        /// ShellViewModel is bound. The docking and command handlers use 'as' and skip their work
        /// instead.
        /// </summary>
        private void ShellViewLoaded(object sender, RoutedEventArgs e)
        {
            var viewModel = (ShellViewModel)DataContext;
            viewModel.OnLoaded();
        }

        private void ShellViewClosing(object sender, CancelEventArgs e)
        {
            var viewModel = (ShellViewModel)DataContext;
            if (!viewModel.CanClose())
            {
                // Cancelling keeps the window open, so Closed, and with it the view model's exit
                // call, does not run.
                e.Cancel = true;
            }
        }

        private void ShellViewClosed(object sender, EventArgs eventArgs)
        {
            var viewModel = (ShellViewModel)DataContext;
            viewModel.OnClosed();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is ShellViewModel x)
                x.Attach(DockSite);
        }

        #region Docking
        private void DockSiteWindowActivated(object sender, DockingWindowEventArgs e)
        {
            var viewModel = DataContext as ShellViewModel;
            var content = e.Window.DataContext as IContentViewModel;
            if (viewModel != null && content != null)
            {
                viewModel.ViewManager.ActiveContent = content;
            }
        }

        private void DockSitePrimaryDocumentChanged(object sender, DockingWindowEventArgs e)
        {
            var viewModel = DataContext as ShellViewModel;
            if (viewModel != null)
            {
                // A null window means there is no primary document, which clears ActiveDocument. A
                // window whose DataContext is not a document also yields null.
                viewModel.ViewManager.ActiveDocument = e.Window == null ? null : e.Window.DataContext as IDocumentViewModel;
            }
        }

        private void DockSiteWindowClosing(object sender, DockingWindowEventArgs e)
        {
            // a document closes through the view manager, which asks the document first
            var viewModel = DataContext as ShellViewModel;
            var document = e.Window.DataContext as IDocumentViewModel;
            if (viewModel != null && document != null)
            {
                // The dock site's own close is cancelled, and the document goes away only if
                // CloseDocument removes it. Windows whose DataContext is not a document close
                // normally.
                e.Cancel = true;
                viewModel.ViewManager.CloseDocument(document);
            }
        }
        #endregion Docking

        #region Full Window
        private void ToggleFullWindowExecute(object sender, ExecutedRoutedEventArgs e)
        {
            var viewModel = DataContext as ShellViewModel;
            if (viewModel != null)
            {
                viewModel.ViewManager.IsFullScreen = !viewModel.ViewManager.IsFullScreen;
            }
        }

        private void ToggleFullWindowCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is always enabled, even with no view model; only the checked state
            // depends on one.
            e.CanExecute = true;
            e.Handled = true;

            var viewModel = DataContext as ShellViewModel;
            if (viewModel != null)
            {
                var checkable = e.Parameter as ICheckableCommandParameter;
                if (checkable != null)
                {
                    // Marking the parameter handled and setting IsChecked lets a checkable ribbon
                    // control show the current full-screen state.
                    checkable.Handled = true;
                    checkable.IsChecked = viewModel.ViewManager.IsFullScreen;
                }
            }
        }
        #endregion Full Window
    }
}
