using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Binds the plain text of a RichTextBox (FileEditorView's Editor to FileEditorViewModel.Content).
    /// </summary>
    public static class RichTextBoxHelper
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached("Text", typeof(string), typeof(RichTextBoxHelper),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        public static string GetText(DependencyObject element)
        {
            return (string)element.GetValue(TextProperty);
        }

        public static void SetText(DependencyObject element, string value)
        {
            element.SetValue(TextProperty, value);
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = d as RichTextBox;
            if (box == null)
            {
                return;
            }

            // the handler is attached whatever the text, so edits reach the binding also when the box already shows it (an empty file)
            box.TextChanged -= OnBoxTextChanged;
            // The text just read back from the box arrives here again through SetText. Without
            // this comparison, every keystroke would replace the document the user is typing in.
            if ((string)e.NewValue != ReadText(box))
            {
                // The new document keeps the box's line height.
                var document = new FlowDocument { LineHeight = box.Document.LineHeight };
                new TextRange(document.ContentStart, document.ContentEnd).Text = (string)e.NewValue ?? string.Empty;
                box.Document = document;
            }

            // Attached again only after the document swap, so the swap itself does not write back
            // through the binding.
            box.TextChanged += OnBoxTextChanged;
        }

        private static void OnBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            var box = (RichTextBox)sender;
            SetText(box, ReadText(box));
        }

        private static string ReadText(RichTextBox box)
        {
            var text = new TextRange(box.Document.ContentStart, box.Document.ContentEnd).Text;
            // A TextRange over the whole document ends with the final paragraph break. Trimming it
            // lets "abc" round-trip as "abc", not "abc\r\n".
            return text.EndsWith("\r\n") ? text.Substring(0, text.Length - 2) : text;
        }
    }
}
