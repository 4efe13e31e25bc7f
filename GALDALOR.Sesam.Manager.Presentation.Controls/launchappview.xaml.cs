#region using



#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for LaunchAppView.xaml
    /// </summary>
    public partial class LaunchAppView
    {
        /// <summary>
        /// Only loads the XAML layout; no further code-behind logic.
        /// </summary>
        public LaunchAppView()
        {
            this.InitializeComponent();
        }
    }
}
