/*
 * Holds the namespace manager used while loading. The parameterless constructor leaves it null, so
 * it must be set before load code selects prefixed nodes, such as Blob's al:B query.
 */
using System.Xml;

namespace Allegro.TaskExecution
{
    public class XmlPersistenceContext : IXmlPersistenceContext
    {
        #region Construction/Destruction
        public XmlPersistenceContext()
        {
            NamespaceManager = null;
        }

        public XmlPersistenceContext(XmlNamespaceManager nsMgr)
        {
            NamespaceManager = nsMgr;
        }
        #endregion Construction/Destruction

        public XmlNamespaceManager NamespaceManager { get; set; }
    }
}
