/*
 * Keeps one process-wide list of behaviors, created on first use of BehaviorDictionary, and merges
 * each language's definitions into it by verb. ConvertRunner calls Register once per definition
 * file. A verb defined for several languages therefore ends up as one Behavior with one Output
 * entry per language. Unload swaps in an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GALDALOR.Sesam.Manager.ScriptConverter.Utility;

namespace GALDALOR.Sesam.Manager.ScriptConverter.Core
{
    public static class BehaviorManager
    {
        static IList<Behavior> behaviorDict = null;

        public static IList<Behavior> BehaviorDictionary
        {
            get
            {
                return behaviorDict ?? (behaviorDict = new List<Behavior>());
            }
        }

        public static Behavior GetBehavior(string verb)
        {
            // The verb match is ordinal and case-insensitive. Returns null when no behavior has
            // that verb.
            return behaviorDict.FirstOrDefault(x => x.Verb.Equals(verb, StringComparison.OrdinalIgnoreCase));
        }

        public static void Register(Language language, IDictionary<string, string> behaviors,
	        IDictionary<string, ParameterCollection> extraParameters)
        {
            using (IEnumerator<KeyValuePair<string, string>> enumerator = behaviors.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    KeyValuePair<string, string> item = enumerator.Current;

                    // An existing verb is updated in place. The language's old output is replaced,
                    // and the new text is parsed into the same parameters and references, so
                    // parameters from all languages accumulate.
                    if (BehaviorDictionary.Any(x => x.Verb.Equals(item.Key, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        Behavior oldBehavior = BehaviorDictionary.First(x => x.Verb.Equals(item.Key, StringComparison.InvariantCultureIgnoreCase));

                        if (oldBehavior.Output.ContainsKey(language))
                        {
                            oldBehavior.Output.Remove(language);
                        }

                        oldBehavior.Parse(item.Value);
                        // extraParameters must hold every key of behaviors or the indexer throws;
                        // ParseBehavior always adds both together. The value may be null, which
                        // AddParameters ignores.
                        oldBehavior.AddParameters(extraParameters[item.Key]);
                        oldBehavior.Output.Add(language, item.Value);
                    }
                    else
                    {
                        var tmpBehavior = new Behavior(item.Key);
                        tmpBehavior.Parse(item.Value);
                        tmpBehavior.AddParameters(extraParameters[item.Key]);
                        tmpBehavior.Output.Add(language, item.Value);

                        BehaviorDictionary.Add(tmpBehavior);
                    }
                }
            }
        }

        public static void Unload()
        {
            behaviorDict = new List<Behavior>();
            behaviorDict.Clear();
        }
    }
}
