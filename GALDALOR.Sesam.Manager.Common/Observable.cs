using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace GALDALOR.Sesam.Manager.Common
{
    public abstract class Observable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnDeserialized()
        {
        }

        protected virtual void OnSerializing()
        {
        }

        /// <summary>
        /// Every SetValue change passes through here with its old and new values. An override that
        /// does not call base suppresses the event.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgsEx e)
        {
            RaisePropertyChanged(e);
        }

        protected void RaisePropertyChanged(PropertyChangedEventArgs e)
        {
            // The local copy keeps a handler removed between the null check and the call from
            // causing a null dereference.
            var propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, e);
            }
        }

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        /// <param name="propertyName">Name of the property used to notify listeners.</param>
        protected void RaisePropertyChanged(string propertyName)
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Notifies listeners that a property value has changed.
        /// </summary>
        /// <typeparam name="TProperty">
        /// The type of the property that has a new value.
        /// </typeparam>
        /// <param name="propertyExpression">
        /// A Lambda expression representing the property that has a new value.
        /// </param>
        protected void RaisePropertyChanged<TProperty>(Expression<System.Func<TProperty>> propertyExpression)
        {
            RaisePropertyChanged(new PropertyChangedEventArgs(ExpressionUtilities.GetName(propertyExpression)));
        }

        /// <summary>
        /// Notify listeners of the property change.
        /// </summary>
        /// <typeparam name="TProperty">
        /// The type of the property that has a new value.
        /// </typeparam>
        protected void RaisePropertyChanged<TProperty>(Expression<System.Func<TProperty>> propertyExpression, PropertyChangedFlags flags)
        {
            // Compiles and runs the expression to read the current value, and reports
            // default(TProperty) as the old value. This goes straight to RaisePropertyChanged, so
            // OnPropertyChanged overrides are not called.
            RaisePropertyChanged(new PropertyChangedEventArgsEx(
                ExpressionUtilities.GetName(propertyExpression),
                default(TProperty), 
                propertyExpression.Compile().Invoke(), 
                flags));
        }

        /// <summary>
        /// Assigns a value to the backing field referenced by the given expression whilst
        /// ensuring that any listeners are notified of the change.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the property that has a new value.
        /// </typeparam>
        /// <param name="field">A field referenced by reference.</param>
        /// <param name="value">The new value of the field.</param>
        /// <param name="propertyName">
        /// The name of the property which is populated automatically by compilers that support 
        /// <see cref="CallerMemberNameAttribute"/>; otherwise, a value should always be supplied.
        /// </param>
        /// <returns>
        /// True if the value of the field has changed; otherwise, False if the previous and
        /// current value are equal.
        /// </returns>
        protected bool SetValue<T>(ref T field, T value, [CallerMemberName]string propertyName = null, PropertyChangedFlags flags = PropertyChangedFlags.None)
        {
            // object.Equals handles null on either side and uses the type's Equals override. An
            // equal value raises no event and returns false.
            if (object.Equals(field, value))
            {
                return false;
            }

            T oldValue = field;
            // The field is assigned before the event so that handlers reading the property already
            // see the new value.
            field = value;

            var e = new PropertyChangedEventArgsEx(propertyName, oldValue, value, flags);
            OnPropertyChanged(e);
            return true;
        }

        protected bool SetValue<T>(ref T field, T value, Expression<System.Func<T>> propertyExpression, PropertyChangedFlags flags = PropertyChangedFlags.None)
        {
            return SetValue(ref field, value, ExpressionUtilities.GetName(propertyExpression), flags);
        }

        [Conditional("DEBUG")]
        void VerifyProperty(string propertyName)
        {
            var type = GetType();
            var propertyInfo = type.GetProperty(propertyName);
            if (propertyInfo == null)
            {
            }
        }
    }
}
