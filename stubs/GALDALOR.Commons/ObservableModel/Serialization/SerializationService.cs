// Stands in for the maker's GALDALOR.Commons.ObservableModel.Serialization service (job as XML file or as JavaScript).
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace GALDALOR.Commons.ObservableModel.Serialization
{
    public enum SerializationFormat
    {
        Xml,
        Script
    }

    public interface ISerializationService
    {
        void Serialize(object graph, Stream stream, SerializationFormat format);
        object Deserialize(Stream stream, SerializationFormat format);
    }

    /// <summary>Lets an object adjust (or drop, with "") the setter statement written for one of its properties, and order them.</summary>
    public interface ICustomScriptSerialize
    {
        string CustomPropertySetterScript(ObservableProperty observableProperty, string script);
        System.Collections.Generic.IComparer<ObservableProperty> GetPropertyComparer();
    }

    public class SerializationService : ISerializationService
    {
        public void Serialize(object graph, Stream stream, SerializationFormat format)
        {
            if (format == SerializationFormat.Xml)
            {
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, CloseOutput = false }))
                {
                    new XmlObjectSerializer(null).Serialize(graph, writer);
                }
                return;
            }
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, true))
            {
                new ScriptObjectSerializer(graph as ObservableObject).Write(writer);
            }
        }

        public object Deserialize(Stream stream, SerializationFormat format)
        {
            if (format != SerializationFormat.Xml)
            {
                throw new NotSupportedException("Scripts are read by running them through the scripting service.");
            }
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { CloseInput = false }))
            {
                return new XmlObjectSerializer(null).Deserialize(reader);
            }
        }
    }
}
