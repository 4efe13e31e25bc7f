// Stand-in for the Xceed toolkit's WatermarkTextBox (a TextBox showing Watermark while empty) and MultiLineTextEditor
// (a button showing Text that opens a multi-line text box in a popup); their templates are in Themes/Generic.xaml.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// MultiLineTextEditor works in two steps when IsOpen changes. On closing, it first pushes
    /// PART_TextBox's Text binding to its source. It then calls the overridable OnIsOpenChanged,
    /// which focuses that text box on opening.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(object), typeof(WatermarkTextBox));

        static WatermarkTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WatermarkTextBox), new FrameworkPropertyMetadata(typeof(WatermarkTextBox)));
        }

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }
    }

    public class MultiLineTextEditor : ContentControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(MultiLineTextEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(MultiLineTextEditor),
            new PropertyMetadata(TextWrapping.Wrap));
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(MultiLineTextEditor),
            new PropertyMetadata(false, (d, e) => ((MultiLineTextEditor)d).IsOpenPropertyChanged((bool)e.OldValue, (bool)e.NewValue)));

        static MultiLineTextEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiLineTextEditor), new FrameworkPropertyMetadata(typeof(MultiLineTextEditor)));
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>Focuses the popup's text box when it opens.</summary>
        protected virtual void OnIsOpenChanged(bool oldValue, bool newValue)
        {
            var textBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (newValue && textBox != null)
            {
                Keyboard.Focus(textBox);
            }
        }

        private void IsOpenPropertyChanged(bool oldValue, bool newValue)
        {
            // the popup's text box hands its text over to Text when the popup closes
            var textBox = GetTemplateChild("PART_TextBox") as TextBox;
            var binding = textBox == null ? null : textBox.GetBindingExpression(TextBox.TextProperty);
            if (!newValue && binding != null)
            {
                binding.UpdateSource();
            }

            OnIsOpenChanged(oldValue, newValue);
        }
    }
}
