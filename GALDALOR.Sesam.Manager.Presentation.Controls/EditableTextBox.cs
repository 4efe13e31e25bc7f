/*
 * Turns a text box into a commit-or-cancel editor for its bound Text. A text change or gaining
 * focus while visible enters editing mode. Enter, losing keyboard focus, or a mouse press routed
 * through the capture pushes the text to the binding source, and Escape reloads it from the
 * source. Class handlers registered once route these events to UpdateBindingSource and
 * CancelUpdateBindingSource. A failed validation keeps editing mode on, re-takes subtree mouse
 * capture and focus, selects the text and shows the error in a tooltip. IsUpdatingSource stops the
 * commit from re-entering itself while the source is written.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using TextBox = System.Windows.Controls.TextBox;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    public class EditableTextBox : TextBox
    {
        /// <summary>
        /// Class handlers run for every instance. With handledEventsToo, the box still sees
        /// presses, focus and capture changes after inner template parts have marked them handled;
        /// TextChanged is the one registered without it.
        /// </summary>
        static EditableTextBox()
        {
            EventManager.RegisterClassHandler(typeof(EditableTextBox), Mouse.PreviewMouseDownEvent, new MouseButtonEventHandler(OnMouseButtonDown), handledEventsToo: true);
            EventManager.RegisterClassHandler(typeof(EditableTextBox), LostKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(OnTextBoxLostKeyboardFocus), handledEventsToo: true);
            EventManager.RegisterClassHandler(typeof(EditableTextBox), GotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(OnTextBoxGotKeyboardFocus), handledEventsToo: true);
            EventManager.RegisterClassHandler(typeof(EditableTextBox), Mouse.LostMouseCaptureEvent, new MouseEventHandler(EditableTextBoxLostMouseCapture), handledEventsToo: true);
            EventManager.RegisterClassHandler(typeof(EditableTextBox), TextChangedEvent, new TextChangedEventHandler(OnTextChanged));
        }

        public EditableTextBox()
        {
            PreviewKeyDown += OnPreviewKeyDown;
            IsVisibleChanged += OnIsVisibleChanged;
        }

        /// <summary>
        /// Showing the box enters editing mode and hiding it clears the flag. A box that is not
        /// Visible also makes UpdateBindingSource and CancelUpdateBindingSource return at once.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IsInEditingMode = Visibility == Visibility.Visible;
        }

        /// <summary>
        /// When capture leaves an element inside this box's visual tree during an edit, the box
        /// takes subtree capture and focus back, so the session keeps the mouse. It is skipped
        /// while a source update runs, so capture changes made by UpdateBindingSource do not bounce
        /// back. The event is marked handled in every case.
        /// </summary>
        private static void EditableTextBoxLostMouseCapture(object sender, MouseEventArgs e)
        {
            EditableTextBox editableTextBox = (EditableTextBox)sender;
            if (!editableTextBox.IsUpdatingSource && editableTextBox.IsInEditingMode)
            {
                // When the mouse capture is lost, we try to keep it if it's captured within this instance
                if (IsDescendantOf(e.OriginalSource as DependencyObject, editableTextBox))
                {
                    Mouse.Capture(editableTextBox, CaptureMode.SubTree);
                    FocusHelper.Focus(editableTextBox);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Walks visual parents upward from current; true once parent is reached, false at the root
        /// or when current is null.
        /// </summary>
        private static bool IsDescendantOf(DependencyObject current, DependencyObject parent)
        {
            while (current != null)
            {
                if (current == parent)
                {
                    return true;
                }

                current = VisualTreeHelper.GetParent(current);
            }

            return false;
        }

        /// <summary>
        /// With subtree capture, a press outside the box's elements arrives with the box itself as
        /// original source, so that case triggers the commit; presses on the inner text parts pass
        /// untouched. Handled takes UpdateBindingSource's result, which is true whenever the box is
        /// visible, so the press that ends an edit does not reach the clicked control.
        /// </summary>
        private static void OnMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            EditableTextBox editableTextBox = sender as EditableTextBox;

            if (editableTextBox != null)
            {
                if (Mouse.Captured == editableTextBox && e.OriginalSource == editableTextBox)
                {
                    if (!editableTextBox.IsUpdatingSource && editableTextBox.IsInEditingMode)
                    {
                        e.Handled = editableTextBox.UpdateBindingSource();
                    }
                }
            }
            else
            {
                // A sender that is not an EditableTextBox falls back to whichever EditableTextBox
                // currently holds the capture.
                editableTextBox = Mouse.Captured as EditableTextBox;
                if (editableTextBox != null)
                {
                    if (!editableTextBox.IsUpdatingSource && editableTextBox.IsInEditingMode)
                    {
                        e.Handled = editableTextBox.UpdateBindingSource();
                    }
                }
            }
        }

        /// <summary>
        /// Leaving the box by keyboard commits; the focus change is marked handled only when an
        /// edit was active.
        /// </summary>
        private static void OnTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            EditableTextBox editableTextBox = sender as EditableTextBox;
            if (editableTextBox != null)
            {
                if (editableTextBox.IsInEditingMode)
                {
                    editableTextBox.UpdateBindingSource();
                    e.Handled = true;                    
                }                              
            }
        }

        private static void OnTextBoxGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            EditableTextBox editableTextBox = sender as EditableTextBox;
            if (editableTextBox != null)
            {
                // Hidden and Collapsed both leave the flag false, so an invisible box never enters
                // editing mode.
                editableTextBox.IsInEditingMode = editableTextBox.Visibility == Visibility.Visible;
            }
        }

        private static void OnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
            EditableTextBox editableTextBox = sender as EditableTextBox;
            if (editableTextBox != null)
            {
                editableTextBox.IsInEditingMode = editableTextBox.Visibility == Visibility.Visible;
            }
        }

        /// <summary>
        /// Enter commits and Escape reverts. The key is not marked handled, so it still reaches the
        /// text box.
        /// </summary>
        private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            EditableTextBox editableTextBox = sender as EditableTextBox;

            if (editableTextBox != null)
            {
                switch (e.Key)
                {
                    case Key.Return:
                        editableTextBox.UpdateBindingSource();
                        break;
                    case Key.Escape:
                        editableTextBox.CancelUpdateBindingSource();
                        break;
                }
            }
        }

        /// <summary>
        /// Mouse, capture-loss and focus-loss paths act only while this is true; Enter and Escape
        /// ignore it.
        /// </summary>
        public bool IsInEditingMode { get; set; }

        /// <summary>
        /// True only while binding.UpdateSource runs, so nested commits and recapture are skipped
        /// during the write.
        /// </summary>
        public bool IsUpdatingSource { get; private set; }

        /// <summary>
        /// Wraps the write in BeginEdit/EndEdit when the data item is an IEditableObject. Returns
        /// false only when the box is not Visible; an unbound Text, a success and a failure all
        /// return true.
        /// </summary>
        private bool UpdateBindingSource()
        {
            if (Visibility != Visibility.Visible)
            {
                return false;
            }

            // Updated the source
            BindingExpression binding = BindingOperations.GetBindingExpression(this, TextProperty);
            if (binding != null)
            {
                // ---->IEditableObject support
                IEditableObject editableItem = binding.DataItem as IEditableObject;
                if (editableItem != null)
                {
                    editableItem.BeginEdit();
                }
                // <----

                try
                {
                    // Snapshot of the typed text, written back if validation fails so the user's
                    // input is shown again.
                    string text = Text;
                    // A nested call skips UpdateSource but still checks the binding's error state
                    // below.
                    if (!IsUpdatingSource)
                    {
                        IsUpdatingSource = true;
                        try
                        {
                            binding.UpdateSource();
                        }
                        finally
                        {
                            IsUpdatingSource = false;
                        }
                    }

                    // Consider invalid updates
                    if (binding.HasError && binding.ValidationError != null)
                    {
                        Text = text;
                        
                        // Thrown only to reach the catch below, which treats it like any other
                        // exception raised in the try block.
                        throw new Exception(binding.ValidationError.ErrorContent.ToString());
                    }

                    ExitEditingMode();
                    if (editableItem != null)
                    {
                        editableItem.EndEdit();
                    }
                }
                catch (Exception ex)
                {
                    // Request focus, capture the mouse input and select the text that is already there.
                    Mouse.Capture(this, CaptureMode.SubTree);
                    FocusHelper.Focus(this);
                    this.SelectAll();

                    // An exception with an inner cause shows the inner message. The validation
                    // exception thrown above has none, so its own message, the ErrorContent text,
                    // is shown.
                    string innerExceptionErrorMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                    DisplayToolTipWhenError(innerExceptionErrorMessage);
                    IsInEditingMode = true;
                    return true;
                }
            }

            return true;
        }

        /// <summary>
        /// CancelEdit on an IEditableObject item, then UpdateTarget copies the source value back
        /// into Text, dropping the typed text. When the box is not Visible or Text is unbound,
        /// editing mode and capture are left as they are.
        /// </summary>
        private void CancelUpdateBindingSource()
        {
            if (Visibility != Visibility.Visible)
            {
                return;
            }

            BindingExpression binding = BindingOperations.GetBindingExpression(this, TextProperty);
            if (binding == null)
            {
                return;
            }

            // ---->IEditableObject support
            IEditableObject editableItem = binding.DataItem as IEditableObject;
            if (editableItem != null)
            {
                editableItem.CancelEdit();
            }
            // <----

            binding.UpdateTarget();
            ExitEditingMode();
        }

        /// <summary>
        /// Mouse.Capture(null) releases whatever capture is held. The error tooltip is collapsed
        /// only when ToolTip holds a ToolTip object.
        /// </summary>
        private void ExitEditingMode()
        {
            IsInEditingMode = false;
            Mouse.Capture(null);
            if (ToolTip is ToolTip tipTool)
            {
                tipTool.Visibility = Visibility.Collapsed;
            }
        }

        private void DisplayToolTipWhenError(string errorMessage)
        {
            // Reuses an existing ToolTip object; any other ToolTip value, such as a string, is
            // replaced.
            if (!(ToolTip is ToolTip tip))
            {
                tip = new ToolTip();
                ToolTip = tip;
            }
            // StaysOpen and IsOpen show the message at once, to the right of the box, and it stays
            // until ExitEditingMode collapses it.
            tip.StaysOpen = true;
            tip.Placement = PlacementMode.Right;
            tip.PlacementTarget = this;
            tip.Content = errorMessage;
            tip.IsOpen = true;
            tip.Visibility = Visibility.Visible;
        }
    }
}
