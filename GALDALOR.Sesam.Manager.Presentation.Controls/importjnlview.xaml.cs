#region using



#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for ImportJnlView.xaml
    /// </summary>
    public partial class ImportJnlView
    {
        /// <summary>
        /// Only loads the XAML layout; no further code-behind logic.
        /// </summary>
        public ImportJnlView()
        {
            this.InitializeComponent();
        }
    }
}
