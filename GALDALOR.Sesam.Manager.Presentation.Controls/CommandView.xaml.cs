/*
 * Code-behind for a user control whose script output box scrolls to its end whenever its text
 * changes.
 */
using System.Windows.Controls;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for CommandView.xaml
    /// </summary>
    public partial class CommandView : UserControl
    {
        public CommandView()
        {
            InitializeComponent();
        }

        private void ScriptOutput_OnTextChanged(object sender, TextChangedEventArgs args)
        {
            // Keeps the newest output visible.
            scriptOutput.ScrollToEnd();
        }
    }
}
