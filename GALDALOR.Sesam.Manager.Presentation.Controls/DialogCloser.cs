using System.Windows;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Closes a dialog window with the view model's DialogResult (OptionsViewModel) once it is set.
    /// </summary>
    public static class DialogCloser
    {
        /// <summary>
        /// Attached property a dialog window binds to its view model. A non-null value closes the
        /// window with that result.
        /// </summary>
        public static readonly DependencyProperty DialogResultProperty = DependencyProperty.RegisterAttached("DialogResult", typeof(bool?), typeof(DialogCloser),
            new PropertyMetadata(null, OnDialogResultChanged));

        public static bool? GetDialogResult(Window window)
        {
            return (bool?)window.GetValue(DialogResultProperty);
        }

        public static void SetDialogResult(Window window, bool? value)
        {
            window.SetValue(DialogResultProperty, value);
        }

        private static void OnDialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = d as Window;
            // Null is ignored, so resetting the property never closes the window. The callback
            // runs only when the value changes.
            if (window != null && e.NewValue != null)
            {
                // WPF allows setting DialogResult only on a window opened with ShowDialog. Setting
                // it closes the window.
                window.DialogResult = (bool?)e.NewValue;
            }
        }
    }
}
