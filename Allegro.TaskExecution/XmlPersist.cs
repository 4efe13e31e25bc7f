/*
 * Converts objects to and from XML elements. Saving dispatches on the runtime type: IXmlPersist
 * objects write themselves, int, double and string become elements named after the type, and other
 * enumerables become a Collection element. Loading reverses this by element name. For any other
 * element it builds a CLR type name from the namespace URI and local name and searches the loaded
 * assemblies. It creates the type only if it is a concrete IXmlPersist type with a public
 * parameterless constructor, then lets the object load itself. The single-argument loaders build
 * the namespace context that the two-argument loaders and the objects' own Load code use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;

namespace Allegro.TaskExecution {
    public static class XmlPersist {
        #region LoadObject
        /// <summary>
        /// Copies the prefixes in scope at the navigator and adds al, so item code can select
        /// al-prefixed children whatever prefix the document itself uses.
        /// </summary>
        public static T LoadObject<T>(XPathNavigator navigator) {
            XmlNamespaceManager NSMgr = GetNamespaceManager(navigator);
            NSMgr.AddNamespace(Constants.XmlDefaultNamespacePrefix, Constants.XmlNamespace);

            XmlPersistenceContext persistenceContext = new XmlPersistenceContext(NSMgr);
            return LoadObject<T>(navigator, persistenceContext);
        }
        #region Typed Load
        /// <summary>
        /// Handles Collection and persistable types but not bare int, double or string elements. T
        /// must be assignable from the created object, or the cast throws InvalidCastException.
        /// Returns default(T) when no type is found, the type is not persistable, or it lacks a
        /// public parameterless constructor; only the first two cases are logged.
        /// </summary>
        public static T LoadObject<T>(XPathNavigator navigator, IXmlPersistenceContext persistenceContext) {
            T o = default(T);
            Type t = null;
            string localName = navigator.LocalName;
            if (localName == "Collection") o = (T)LoadCollection(navigator, persistenceContext);
            else {
                string ns = navigator.NamespaceURI;
                string assemblyName = Constants.Namespace;

                // The text after the first colon becomes the type-name prefix:
                // clr-namespace:Allegro.TaskExecution with element Blob gives
                // Allegro.TaskExecution.Blob. Any other or empty URI falls back to
                // Constants.Namespace.
                if (!string.IsNullOrEmpty(ns) && ns.Contains("clr-namespace:")) {
                    int pos = ns.IndexOf(":");
                    assemblyName = ns.Substring(pos + 1);
                }

                string fullname = string.Format("{0}.{1}", assemblyName, localName);

                // Type.GetType with an unqualified name searches only the calling assembly and the
                // core library, so the loaded assemblies are scanned next and the first match
                // wins.
                t = Type.GetType(fullname);
                if (t == null) {
                    AppDomain domain = AppDomain.CurrentDomain;
                    Assembly[] assemblies = domain.GetAssemblies();
                    foreach (Assembly assembly in assemblies) {
                        t = assembly.GetType(fullname);
                        if (t != null) break;
                    }
                }

                // Only concrete IXmlPersist types are instantiated; any other resolved type is
                // treated as not found.
                if (t != null && !IsPersistentType(t)) t = null;

                if (t != null) {
                    ConstructorInfo cInfo = t.GetConstructor(new Type[] { });
                    if (cInfo != null) {
                        o = (T)cInfo.Invoke(new object[] { });
                        if (o != null && o is IXmlPersist) {
                            IXmlPersist writable = o as IXmlPersist;
                            writable.Load(navigator, persistenceContext);
                        }
                    }
                }
                else {
                    string msg = string.Format("XmlPersist.LoadObject: Unable to instantiate type {0}", fullname);
                    Log.Error(msg);
                }
            }

            return o;
        }
        #endregion Typed Load

        #region Object Load
        /// <summary>
        /// Untyped counterpart of the entry point above, with the same namespace setup.
        /// </summary>
        public static object LoadObject(XPathNavigator navigator) {
            XmlNamespaceManager NSMgr = GetNamespaceManager(navigator);
            NSMgr.AddNamespace(Constants.XmlDefaultNamespacePrefix, Constants.XmlNamespace);

            XmlPersistenceContext persistenceContext = new XmlPersistenceContext(NSMgr);
            return LoadObject(navigator, persistenceContext);
        }

        /// <summary>
        /// Unlike the typed overload, this also recognises int, double and string by local name
        /// alone, whatever their namespace, and parses the element text. Doubles use the invariant
        /// culture to match SaveObject. Unresolved types yield null without logging.
        /// </summary>
        public static object LoadObject(XPathNavigator navigator, IXmlPersistenceContext persistenceContext) {
            object o = null;
            string localName = navigator.LocalName;
            string strValue = null;
            switch (localName) {
                case "Collection":
                    o = LoadCollection(navigator, persistenceContext);
                    break;
                case "int":
                    strValue = navigator.Value;
                    o = int.Parse(strValue);
                    break;
                case "double":
                    strValue = navigator.Value;
                    o = double.Parse(strValue, CultureInfo.InvariantCulture);
                    break;
                case "string":
                    o = navigator.Value;
                    break;
                default: {
                        Type t = null;
                        string ns = navigator.NamespaceURI;
                        string assemblyName = Constants.Namespace;

                        if (!string.IsNullOrEmpty(ns)) {
                            localName = navigator.LocalName;
                            if (ns.Contains("clr-namespace:")) {
                                int pos = ns.IndexOf(":");
                                assemblyName = ns.Substring(pos + 1);
                            }
                        }

                        string fullname = string.Format("{0}.{1}", assemblyName, localName);

                        t = Type.GetType(fullname);
                        if (t == null) {
                            AppDomain domain = AppDomain.CurrentDomain;
                            Assembly[] assemblies = domain.GetAssemblies();
                            foreach (Assembly assembly in assemblies) {
                                t = assembly.GetType(fullname);
                                if (t != null) break;
                            }
                        }

                        if (t != null && !IsPersistentType(t)) t = null;

                        if (t != null) {
                            ConstructorInfo cInfo = t.GetConstructor(new Type[] { });
                            if (cInfo != null) {
                                o = cInfo.Invoke(new object[] { });
                                if (o != null && o is IXmlPersist) {
                                    IXmlPersist writable = o as IXmlPersist;
                                    writable.Load(navigator, persistenceContext);
                                }
                            }
                        } break;
                    }
            }

            return o;
        }
        #endregion Object Load

        /// <summary>
        /// Reads each child element as one item, mirroring SaveCollection, and returns an empty
        /// list when there are no children. The passed navigator itself is moved and ends on the
        /// last child.
        /// </summary>
        public static IEnumerable LoadCollection(XPathNavigator navigator, IXmlPersistenceContext persistenceContext) {
            List<object> collection = new List<object>();
            if (navigator.MoveToFirstChild()) {
                do {
                    // This matches on the qualified name, so the primitive cases apply only to
                    // unprefixed children; prefixed ones fall to the default case.
                    string localName = navigator.Name;
                    string strValue = navigator.Value;
                    int intValue;
                    double dblValue;
                    object o;
                    switch (localName) {
                        case "int":
                            intValue = int.Parse(strValue);
                            collection.Add(intValue);
                            break;
                        case "double":
                            dblValue = double.Parse(strValue, CultureInfo.InvariantCulture);
                            collection.Add(dblValue);
                            break;
                        case "string":
                            collection.Add(strValue);
                            break;
                        case "Value":
                            // Cloned so that moving into the Value wrapper leaves the loop's
                            // navigator in place. An empty Value, as written for a null item,
                            // loads as null.
                            XPathNavigator valueNavigator = navigator.Clone();
                            o = valueNavigator.MoveToFirstChild() ? XmlPersist.LoadObject<object>(valueNavigator, persistenceContext) : null;
                            collection.Add(o);
                            break;
                        default:
                            // Any other child is loaded as a typed object, such as a nested
                            // Collection or a persistable type.
                            o = XmlPersist.LoadObject<object>(navigator, persistenceContext);
                            collection.Add(o);
                            break;
                    }
                }
                while (navigator.MoveToNext());
            }
            return collection;
        }

        #region SaveObject
        /// <summary>
        /// Test order matters: IXmlPersist objects save themselves first, and string is checked
        /// before IEnumerable because a string is also enumerable. Values of any other type,
        /// including null, write nothing.
        /// </summary>
        public static void SaveObject(XmlWriter writer, object o, IXmlPersistenceContext persistenceContext) {
            if (o is IXmlPersist) {
                IXmlPersist writable = o as IXmlPersist;
                writable.Save(writer, persistenceContext);
            }
            else if (o is int) {
                int intValue = (int)o;
                writer.WriteElementString("int", Constants.XmlNamespace, intValue.ToString());
            }
            else if (o is double) {
                double dblValue = (double)o;
                writer.WriteElementString("double", Constants.XmlNamespace, dblValue.ToString(CultureInfo.InvariantCulture));
            }
            else if (o is string) {
                string strValue = (string)o;
                writer.WriteElementString("string", Constants.XmlNamespace, strValue);
            }
            else if (o is IEnumerable) {
                SaveCollection(writer, o, persistenceContext);
            }
        }

        /// <summary>
        /// The object o must be enumerable. Int, double and string items become bare typed
        /// elements, and every other item, including null and nested collections, goes in a Value
        /// element holding its SaveObject output. For example, a list of 1, "a" and a nested list
        /// gives int, string and a Value containing another Collection.
        /// </summary>
        public static void SaveCollection(XmlWriter writer, object o, IXmlPersistenceContext persistenceContext) {
            writer.WriteStartElement("Collection", Constants.XmlNamespace);
            IEnumerable items = o as IEnumerable;
            foreach (object item in items) {
                if (item is int) {
                    int intValue = (int)item;
                    writer.WriteElementString("int", Constants.XmlNamespace, intValue.ToString());
                }
                else if (item is double) {
                    double dblValue = (double)item;
                    writer.WriteElementString("double", Constants.XmlNamespace, dblValue.ToString(CultureInfo.InvariantCulture));
                }
                else if (item is string) {
                    string strValue = (string)item;
                    writer.WriteElementString("string", Constants.XmlNamespace, strValue);
                }
                else {
                    writer.WriteStartElement("Value", Constants.XmlNamespace);
                    SaveObject(writer, item, persistenceContext);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }
        #endregion SaveObject

        /// <summary>
        /// Excludes abstract types and interfaces, which cannot be instantiated.
        /// </summary>
        private static bool IsPersistentType(Type t) {
            return typeof(IXmlPersist).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface;
        }

        /// <summary>
        /// Builds a manager over the navigator's name table that holds every prefix in scope at its
        /// current node except xml, so XPath queries can use the document's own prefixes.
        /// </summary>
        public static XmlNamespaceManager GetNamespaceManager(XPathNavigator navigator) {
            var namespaceManager = new XmlNamespaceManager(navigator.NameTable);
            var namespaceScope = navigator.GetNamespacesInScope(XmlNamespaceScope.ExcludeXml);

            foreach (var prefix in namespaceScope.Keys) {
                namespaceManager.AddNamespace(prefix, namespaceScope[prefix]);
            }

            return namespaceManager;
        }
        #endregion LoadObject
    }
}
