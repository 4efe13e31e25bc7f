using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using GALDALOR.BRIX.Explorer;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Shows an enum value as its [Description] text and reads it back, so a combo box whose items are the descriptions
    /// that a view model lists (OptionsView: OptionsViewModel.DocumentFolderTypes, ...) selects the enum property.
    /// </summary>
    public class EnumDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumValue = value as Enum;
            // Non-enum values, including null, display as null.
            return enumValue == null ? null : enumValue.Description();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // targetType must be an enum type for Enum.GetValues. If two values share a
            // description, the first one in GetValues order wins.
            var match = Enum.GetValues(targetType).Cast<Enum>().FirstOrDefault(x => x.Description() == value as string);
            // Binding.DoNothing leaves the source property unchanged when no description matches.
            return match ?? Binding.DoNothing;
        }
    }
}
