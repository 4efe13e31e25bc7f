/*
 * Formats the version of the assembly that contains this code in three styles, writing each part
 * with the invariant culture.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace GALDALOR.Sesam.Manager.Common
{
    public class VersionHelper
    {
        public static string GetSesamStyleVersionNumber()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("{0}.{1}-{2}",
                                 version.Major.ToString(CultureInfo.InvariantCulture),
                                 version.Minor.ToString(CultureInfo.InvariantCulture),
                                 version.Build.ToString("0#", CultureInfo.InvariantCulture));
        }

        public static string GetMajorMinorVersionNumber()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("{0}.{1}",
                                 version.Major.ToString(CultureInfo.InvariantCulture),
                                 version.Minor.ToString(CultureInfo.InvariantCulture));
        }

        public static string GetVersionNumber()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return string.Format("{0}.{1}.{2}.{3}",
                                 version.Major.ToString(CultureInfo.InvariantCulture),
                                 version.Minor.ToString(CultureInfo.InvariantCulture),
                                 version.Build.ToString(CultureInfo.InvariantCulture),
                                 version.Revision.ToString(CultureInfo.InvariantCulture));
        }
    }
}
