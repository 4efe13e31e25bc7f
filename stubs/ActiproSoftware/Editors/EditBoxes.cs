// Stand-in for Actipro's numeric editors (ActiproSoftware.Windows.Controls.Editors: DoubleEditBox, Int32EditBox) and
// ActiproSoftware.Windows.PropertyChangedRoutedEventArgs<T>: a TextBox that edits a nullable number.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Editors.Primitives;

namespace ActiproSoftware.Windows
{
    public class PropertyChangedRoutedEventArgs<T> : RoutedEventArgs
    {
        public PropertyChangedRoutedEventArgs(RoutedEvent routedEvent, T oldValue, T newValue)
            : base(routedEvent)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }

        public T NewValue { get; private set; }
    }
}

namespace ActiproSoftware.Windows.Controls.Editors.Primitives
{
    /// <summary>Edits a nullable number as text: the text is parsed on Enter or when focus leaves; bad text reverts.</summary>
    public abstract class NumericEditBoxBase<T> : TextBox where T : struct, IFormattable
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(T?), typeof(NumericEditBoxBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((NumericEditBoxBase<T>)d).ValuePropertyChanged((T?)e.OldValue, (T?)e.NewValue)));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(EventHandler<PropertyChangedRoutedEventArgs<T?>>), typeof(NumericEditBoxBase<T>));

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event EventHandler<PropertyChangedRoutedEventArgs<T?>> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        protected virtual void OnValueChanged(PropertyChangedRoutedEventArgs<T?> e)
        {
            RaiseEvent(e);
        }

        protected abstract bool TryParse(string text, out T value);

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Commit();
            }

            base.OnKeyDown(e);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            Commit();
            base.OnLostKeyboardFocus(e);
        }

        private void Commit()
        {
            T parsed;
            if (string.IsNullOrWhiteSpace(Text))
            {
                Value = null;
            }
            else if (TryParse(Text.Trim(), out parsed))
            {
                Value = parsed;
            }

            Text = Format(Value);
        }

        private void ValuePropertyChanged(T? oldValue, T? newValue)
        {
            Text = Format(newValue);
            OnValueChanged(new PropertyChangedRoutedEventArgs<T?>(ValueChangedEvent, oldValue, newValue));
        }

        private static string Format(T? value)
        {
            return value.HasValue ? value.Value.ToString(null, CultureInfo.CurrentCulture) : string.Empty;
        }
    }
}

namespace ActiproSoftware.Windows.Controls.Editors
{
    /// <summary>
    /// Unlike Actipro's edit boxes, this stub has no Minimum or Maximum, so any number that
    /// TryParse accepts becomes Value unchanged.
    /// </summary>
    public class DoubleEditBox : NumericEditBoxBase<double>
    {
        protected override bool TryParse(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value);
        }
    }

    public class Int32EditBox : NumericEditBoxBase<int>
    {
        protected override bool TryParse(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out value);
        }
    }
}
