using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace GALDALOR.Sesam.Manager.Common
{
    public static class JnlHelper
    {
        /// <summary>
        /// Given a valid jnl file, returns the result file name attached to the FILE OPEN command.
        /// </summary>
        /// <param name="jnlFile">The original jnl file.</param>
        /// <returns>Returns the result file name attached to the FILE OPEN command in the jnl file.</returns>
        public static string GetResultFileForFileOpenCommand(string jnlFile)
        {
            // A missing file throws, so null can only mean no matching command was found.
            if (!File.Exists(jnlFile))
            {
                throw new InvalidOperationException("File does not exist: " + jnlFile);
            }

            var regex = new Regex(@"^\s*FILE\s+OPEN", RegexOptions.IgnoreCase);

            using (var reader = new StreamReader(jnlFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!regex.IsMatch(line)) continue;
                    var splitArray = Split(line, " \t", "'\"", true);
                    // Lines with a different token count are skipped and the search goes on; the
                    // first well-formed line wins.
                    if (splitArray.Count == 5)
                    {
                        // Expects FILE OPEN <ext> '<prefix>' <suffix>. For example, "FILE OPEN SIF
                        // 'C:\run\ABC' R1" gives "C:\run\ABCR1.SIF". Substring(0, 3) throws if the
                        // extension token is shorter than three characters.
                        return splitArray[3].Trim(new[] { '\'', '"' }).Trim() + splitArray[4] + "." + splitArray[2].Substring(0, 3);
                    }
                }
            }
            return null;
        }

        public static string GetResultFileForReadCommand(string jnlFile)
        {
            if (!File.Exists(jnlFile))
            {
                throw new InvalidOperationException("File does not exist: " + jnlFile);
            }

            var regex = new Regex(@"^\s*READ", RegexOptions.IgnoreCase);

            using (var reader = new StreamReader(jnlFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!regex.IsMatch(line)) continue;
                    var splitArray = Split(line, " \t", "'\"", true);
                    if (splitArray.Count == 4)
                    {
                        // Expects READ <ext> '<prefix>' <suffix>, one token fewer than FILE OPEN.
                        return splitArray[2].Trim(new[] { '\'', '"' }).Trim() + splitArray[3] + "." + splitArray[1].Substring(0, 3);
                    }
                }
            }
            return null;
        }
        
        public static string GetInputFileForPrepost(string jnlFile)
        {
            if (!File.Exists(jnlFile))
            {
                throw new InvalidOperationException("File does not exist: " + jnlFile);
            }

            var regex = new Regex(@"^\s*(?:OPEN|READ)\s+", RegexOptions.IgnoreCase);

            using (var reader = new StreamReader(jnlFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!regex.IsMatch(line)) continue;
                    var splitArray = Split(line, " \t", "'\"", true);
                    // At least four tokens are required; any extra tokens are ignored.
                    if (splitArray.Count >= 4)
                    {
                        // HYD inputs resolve to the .SIF extension.
                        var type = splitArray[1].Substring(0, 3);
                        if (type.Equals("HYD", StringComparison.OrdinalIgnoreCase))
                        {
                            type = "SIF";
                        }
                        return splitArray[2].Trim(new[] { '\'', '"' }).Trim() + splitArray[3] + "." + type;
                    }
                    
                }
            }
            // No matching line gives an empty string here, unlike null from the other readers.
            return string.Empty;
        }

        public static string GetOutputFileForPrepost(string jnlFile)
        {
            if (!File.Exists(jnlFile))
            {
                throw new InvalidOperationException("File does not exist: " + jnlFile);
            }

            var regex = new Regex(@"^\s*(?:WRITE|MERGE|CREATE)\s+", RegexOptions.IgnoreCase);

            using (var reader = new StreamReader(jnlFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!regex.IsMatch(line)) continue;
                    var splitArray = Split(line, " \t", "'\"", true);
                    if (splitArray.Count >= 4)
                    {
                        var type = splitArray[1].Substring(0, 3);
                        if (type.Equals("HYD", StringComparison.OrdinalIgnoreCase))
                        {
                            type = "SIF";
                        }
                        return splitArray[2].Trim(new[] { '\'', '"' }).Trim() + splitArray[3] + "." + type;
                    }
                }
            }
            return null;
        }

        public static string GetGFileForFileReadCommand(string jnlFile)
        {
            if (!File.Exists(jnlFile))
            {
                throw new InvalidOperationException("File does not exist: " + jnlFile);
            }

            var regex = new Regex(@"^\s*FILE\s+READ", RegexOptions.IgnoreCase);

            using (var reader = new StreamReader(jnlFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!regex.IsMatch(line)) continue;
                    var splitArray = Split(line, " \t", "'\"", true);
                    if (splitArray.Count == 5)
                    {
                        return splitArray[3].Trim(new[] { '\'', '"' }).Trim() + splitArray[4] + "." + splitArray[2].Substring(0, 3);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Given a valid .jnl file, returns the file name corresponds to the first line "OPEN ==> filename".
        /// </summary>
        /// <param name="jnlFile">The original jnl file.</param>
        /// <returns>Returns the file name attached to the first open command.</returns>
        public static string GetPrimaryFileForOpenCommand(string jnlFile)
        {
            if (!File.Exists(jnlFile))
            {
                throw new InvalidOperationException("File does not exist: " + jnlFile);
            }

            var regex = new Regex(@"^\s*open", RegexOptions.IgnoreCase);

            using (var reader = new StreamReader(jnlFile))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (!regex.IsMatch(line)) continue;
                    var splitArray = Split(line, " \t", "'\"", true);

                    if (splitArray.Count == 3 || splitArray.Count == 4)
                    {
                        // Only the quoted path is returned, without a suffix or extension
                        // appended.
                        return splitArray[2].Trim(new[] { '\'', '"' }).Trim();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Given a valid jnl file format and the results type, returns the content of the new jnl file.
        /// </summary>
        /// <param name="product">The product name used in the .jnl file definition, like "CUTRES" </param>
        /// <param name="resultFile">The full path of input sif file we wants to run on.</param>
        /// <param name="resultFileDir">The directory the result file is in. It can be a specific sub folder like ..\_A_rulpr</param>
        /// <param name="superelementNumber">The superelement number written in result files.</param>
        /// <param name="superelementKey">The superelement number we want to included in the get_results process.</param>
        /// <returns>The result get_results .jnl file content.</returns>
        public static string GetInputFileContent(string product, string resultFile, string resultFileDir, int superelementNumber, int superelementKey = 1)
        {
            if (!File.Exists(resultFile))
            {
                // A missing result file yields empty content rather than an exception.
                return string.Empty;
            }

            var sb = new StringBuilder();
            // A fixed culture keeps the timestamp format independent of the machine's regional
            // settings.
            sb.AppendLine("% Autogenerated by Sesam Manager at " + DateTime.Now.ToString(new System.Globalization.CultureInfo("en-US")));
            // CRLF is written explicitly, while AppendLine uses Environment.NewLine.
            sb.AppendFormat("% {0} input file\r\n", product.ToUpper());
            sb.AppendLine("%");
            // Throws NotSupportedException for unknown products, so the returned content is never
            // half-built.
            var resultsType = GetResultsFileType(product);

            var fileInfo = new FileInfo(resultFile);
            // Strips "<type><number><ext>" from the name so the command can add it back. For
            // example, "ABCR1.SIF" with type R and number 1 gives "ABC". The match is
            // case-sensitive, so "ABCr1.sif" stays whole. resultFileDir is concatenated as is, so
            // it needs its own trailing separator.
            var newResultFile = resultFileDir + fileInfo.Name.Replace(resultsType + superelementNumber + fileInfo.Extension, "");
            var cmd = GetOpenFileCommand(product);
            // Written in the token layout the Get* readers above parse back; the quotes keep a
            // path with spaces as one token. Substring(1) throws when the file has no extension.
            sb.AppendFormat("{0} {1} '{2}' {3}{4}\r\n", cmd, fileInfo.Extension.Substring(1).ToUpper(),
                newResultFile, resultsType, superelementNumber);
            if (NeedToTransferSuperelement(product))
            {
                // Only Stofat and Framework get this line; superelementKey defaults to 1.
                sb.AppendFormat("FILE TRANSFER {0} ;\r\n", superelementKey); 
            }
            return sb.ToString();
        }

        private static bool NeedToTransferSuperelement(string productName)
        {
            return productName.Equals("Stofat", StringComparison.OrdinalIgnoreCase)
                || productName.Equals("Framework", StringComparison.OrdinalIgnoreCase);
        }

        private static string GetResultsFileType(string productName)
        {
            var p = productName.ToUpper();
            switch (p)
            {
                case "CUTRES":
                case "FRAMEWORK":
                case "STOFAT":
                case "PLATEWORK":
                case "POSTRESP_TIME":
                    return "R";
                case "POSTRESP":
                    return "G";
                default:
                    throw new NotSupportedException("unknown product " + productName);
            }
        }

        // The get_results command defined in .jnl file for specific product.
        private static string GetOpenFileCommand(string productName)
        {
            var p = productName.ToUpper();
            switch (p)
            {
                case "CUTRES":
                case "FRAMEWORK":
                case "STOFAT":
                    return "FILE OPEN";
                case "PLATEWORK":
                case "POSTRESP_TIME":
                    return "READ";
                case "POSTRESP":
                    return "FILE READ";
                default:
                    throw new NotSupportedException("unknown product " + productName);
            }
        }

        /// <summary>
        /// Splits a string using the specified delimiter allowing qualification of text values that contain the delimiter.
        /// </summary>
        /// <param name="expression">The expression to split.</param>
        /// <param name="delimiter">The string to use to split the expression.</param>
        /// <param name="qualifier">The string to use to identify that a value should be ignored if it contains the delimiter.</param>
        /// <param name="ignoreCase">True to ignore case; otherwise false.</param>
        /// <returns>A string array representing each delimited value.</returns>
        private static List<string> Split(string expression, string delimiter, string qualifier, bool ignoreCase)
        {
            // Splits on a space or tab only when an even number of quote characters follows it up
            // to the end of the line, so separators inside a quoted path are kept. The quotes stay
            // in the tokens, which is why callers trim them off afterwards.
            var pattern = string.Format("[{0}](?=(?:[^{1}]*[{1}][^{1}]*[{1}])*(?![^{1}]*[{1}]))", Regex.Escape(delimiter), Regex.Escape(qualifier));

            var regex = new Regex(
                pattern,
                RegexOptions.Multiline | RegexOptions.Compiled | (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None));

            var result = regex.Split(expression).ToList();

            // Leading whitespace and runs of separators produce empty pieces; dropping them keeps
            // token positions fixed so callers can index them.
            result.RemoveAll(string.IsNullOrWhiteSpace);
            return result;
        }
    }
}
