/*
 * Models one script behavior: a verb with named parameters, named references to other behavior
 * types, and generated text per language. Parse first cuts reference declarations out of the input
 * with a regex, then scans what is left for parameter names, so text inside a reference
 * declaration is never taken as a parameter. AddParameters fills in values from outside, and
 * equality and hashing look only at the verb, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using GALDALOR.Sesam.Manager.ScriptConverter.Utility;

namespace GALDALOR.Sesam.Manager.ScriptConverter.Core
{
    public class Behavior : IEqualityComparer<Behavior>, ICloneable
    {
        public Behavior(string verb)
        {
            Verb = verb;
            Status = BehaviorStatus.Default;
            Parameters = new Dictionary<string, string>();
            References = new Dictionary<string, Reference>();
            Output = new Dictionary<Language, string>(new LanguageComparer());
        }

        public string Verb { get; set; }

        public IDictionary<string, string> Parameters { get; private set; }

        public IDictionary<string, Reference> References { get; private set; }

        public IDictionary<Language, string> Output { get; set; }

        public BehaviorStatus Status { get; set; }

        /// <summary>
        /// Only Verb is compared; parameters, references, output and status play no part, and a
        /// null Verb on x throws.
        /// </summary>
        public bool Equals(Behavior x, Behavior y)
        {
            return x.Verb.Equals(y.Verb, StringComparison.InvariantCultureIgnoreCase);
        }

        bool IsEqualSet<T>(IEnumerable<T> x, IEnumerable<T> y)
        {
            var set = new HashSet<T>(x);
            return !set.Except(y).Any();
        }

        /// <summary>
        /// Uses the same case-insensitive comparer as Equals, so verbs like "Open" and "OPEN" hash
        /// alike and land together in dictionaries and sets.
        /// </summary>
        public int GetHashCode(Behavior obj)
        {
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.Verb);
        }

        public void Parse(string input)
        {
            // The order matters: ParseReference writes the shortened input back through ref before
            // the parameter scan sees it.
            ParseReference(ref input);
            ParseParameter(input);
        }

        public void AddParameters(ParameterCollection parameters)
        {
            if (parameters != null)
            {
                foreach (Parameter param in parameters)
                {
                    if (!Parameters.ContainsKey(param.Name))
                    {
                        Parameters.Add(param.Name, param.Value);
                    }
                    else if (string.IsNullOrWhiteSpace(Parameters[param.Name]))
                    {
                        Parameters[param.Name] = param.Value;
                    }
                }
            }
        }

        void ParseParameter(string input)
        {
            var regex = new Regex(Const.ParameterRegPattern);
            MatchCollection matched = regex.Matches(input);

            foreach (Match match in matched)
            {
                // Group 0 is the whole match text, which becomes the key; new keys get an empty
                // value and existing ones keep theirs.
                string paramName = match.Groups[0].Value;
                if (!Parameters.ContainsKey(paramName))
                {
                    Parameters.Add(paramName, string.Empty);
                }
            }
        }

        void ParseReference(ref string input)
        {
            var regex = new Regex(Const.ReferenceRegPattern, 
                            RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.Compiled);
            MatchCollection matched = regex.Matches(input);
            var parsed = new HashSet<string>();

            foreach (Match match in matched)
            {
                string refName = match.Groups[1].Value;
                string refBehaviorType = match.Groups[2].Value;
                string refParam = match.Groups[4].Value;

                // A second declaration with a name already seen throws, after earlier references
                // have already been added to References.
                if (parsed.Add(refName))
                {
                    var reference = new Reference();
                    // A type list such as "a|b||c" yields ["a","b","c"]; empty pieces are dropped.
                    reference.BehaviorTypes = refBehaviorType.Split(new []{'|'}, 
                        StringSplitOptions.RemoveEmptyEntries);
                    reference.Parameters = Helper.ParseJsonObject(refParam);
                    References[refName] = reference;
                    // Removes every occurrence of this declaration's text from input.
                    input = input.Replace(match.Value, string.Empty);
                }
                else
                {
                    throw new DuplicateNameException("The reference has been in the reference table.");
                }
            }
        }

        public object Clone()
        {
            // Status is not copied here, so the clone starts with BehaviorStatus.Default.
            var newBehavior = new Behavior(Verb);

            foreach (KeyValuePair<Language, string> output in Output)
            {
                newBehavior.Output.Add(output);
            }

            foreach (KeyValuePair<string, Reference> reference in References)
            {
                // The Reference objects themselves are shared with the original, not duplicated.
                newBehavior.References.Add(reference);
            }

            foreach (KeyValuePair<string, string> param in Parameters)
            {
                newBehavior.Parameters.Add(param);
            }

            return newBehavior;
        }
    }
}
