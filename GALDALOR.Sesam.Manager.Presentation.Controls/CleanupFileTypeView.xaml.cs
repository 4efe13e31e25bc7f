using System.Windows.Controls;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for CleanupFileTypeView.xaml
    /// </summary>
    public partial class CleanupFileTypeView
    {
        public CleanupFileTypeView()
        {
            // Loads the XAML layout; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
