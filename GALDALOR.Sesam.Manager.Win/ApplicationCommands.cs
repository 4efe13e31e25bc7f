/*
 * Declares the shell's full-window toggle as a routed UI command with an F11 key gesture; the
 * command is handled by whichever CommandBinding its route reaches.
 */
using System.Windows.Input;

namespace GALDALOR.Sesam.Manager.Win
{
    /// <summary>
    /// The shell's own routed commands.
    /// </summary>
    public static class ApplicationCommands
    {
        public static readonly RoutedUICommand ToggleFullWindow = new RoutedUICommand("Full Window", "ToggleFullWindow", typeof(ApplicationCommands),
            new InputGestureCollection { new KeyGesture(Key.F11) });
    }
}
