/*
 * Treats two Language objects as equal when their names match ignoring case under the invariant
 * culture, and hashes with the same comparer. Behavior uses it so that Output keeps one entry per
 * language name.
 */
using System;
using System.Collections.Generic;

using GALDALOR.Sesam.Manager.ScriptConverter.Core;

namespace GALDALOR.Sesam.Manager.ScriptConverter.Utility
{
    public class LanguageComparer : IEqualityComparer<Language>
    {
        public bool Equals(Language x, Language y)
        {
            return x.LanguageName.Equals(y.LanguageName, StringComparison.InvariantCultureIgnoreCase);
        }

        public int GetHashCode(Language obj)
        {
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(obj.LanguageName);
        }
    }
}
