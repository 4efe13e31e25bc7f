#region using

#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for TextEditorView.xaml
    /// </summary>
    public partial class TextEditorView
    {
        /// <summary>
        /// Only loads the XAML layout; no further code-behind logic.
        /// </summary>
        public TextEditorView()
        {
            InitializeComponent();
        }
    }
}
