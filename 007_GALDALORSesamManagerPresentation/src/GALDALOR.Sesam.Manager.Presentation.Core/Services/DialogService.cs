using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// Shows a DialogViewModel in a DialogWindow: its view above a row of buttons, one per dialog command.
    /// </summary>
    public class DialogService : IDialogService
    {
        private readonly IViewModelFactory _viewModelFactory;
        private readonly IViewFactory _viewFactory;

        public DialogService(IViewModelFactory viewModelFactory, IViewFactory viewFactory)
        {
            _viewModelFactory = viewModelFactory;
            _viewFactory = viewFactory;
        }

        public TViewModel ShowDialog<TViewModel>(Action<TViewModel> viewModelInitializer = null) where TViewModel : DialogViewModel
        {
            var viewModel = _viewModelFactory.CreateViewModel<TViewModel>();
            if (viewModelInitializer != null)
            {
                viewModelInitializer(viewModel);
            }

            ShowDialog(viewModel);
            return viewModel;
        }

        public void ShowDialog<TViewModel>(TViewModel viewModel) where TViewModel : DialogViewModel
        {
            var window = new DialogWindow { DataContext = viewModel };
            // DialogViewModel.DialogWindow has an internal setter (Presentation.Core assembly).
            typeof(DialogViewModel).GetProperty("DialogWindow").SetValue(viewModel, window, null);
            window.ConfigureContent(_viewFactory.CreateWindow(viewModel));
            window.ShowDialog();
        }
    }

    public class DialogWindow : Window, IDialogWindow
    {
        private readonly ContentControl _content = new ContentControl { Margin = new Thickness(8) };

        public DialogWindow()
        {
            SetBinding(TitleProperty, "Title");
            SetBinding(SizeToContentProperty, "SizeToContent");
            ShowInTaskbar = false;
            Owner = UiThread.MainWindow;
            WindowStartupLocation = Owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;

            var buttonPanel = new FrameworkElementFactory(typeof(StackPanel));
            buttonPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var buttons = new ItemsControl { HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(8), ItemsPanel = new ItemsPanelTemplate(buttonPanel) };
            var button = new FrameworkElementFactory(typeof(Button));
            button.SetBinding(ContentControl.ContentProperty, new Binding("Key"));
            button.SetBinding(Button.CommandProperty, new Binding("Value"));
            button.SetBinding(Button.IsDefaultProperty, new Binding("Value.IsDefault"));
            button.SetBinding(Button.IsCancelProperty, new Binding("Value.IsCancel"));
            button.SetValue(MinWidthProperty, 75.0);
            button.SetValue(MarginProperty, new Thickness(4, 0, 0, 0));
            buttons.ItemTemplate = new DataTemplate { VisualTree = button };
            buttons.SetBinding(ItemsControl.ItemsSourceProperty, "DialogCommands");

            var panel = new DockPanel();
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(_content);
            Content = panel;
        }

        public void ConfigureContent(object view)
        {
            _content.Content = view;
        }

        bool? IDialogWindow.ShowDialog()
        {
            return ShowDialog();
        }
    }
}
