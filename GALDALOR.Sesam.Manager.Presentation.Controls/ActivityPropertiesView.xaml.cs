/*
 * A code-behind for a user control that only loads its XAML-defined content and adds no logic of
 * its own.
 */
using System.Windows;
using System.Windows.Controls;


namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for ActivityPropertiesView.xaml
    /// </summary>
    public partial class ActivityPropertiesView : UserControl
    {
        public ActivityPropertiesView()
        {
            InitializeComponent();
        }
    }
}
