using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public class MultiLineTextEditorEx : MultiLineTextEditor
    {
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            //WPF - Xceed.Wpf.Toolkit.DataGrid - MultiLineTextEditor can not work properly when user types Chinese text.
            //Because of this bug,it will miss some Chinese text, Such as "你好", when "你" is input, It will display follow
            //char "你"; if "好" is input, it will display as followed "你好". It has better user experience if it display
            //input text directly, so here is the workaround.
            IsOpen = true;
            base.OnTextInput(e);
        }

        protected override void OnIsOpenChanged(bool oldValue, bool newValue)
        {
            // Closing is left to the base class.
            if (!newValue)
            {
                return;
            }

            // Depends on template parts named Root and PART_TextBox. Root must have at least two
            // children, or the indexer below throws.
            var root = GetTemplateChild("Root") as Grid;
            var textbox = GetTemplateChild("PART_TextBox") as TextBox;         

            if (root != null)
            {
                var popup = root.Children[1] as System.Windows.Controls.Primitives.Popup;
                if (popup != null)
                    popup.IsOpen = true;
            }

            if (textbox != null)
            {               
                // Focus plus SelectAll means the next keystroke replaces the existing text.
                Keyboard.Focus(textbox);
                textbox.SelectAll();
            }
        }
    }
}
