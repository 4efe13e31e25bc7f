using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Allegro.TaskExecution
{
    /// <summary>
    /// An identified item that saves itself as an element named by its type, in the "clr-namespace:" of its type.
    /// </summary>
    public abstract class PersistentItem : IIdentity, IXmlPersist, IXmlSerializable
    {
        /// <summary>
        /// Every new instance gets a fresh Oid. Loading replaces it only when the stored oid is
        /// non-empty, so an item read without one keeps its new value.
        /// </summary>
        private Guid _oid = Guid.NewGuid();

        [XmlIgnore]
        public Guid Oid
        {
            get { return _oid; }
        }

        public string Name { get; set; }

        protected string XmlNamespace
        {
            get { return Constants.XmlNamespace; }
        }

        #region IXmlPersist
        public void Save(XmlWriter writer, IXmlPersistenceContext persistenceContext)
        {
            // The element is named after the runtime type and placed in "clr-namespace:" plus that
            // type's CLR namespace, so each subclass writes under its own name.
            writer.WriteStartElement(GetType().Name, "clr-namespace:" + GetType().Namespace);
            // Attributes go before content because XmlWriter rejects attributes once child content
            // has started.
            SaveAttributes(writer, persistenceContext);
            SaveContent(writer, persistenceContext);
            writer.WriteEndElement();
        }

        public void Load(XPathNavigator navigator, IXmlPersistenceContext persistenceContext)
        {
            LoadAttributes(navigator, persistenceContext);
            LoadContent(navigator, persistenceContext);
        }

        protected virtual void SaveAttributes(XmlWriter writer, IXmlPersistenceContext persistenceContext)
        {
            writer.WriteAttributeString("oid", _oid.ToString());
            // A null Name writes no attribute. LoadAttributes leaves Name unchanged when the
            // attribute is missing or empty, so null and "" are not told apart after a round trip.
            if (Name != null)
            {
                writer.WriteAttributeString("name", Name);
            }
        }

        protected virtual void LoadAttributes(XPathNavigator itemNode, IXmlPersistenceContext persistenceContext)
        {
            string oid = itemNode.GetAttribute("oid", "");
            if (oid.Length > 0)
            {
                // A non-empty value that is not a GUID throws FormatException here.
                _oid = new Guid(oid);
            }
            string name = itemNode.GetAttribute("name", "");
            if (name.Length > 0)
            {
                Name = name;
            }
        }

        protected virtual void SaveContent(XmlWriter writer, IXmlPersistenceContext persistenceContext)
        {
        }

        protected virtual void LoadContent(XPathNavigator itemNode, IXmlPersistenceContext persistenceContext)
        {
        }
        #endregion

        #region IXmlSerializable (legacy serializer)
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // This records the depth of the item's own element, so afterwards only this element is
            // closed or skipped, never an outer one.
            int depth = reader.Depth;
            string oid = reader.GetAttribute("oid");
            if (!string.IsNullOrEmpty(oid))
            {
                _oid = new Guid(oid);
            }
            // Unlike LoadAttributes, this sets Name to null when the attribute is absent.
            Name = reader.GetAttribute("name");
            ReadXmlContent(reader);
            // If ReadXmlContent consumed nothing, Skip passes the whole element. If it stopped on
            // the closing tag, ReadEndElement consumes that. Otherwise the reader stays where
            // ReadXmlContent left it.
            if (reader.NodeType == XmlNodeType.Element && reader.Depth == depth)
            {
                reader.Skip();
            }
            else if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth)
            {
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // The serializer writes the surrounding element, so only attributes and content are
            // written here.
            writer.WriteAttributeString("oid", _oid.ToString());
            if (Name != null)
            {
                writer.WriteAttributeString("name", Name);
            }
            WriteXmlContent(writer);
        }

        protected virtual void ReadXmlContent(XmlReader reader)
        {
        }

        protected virtual void WriteXmlContent(XmlWriter writer)
        {
        }
        #endregion
    }
}
