using System.Windows.Media;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// The icon of a Sesam application or activity kind: Images/&lt;name&gt;.png of this assembly, or null where there is none.
    /// </summary>
    public static class SesamIconProvider
    {
        /// <summary>
        /// The enum member's name is the icon name, so the image file must be named after the
        /// member.
        /// </summary>
        public static ImageSource GetSesamApplicationIcon(SesamApplication application)
        {
            return GetSesamApplicationIcon(application.ToString());
        }

        public static ImageSource GetSesamApplicationIcon(string appName)
        {
            return IconProvider.GetIcon(typeof(SesamIconProvider).Assembly, appName);
        }
    }
}
