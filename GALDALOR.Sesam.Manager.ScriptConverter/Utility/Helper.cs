/*
 * Shared helpers: resolving a name to an embedded resource or a disk file, and validating XML
 * against an embedded schema. They also split text by delimiters while keeping quoted parts whole,
 * read flat JSON objects of strings, and join statements. GetPositionInArray supports SplitString
 * by giving a character's index in the delimiter or qualifier list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using System.Xml.Schema;

using Newtonsoft.Json.Linq;

using GALDALOR.Sesam.Manager.ScriptConverter.Core.Exception;

namespace GALDALOR.Sesam.Manager.ScriptConverter.Utility
{
    public static class Helper
    {
        /// <summary>
        /// Keeps only entries that start with "*." after trimming, and drops the star: "*.txt|
        /// *.scr |abc" gives ".txt" and ".scr".
        /// </summary>
        public static IEnumerable<string> GetFileExtensionName(string input)
        {
            string[] str = input.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

            return (from s in str where s.Trim().StartsWith("*.") select s.Substring(1).Trim());
        }

        public static Stream ReadFile(string fileName, Assembly assembly = null,
            FileMode mode = FileMode.Open, FileAccess access = FileAccess.Read)
        {
            // A rooted path must exist on disk; relative names may still resolve as resources.
            if (Path.IsPathRooted(fileName) && !File.Exists(fileName))
            {
                var fileNotFoundException = new FileNotFoundException(
                    string.Format("The file {0} cannot be found. Please check it again.", fileName), fileName);
                throw fileNotFoundException;
            }

            var fileInfo = new FileInfo(fileName);
            // Equal to fileInfo.Name only when fileName has no directory part. The resource stream
            // is then returned without any fallback to disk.
            if (assembly != null && fileName.Equals(fileInfo.Name))
            {
                try
                {
                    Stream res = assembly.GetManifestResourceStream(fileName);
                    return res;
                }
                catch (FileNotFoundException) { }
            }

            return File.Open(fileName, mode, access);
        }

        /// <summary>
        /// The schema comes from this library's own assembly. With no event handler, Validate
        /// throws XmlSchemaValidationException on a violation, which is passed on; any other
        /// exception makes the result false.
        /// </summary>
        public static bool IsValidXml(XDocument document, string xsdFile)
        {
            bool isValid = true;
            Stream fileStream = ReadFile(xsdFile, typeof (Helper).Assembly, FileMode.Open, FileAccess.Read);
            XmlSchema xmlSchema = XmlSchema.Read(fileStream, null);
            var schemaSet = new XmlSchemaSet();
            schemaSet.Add(xmlSchema);

            try
            {
                document.Validate(schemaSet, null);
            }
            catch (XmlSchemaValidationException)
            {
                fileStream.Close();
                throw;
            }
            catch (Exception)
            {
                isValid = false;
            }
            finally
            {
                fileStream.Close();
            }

            return isValid;
        }

        public static string GetExtension(string fileName)
        {
            var fileInfo = new FileInfo(fileName);
            return fileInfo.Extension;
        }

        /// <summary>
        /// Splits on delimiter characters but keeps text between qualifiers whole, qualifiers
        /// included. With delimiter space and a double-quote qualifier, a "b c" d gives a, "b c"
        /// and d. A qualifier opens a quoted part only at the start or after a delimiter. A closing
        /// qualifier must be followed by a delimiter or the end, or InvalidExpressionException is
        /// thrown, and an unclosed part throws MissingCloseQuotesException.
        /// </summary>
        public static IList<string> SplitString(string expression, string[] delimiter, string[] qualifier, bool ignoreCase,
            bool removeEmptyPart = true)
        {
            StringComparison caseSensitive = ignoreCase
                ? StringComparison.InvariantCultureIgnoreCase
                : StringComparison.InvariantCulture;
            var output = new List<string>();
            var qual = new StringBuilder();
            // 0 outside a quoted part, otherwise the 1-based index of the qualifier that opened
            // it, so only that same qualifier can close it.
            int currQual = 0;

            for (int i = 0; i < expression.Length; i++)
            {
                // Index plus one can equal currQual only inside a quoted part, since a character
                // not in the list gives a negative value.
                if (GetPositionInArray(qualifier, expression[i], caseSensitive) + 1 == currQual)
                {
                    if (i + 1 < expression.Length && GetPositionInArray(delimiter, expression[i + 1], caseSensitive) < 0)
                        throw new InvalidExpressionException();
                    qual.Append(expression[i].ToString(CultureInfo.InvariantCulture));
                    currQual = 0;
                }
                else
                {
                    // Delimiters inside a quoted part fall through and are kept as text.
                    if (currQual == 0 && GetPositionInArray(delimiter, expression[i], caseSensitive) + 1 > 0)
                    {
                        output.Add(qual.ToString());
                        qual.Clear();
                    }
                    else
                    {
                        qual.Append(expression[i].ToString(CultureInfo.InvariantCulture));
                        int res = GetPositionInArray(qualifier, expression[i], caseSensitive) + 1;

                        if (currQual == 0 && res > 0)
                        {
                            // There is no need to check the position of qualifier, e.g. if the qualifier is at the
                            // head of exp and is exp[i - 1] is the delimiter
                            if (i == 0 || (i > 0 && GetPositionInArray(delimiter, expression[i - 1], caseSensitive) + 1 > 0))
                                currQual = res;
                        }
                    }
                }
            }

            if (currQual != 0)
            {
                throw new MissingCloseQuotesException(expression);
            }

            output.Add(qual.ToString());

            if (removeEmptyPart)
            {
                // Consecutive, leading or trailing delimiters produce blank parts, which are
                // dropped here.
                output.RemoveAll(String.IsNullOrWhiteSpace);
            }

            return output;
        }

        /// <summary>
        /// {"a":"1"} gives a mapped to 1. Any non-string value, such as a number, throws
        /// NotSupportedException.
        /// </summary>
        public static IDictionary<string, string> ParseJsonObject(string obj)
        {
            JObject jsonObject = JObject.Parse(obj);

            var dict = new Dictionary<string, string>();

            using (IEnumerator<KeyValuePair<string, JToken>> enumerator = jsonObject.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<string, JToken> item = enumerator.Current;

                    if (item.Value.Type == JTokenType.String)
                    {
                        dict.Add(item.Key, ((string)item.Value).ToString());
                    }
                    else
                    {
                        throw new NotSupportedException("Only string is supported. Other JSON type is invalid.");
                    }
                }
            }

            return dict;
        }

        /// <summary>
        /// Joins statements from startIndex with single spaces. A statement that begins with
        /// delimiter starts a new line and loses the delimiter. For x, y and ;z with delimiter ";"
        /// and start 0, the result is "x y", a CR LF, then " z".
        /// </summary>
        public static string FormStatements(IEnumerable<string> statements, int startIndex, string delimiter)
        {
            var statementArray = statements as string[] ?? statements.ToArray();
            var sb = new StringBuilder();
            for (int i = startIndex; i < statementArray.Count(); i++)
            {
                string statement = statementArray[i];
                if (statement.StartsWith(delimiter))
                {
                    sb.Append("\r\n");
                    statement = statement.Substring(delimiter.Count());
                }
                sb.AppendFormat(" {0}",statement);
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Compares each entry with the one-character string, so only single-character entries can
        /// match. Returns int.MinValue when c is absent, so a caller adding one still gets a
        /// negative number that never equals 0 or a qualifier position.
        /// </summary>
        static int GetPositionInArray(string[] qualifier, char c, StringComparison caseSensitive)
        {
            for (int i = 0; i < qualifier.Length; i++)
            {
                if (qualifier[i].Equals(c.ToString(CultureInfo.InvariantCulture), caseSensitive))
                {
                    return i;
                }
            }
            return int.MinValue;
        }
    }
}
