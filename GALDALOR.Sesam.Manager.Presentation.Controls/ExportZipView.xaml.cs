using System.Windows.Controls;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for ExportZipView.xaml
    /// </summary>
    public partial class ExportZipView : UserControl
    {
        public ExportZipView()
        {
            // Creates the elements declared in ExportZipView.xaml for this control.
            InitializeComponent();
        }
    }
}
