#region using

#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for OverwriteOptionView.xaml
    /// </summary>
    public partial class OverwriteOptionView
    {
        /// <summary>
        /// Only loads the XAML layout; no further code-behind logic.
        /// </summary>
        public OverwriteOptionView()
        {
            this.InitializeComponent();
        }
    }
}
