using System.Xml;
using System.Xml.XPath;

namespace Allegro.TaskExecution
{
    /// <summary>
    /// Defines a class as being able to save and load itself as a Xml string.
    /// </summary>
    public interface IXmlPersist
    {
        /// <summary>
        /// Save writes to writer; Load reads back from navigator; both receive the persistence
        /// context.
        /// </summary>
        void Save(XmlWriter writer,IXmlPersistenceContext persistenceContext);
        void Load(XPathNavigator navigator, IXmlPersistenceContext persistenceContext);
    }
}
