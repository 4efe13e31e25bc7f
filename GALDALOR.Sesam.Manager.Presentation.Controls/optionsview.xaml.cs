/*
 * Code-behind for the options view. A folder text box commits its typed value to the bound source
 * when it loses focus, except when focus has moved to the button named CancelBtn, so cancelling
 * does not push the edit.
 */
#region using

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion  

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Interaction logic for OptionsView.xaml
    /// </summary>
    public partial class OptionsView
    {
        public OptionsView()
        {
            this.InitializeComponent();
        }
        
        private void FolderText_OnLostFocus(object sender, RoutedEventArgs e)
        {
            var bindingExpression = (sender as Control).GetBindingExpression(TextBox.TextProperty);

            // UpdateSource writes the text into the binding source. Controls with no Text binding
            // are skipped.
            if (bindingExpression != null && !IsCancelButtonGotFocus())
                bindingExpression.UpdateSource();
        }

        private bool IsCancelButtonGotFocus()
        {
            var focusedElement = FocusManager.GetFocusedElement(this);
            var focusedButton = focusedElement as Button;
            if (focusedButton != null)
            {
                return focusedButton.Name == "CancelBtn";
            }

            return false;
        }
    }
}
