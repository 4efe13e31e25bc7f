// Stands in for the maker's GALDALOR.Commons.ObservableModel.Serialization.XmlObjectSerializer (the job file format).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace GALDALOR.Commons.ObservableModel.Serialization
{
    /// <summary>
    /// One element per object, named after its type, in the ObservableModel namespace; inside it UniqueID and one element per
    /// serialized property; collections hold their items as elements (model objects by type name, strings as &lt;string&gt;).
    /// </summary>
    public class XmlObjectSerializer
    {
        private static readonly XNamespace Namespace = "http://www.galdalor.com/2010/ObservableModel";
        private const PropertyMetadataOptions Excluded = PropertyMetadataOptions.NotSerializable | PropertyMetadataOptions.IgnoreSerialization |
                                                         PropertyMetadataOptions.Transient | PropertyMetadataOptions.NotPersistentData | PropertyMetadataOptions.IsViewModel;

        private bool _raw;
        private ObservableObject _loadingRoot;

        public XmlObjectSerializer(object settings)
        {
        }

        public void Serialize(object graph, XmlWriter writer)
        {
            new XDocument(WriteObject(graph)).Save(writer);
        }

        /// <summary>
        /// Reads a graph: each object is created, linked to its parent list, then given its values through SetValue (in the
        /// order of its ICustomScriptSerialize comparer, if any) while it initializes (coercion and change callbacks run,
        /// validation and undo do not); OnDeserialized follows for all.
        /// </summary>
        public object Deserialize(XmlReader reader)
        {
            return Read(XDocument.Load(reader).Root, false);
        }

        /// <summary>A deep copy that keeps the UniqueIDs and stores the values as they are (no callbacks).</summary>
        internal static object CloneObject(ObservableObject source)
        {
            var serializer = new XmlObjectSerializer(null);
            return serializer.Read(serializer.WriteObject(source), true);
        }

        private object Read(XElement root, bool raw)
        {
            _raw = raw;
            _loadingRoot = null;
            var created = new List<ObservableObject>();
            var result = ReadObject(root, typeof(object), created, null);
            foreach (var item in created)
            {
                item.LoadingRoot = null;
            }
            if (!raw)
            {
                foreach (var item in created.OfType<ISupportsCustomDeserialization>())
                {
                    item.OnDeserialized();
                }
                var observable = result as ObservableObject;
                if (observable != null)
                {
                    observable.DeferInit();
                }
            }
            return result;
        }

        /// <summary>The properties of an object that are written: registered, backed by a writable CLR property, not excluded by options.</summary>
        internal static IEnumerable<ObservableProperty> GetSerializableProperties(Type type)
        {
            var clrProperties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            return ObservableProperty.GetProperties(type).Where(p => (p.Options & Excluded) == 0 && !IsStateFlag(p) &&
                clrProperties.Any(c => c.Name == p.Name && c.CanWrite && c.GetSetMethod() != null) && IsSerializableType(p.PropertyType));
        }

        /// <summary>IsNotUndoable without LinkToDirtyFlag marks the object's state (the job's IsDirty), not its data.</summary>
        private static bool IsStateFlag(ObservableProperty property)
        {
            return property.HasOption(PropertyMetadataOptions.IsNotUndoable) && !property.HasOption(PropertyMetadataOptions.LinkToDirtyFlag);
        }

        private static bool IsSerializableType(Type type)
        {
            if (!typeof(IEnumerable).IsAssignableFrom(type) || type == typeof(string))
            {
                return true;
            }
            return type.IsArray || typeof(StringCollection).IsAssignableFrom(type) || IsRelationalList(type);
        }

        private static bool IsRelationalList(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(RelationalList<>))
                {
                    return true;
                }
            }
            return false;
        }

        private XElement WriteObject(object value)
        {
            var element = new XElement(Namespace + value.GetType().Name);
            var observable = value as ObservableObject;
            if (observable != null)
            {
                element.Add(new XElement(Namespace + "UniqueID", observable.UniqueID));
                foreach (var property in GetSerializableProperties(value.GetType()))
                {
                    var propertyValue = observable.GetValue(property);
                    if (propertyValue != null)
                    {
                        element.Add(WriteValue(new XElement(Namespace + property.Name), propertyValue));
                    }
                }
                return element;
            }
            var template = Scripting.JavaScriptBuilder.GetTemplate(value.GetType());
            var members = template != null
                ? ((NewExpression)template.Body).Arguments.OfType<MemberExpression>().Select(m => m.Member).OfType<PropertyInfo>()
                : value.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0);
            foreach (var member in members)
            {
                var memberValue = member.GetValue(value, null);
                if (memberValue != null)
                {
                    element.Add(WriteValue(new XElement(Namespace + member.Name), memberValue));
                }
            }
            return element;
        }

        private XElement WriteValue(XElement element, object value)
        {
            if (value is bool)
            {
                element.Value = XmlConvert.ToString((bool)value);
            }
            else if (value is string || value is Enum || value is Guid || value.GetType().IsPrimitive || value is decimal)
            {
                element.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            else if (value is DateTime)
            {
                element.Value = XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
            }
            else if (value is IEnumerable)
            {
                foreach (var item in (IEnumerable)value)
                {
                    element.Add(item == null ? new XElement(Namespace + "null") : item is string ? new XElement(Namespace + "string", item) : WriteObject(item));
                }
            }
            else
            {
                element.Add(WriteObject(value));
            }
            return element;
        }

        private object ReadObject(XElement element, Type expectedType, List<ObservableObject> created, Action<object> attach)
        {
            var type = ObjectFactory.FindType(element.Name.LocalName, expectedType);
            if (type == null)
            {
                throw new InvalidOperationException("Unknown type in the job file: " + element.Name.LocalName);
            }
            if (!typeof(ObservableObject).IsAssignableFrom(type))
            {
                return ReadPlainObject(element, type, created);
            }
            var target = (ObservableObject)Activator.CreateInstance(type);
            var custom = target as ISupportsCustomDeserialization;
            var uid = element.Element(Namespace + "UniqueID");
            if (uid != null)
            {
                target.UniqueID = XmlConvert.ToGuid(uid.Value);
            }
            target.LoadingRoot = _loadingRoot = _loadingRoot ?? target;
            if (attach != null)
            {
                attach(target);
            }
            if (custom != null && !_raw)
            {
                custom.OnDeserializing();
            }
            target.BeginInit();
            var properties = ObservableProperty.GetProperties(type);
            var values = element.Elements().Select(e => new { Element = e, Property = properties.FirstOrDefault(p => p.Name == e.Name.LocalName) })
                .Where(v => v.Property != null);
            var order = target as ICustomScriptSerialize;
            if (order != null)
            {
                // the object's own order of setting its properties, as its script sets them (e.g. an analysis type before its input file)
                values = values.OrderBy(v => v.Property, order.GetPropertyComparer());
            }
            foreach (var value in values.ToList())
            {
                ReadProperty(target, value.Property, value.Element, created);
            }
            target.EndInit();
            created.Add(target);
            return target;
        }

        private void ReadProperty(ObservableObject target, ObservableProperty property, XElement element, List<ObservableObject> created)
        {
            var type = property.PropertyType;
            if (IsRelationalList(type))
            {
                var list = target.GetValue(property) as IList ?? (IList)Activator.CreateInstance(type);
                target.StoreValue(property, list);
                var itemType = type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>)).Select(i => i.GetGenericArguments()[0]).First();
                foreach (var item in element.Elements())
                {
                    ReadObject(item, itemType, created, ((IRelationalList)list).RestoreItem);
                }
                return;
            }
            var value = ReadValue(element, type, created);
            if (_raw)
            {
                target.StoreValue(property, value);
            }
            else
            {
                target.SetValue(property, value);
            }
        }

        private object ReadValue(XElement element, Type type, List<ObservableObject> created)
        {
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying == typeof(string))
            {
                return element.Value;
            }
            if (underlying.IsEnum)
            {
                return Enum.Parse(underlying, element.Value);
            }
            if (underlying == typeof(Guid))
            {
                return Guid.Parse(element.Value);
            }
            if (underlying == typeof(DateTime))
            {
                return DateTime.Parse(element.Value, CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
            }
            if (underlying == typeof(bool))
            {
                return XmlConvert.ToBoolean(element.Value.ToLowerInvariant());
            }
            if (underlying.IsPrimitive || underlying == typeof(decimal))
            {
                return Convert.ChangeType(element.Value, underlying, CultureInfo.InvariantCulture);
            }
            if (underlying.IsArray)
            {
                var items = element.Elements().Select(e => ReadItem(e, underlying.GetElementType(), created)).ToList();
                var array = Array.CreateInstance(underlying.GetElementType(), items.Count);
                for (var i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }
                return array;
            }
            if (typeof(IList).IsAssignableFrom(underlying))
            {
                var list = (IList)Activator.CreateInstance(underlying);
                var itemType = underlying.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>)).Select(i => i.GetGenericArguments()[0]).FirstOrDefault() ?? typeof(object);
                foreach (var item in element.Elements())
                {
                    list.Add(ReadItem(item, itemType, created));
                }
                return list;
            }
            var inner = element.Elements().FirstOrDefault();
            return inner == null ? null : ReadObject(inner, underlying, created, null);
        }

        private object ReadItem(XElement element, Type itemType, List<ObservableObject> created)
        {
            if (element.Name.LocalName == "null")
            {
                return null;
            }
            return element.Name.LocalName == "string" && itemType == typeof(string) ? element.Value : ReadObject(element, itemType, created, null);
        }

        private object ReadPlainObject(XElement element, Type type, List<ObservableObject> created)
        {
            var template = Scripting.JavaScriptBuilder.GetTemplate(type);
            if (template != null)
            {
                var body = (NewExpression)template.Body;
                var args = body.Arguments.Select(a =>
                {
                    var member = a as MemberExpression;
                    var child = member == null ? null : element.Element(Namespace + member.Member.Name);
                    return child == null ? (a.Type.IsValueType ? Activator.CreateInstance(a.Type) : null) : ReadValue(child, a.Type, created);
                }).ToArray();
                return body.Constructor.Invoke(args);
            }
            var result = Activator.CreateInstance(type);
            foreach (var child in element.Elements())
            {
                var property = type.GetProperty(child.Name.LocalName);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(result, ReadValue(child, property.PropertyType, created), null);
                }
            }
            return result;
        }
    }
}
