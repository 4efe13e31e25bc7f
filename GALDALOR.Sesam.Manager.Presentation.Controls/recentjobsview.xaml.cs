#region using

#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for RecentJobsView.xaml
    /// </summary>
    public partial class RecentJobsView
    {
        /// <summary>
        /// Only loads the XAML layout; no further code-behind logic.
        /// </summary>
        public RecentJobsView()
        {
            this.InitializeComponent();
        }
    }
}
