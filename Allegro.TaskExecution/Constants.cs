/*
 * Names for XML persistence: the clr-namespace form of the CLR namespace, bound by the loaders to
 * the al prefix.
 */
namespace Allegro.TaskExecution {
    public static class Constants {
        public const string Namespace = "Allegro.TaskExecution";
        public const string XmlNamespace = "clr-namespace:" + Namespace;
        public const string XmlDefaultNamespacePrefix = "al";
    }
}
