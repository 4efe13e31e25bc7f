/*
 * Carries the namespace manager that load code uses to resolve XPath prefixes.
 */
using System.Xml;

namespace Allegro.TaskExecution
{
    public interface IXmlPersistenceContext
    {
        XmlNamespaceManager NamespaceManager { get; set; }
    }
}
