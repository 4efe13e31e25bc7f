// Stand-in for the Xceed toolkit's Xceed.Wpf.Toolkit.PropertyGrid.Attributes.PropertyOrderAttribute: the position of a
// property within its category in the PropertyGrid.
using System;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class PropertyOrderAttribute : Attribute
    {
        public PropertyOrderAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; private set; }
    }
}
