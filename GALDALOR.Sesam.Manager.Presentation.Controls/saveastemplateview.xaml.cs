/*
 * Code-behind for the save-as-template view. Any text input on the element wired to
 * UIElement_OnTextInput marks the new instance name as edited in a SaveAsTemplateViewModel. The
 * input is ignored if DataContext has another type.
 */
#region using

using System.Windows.Input;

#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for SaveAsTemplateView.xaml
    /// </summary>
    public partial class SaveAsTemplateView
    {
        public SaveAsTemplateView()
        {
            this.InitializeComponent();
        }

        private void UIElement_OnTextInput(object sender, TextCompositionEventArgs e)
        {
            var saveAsTemplateViewModel = this.DataContext as SaveAsTemplateViewModel;
            if (saveAsTemplateViewModel != null)
            {
                saveAsTemplateViewModel.IsNewInstanceNameEdited = true;
            }
        }
    }
}
