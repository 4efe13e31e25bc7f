/*
 * Shared names: embedded resource names for the default converter list and its schemas, the app
 * setting key, placeholder and reference patterns, the XML names read by ConvertRunner, and error
 * message formats.
 */
namespace GALDALOR.Sesam.Manager.ScriptConverter.Utility
{
    public static class Const
    {
        /// <summary>
        /// Read as a manifest resource of the given assembly, because the name has no directory
        /// part.
        /// </summary>
        public const string DefaultConverterList = "GALDALOR.Sesam.Manager.ScriptConverter.Config.ConverterList.xml";

        public const string ConverterListXsdPath = "GALDALOR.Sesam.Manager.ScriptConverter.Config.ConverterList.xsd";

        public const string BehaviorXsdPath = "GALDALOR.Sesam.Manager.ScriptConverter.Config.Behaviors.xsd";

        public const string ConverterTableAppString = "ConverterTable";

        /// <summary>
        /// Matches a word-character name between dollar signs, such as $host$.
        /// </summary>
        public const string ParameterRegPattern = @"\$(\w+)\$";

        /// <summary>
        /// With string.Format, "host" gives "$host$".
        /// </summary>
        public const string ParameterPatternWithName = "${0}$";

        /// <summary>
        /// Group 1 is the reference name, group 2 the behavior type and group 4 the optional text
        /// after the second "::". The greedy .* runs to the last # on the line.
        /// </summary>
        public const string ReferenceRegPattern = @"#(\w+)::(\w+)(::(.*))?#";

        /// <summary>
        /// The {0} slot fixes the reference name; the rest matches as in ReferenceRegPattern.
        /// </summary>
        public const string ReferenceRegPatternWithName = @"#{0}::(\w+)(::(.*))?#";

        public static class BehaviorsFields
        {
            /// <summary>
            /// Read from the root element of a definition file. ParameterName has the same text but
            /// is read from Parameter elements.
            /// </summary>
            public const string LanguageName = "Name";

            public const string CommandDelimiterAttribute = "CommandDelimiter";

            //Multiline means a statement can be continued to the next line
            public const string AllowMultilineAttribute = "AllowMultiline";

            //The case sensitive option of the language
            public const string CaseSensitiveAttribute = "CaseSensitive";
            
            //The abbreviation options of the language
            public const string AllowAbbreviation = "AllowAbbr";

            public const string BehaviorNode = "Behavior";

            public const string BehaviorVerb = "Verb";

            public const string OutputNode = "Output";

            public const string Parameters = "Parameters";

            public const string Parameter = "Parameter";

            public const string ParameterName = "Name";

            public const string ParameterValue = "Value";
        }

        public static class ConverterListField
        {
            public const string ConvertNodeName = "Converter";

            public const string ConvertName = "Name";

            public const string ConvertFileExtension = "FileExtension";

            public const string ConvertAssembly = "Assembly";

            public const string ConvertClassType = "Type";

            public const string DefinitionXml = "DefinitionXml";
        }

        public static class ErrorMessage
        {
            public const string InconsistentConverter = "The converter instance does not match.";

            public const string InvalidXmlErrorMessage = "Fail to validate the document.";

            public const string FileNotFoundExceptionFormat = "The file {0} cannot be found. Please check it again.";

            /// <summary>
            /// Arguments: {0} is the field name, {1} the file and {2} the kind of field, Attribute
            /// or Node.
            /// </summary>
            public const string MissingFieldExceptionFormat = "The {2} {0} is missing. File - {1}";

            public const string NoValueInFieldExceptionFormat = "The value of {2} {0} cannot be empty or white spaces. File - {1}";
        }
    }
}
