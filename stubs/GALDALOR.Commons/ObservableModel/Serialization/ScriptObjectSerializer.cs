// Stands in for the maker's script form of the job (SerializationFormat.Script): the JavaScript that recreates it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GALDALOR.Commons.ObservableModel.Scripting;

namespace GALDALOR.Commons.ObservableModel.Serialization
{
    /// <summary>
    /// Writes "this.Prop = value;" for the root, then per child "Name = new Type();", "Parent.List.Add(Name);" and
    /// "Name.Prop = value;" (string collections as "Name.Prop.Add(value);"), one statement per line.
    /// </summary>
    internal class ScriptObjectSerializer
    {
        private readonly ObservableObject _root;
        private readonly JavaScriptBuilder _builder;

        public ScriptObjectSerializer(ObservableObject root)
        {
            _root = root;
            _builder = (root == null ? null : root.GetService<IScriptBuilder>()) as JavaScriptBuilder ?? new JavaScriptBuilder(null) { SuppressEscape = true };
        }

        public void Write(TextWriter writer)
        {
            if (_root != null)
            {
                WriteObject(writer, _root, "this");
            }
        }

        private void WriteObject(TextWriter writer, ObservableObject target, string name)
        {
            var properties = XmlObjectSerializer.GetSerializableProperties(target.GetType()).ToList();
            var custom = target as ICustomScriptSerialize;
            if (custom != null)
            {
                properties.Sort(custom.GetPropertyComparer());
            }
            var children = new List<KeyValuePair<ObservableProperty, IList>>();
            foreach (var property in properties)
            {
                var value = target.GetValue(property);
                if (property.Name == "Name" || (property.Options & PropertyMetadataOptions.AffectsState) != 0 || Equals(value, property.DefaultValueObject))
                {
                    continue;
                }
                if (value is IList && !(value is string[]) && !(value is StringCollection))
                {
                    children.Add(new KeyValuePair<ObservableProperty, IList>(property, (IList)value));
                    continue;
                }
                foreach (var statement in BuildSetters(name, property, value))
                {
                    var script = custom == null ? statement : custom.CustomPropertySetterScript(property, statement);
                    if (!string.IsNullOrEmpty(script))
                    {
                        writer.WriteLine(script);
                    }
                }
            }
            foreach (var child in children)
            {
                foreach (var item in child.Value.OfType<ObservableObject>())
                {
                    var itemName = ((IScriptableObject)item).ScriptableName;
                    writer.WriteLine("{0} = new {1}();", itemName, item.GetType().Name);
                    writer.WriteLine("{0}.{1}.Add({2});", name, child.Key.Name, itemName);
                    WriteObject(writer, item, itemName);
                }
            }
        }

        private IEnumerable<string> BuildSetters(string name, ObservableProperty property, object value)
        {
            var array = value as string[];
            if (array != null)
            {
                return new[] { string.Format("{0}.{1} = [{2}];", name, property.Name, string.Join(", ", array.Select(_builder.BuildLiteral))) };
            }
            var strings = value as IEnumerable<string>;
            if (strings != null && !(value is string))
            {
                return strings.Select(s => string.Format("{0}.{1}.Add({2});", name, property.Name, _builder.BuildLiteral(s)));
            }
            return _builder.CanBuildLiteral(value)
                ? new[] { string.Format("{0}.{1} = {2};", name, property.Name, _builder.BuildLiteral(value)) }
                : new string[0];
        }
    }
}
