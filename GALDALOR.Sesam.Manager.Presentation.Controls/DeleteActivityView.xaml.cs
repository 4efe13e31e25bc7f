/*
 * Code-behind for a user control whose constructor only loads the XAML; everything else comes from
 * the markup and its data context.
 */
using System.Windows;
using System.Windows.Controls;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for DeleteActivityView.xaml
    /// </summary>
    public partial class DeleteActivityView : UserControl
    {
        public DeleteActivityView()
        {
            InitializeComponent();
        }
    }
}
