// Stand-in for the Xceed toolkit's property grid model (Xceed.Wpf.Toolkit.PropertyGrid: PropertyItem, the editor
// definitions): a PropertyItem is one property of the grid's SelectedObject and the DataContext of its editor.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class PropertyItem : INotifyPropertyChanged
    {
        private readonly PropertyDescriptor _propertyDescriptor;

        public PropertyItem(object instance, PropertyDescriptor propertyDescriptor)
        {
            Instance = instance;
            _propertyDescriptor = propertyDescriptor;
            var order = (PropertyOrderAttribute)propertyDescriptor.Attributes[typeof(PropertyOrderAttribute)];
            PropertyOrder = order != null ? order.Order : int.MaxValue;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The object whose property this is (the grid's SelectedObject).</summary>
        public object Instance { get; private set; }

        public string PropertyName
        {
            get { return _propertyDescriptor.Name; }
        }

        public string DisplayName
        {
            get { return _propertyDescriptor.DisplayName; }
        }

        public string Description
        {
            get { return _propertyDescriptor.Description; }
        }

        public string Category
        {
            get { return _propertyDescriptor.Category; }
        }

        /// <summary>The PropertyOrderAttribute's order; properties without one come last.</summary>
        public int PropertyOrder { get; private set; }

        public Type PropertyType
        {
            get { return _propertyDescriptor.PropertyType; }
        }

        public bool IsReadOnly
        {
            get { return _propertyDescriptor.IsReadOnly; }
        }

        /// <summary>True when a text can be turned into the property's type.</summary>
        internal bool CanEditAsText
        {
            get { return PropertyType == typeof(string) || PropertyType == typeof(object) || _propertyDescriptor.Converter.CanConvertFrom(typeof(string)); }
        }

        /// <summary>The property's value; a text set here is converted to the property's type (with the current culture).</summary>
        public object Value
        {
            get { return _propertyDescriptor.GetValue(Instance); }
            set
            {
                var text = value as string;
                if (text != null && PropertyType != typeof(string) && PropertyType != typeof(object))
                {
                    value = _propertyDescriptor.Converter.ConvertFrom(null, CultureInfo.CurrentCulture, text);
                }

                _propertyDescriptor.SetValue(Instance, value);
                OnValueChanged();
            }
        }

        internal void OnValueChanged()
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("Value"));
            }
        }
    }

    /// <summary>The editor (EditingTemplate, whose DataContext is the PropertyItem) for the properties named or typed in TargetProperties.</summary>
    public class EditorTemplateDefinition
    {
        public EditorTemplateDefinition()
        {
            TargetProperties = new TargetPropertyCollection();
        }

        public TargetPropertyCollection TargetProperties { get; set; }

        public DataTemplate EditingTemplate { get; set; }

        internal bool Matches(PropertyItem item)
        {
            var type = Nullable.GetUnderlyingType(item.PropertyType) ?? item.PropertyType;
            return TargetProperties.Any(x => x as string == item.PropertyName || (x is Type && ((Type)x == item.PropertyType || (Type)x == type)));
        }
    }

    public class EditorDefinitionCollection : Collection<EditorTemplateDefinition>
    {
    }

    /// <summary>Property names (string) or property types (Type); in XAML also "Name1, Name2".</summary>
    [TypeConverter(typeof(TargetPropertyCollectionConverter))]
    public class TargetPropertyCollection : Collection<object>
    {
    }

    public class TargetPropertyCollectionConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }

            var result = new TargetPropertyCollection();
            foreach (var name in text.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0))
            {
                result.Add(name);
            }

            return result;
        }
    }
}
