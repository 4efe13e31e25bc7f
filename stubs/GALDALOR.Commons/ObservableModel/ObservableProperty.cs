// Stands in for the maker's GALDALOR.Commons.ObservableModel.ObservableProperty (dependency-property registry for POCO models).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using GALDALOR.Commons.ObservableModel.UndoRedo;

namespace GALDALOR.Commons.ObservableModel
{
    public class PropertyMetadata
    {
        private readonly ObservableProperty _property;

        internal PropertyMetadata(ObservableProperty property)
        {
            _property = property;
        }

        public object GetDefaultValue(object owner)
        {
            return _property.DefaultValueObject;
        }

        public IEnumerable<Attribute> GetAttributes(Type ownerType)
        {
            var info = ownerType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).FirstOrDefault(p => p.Name == _property.Name);
            return info == null ? Enumerable.Empty<Attribute>() : info.GetCustomAttributes(true).OfType<Attribute>();
        }
    }

    public abstract class ObservableProperty
    {
        private static readonly Dictionary<Type, List<ObservableProperty>> Registry = new Dictionary<Type, List<ObservableProperty>>();

        protected ObservableProperty(Type ownerType, string name, Type propertyType, PropertyMetadataOptions options)
        {
            OwnerType = ownerType;
            Name = name;
            PropertyType = propertyType;
            Options = options;
            DefaultMetadata = new PropertyMetadata(this);
            lock (Registry)
            {
                List<ObservableProperty> list;
                if (!Registry.TryGetValue(ownerType, out list))
                {
                    Registry[ownerType] = list = new List<ObservableProperty>();
                }
                list.Add(this);
            }
        }

        public string Name { get; private set; }
        public PropertyMetadata DefaultMetadata { get; private set; }
        internal Type OwnerType { get; private set; }
        internal Type PropertyType { get; private set; }
        internal PropertyMetadataOptions Options { get; private set; }
        internal abstract object DefaultValueObject { get; }

        internal bool HasOption(PropertyMetadataOptions option)
        {
            return (Options & option) != 0;
        }

        /// <summary>Every property registered for the type and its bases, base properties first.</summary>
        internal static IList<ObservableProperty> GetProperties(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            var result = new List<ObservableProperty>();
            foreach (var t in chain)
            {
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (Registry)
                {
                    List<ObservableProperty> list;
                    if (Registry.TryGetValue(t, out list))
                    {
                        result.AddRange(list.Where(p => result.All(r => r.Name != p.Name)));
                    }
                }
            }
            return result;
        }

        internal abstract object Coerce(ObservableObject owner, object value);
        internal abstract void RunValidation(ObservableObject owner, object value, ValidationArgs args);
        internal abstract void RunChanged(ObservableObject owner, ObservablePropertyChangedEventArgs e);
        internal abstract UndoDescription CoerceUndo(ObservableObject owner, object oldValue, object newValue);

        internal static string GetName(LambdaExpression expression)
        {
            var body = expression.Body;
            if (body is UnaryExpression)
            {
                body = ((UnaryExpression)body).Operand;
            }
            var member = body as MemberExpression;
            if (member == null)
            {
                throw new ArgumentException("The expression must name a property: " + expression);
            }
            return member.Member.Name;
        }

        internal static ObservableProperty<TValue> Create<TOwner, TValue>(Expression<Func<TOwner, TValue>> property, TValue defaultValue, PropertyMetadataOptions options,
            ValidateValueCallback<TOwner, TValue> validate, PropertyChangedCallback<TOwner> changed, CoerceUndoCallback<TOwner, TValue> coerceUndo, CoerceValueCallback<TOwner, TValue> coerce)
            where TOwner : ObservableObject
        {
            return new ObservableProperty<TValue>(typeof(TOwner), GetName(property), defaultValue, options,
                coerce == null ? null : new Func<ObservableObject, TValue, TValue>((o, v) => coerce((TOwner)o, v)),
                validate == null ? null : new Action<ObservableObject, TValue, ValidationArgs>((o, v, a) => validate((TOwner)o, v, a)),
                changed == null ? null : new Action<ObservableObject, ObservablePropertyChangedEventArgs>((o, e) => changed((TOwner)o, e)),
                coerceUndo == null ? null : new Func<ObservableObject, TValue, TValue, UndoDescription>((o, a, b) => coerceUndo((TOwner)o, a, b)));
        }

        public static ObservableProperty<TValue> Register<TOwner, TValue>(Expression<Func<TOwner, TValue>> property) where TOwner : ObservableObject
        {
            return Create(property, default(TValue), PropertyMetadataOptions.None, null, null, null, null);
        }

        public static ObservableProperty<TValue> Register<TOwner, TValue>(Expression<Func<TOwner, TValue>> property, PropertyMetadataOptions options) where TOwner : ObservableObject
        {
            return Create(property, default(TValue), options, null, null, null, null);
        }

        public static ObservableProperty<TValue> Register<TOwner, TValue>(Expression<Func<TOwner, TValue>> property, PropertyChangedCallback<TOwner> propertyChangedCallback) where TOwner : ObservableObject
        {
            return Create(property, default(TValue), PropertyMetadataOptions.None, null, propertyChangedCallback, null, null);
        }

        public static ObservableProperty<TValue> Register<TOwner, TValue>(Expression<Func<TOwner, TValue>> property, PropertyMetadataOptions options, PropertyChangedCallback<TOwner> propertyChangedCallback) where TOwner : ObservableObject
        {
            return Create(property, default(TValue), options, null, propertyChangedCallback, null, null);
        }

        public static ObservableProperty<TValue> Register<TOwner, TValue>(Expression<Func<TOwner, TValue>> property, PropertyMetadataOptions options, ValidateValueCallback<TOwner, TValue> validateValueCallback, PropertyChangedCallback<TOwner> propertyChangedCallback = null) where TOwner : ObservableObject
        {
            return Create(property, default(TValue), options, validateValueCallback, propertyChangedCallback, null, null);
        }

        public static ObservableProperty<TValue> Register<TOwner, TValue>(Expression<Func<TOwner, TValue>> property, TValue defaultValue) where TOwner : ObservableObject
        {
            return Create(property, defaultValue, PropertyMetadataOptions.None, null, null, null, null);
        }

        public static ObservableProperty<TValue> Register<TOwner, TValue>(Expression<Func<TOwner, TValue>> property, TValue defaultValue, PropertyChangedCallback<TOwner> propertyChangedCallback) where TOwner : ObservableObject
        {
            return Create(property, defaultValue, PropertyMetadataOptions.None, null, propertyChangedCallback, null, null);
        }

        public static ObservableProperty<TValue> Register<TOwner, TValue>(Expression<Func<TOwner, TValue>> property, TValue defaultValue, PropertyMetadataOptions options) where TOwner : ObservableObject
        {
            return Create(property, defaultValue, options, null, null, null, null);
        }

        public static ObservableProperty<TValue> Register<TOwner, TValue>(Expression<Func<TOwner, TValue>> property, TValue defaultValue, PropertyMetadataOptions options, PropertyChangedCallback<TOwner> propertyChangedCallback) where TOwner : ObservableObject
        {
            return Create(property, defaultValue, options, null, propertyChangedCallback, null, null);
        }

        public static ObservableProperty<TValue> Register<TOwner, TValue>(Expression<Func<TOwner, TValue>> property, TValue defaultValue, PropertyMetadataOptions options,
            ValidateValueCallback<TOwner, TValue> validateValueCallback = null, PropertyChangedCallback<TOwner> propertyChangedCallback = null,
            CoerceUndoCallback<TOwner, TValue> coerceUndoCallback = null, CoerceValueCallback<TOwner, TValue> coerceValueCallback = null) where TOwner : ObservableObject
        {
            return Create(property, defaultValue, options, validateValueCallback, propertyChangedCallback, coerceUndoCallback, coerceValueCallback);
        }

        public static ObservableProperty<TValue> Register<TOwner, TValue>(Expression<Func<TOwner, TValue>> property, TValue defaultValue, PropertyMetadataOptions options,
            ValidateValueCallback<TOwner, TValue> validate, PropertyChangedCallback<TOwner> changed, CoerceValueCallback<TOwner, TValue> coerce) where TOwner : ObservableObject
        {
            return Create(property, defaultValue, options, validate, changed, null, coerce);
        }

        public override string ToString()
        {
            return OwnerType.Name + "." + Name;
        }
    }

    public class ObservableProperty<T> : ObservableProperty
    {
        private readonly T _defaultValue;
        private readonly Func<ObservableObject, T, T> _coerce;
        private readonly Action<ObservableObject, T, ValidationArgs> _validate;
        private readonly Action<ObservableObject, ObservablePropertyChangedEventArgs> _changed;
        private readonly Func<ObservableObject, T, T, UndoDescription> _coerceUndo;

        internal ObservableProperty(Type ownerType, string name, T defaultValue, PropertyMetadataOptions options, Func<ObservableObject, T, T> coerce,
            Action<ObservableObject, T, ValidationArgs> validate, Action<ObservableObject, ObservablePropertyChangedEventArgs> changed, Func<ObservableObject, T, T, UndoDescription> coerceUndo)
            : base(ownerType, name, typeof(T), options)
        {
            _defaultValue = defaultValue;
            _coerce = coerce;
            _validate = validate;
            _changed = changed;
            _coerceUndo = coerceUndo;
        }

        internal override object DefaultValueObject
        {
            get { return _defaultValue; }
        }

        /// <summary>Attributes are read from the owner's runtime type, so a derived class needs nothing more.</summary>
        public void OverrideMetadata<TOwner>()
        {
        }

        internal override object Coerce(ObservableObject owner, object value)
        {
            return _coerce == null ? value : _coerce(owner, (T)value);
        }

        internal override void RunValidation(ObservableObject owner, object value, ValidationArgs args)
        {
            if (_validate != null)
            {
                _validate(owner, (T)value, args);
            }
        }

        internal override void RunChanged(ObservableObject owner, ObservablePropertyChangedEventArgs e)
        {
            if (_changed != null)
            {
                _changed(owner, e);
            }
        }

        internal override UndoDescription CoerceUndo(ObservableObject owner, object oldValue, object newValue)
        {
            return _coerceUndo == null ? null : _coerceUndo(owner, (T)oldValue, (T)newValue);
        }
    }
}
