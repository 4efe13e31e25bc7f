// Stands in for the maker's GALDALOR.BRIX.Explorer shell types that the project uses.
using System;
using System.ComponentModel;
using System.Linq;

namespace GALDALOR.BRIX.Explorer
{
    /// <summary>The host of the modal dialog views (no member of it is called in the project).</summary>
    public interface IModalDialogs
    {
    }

    /// <summary>Published to ask the ribbon to close its application menu.</summary>
    public class RequestCloseApplicationMenuMessage
    {
    }

    public static class EnumExtensions
    {
        /// <summary>The [Description] text of an enum value, else its name.</summary>
        public static string Description(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : field.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().FirstOrDefault();
            return attribute == null ? value.ToString() : attribute.Description;
        }
    }
}
