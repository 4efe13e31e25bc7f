/*
 * Holds editable text for binding and tells whether it now differs from the text it was created
 * with.
 */
using System.Runtime.CompilerServices;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public class TextEditorViewModel : ViewModelBase
    {
        private readonly string _initalText;
        private string _text;
        public TextEditorViewModel(string initalText)
        {
            _initalText = initalText;
            Text = initalText;
        }
        public string Text
        {
            get { return _text; }
            set { SetValue<string>(ref _text, value, () => Text); }
        }

        public bool HasChanges()
        {
            // Ordinal comparison, so editing back to the exact original text reports no changes.
            return _initalText != Text;
        }
    }
}
