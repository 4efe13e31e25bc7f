// Stand-in for Actipro's ribbon controls (ActiproSoftware.Windows.Controls.Ribbon.Controls): Tab, Group, Button,
// ToggleButton, PopupButton, Menu and ApplicationMenu, each with a Label and large/small images.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Ribbon.Input;

namespace ActiproSoftware.Windows.Controls.Ribbon.Controls
{
    /// <summary>The Label and image properties shared by the ribbon controls: a headered control shows Label as its header,
    /// a button shows its image (ImageSourceLarge above the label, else ImageSourceSmall beside it) and Label.</summary>
    public static class RibbonContent
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.RegisterAttached("Label", typeof(string), typeof(RibbonContent), new PropertyMetadata(null, Update));
        public static readonly DependencyProperty ImageSourceLargeProperty = DependencyProperty.RegisterAttached("ImageSourceLarge", typeof(ImageSource), typeof(RibbonContent), new PropertyMetadata(null, Update));
        public static readonly DependencyProperty ImageSourceSmallProperty = DependencyProperty.RegisterAttached("ImageSourceSmall", typeof(ImageSource), typeof(RibbonContent), new PropertyMetadata(null, Update));

        /// <summary>
        /// In this stub, any change to the label or an image replaces Content with a new StackPanel
        /// that holds a 32- or 16-pixel Image and a TextBlock, so Content set beforehand is lost;
        /// Actipro's ribbon controls show the label and images through their templates instead.
        /// </summary>
        internal static void Update(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var label = (string)d.GetValue(LabelProperty);
            var headered = d as HeaderedContentControl;
            if (headered != null)
            {
                headered.Header = label;
                return;
            }

            var large = (ImageSource)d.GetValue(ImageSourceLargeProperty);
            var image = large ?? (ImageSource)d.GetValue(ImageSourceSmallProperty);
            var panel = new StackPanel { Orientation = large != null ? Orientation.Vertical : Orientation.Horizontal };
            if (image != null)
            {
                panel.Children.Add(new Image { Source = image, Width = large != null ? 32 : 16, Height = large != null ? 32 : 16, Margin = new Thickness(2) });
            }

            if (!string.IsNullOrEmpty(label))
            {
                panel.Children.Add(new TextBlock { Text = label, Margin = new Thickness(2), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center });
            }

            ((ContentControl)d).Content = panel;
        }
    }

    /// <summary>A ribbon tab: its Items (the groups) are laid out side by side.</summary>
    [ContentProperty("Items")]
    public class Tab : TabItem
    {
        public static readonly DependencyProperty LabelProperty = RibbonContent.LabelProperty.AddOwner(typeof(Tab));
        private readonly ItemsControl _groups = new ItemsControl { Focusable = false };

        public Tab()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            _groups.ItemsPanel = new ItemsPanelTemplate(panel);
            Content = _groups;
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public ItemCollection Items
        {
            get { return _groups.Items; }
        }
    }

    /// <summary>A labelled box of controls laid out side by side.</summary>
    [ContentProperty("Items")]
    public class Group : GroupBox
    {
        public static readonly DependencyProperty LabelProperty = RibbonContent.LabelProperty.AddOwner(typeof(Group));
        private readonly ItemsControl _items = new ItemsControl { Focusable = false };

        public Group()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            _items.ItemsPanel = new ItemsPanelTemplate(panel);
            Content = _items;
            Margin = new Thickness(2, 0, 2, 0);
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public ItemCollection Items
        {
            get { return _items.Items; }
        }
    }

    public class Button : System.Windows.Controls.Button
    {
        public static readonly DependencyProperty LabelProperty = RibbonContent.LabelProperty.AddOwner(typeof(Button));
        public static readonly DependencyProperty ImageSourceLargeProperty = RibbonContent.ImageSourceLargeProperty.AddOwner(typeof(Button));
        public static readonly DependencyProperty ImageSourceSmallProperty = RibbonContent.ImageSourceSmallProperty.AddOwner(typeof(Button));

        public Button()
        {
            Padding = new Thickness(3);
            Margin = new Thickness(1);
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public ImageSource ImageSourceLarge
        {
            get { return (ImageSource)GetValue(ImageSourceLargeProperty); }
            set { SetValue(ImageSourceLargeProperty, value); }
        }

        public ImageSource ImageSourceSmall
        {
            get { return (ImageSource)GetValue(ImageSourceSmallProperty); }
            set { SetValue(ImageSourceSmallProperty, value); }
        }
    }

    /// <summary>
    /// A toggle button. With a Command it asks CanExecute with an ICheckableCommandParameter
    /// and, when the handler sets Handled, takes IsChecked from it.
    /// </summary>
    public class ToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        public static readonly DependencyProperty LabelProperty = RibbonContent.LabelProperty.AddOwner(typeof(ToggleButton));
        public static readonly DependencyProperty ImageSourceLargeProperty = RibbonContent.ImageSourceLargeProperty.AddOwner(typeof(ToggleButton));
        public static readonly DependencyProperty ImageSourceSmallProperty = RibbonContent.ImageSourceSmallProperty.AddOwner(typeof(ToggleButton));
        private readonly EventHandler _canExecuteChanged;

        public ToggleButton()
        {
            Padding = new Thickness(3);
            Margin = new Thickness(1);
            _canExecuteChanged = (s, e) => UpdateIsChecked();
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public ImageSource ImageSourceLarge
        {
            get { return (ImageSource)GetValue(ImageSourceLargeProperty); }
            set { SetValue(ImageSourceLargeProperty, value); }
        }

        public ImageSource ImageSourceSmall
        {
            get { return (ImageSource)GetValue(ImageSourceSmallProperty); }
            set { SetValue(ImageSourceSmallProperty, value); }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property != CommandProperty)
            {
                return;
            }

            var oldCommand = e.OldValue as ICommand;
            if (oldCommand != null)
            {
                oldCommand.CanExecuteChanged -= _canExecuteChanged;
            }

            if (Command != null)
            {
                Command.CanExecuteChanged += _canExecuteChanged;
                UpdateIsChecked();
            }
        }

        protected override void OnClick()
        {
            base.OnClick();
            UpdateIsChecked();
        }

        private void UpdateIsChecked()
        {
            var parameter = new CheckableCommandParameter();
            var routed = Command as RoutedCommand;
            if (routed != null)
            {
                routed.CanExecute(parameter, CommandTarget ?? this);
            }
            else if (Command != null)
            {
                Command.CanExecute(parameter);
            }

            if (parameter.Handled)
            {
                IsChecked = parameter.IsChecked;
            }
        }
    }

    /// <summary>A button that opens its PopupContent (e.g. a Menu) below itself; a click on a button inside closes it.</summary>
    [ContentProperty("PopupContent")]
    public class PopupButton : Button
    {
        public static readonly DependencyProperty PopupContentProperty = DependencyProperty.Register("PopupContent", typeof(object), typeof(PopupButton));
        private readonly Popup _popup;

        public PopupButton()
        {
            var content = new ContentPresenter();
            content.SetBinding(ContentPresenter.ContentProperty, new System.Windows.Data.Binding("PopupContent") { Source = this });
            content.SetBinding(DataContextProperty, new System.Windows.Data.Binding("DataContext") { Source = this });
            content.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) => _popup.IsOpen = false));
            _popup = new Popup
            {
                Child = new Border { Child = content, Background = SystemColors.MenuBrush, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1) },
                PlacementTarget = this,
                Placement = PlacementMode.Bottom,
                StaysOpen = false
            };
        }

        public object PopupContent
        {
            get { return GetValue(PopupContentProperty); }
            set { SetValue(PopupContentProperty, value); }
        }

        protected override void OnClick()
        {
            _popup.IsOpen = true;
        }
    }

    /// <summary>A vertical list of (ribbon) buttons for popups and the application menu.</summary>
    public class Menu : ItemsControl
    {
        public Menu()
        {
            Focusable = false;
            MinWidth = 150;
        }
    }

    /// <summary>The application menu: its items, with AdditionalContent (e.g. recent jobs) shown beside them.</summary>
    public class ApplicationMenu : Menu
    {
        public static readonly DependencyProperty AdditionalContentProperty = DependencyProperty.Register("AdditionalContent", typeof(object), typeof(ApplicationMenu));

        public object AdditionalContent
        {
            get { return GetValue(AdditionalContentProperty); }
            set { SetValue(AdditionalContentProperty, value); }
        }
    }
}
