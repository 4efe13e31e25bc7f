using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GALDALOR.Sesam.Manager.ScriptConverter.Core;
using GALDALOR.Sesam.Manager.ScriptConverter.Core.Exception;

namespace GALDALOR.Sesam.Manager.ScriptConverter.Jnl
{
    /// <summary>
    /// Define a Jnl Converter
    /// </summary>
    public sealed class JnlConverter : IConvert
    {
        #region Constants

        /// <summary>
        /// The allowed commands.
        /// </summary>
        private readonly string[] _allowedCommands = { "FILE ", "PROJECT ", "RUN ", "SET ", "HELP ", "EXIT", "%", "@" };

        /// <summary>
        /// The nested files currently being converted.
        /// </summary>
        private readonly HashSet<string> _nestedInProgress = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="JnlConverter"/> class.
        /// </summary>
        /// <param name="language">The language.</param>
        public JnlConverter(Language language)
        {
            LangType = language;
            Parser = new JnlTreeParser(LangType);
            Parser.InitParse();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the type of the language.
        /// </summary>
        /// <value>The type of the language.</value>
        public Language LangType { get; set; }

        /// <summary>
        /// Gets or sets the parser.
        /// </summary>
        /// <value>The parser.</value>
        public IParse<Behavior> Parser { get; set; }

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public IDictionary<string, object> Settings { get; set; }

        /// <summary>
        /// Gets or sets the resolver.
        /// </summary>
        /// <value>The resover.</value>
        public IResolve Resolver { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Converts to behavior.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="rootpath">The rootpath.</param>
        /// <returns>
        /// Return type <see cref="IList<Behavior>"/> object.
        /// </returns>
        public IList<Behavior> ConvertToBehavior(string input, string rootpath)
        {
            // Statements are matched one at a time and an "@" import is expanded in place, so the
            // nested behaviors keep the position of the import line in the output.
            var statements = SplitStatements(input);
            var behaviors = new List<Behavior>();

            foreach (var statement in statements)
            {
                if (statement.StartsWith("@"))
                {
                    // Trim only strips the ends, so "@ 'sub.jnl'" gives sub.jnl, while quotes or
                    // spaces inside the name are kept.
                    var filename = statement.Trim(new[] {'@', '"', '\'', ' ', '\t'});
                    // A blank comment, a header and another blank comment mark where the imported
                    // file's behaviors begin.
                    behaviors.Add(GenerateCommentBehavior(string.Empty));
                    behaviors.Add(GenerateCommentBehavior(string.Format("Import JNL: {0}", filename)));
                    behaviors.Add(GenerateCommentBehavior(string.Empty));
                    behaviors.AddRange(ConvertNested(filename, rootpath));
                }
                else
                {
                    behaviors.AddRange(GetMatchedBehavior(statement));
                }
            }

            return behaviors;
        }
        
        /// <summary>
        /// Converts the given behaviors to text.
        /// </summary>
        /// <param name="behaviors">The behaviors.</param>
        /// <param name="rootpath">The rootpath.</param>
        /// <returns>
        /// Return type <see cref="System.String"/> object.
        /// </returns>
        public string ConvertFromBehaviors(IList<Behavior> behaviors, string rootpath)
        {
            return string.Empty;
        }

        /// <summary>
        /// Splits the statements.
        /// </summary>
        /// <param name="input">The Jnl input</param>
        /// <returns>
        /// Return type <see cref="IList<System.String>"/> object.
        /// </returns>
        public IList<string> SplitStatements(string input)
        {
            // RemoveEmptyEntries drops empty pieces between consecutive delimiters, but a piece of
            // only whitespace survives here and is trimmed below.
            var texts = input.Split(LangType.CommandDelimiter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            var i = 0;

            var result = new List<string>();
            for (; i < texts.Length; i++)
            {
                var statement = texts[i].Trim();

                // Most prefixes need a trailing space, so a bare "FILE" or "FILES" is not a
                // command; "EXIT", "%" and "@" match with nothing after them.
                if (_allowedCommands.Any(x => statement.StartsWith(x, StringComparison.OrdinalIgnoreCase)))
                {
                    result.Add(statement);
                    continue;
                }

                // A piece that is not a command continues the previous statement and is appended
                // with " ||", which the parser later reads as the start of extra lines.
                var previous = result.LastOrDefault();

                // A continuation is never attached to a comment, and with no previous statement
                // there is nothing to attach to; either way it becomes its own "% Invalid"
                // comment, so a run of such pieces gives one comment each.
                if (previous != null && !previous.StartsWith("%"))
                {
                    var newStatement = previous + " ||" + statement;
                    result[result.Count - 1] = newStatement;
                }
                else
                {
                    result.Add(string.Format("% Invalid: {0}\r\n", statement));
                }
            }

            return result;
        }

        /// <summary>
        /// Converts the nested Jnl scripts.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="rootpath">The rootpath.</param>
        /// <returns></returns>
        private IEnumerable<Behavior> ConvertNested(string filename, string rootpath)
        {
            // The extension is checked on the name as written, before it is resolved against
            // rootpath.
            var nest = new FileInfo(filename);
            if (!nest.Extension.Equals(".jnl", StringComparison.OrdinalIgnoreCase))
            {
                return new[] { GenerateCommentBehavior(string.Format("Invalid: @{0} - The nested file, {0}, is not a Jnl file.", filename)) };
            }

            // Relative names resolve against the directory of the importing file, because nested
            // files are converted with their own directory as rootpath.
            if (!Path.IsPathRooted(filename))
            {
                nest = new FileInfo(Path.Combine(rootpath, filename));
            }

            if (!nest.Exists)
            {
                return new[] { GenerateCommentBehavior(string.Format("Invalid: @{0} - The nested file, {0}, does not exist.", filename)) };
            }

            // Add fails when this full path is already on the current import chain (case ignored),
            // so a file importing itself directly or indirectly yields a comment instead of
            // endless recursion.
            if (!_nestedInProgress.Add(nest.FullName))
            {
                return new[] { GenerateCommentBehavior(string.Format("Invalid: @{0} - The nested file, {0}, is already being imported.", filename)) };
            }

            try
            {
                var content = File.ReadAllText(nest.FullName);

                if (nest.Directory != null)
                {
                    var nestedRootPath = nest.Directory.FullName;
                    return ConvertToBehavior(content, nestedRootPath);
                }

                return ConvertToBehavior(content, rootpath);
            }
            finally
            {
                // Removed in finally, even when reading or converting throws, so the same file can
                // still be imported again by a later sibling statement; only cycles are rejected.
                _nestedInProgress.Remove(nest.FullName);
            }
        }

        /// <summary>
        /// Gets the matched behavior.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns></returns>
        private IEnumerable<Behavior> GetMatchedBehavior(string statement)
        {
            IEnumerable<Behavior> behaviors;
            try
            {
                // An InvalidKeywordException becomes one "Invalid:" comment per line of the
                // failing statement instead of aborting the whole script; other exceptions
                // propagate.
                behaviors = Parser.Parse(statement);
            }
            catch (InvalidKeywordException ex)
            {
                var failedStatements = ex.Statement.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                behaviors = failedStatements.Select(s => GenerateCommentBehavior(string.Format("Invalid: {0}", s)))
                                            .ToList();
            }

            return behaviors;
        }

        /// <summary>
        /// Generates the error comment behavior.
        /// </summary>
        /// <param name="comment">The comment.</param>
        /// <returns></returns>
        private Behavior GenerateCommentBehavior(string comment)
        {
            // The text goes through the parser as a "%" statement so it gets the same cloned
            // Comment behavior as comments written in the script.
            return GetMatchedBehavior(string.Format("% {0}", comment)).FirstOrDefault();
        }

        #endregion
    }
}
