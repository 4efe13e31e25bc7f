/*
 * Builds a lookup tree from every registered behavior's output template for the configured
 * language, then walks a statement's tokens through that tree to find the matching behavior and
 * collect its parameter values. InitParse must run once before Parse, since both share the tree
 * under _root. Statements starting with "%" become Comment behaviors without touching the tree.
 * Input that leaves the tree early or matches no unique path becomes InvalidStatement behaviors,
 * or an InvalidKeywordException that JnlConverter turns into comment lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GALDALOR.Sesam.Manager.ScriptConverter.Core;
using GALDALOR.Sesam.Manager.ScriptConverter.Core.Exception;
using GALDALOR.Sesam.Manager.ScriptConverter.Utility;

namespace GALDALOR.Sesam.Manager.ScriptConverter.Jnl
{
    /// <summary>
    /// Define a tree parser for Jnl language.
    /// </summary>
    public class JnlTreeParser : IParse<Behavior>
    {
        #region Constants

        /// <summary>
        /// The invalid statement behavior name.
        /// </summary>
        private const string InvalidStatement = "InvalidStatement";

        #endregion

        #region Fields

        /// <summary>
        /// The root start node.
        /// </summary>
        private readonly TreeNode _root;

        /// <summary>
        /// Then empty string that ignore when make a split.
        /// </summary>
        private readonly string[] _emptyString = { " ", "\t" };

        /// <summary>
        /// The string to trim when a statement to split.
        /// </summary>
        private readonly string[] _quotes = { "'", "\"" };

        /// <summary>
        /// The language structure.
        /// </summary>
        private readonly Language _language;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="JnlTreeParser"/> class.
        /// </summary>
        /// <param name="language">The language.</param>
        public JnlTreeParser(Language language)
        {
            _language = language;
            // The root holds no value and starts with an empty child list, so InitParse can add
            // first-level nodes to it directly.
            _root = new TreeNode { NextLevel = new List<TreeNode>() };
        }
        #endregion

        #region IParse Members
        /// <summary>
        /// Initiates the parse.
        /// </summary>
        public void InitParse()
        {
            // Each template is split on spaces and tabs, and each token becomes one level of the
            // tree; templates sharing leading tokens share nodes, so "SET A $x$" and "SET B $y$"
            // both hang under a single "SET" node.
            foreach (var item in BehaviorManager.BehaviorDictionary)
            {
                var statement = item.Output[_language];
                var parts = statement.Split(new[] { _emptyString[0], _emptyString[1] }, StringSplitOptions.RemoveEmptyEntries);
                var owner = _root;
                var caseSensitive = _language.CaseSensitive ? StringComparison.InvariantCulture : StringComparison.InvariantCultureIgnoreCase;

                // Comment templates are not merged: each adds its own "%" keyword node under the
                // root, holding the rest of the template as a single non-keyword child.
                if (statement.StartsWith("%"))
                {
                    var comment = new TreeNode
                    {
                        IsKeyword = true,
                        NextLevel = new List<TreeNode>(),
                        Value = "%"
                    };

                    var statementNode = new TreeNode
                    {
                        IsKeyword = false,
                        Value = statement.Substring(1).Trim()
                    };

                    comment.NextLevel.Add(statementNode);

                    _root.NextLevel.Add(comment);

                    continue;
                }

                for (var i = 0; i < parts.Length; i++)
                {
                    // A child is created only when no sibling already has an equal value; equality
                    // follows the language's case sensitivity. Tokens of the form $name$ or #a::b#
                    // become parameter nodes, which match any input token during parsing.
                    if (owner.NextLevel == null || !owner.NextLevel.Any(x => x.Value.ToString().Equals(parts[i], caseSensitive)))
                    {
                        var node = new TreeNode
                        {
                            IsKeyword = !IsParameter(parts[i]) && !IsReference(parts[i]),
                            Value = parts[i],
                        };

                        // Only the last token of a template carries the behavior; earlier tokens
                        // get a child list so later tokens can attach beneath them.
                        if (i != parts.Length - 1)
                        {
                            node.NextLevel = new List<TreeNode>();
                        }
                        else
                        {
                            node.MatchedBehavior = item;
                        }

                        // A node created as the end of a shorter template gets children here when
                        // a longer template extends it, so one node can both end a statement and
                        // lead further.
                        if (owner.NextLevel == null)
                        {
                            owner.NextLevel = new List<TreeNode>();
                        }

                        owner.NextLevel.Add(node);
                    }

                    owner = owner.NextLevel.First(x => x.Value.ToString().Equals(parts[i], caseSensitive));

                    // When the last token reuses an existing node, the first template registered
                    // there keeps the match and later templates with the same path are ignored.
                    if (i == parts.Length - 1 && owner.MatchedBehavior == null)
                    {
                        owner.MatchedBehavior = item;
                    }
                }
            }
        }

        /// <summary>
        /// Parses the specified statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>Instance of <see cref="Behavior"/> that matched by statement.</returns>
        public IEnumerable<Behavior> Parse(string statement)
        {
            if (string.IsNullOrWhiteSpace(statement))
            {
                // Callers receive null rather than an empty sequence for blank input.
                return null;
            }

            if (statement.StartsWith("%"))
            {
                // First throws if no behavior has the verb "Comment". The comment text is stored
                // under the clone's first parameter key with only the "%" removed, so leading
                // spaces stay.
                var commentBehavior = BehaviorManager.BehaviorDictionary
                                                  .First(x => x.Verb.Equals("Comment", StringComparison.InvariantCultureIgnoreCase))
                                                  .Clone() as Behavior;
                if (commentBehavior != null)
                {
                    var key = commentBehavior.Parameters.Keys.First();
                    commentBehavior.Parameters[key] = statement.Substring(1);

                    return new[] { commentBehavior };
                }
            }

            return ParseCommand(statement);
        }

        /// <summary>
        /// Parses the command.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>The corresponding behavior.</returns>
        /// <exception cref="InvalidKeywordException"></exception>
        private IEnumerable<Behavior> ParseCommand(string statement)
        {
            statement = statement.Trim();
            const StringComparison Sensitive = StringComparison.CurrentCultureIgnoreCase;
            // This comparison governs only abbreviation prefix matching; when abbreviations are
            // off, keywords are compared case-insensitively whatever the language setting.
            var caseSensitive = (_language.CaseSensitive ? StringComparison.CurrentCulture : Sensitive);
            var parts = Helper.SplitString(statement, _emptyString, _quotes, true, true).ToArray();
            var validNode = _root;
            var parameters = new Dictionary<string, string>();
            Behavior b = null;

            for (var i = 0; i < parts.Length; i++)
            {
                var part = parts[i];

                // While the current node has children, each token moves one level down the tree.
                if (validNode != null && validNode.NextLevel != null)
                {
                    // Text joined by JnlConverter.SplitStatements arrives as a token with a
                    // leading "||", which is stripped so it can still match a node.
                    part = part.TrimStart(new[] { '|' });
                    // With abbreviations on, token and keyword are split on '-' and each token
                    // piece must be a prefix of the keyword piece at the same position. For
                    // example, "RUN-J" matches "RUNNING-JOB", while "RUN-J-X" fails because the
                    // keyword has only two pieces.
                    var components = part.Split(new[] { '-' });
                    var nodes = validNode.NextLevel.Where(x =>
                                                   {
                                                       var isMatch = true;
                                                       if (x.IsKeyword)
                                                       {
                                                           if (_language.AllowAbbr)
                                                           {
                                                               var possibleParts = x.Value.ToString().Split(new[] { '-' });
                                                               for (int index = 0; index < components.Length; index++)
                                                               {
                                                                   isMatch = isMatch && index < possibleParts.Length && possibleParts[index].StartsWith(components[index], caseSensitive);
                                                               }

                                                               return isMatch;
                                                           }
                                                           
                                                           return part.Equals(x.Value.ToString(), StringComparison.InvariantCultureIgnoreCase);
                                                       }

                                                       return true;
                                                   }).ToList();

                    // A token is accepted when it has exactly one candidate, or several candidates
                    // of which exactly one is a keyword, since a keyword wins over a parameter.
                    // Otherwise it throws with the candidate count: "S" against "SET" and "STOP"
                    // gives Records: 2, and no candidate gives Records: 0.
                    if (nodes.Count() != 1)
                    {
                        if (nodes.Count(x => x.IsKeyword) != 1)
                        {
                            var statementError = Helper.FormStatements(parts, i, "||");
                            throw new InvalidKeywordException(statementError, part, nodes.Count);
                        }
                    }

                    validNode = nodes.Count(x => x.IsKeyword) == 1 ? nodes.First(x => x.IsKeyword) : nodes.First();

                    // A parameter value is stored under the template token, such as "$name$".
                    // Dictionary.Add throws if the same parameter name occurs twice along one
                    // path.
                    if (!validNode.IsKeyword)
                    {
                        parameters.Add(validNode.Value.ToString(), part);
                    }

                    // The final token must land on a node that ends some template; stopping
                    // part-way down a longer template raises InvalidKeywordException.
                    if (i == parts.Length - 1)
                    {
                        if (validNode.MatchedBehavior == null)
                        {
                            throw new InvalidKeywordException(Helper.FormStatements(parts, i, "||"), part, nodes.Count);
                        }

                        b = validNode.MatchedBehavior.Clone() as Behavior;
                    }

                    continue;
                }

                // Reached when the path has ended at a leaf but tokens remain and the next one
                // begins a "||" continuation. The matched behavior is kept with its parameters,
                // and the leftover text, split on CRLF, is returned as InvalidStatement behaviors
                // after it.
                if (validNode != null && validNode.NextLevel == null && part.StartsWith("||"))
                {
                    var sentence = Helper.FormStatements(parts, i, "||");
                    var statements = sentence.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    b = validNode.MatchedBehavior.Clone() as Behavior;

                    if (b != null)
                    {
                        foreach (var parameter in parameters)
                        {
                            b.Parameters[parameter.Key] = parameter.Value;
                        }
                    }

                    var errors = new List<Behavior> { b };
                    errors.AddRange(statements.Select(CreateErrorBehavior).Where(errorBehavior => errorBehavior != null));
                    return errors;
                }

                // Any other leftover token rejects the whole statement, rebuilt from its first
                // token, as one InvalidStatement behavior. If no such behavior is registered,
                // InvalidKeywordException is thrown with Records: 0.
                var errorStatement = Helper.FormStatements(parts, 0, "||");
                var errorBehavior = CreateErrorBehavior(errorStatement);

                if (errorBehavior != null)
                {
                    return new[] { errorBehavior };
                }

                throw new InvalidKeywordException(errorStatement, errorStatement, 0);
            }

            if (b != null)
            {
                // Collected values are written into the clone under the template's parameter
                // names, replacing the template's own values.
                foreach (var parameter in parameters)
                {
                    b.Parameters[parameter.Key] = parameter.Value;
                }
            }

            return new[] { b };
        }

        /// <summary>
        /// Creates the error behavior.
        /// </summary>
        /// <param name="errorStatement">The error statement.</param>
        /// <returns>The specific behavior.</returns>
        private Behavior CreateErrorBehavior(string errorStatement)
        {
            // Returns null when no behavior named "InvalidStatement" is registered, and callers
            // then skip or throw. The clone receives the failed text under "$statement$".
            var errorBehavior = BehaviorManager.GetBehavior(InvalidStatement);
            if (errorBehavior != null)
            {
                var result = (Behavior)errorBehavior.Clone();
                result.Parameters["$statement$"] = errorStatement;

                return result;
            }

            return null;
        }

        /// <summary>
        /// Determines whether [is parameter].
        /// </summary>
        /// <param name="word">The word.</param>
        /// <returns></returns>
        private bool IsParameter(string word)
        {
            // The pattern is unanchored, so a token containing "$word$" anywhere counts as a
            // parameter.
            return IsMatch(word, @"\$(\w+)\$");
        }

        /// <summary>
        /// Determines whether [is reference].
        /// </summary>
        /// <param name="word">The word.</param>
        /// <returns></returns>
        private bool IsReference(string word)
        {
            // Matches "#a::b#" or "#a::b::rest#" anywhere in the token; such tokens also become
            // non-keyword nodes.
            return IsMatch(word, @"#(\w+)::(\w+)(::(.*))?#");
        }

        /// <summary>
        /// Determines whether [is match] [the specified word].
        /// </summary>
        /// <param name="word">The word.</param>
        /// <param name="pattern">The pattern.</param>
        /// <returns>
        ///   <c>true</c> if [is match] [the specified word]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsMatch(string word, string pattern)
        {
            // A new Regex is built on each call, once per template token during InitParse.
            var regex = new Regex(pattern);
            return regex.IsMatch(word);
        }

        #endregion
    }
}
