// Stand-in for the Xceed toolkit's default property editors (Xceed.Wpf.Toolkit.PropertyGrid.Editors): a text box,
// a check box for bool and a combo box for enums, each bound to PropertyItem.Value.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Editors
{
    /// <summary>
    /// Chooses an editor by property type, looking through Nullable: a check box for bool, a combo
    /// box over the enum's values, and otherwise a text box. Unlike Xceed's grid, there are no
    /// up-down or picker editors for numbers, dates or colors.
    /// </summary>
    internal static class DefaultEditors
    {
        public static FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var type = Nullable.GetUnderlyingType(propertyItem.PropertyType) ?? propertyItem.PropertyType;
            var mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay;
            if (type == typeof(bool))
            {
                var checkBox = new CheckBox { DataContext = propertyItem, IsEnabled = !propertyItem.IsReadOnly, VerticalAlignment = VerticalAlignment.Center };
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("Value") { Mode = mode });
                return checkBox;
            }

            if (type.IsEnum)
            {
                var comboBox = new ComboBox { DataContext = propertyItem, IsEnabled = !propertyItem.IsReadOnly, ItemsSource = Enum.GetValues(type), BorderThickness = new Thickness(0) };
                comboBox.SetBinding(Selector.SelectedItemProperty, new Binding("Value") { Mode = mode });
                return comboBox;
            }

            var textBox = new TextBox { DataContext = propertyItem, IsReadOnly = propertyItem.IsReadOnly || !propertyItem.CanEditAsText, BorderThickness = new Thickness(0) };
            textBox.SetBinding(TextBox.TextProperty, new Binding("Value")
            {
                Mode = textBox.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
                ValidatesOnExceptions = true,
                ConverterCulture = CultureInfo.CurrentCulture
            });
            return textBox;
        }
    }
}
