// Stands in for the maker's GALDALOR.ApplicationVersionManager.Core.VersionComparer: compares version strings
// such as "6.2-03" number by number (missing numbers count as 0), with string.Compare's sign convention.
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace GALDALOR.ApplicationVersionManager.Core
{
    public static class VersionComparer
    {
        public static int CompareVersion(string versionA, string versionB)
        {
            var a = Numbers(versionA);
            var b = Numbers(versionB);
            for (var i = 0; i < Math.Max(a.Length, b.Length); i++)
            {
                var result = (i < a.Length ? a[i] : 0).CompareTo(i < b.Length ? b[i] : 0);
                if (result != 0)
                {
                    return result;
                }
            }

            return 0;
        }

        private static decimal[] Numbers(string version)
        {
            return Regex.Matches(version ?? string.Empty, @"\d+").Cast<Match>()
                .Select(m => decimal.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();
        }
    }
}
