namespace GALDALOR.Sesam.Manager.ScriptConverter.Js
{
    using System.Text;
    using GALDALOR.Sesam.Manager.ScriptConverter.Core;

    /// <summary>
    /// This is the javascript resolve which can return the proper code which can be used as powershell scrit.
    /// </summary>
    public class JsResolve : IResolve
    {
        /// <summary>
        /// Resolves the specified content.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <returns>The return value</returns>
        public string Resolve(string content)
        {
            var result = new StringBuilder();
            // Empty lines are dropped, but whitespace-only lines survive and become blank after
            // Trim.
            var scripts = content.Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            foreach (var script in scripts)
            {
                // Every line, the last included, ends in CRLF; e.g. " a\n\nb " gives "a\r\nb\r\n".
                result.AppendFormat("{0}\r\n", script.Trim());
            }
            return result.ToString();
        }
    }
}
