/*
 * A DoubleEditBox that pushes its Value binding to the source on every value change, whatever
 * UpdateSourceTrigger the binding declares. The base handler runs first, so the control's own
 * change handling finishes before the source is written.
 */
namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    using System.Windows.Data;
    using ActiproSoftware.Windows.Controls.Editors;
    using ActiproSoftware.Windows.Controls.Editors.Primitives;

    public class CustomDoubleEditBox : DoubleEditBox
    {
        protected override void OnValueChanged(ActiproSoftware.Windows.PropertyChangedRoutedEventArgs<double?> e)
        {
            base.OnValueChanged(e);
            // Force our binding to update based on our subscribing to ValueChanged
            var bindingExpression = BindingOperations.GetBindingExpression(this, DoubleEditBox.ValueProperty);
            // A Value with no binding has nothing to push.
            if (bindingExpression != null)
            {
                bindingExpression.UpdateSource();
            }
        }
 
    }
}
