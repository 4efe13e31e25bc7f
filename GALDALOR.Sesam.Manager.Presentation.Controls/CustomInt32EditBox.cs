/*
 * An Int32EditBox that pushes its Value binding to the source on every value change, whatever
 * UpdateSourceTrigger the binding declares. The base handler runs first, so the control's own
 * change handling finishes before the source is written.
 */
namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    using System.Windows.Data;
    using ActiproSoftware.Windows.Controls.Editors;
    using ActiproSoftware.Windows.Controls.Editors.Primitives;

    public class CustomInt32EditBox : Int32EditBox
    {
        protected override void OnValueChanged(ActiproSoftware.Windows.PropertyChangedRoutedEventArgs<int?> e)
        {
            base.OnValueChanged(e);
            // Force our binding to update based on our subscribing to ValueChanged
            var bindingExpression = BindingOperations.GetBindingExpression(this, Int32EditBox.ValueProperty);
            // A Value with no binding has nothing to push.
            if (bindingExpression != null)
            {
                bindingExpression.UpdateSource();
            }
        }
    }
}
