/*
 * Clears the application list's selection whenever an element in this view is about to lose
 * keyboard focus. Focus moving to or from an InternalStartupButton is the exception; the empty
 * subclass below serves as that marker type.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public partial class QuickStartPageView
    {
        public QuickStartPageView()
        {
            InitializeComponent();
        }

        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (e.NewFocus is InternalStartupButton || e.OldFocus is InternalStartupButton)
            {
                base.OnPreviewLostKeyboardFocus(e);
                return;
            }

            lbApplications.SelectedItem = null;
            base.OnPreviewLostKeyboardFocus(e);
        }
    }

    public class InternalStartupButton : Button
    {
    }
}
