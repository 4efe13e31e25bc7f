using System;
using System.Collections.Generic;

namespace GALDALOR.Sesam.Manager.ScriptConverter.Core
{
    #region Class ****

    /// <summary>
    /// Define a language
    /// </summary>
    public class Language : IEqualityComparer<Language>
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name of the language.
        /// </summary>
        /// <value>The name of the language.</value>
        public string LanguageName { get; set; }

        /// <summary>
        /// Gets or sets the command delimiter.
        /// </summary>
        /// <value>The command delimiter.</value>
        public string CommandDelimiter { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [allow multiline].
        /// </summary>
        /// <value><c>true</c> if [allow multiline]; otherwise, <c>false</c>.</value>
        public bool AllowMultiline { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [case sensitive].
        /// </summary>
        /// <value><c>true</c> if [case sensitive]; otherwise, <c>false</c>.</value>
        public bool CaseSensitive { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [allow abbr].
        /// </summary>
        /// <value><c>true</c> if [allow abbr]; otherwise, <c>false</c>.</value>
        public bool AllowAbbr { get; set; }
        #endregion

        #region IEqualsityComparer Members

        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns>
        /// true if the specified objects are equal; otherwise, false.
        /// </returns>
        public bool Equals(Language x, Language y)
        {
            // All five properties must match. The name and the delimiter are compared ignoring
            // case, so "Bash" with ";" equals "BASH" with ";" when the flags agree.
            return x.LanguageName.Equals(y.LanguageName, StringComparison.OrdinalIgnoreCase) &&
                   x.AllowAbbr == y.AllowAbbr &&
                   x.AllowMultiline == y.AllowMultiline &&
                   x.CaseSensitive == y.CaseSensitive &&
                   x.CommandDelimiter.Equals(y.CommandDelimiter, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> for which a hash code is to be returned.</param>
        /// <returns>
        /// A hash code for the specified object.
        /// </returns>
        public int GetHashCode(Language obj)
        {
            // Only the name is hashed, which stays consistent with Equals. Languages differing
            // only in flags share a hash but are not equal.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.LanguageName);
        }

        #endregion
    }

    #endregion
}
