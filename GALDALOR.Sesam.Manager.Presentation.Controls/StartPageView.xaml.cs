using System.Windows.Controls;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for StartPageView.xaml
    /// </summary>
    public partial class StartPageView : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the layout defined in StartPageView.xaml.
        /// </summary>
        public StartPageView()
        {
            InitializeComponent();
        }
    }
}
