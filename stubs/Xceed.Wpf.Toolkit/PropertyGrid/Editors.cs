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
    public interface ITypeEditor
    {
        FrameworkElement ResolveEditor(PropertyItem propertyItem);
    }

    public class TextBoxEditor : ITypeEditor
    {
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var editor = new TextBox { DataContext = propertyItem, IsReadOnly = propertyItem.IsReadOnly || !propertyItem.CanEditAsText, BorderThickness = new Thickness(0) };
            editor.SetBinding(TextBox.TextProperty, new Binding("Value")
            {
                Mode = editor.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
                ValidatesOnExceptions = true,
                ConverterCulture = CultureInfo.CurrentCulture
            });
            return editor;
        }
    }

    public class CheckBoxEditor : ITypeEditor
    {
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var editor = new CheckBox { DataContext = propertyItem, IsEnabled = !propertyItem.IsReadOnly, VerticalAlignment = VerticalAlignment.Center };
            editor.SetBinding(ToggleButton.IsCheckedProperty, new Binding("Value") { Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay });
            return editor;
        }
    }

    public class EnumComboBoxEditor : ITypeEditor
    {
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var type = Nullable.GetUnderlyingType(propertyItem.PropertyType) ?? propertyItem.PropertyType;
            var editor = new ComboBox { DataContext = propertyItem, IsEnabled = !propertyItem.IsReadOnly, ItemsSource = Enum.GetValues(type), BorderThickness = new Thickness(0) };
            editor.SetBinding(Selector.SelectedItemProperty, new Binding("Value") { Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay });
            return editor;
        }
    }
}
