// Stands in for the maker's GALDALOR.BRIX.Rules.ExpressionParsing.JavaScript.JavaScriptExpression (script engine settings).
using System;
using System.Reflection;

namespace GALDALOR.BRIX.Rules.ExpressionParsing.JavaScript
{
    public class JavaScriptExpression
    {
        public enum StringUnquotingOptions
        {
            JavaScript
        }

        /// <summary>Selects the loaded assemblies whose namespaces scripts may reach (handed to Jint's AllowClr).</summary>
        public static Func<AssemblyName, bool> AssemblyFilter { get; set; }
    }
}
