using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Gives an element the keyboard focus once the dispatcher has laid it out.
    /// </summary>
    public static class FocusHelper
    {
        public static void Focus(UIElement element)
        {
            if (element == null)
            {
                return;
            }

            element.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                element.Focus();
                Keyboard.Focus(element);
            }));
        }
    }
}
