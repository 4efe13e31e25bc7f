/*
 * Loads the converter list and the per-language behavior definitions from XML, registers them, and
 * runs conversions between script formats. Load reads the list from an explicit file, else the
 * ConverterTable app setting, else an embedded default, and checks it against an embedded schema.
 * For each Converter element it first registers the behaviors of that element's definition file
 * with BehaviorManager. Only if that file passed its schema does it create the converter type by
 * reflection and register it by file extension with ConverterManager. A conversion picks an input
 * converter and an output converter by extension, parses the script into behaviors with the first
 * and renders them with the second.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Configuration;

using GALDALOR.Sesam.Manager.ScriptConverter.Utility;

namespace GALDALOR.Sesam.Manager.ScriptConverter.Core
{
    public class ConvertRunner
    {
        /// <summary>
        /// With neither argument, this assembly is used, so the default list name resolves to its
        /// embedded resource. A file name given without an assembly is read from disk.
        /// </summary>
        public static void Load(Assembly assembly = null, string fileName = null)
        {
            if (assembly == null && fileName == null)
            {
                assembly = typeof(ConvertRunner).Assembly;
            }

            using (Stream stream = LoadConvertListXml(fileName, assembly))
            {
                XDocument document = XDocument.Load(stream);

                // IsValidXml throws on a schema violation and returns false only on other
                // failures; either way nothing is registered.
                if (!Helper.IsValidXml(document, Const.ConverterListXsdPath))
                {
                    stream.Close();
                    throw new System.Exception(Const.ErrorMessage.InvalidXmlErrorMessage);
                }

                IEnumerable<XElement> elements =
                    document.Descendants(XName.Get(Const.ConverterListField.ConvertNodeName));
                InitializeObject(elements, assembly);
                stream.Close();
            }
        }

        public static void Unload()
        {
            BehaviorManager.Unload();
            ConverterManager.Unload();
        }

        /// <summary>
        /// Both converters are chosen by extension including the dot, e.g. ".txt". Each call
        /// replaces the converter's Settings, using an empty dictionary when none is given.
        /// </summary>
        public static void ConvertFile(string inputFile, string outputFile, 
            IDictionary<string, object> inSettings = null, IDictionary<string, object> outSettings = null)
        {
            string inExtension = Helper.GetExtension(inputFile);

            IConvert inConverter = ConverterManager.FindConversion(inExtension);
            inConverter.Settings = inSettings ?? new Dictionary<string, object>();
            IList<Behavior> behaviors = ConvertToBehavior(inputFile, inConverter);

            string outExtension = Helper.GetExtension(outputFile);

            IConvert outConverter = ConverterManager.FindConversion(outExtension);
            outConverter.Settings = outSettings ?? new Dictionary<string, object>();
            ConvertToScript(behaviors, outConverter, outputFile);
        }

        /// <summary>
        /// Unlike ConvertFile, the output extension is given directly and no file is written. The
        /// output converter gets a null root path.
        /// </summary>
        public static string ConvertToString(string inputFile, string outExtension, 
	        IDictionary<string, object> inSettings = null, IDictionary<string, object> outSettings = null)
        {
            string inExtension = Helper.GetExtension(inputFile);

            IConvert inConverter = ConverterManager.FindConversion(inExtension);
            inConverter.Settings = inSettings ?? new Dictionary<string, object>();
            IList<Behavior> behaviors = ConvertToBehavior(inputFile, inConverter);

            IConvert outConverter = ConverterManager.FindConversion(outExtension);
            outConverter.Settings = outSettings ?? new Dictionary<string, object>();
            string outScript = outConverter.ConvertFromBehaviors(behaviors, null);

            return outScript;
        }

        /// <summary>
        /// Converts script text already in memory; the given rootpath goes unchanged to both
        /// converters.
        /// </summary>
        public static string ConvertToString(string inputScript, string inExtension, string outExtension,
	        IDictionary<string, object> inSettings = null, IDictionary<string, object> outSettings = null, string rootpath = null)
        {
            IConvert inConverter = ConverterManager.FindConversion(inExtension);
            inConverter.Settings = inSettings ?? new Dictionary<string, object>();
            IList<Behavior> behaviors = inConverter.ConvertToBehavior(inputScript, rootpath);

            IConvert outConverter = ConverterManager.FindConversion(outExtension);
            outConverter.Settings = outSettings ?? new Dictionary<string, object>();
            string outScript = outConverter.ConvertFromBehaviors(behaviors, rootpath);

            return outScript;
        }

        /// <summary>
        /// Used only to name the kind of field in error messages.
        /// </summary>
        private enum FieldType
        {
            Attribute, Node
        }

        /// <summary>
        /// The root path is just the drive or share part, e.g. "C:\" for C:\scripts\a.txt, and
        /// empty for a relative path.
        /// </summary>
        private static IList<Behavior> ConvertToBehavior(string inputFile, IConvert converter)
        {
            StreamReader sr = new StreamReader(Helper.ReadFile(inputFile));
            string script = sr.ReadToEnd();
            string rootPath = Path.GetPathRoot(inputFile);
            IList<Behavior> behaviors = converter.ConvertToBehavior(script, rootPath);
            return behaviors;
        }

        private static void ConvertToScript(IList<Behavior> behaviors, IConvert converter, string outFile)
        {
            string outScript = converter.ConvertFromBehaviors(behaviors, null);

            // FileMode.Create creates the file or truncates an existing one.
            using (StreamWriter sw = new StreamWriter(new FileStream(outFile, FileMode.Create, FileAccess.Write, FileShare.Write)))
            {
                sw.Write(outScript);
                sw.Flush();
                sw.Close();
            }
        }

        private static Stream LoadConvertListXml(string fileName, Assembly assembly)
        {
            // Precedence: a non-blank fileName, then a non-blank ConverterTable app setting, then
            // the embedded default list name.
            string xml = !string.IsNullOrWhiteSpace(fileName) ? fileName :
                string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[Const.ConverterTableAppString])
                ? Const.DefaultConverterList : ConfigurationManager.AppSettings[Const.ConverterTableAppString];
            return Helper.ReadFile(xml, assembly, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// Converter elements are handled in document order. A converter is registered only when
        /// its definition produced a Language.
        /// </summary>
        private static void InitializeObject(IEnumerable<XElement> items, Assembly assembly)
        {
            foreach (XElement item in items)
            {
                Language lang = RegisterBehavior(item, assembly);

                if (lang != null)
                {
                    RegisterConverter(item, lang);
                }
            }
        }

        /// <summary>
        /// Returns null without registering anything when the definition fails its schema. A
        /// missing or blank mandatory attribute throws instead.
        /// </summary>
        private static Language RegisterBehavior(XElement item, Assembly assembly)
        {
            string definition = item.Attribute(XName.Get(Const.ConverterListField.DefinitionXml)).Value;

            Language lang = null;
            using (Stream ts = Helper.ReadFile(definition, assembly, FileMode.Open, FileAccess.Read))
            {
                XDocument defDoc = XDocument.Load(ts);

                if (!Helper.IsValidXml(defDoc, Const.BehaviorXsdPath))
                    return lang;

                // The full path is used only in error messages.
                string defFilePath = (new FileInfo(definition)).FullName;

                XElement root = defDoc.Root;

                string langName = GetMandatoryField(root, Const.BehaviorsFields.LanguageName, defFilePath, FieldType.Attribute);
                string comDelim = GetMandatoryField(root, Const.BehaviorsFields.CommandDelimiterAttribute, defFilePath, FieldType.Attribute);
                string multiline = GetMandatoryField(root, Const.BehaviorsFields.AllowMultilineAttribute, defFilePath, FieldType.Attribute);
                string caseSensitive = GetMandatoryField(root, Const.BehaviorsFields.CaseSensitiveAttribute, defFilePath, FieldType.Attribute);
                string allowAbbr = GetMandatoryField(root, Const.BehaviorsFields.AllowAbbreviation, defFilePath, FieldType.Attribute);

                // The attribute stores line breaks as escaped text. Both the escaped \r\n and \n\r
                // spellings become a real carriage return followed by a line feed.
                comDelim = comDelim.Replace("\\r\\n", "\r\n").Replace("\\n\\r", "\r\n");

                // Convert.ToBoolean accepts "true" or "false" in any case and throws
                // FormatException for other text.
                lang = new Language
                {
                    AllowAbbr = Convert.ToBoolean(allowAbbr),
                    AllowMultiline = Convert.ToBoolean(multiline),
                    CaseSensitive = Convert.ToBoolean(caseSensitive),
                    LanguageName = langName,
                    CommandDelimiter = comDelim,
                };

                IDictionary<string, ParameterCollection> extraParams = new Dictionary<string, ParameterCollection>();
                IDictionary<string, string> behaviors = ParseBehavior(defDoc, defFilePath, ref extraParams);

                // Behaviors are registered before the converter is created, so they stay
                // registered even if creating the converter later fails.
                BehaviorManager.Register(lang, behaviors, extraParams);
            }

            return lang;
        }

        /// <summary>
        /// Verbs must be unique within one file; a repeated verb makes Add throw ArgumentException.
        /// </summary>
        private static IDictionary<string, string> ParseBehavior(XDocument document, string fileName, ref IDictionary<string, ParameterCollection> extraParams)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            foreach (XElement itemBehavior in document.Descendants(XName.Get(Const.BehaviorsFields.BehaviorNode)))
            {
                string verbName = GetMandatoryField(itemBehavior, Const.BehaviorsFields.BehaviorVerb, fileName, FieldType.Node);
                string verbOutput = GetMandatoryField(itemBehavior, Const.BehaviorsFields.OutputNode, fileName, FieldType.Node);
                // The Parameters element is optional; ParseParameters returns null when it is
                // absent.
                XElement param = itemBehavior.Element(XName.Get(Const.BehaviorsFields.Parameters));

                ParameterCollection collection = ParseParameters(param);
                extraParams.Add(verbName, collection);

                dict.Add(verbName, verbOutput);
            }

            return dict;
        }

        /// <summary>
        /// Each Parameter needs a non-blank Name attribute. A missing Value attribute gives an
        /// empty string, which a later non-blank value can overwrite in AddParameters.
        /// </summary>
        private static ParameterCollection ParseParameters(XElement element)
        {
            if (element != null)
            {
                ParameterCollection collection = new ParameterCollection();

                foreach (XElement itemParameter in element.Descendants(XName.Get(Const.BehaviorsFields.Parameter)))
                {
                    // No file name is passed, so an error message for this field shows a blank
                    // file.
                    string name = GetMandatoryField(itemParameter, Const.BehaviorsFields.ParameterName, string.Empty,
                        FieldType.Attribute);
                    XAttribute vAttribute = itemParameter.Attribute(XName.Get(Const.BehaviorsFields.ParameterValue));

                    string val = vAttribute != null ? vAttribute.Value : string.Empty;

                    collection.Add(new Parameter()
                    {
                        Name = name,
                        Value = val,
                    });
                }

                return collection;
            }

            return null;
        }

        private static void RegisterConverter(XElement item, Language lang)
        {
            string cname = item.Attribute(XName.Get(Const.ConverterListField.ConvertName)).Value;
            string fileExt = item.Attribute(XName.Get(Const.ConverterListField.ConvertFileExtension)).Value;
            // For "*.abc|*.def" this yields ".abc" and ".def".
            IEnumerable<string> fileExtArray = Helper.GetFileExtensionName(fileExt);
            string assembly = item.Attribute(XName.Get(Const.ConverterListField.ConvertAssembly)).Value;
            string type = item.Attribute(XName.Get(Const.ConverterListField.ConvertClassType)).Value;

            IConvert converter = InitConverter(assembly, type, lang);
            if (converter != null)
                ConverterManager.Register(cname, fileExtArray, converter);
        }

        /// <summary>
        /// Looks for an already loaded assembly whose full name matches ignoring case before
        /// loading one by name. The type is created through a constructor taking the Language. An
        /// instance that is not an IConvert yields null, which RegisterConverter skips.
        /// </summary>
        private static IConvert InitConverter(string assembly, string type, Language language)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            Assembly which = Array.Find(assemblies, x => x.FullName.Equals(assembly, StringComparison.InvariantCultureIgnoreCase)) ??
                                Assembly.Load(assembly);

            Type t = which.GetType(type);
            IConvert inst = Activator.CreateInstance(t, language) as IConvert;
            return inst;
        }

        /// <summary>
        /// An attribute takes precedence over a child element of the same name. A blank attribute
        /// throws InvalidDataException, while an element's text is returned even when empty, and
        /// neither present throws MissingFieldException. fieldType only labels the message and does
        /// not restrict where the field is looked up.
        /// </summary>
        private static string GetMandatoryField(XElement element, string name, string fileName, FieldType fieldType)
        {
            XAttribute attribute = element.Attribute(XName.Get(name));
            XElement node = element.Element(XName.Get(name));

            if (attribute != null)
            {
                if (string.IsNullOrWhiteSpace(attribute.Value))
                    throw new InvalidDataException(string.Format(Const.ErrorMessage.NoValueInFieldExceptionFormat, name, fileName, fieldType));
                return attribute.Value;
            }

            if (node != null)
            {
                return node.Value;
            }

            throw new MissingFieldException(string.Format(Const.ErrorMessage.MissingFieldExceptionFormat, name, fileName, fieldType));
        }
    }
}
