#region Using Directives

using System;
using System.Windows.Markup;
using GALDALOR.Sesam.Manager.Common;

#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// Uses the IconProvider to return icon as image source for given type
    /// </summary>
    public class IconProviderExtension : MarkupExtension
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IconProviderExtension"/> class.
        /// </summary>
        /// <param name="iconName">Name of the icon.</param>
        /// <param name="type">The type.</param>
        public IconProviderExtension(string iconName, Type type)
        {
            IconName = iconName;
            Type = type;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IconProviderExtension"/> class.
        /// </summary>
        /// <param name="iconName">Name of the icon.</param>
        public IconProviderExtension(string iconName)
        {
            IconName = iconName;
        }

        /// <summary>
        /// Gets or sets the name of the icon.
        /// </summary>
        /// <value>The name of the icon.</value>
        public string IconName { get; set; }

        /// <summary>
        /// Gets or sets the type of the extension.
        /// </summary>
        /// <value>The type of the extension.</value>
        public Type Type { get; set; }

        /// <summary>
        /// Returns object to be used to set target property
        /// </summary>
        /// <param name="serviceProvider">The service provider.</param>
        /// <returns></returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
         
                // Evaluated once when the XAML loads. With Type set, the icon is searched in that
                // type's assembly, and IconName must then be non-null. Without it, a backslash in
                // the name means a file path; otherwise the default assembly is searched.
                return Type == null
                           ? IconProvider.GetIcon(IconName)
                           : IconProvider.GetIcon(Type.Assembly, IconName);
            }
        }
    }
