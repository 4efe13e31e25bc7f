using System.ComponentModel;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// Adds the old value, the new value and the flags to the standard change notification. All
    /// three are fixed at construction, since their setters are private.
    /// </summary>
    public class PropertyChangedEventArgsEx : PropertyChangedEventArgs
    {
        public PropertyChangedEventArgsEx(string propertyName, object oldValue, object newValue, PropertyChangedFlags flags)
            : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
            Flags = flags;
        }

        /// <summary>
        /// The previous value of the property.
        /// 
        /// WARNING: This is only applicable in certain contexts.  
        /// For example it is not applicable in Silverlight bindings.
        /// </summary>
        public object OldValue
        {
            get;
            private set;
        }

        /// <summary>
        /// The new value of the property.
        /// 
        /// WARNING: This is only applicable in certain contexts.  
        /// For example it is not applicable in Silverlight bindings.
        /// </summary>
        public object NewValue
        {
            get;
            private set;
        }

        public PropertyChangedFlags Flags
        {
            get;
            private set;
        }
    }
}
