// Stand-in for Actipro's ribbon (ActiproSoftware.Windows.Controls.Ribbon: RibbonWindow, Ribbon with its application
// menu and quick-access toolbar, Ribbon.Input.ICheckableCommandParameter, Ribbon.UI.CloneService).
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls.Ribbon.UI;

namespace ActiproSoftware.Windows.Controls.Ribbon
{
    /// <summary>
    /// Builds the ribbon from stock WPF parts: a row holding a toggle button bound two-way to
    /// IsApplicationMenuOpen, a popup that shows ApplicationMenu beside its AdditionalContent, and
    /// the quick-access toolbar, all docked above a TabControl. The toolbar holds clones made by
    /// CloneService, and its contents are saved and restored as newline-joined keys (Name, else
    /// Label). RibbonWindow adds nothing to Window here, whereas Actipro's draws the ribbon into
    /// the window's title bar.
    /// </summary>
    public class RibbonWindow : Window
    {
    }

    /// <summary>
    /// A row with the application button (opens ApplicationMenu) and the quick-access toolbar (with a menu to add or remove
    /// the QuickAccessToolBarCommonItems), above a TabControl of the Tabs.
    /// </summary>
    [ContentProperty("Tabs")]
    public class Ribbon : Decorator
    {
        public static readonly DependencyProperty IsApplicationMenuOpenProperty = DependencyProperty.Register("IsApplicationMenuOpen", typeof(bool), typeof(Ribbon),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty ApplicationMenuProperty = DependencyProperty.Register("ApplicationMenu", typeof(Controls.ApplicationMenu), typeof(Ribbon));

        private readonly TabControl _tabs = new TabControl();
        private readonly Collection<UIElement> _quickAccessToolBarCommonItems = new Collection<UIElement>();
        private readonly ItemsControl _quickAccessToolBar = new ItemsControl { Focusable = false, Margin = new Thickness(6, 0, 0, 0) };

        public Ribbon()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            _quickAccessToolBar.ItemsPanel = new ItemsPanelTemplate(panel);

            var applicationButton = new ToggleButton { Content = "File", Padding = new Thickness(8, 2, 8, 2) };
            applicationButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsApplicationMenuOpen") { Source = this, Mode = BindingMode.TwoWay });

            var menuContent = new DockPanel { Background = SystemColors.MenuBrush };
            var menu = new ContentPresenter();
            menu.SetBinding(ContentPresenter.ContentProperty, new Binding("ApplicationMenu") { Source = this });
            var additional = new ContentPresenter { Margin = new Thickness(4) };
            additional.SetBinding(ContentPresenter.ContentProperty, new Binding("ApplicationMenu.AdditionalContent") { Source = this });
            DockPanel.SetDock(menu, Dock.Left);
            menuContent.Children.Add(menu);
            menuContent.Children.Add(additional);
            var popup = new Popup
            {
                Child = new Border { Child = menuContent, BorderBrush = SystemColors.ActiveBorderBrush, BorderThickness = new Thickness(1) },
                PlacementTarget = applicationButton,
                Placement = PlacementMode.Bottom,
                StaysOpen = false
            };
            popup.SetBinding(Popup.IsOpenProperty, new Binding("IsApplicationMenuOpen") { Source = this, Mode = BindingMode.TwoWay });
            menuContent.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) => { if (e.OriginalSource is Controls.Button) IsApplicationMenuOpen = false; }));

            var customize = new System.Windows.Controls.Button { Content = "\u25BE", Padding = new Thickness(3, 0, 3, 0), Focusable = false, ToolTip = "Customize Quick Access Toolbar" };
            customize.Click += (s, e) => ShowCustomizeMenu(customize);

            var top = new StackPanel { Orientation = Orientation.Horizontal };
            top.Children.Add(applicationButton);
            top.Children.Add(popup);
            top.Children.Add(_quickAccessToolBar);
            top.Children.Add(customize);
            var root = new DockPanel();
            DockPanel.SetDock(top, Dock.Top);
            root.Children.Add(top);
            root.Children.Add(_tabs);
            Child = root;
        }

        public ItemCollection Tabs
        {
            get { return _tabs.Items; }
        }

        public Controls.ApplicationMenu ApplicationMenu
        {
            get { return (Controls.ApplicationMenu)GetValue(ApplicationMenuProperty); }
            set { SetValue(ApplicationMenuProperty, value); }
        }

        public bool IsApplicationMenuOpen
        {
            get { return (bool)GetValue(IsApplicationMenuOpenProperty); }
            set { SetValue(IsApplicationMenuOpenProperty, value); }
        }

        /// <summary>The controls the user may put on the quick-access toolbar (the toolbar holds clones of them).</summary>
        public Collection<UIElement> QuickAccessToolBarCommonItems
        {
            get { return _quickAccessToolBarCommonItems; }
        }

        public ItemCollection QuickAccessToolBarItems
        {
            get { return _quickAccessToolBar.Items; }
        }

        /// <summary>The keys (Name, else Label) of the toolbar's items, one a line.</summary>
        public string SerializeQuickAccessToolBarItems()
        {
            return string.Join("\n", QuickAccessToolBarItems.OfType<UIElement>().Select(KeyOf));
        }

        /// <summary>Refills the toolbar with clones of the common items whose keys are listed.</summary>
        public void DeserializeQuickAccessToolBarItems(string s)
        {
            QuickAccessToolBarItems.Clear();
            foreach (var key in (s ?? string.Empty).Split('\n'))
            {
                var common = QuickAccessToolBarCommonItems.FirstOrDefault(x => KeyOf(x) == key);
                if (common != null)
                {
                    QuickAccessToolBarItems.Add(CloneService.CreateClone(common));
                }
            }
        }

        private static string KeyOf(UIElement element)
        {
            var frameworkElement = element as FrameworkElement;
            if (frameworkElement != null && !string.IsNullOrEmpty(frameworkElement.Name))
            {
                return frameworkElement.Name;
            }

            return Convert.ToString(element.GetValue(Controls.RibbonContent.LabelProperty));
        }

        private void ShowCustomizeMenu(UIElement target)
        {
            var menu = new ContextMenu { PlacementTarget = target, Placement = PlacementMode.Bottom };
            foreach (var common in QuickAccessToolBarCommonItems)
            {
                var key = KeyOf(common);
                var shown = QuickAccessToolBarItems.OfType<UIElement>().FirstOrDefault(x => KeyOf(x) == key);
                var item = new MenuItem { Header = key, IsCheckable = true, IsChecked = shown != null };
                var source = common;
                item.Click += (s, e) =>
                {
                    if (shown != null)
                    {
                        QuickAccessToolBarItems.Remove(shown);
                    }
                    else
                    {
                        QuickAccessToolBarItems.Add(CloneService.CreateClone(source));
                    }
                };
                menu.Items.Add(item);
            }

            menu.IsOpen = true;
        }
    }
}

namespace ActiproSoftware.Windows.Controls.Ribbon.Input
{
    /// <summary>Passed as command parameter by ribbon toggle buttons so that a CanExecute handler can report the checked state.</summary>
    public interface ICheckableCommandParameter
    {
        bool Handled { get; set; }

        bool IsChecked { get; set; }
    }

    internal class CheckableCommandParameter : ICheckableCommandParameter
    {
        public bool Handled { get; set; }

        public bool IsChecked { get; set; }
    }
}

namespace ActiproSoftware.Windows.Controls.Ribbon.UI
{
    public static class CloneService
    {
        /// <summary>A new object of the same type with the source's local values and bindings (child elements are not shared).</summary>
        public static DependencyObject CreateClone(DependencyObject source)
        {
            var clone = (DependencyObject)Activator.CreateInstance(source.GetType());
            var values = source.GetLocalValueEnumerator();
            while (values.MoveNext())
            {
                var entry = values.Current;
                if (entry.Property.ReadOnly)
                {
                    continue;
                }

                var binding = BindingOperations.GetBindingBase(source, entry.Property);
                if (binding != null)
                {
                    BindingOperations.SetBinding(clone, entry.Property, binding);
                }
                else if (!(entry.Value is Expression) && !(entry.Value is Visual) && !(entry.Value is ContentElement))
                {
                    clone.SetValue(entry.Property, entry.Value);
                }
            }

            return clone;
        }
    }
}
