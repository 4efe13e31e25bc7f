/*
 * A PropertyGrid that, on a preview Return key press, commits text typed into a TextBox inside the
 * grid while a property is selected, by pushing that box's Text binding to its source.
 * EditableTextBox sources and boxes that accept Return are left alone, and the event is not marked
 * handled.
 */
namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    using System.Windows.Input;
    using System.Windows.Controls;
    using Xceed.Wpf.Toolkit.PropertyGrid;
  
    public class CustomPropertyGrid : PropertyGrid
    {
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (this.SelectedPropertyItem != null && e.Key == Key.Return && e.OriginalSource is TextBox && !(e.OriginalSource is EditableTextBox))
            {
                // Boxes with AcceptsReturn need Return for new lines, so they are skipped.
                if ((e.OriginalSource as TextBox).AcceptsReturn == false)
                {
                    var bindingExpression = ((TextBox)e.OriginalSource).GetBindingExpression(TextBox.TextProperty);
                    if (bindingExpression != null)
                    {
                        bindingExpression.UpdateSource();
                    }
                }
            }
        }
    }
}
