/*
 * Identifies a chosen Sesam version: either a symbolic choice (the default or latest one in AVM)
 * or a version number with an optional platform. Equality is defined through CompareTo. CompareTo
 * sorts the default choice first and the latest choice next. After those come the remaining
 * versions, newest number first, with equal numbers ordered by platform in reverse
 * case-insensitive order.
 */
using System;
using GALDALOR.ApplicationVersionManager.Core;

namespace GALDALOR.Sesam.Manager.Model
{
    /// <summary>
    /// The sesam version definition for the task.
    /// </summary>
    public class Version : IComparable<Version>
    {
        public VersionType Type { get; set; }

        public string Platform { get; set; }

        public string VersionNumber { get; set; }

        public Version()
        {
        }

        /// <summary>
        /// Only symbolic types are accepted here, because a Common version needs a number and a
        /// platform. Number and platform are set to empty strings so that GetHashCode and ToString
        /// do not meet null.
        /// </summary>
        public Version(VersionType versionType)
        {
            if (versionType == VersionType.Common)
            {
                throw new ArgumentException("Should specify VersionNumber and Platform when version type is VersionType.Common.");
            }

            this.Type = versionType;
            this.VersionNumber = string.Empty;
            this.Platform = string.Empty;
        }

        public Version(VersionType versionType, string versionNumber, string platform)
        {
            this.Type = versionType;
            this.Platform = platform;
            this.VersionNumber = versionNumber;
        }

        public override bool Equals(object obj)
        {
            Version item = obj as Version;
            if (item == null)
            {
                return false;
            }

            return 0 == this.CompareTo(item);
        }

        public override int GetHashCode()
        {
            int hashCode = this.Type.GetHashCode();
            hashCode += this.VersionNumber.GetHashCode();
            // A null platform hashes as an empty string. VersionNumber has no such guard, so an
            // instance made with the parameterless constructor throws here until VersionNumber is
            // set.
            hashCode += ((this.Platform ?? string.Empty).GetHashCode());

            return hashCode;
        }

        public override string ToString()
        {
            if (Type == VersionType.DefaultInAVM)
            {
                return "Default in AVM";
            }
            else if (Type == VersionType.LatestInAVM)
            {
                return "Latest in AVM";
            }
            else
            {
                // For example, number "10.1" with platform "P" gives "10.1 (P)", and an empty
                // platform gives just "10.1".
                return string.Format("{0}{1}",
                                    VersionNumber,
                                    string.IsNullOrEmpty(Platform) ? string.Empty : " (" + Platform + ")");
            }
        }

        #region IComparable<Version> Members

        /// <summary>
        /// The other version must not be null, since its Type is read directly.
        /// </summary>
        public int CompareTo(Version other)
        {
            // The branches below rank the default choice lowest, then the latest choice, so sorted
            // lists show them before any concrete version. For example, comparing Latest with
            // Default reaches the fourth branch and returns 1.
            if (this.Type == VersionType.DefaultInAVM && other.Type == VersionType.DefaultInAVM)
            {
                return 0;
            }
            else if (this.Type == VersionType.LatestInAVM && other.Type == VersionType.LatestInAVM)
            {
                return 0;
            }
            else if (this.Type == VersionType.DefaultInAVM && other.Type != VersionType.DefaultInAVM)
            {
                return -1;
            }
            else if (this.Type != VersionType.DefaultInAVM && other.Type == VersionType.DefaultInAVM)
            {
                return 1;
            }
            else if (this.Type == VersionType.LatestInAVM && other.Type != VersionType.LatestInAVM)
            {
                return -1;
            }
            else if (this.Type != VersionType.LatestInAVM && other.Type == VersionType.LatestInAVM)
            {
                return 1;
            }
            else
            {
                // This branch is reached only when neither side is the default or latest choice;
                // the platform breaks a tie only when the version numbers compare as equal.
                int versionComparision = CompareVersionDescending(this.VersionNumber, other.VersionNumber);
                if (versionComparision == 0)
                {
                    return ComparePlatformDescending(this.Platform, other.Platform);
                }
                else
                {
                    return versionComparision;
                }
            }
        }

        /// <summary>
        /// Compare platform.
        /// </summary>
        /// <param name="pA"></param>
        /// <param name="pB"></param>
        /// <returns></returns>
        private static int ComparePlatformDescending(string pA, string pB)
        {
            // Negating the ordinal, case-insensitive comparison reverses the order, so "B" sorts
            // before "A". A null platform sorts after any non-null one.
            return (-1) * string.Compare(pA, pB, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Compare versions in descending order (newer version first).
        /// </summary>
        /// <param name="versionA"></param>
        /// <param name="versionB"></param>
        /// <returns>
        /// if A &gt; B, return negative number
        /// if A = B, return 0
        /// if A &lt; B, return positive number
        /// </returns>
        private static int CompareVersionDescending(string versionA, string versionB)
        {
            // Negating VersionComparer.CompareVersion makes a newer version compare as smaller, so
            // ascending sorts list the newest first.
            return (-1) * VersionComparer.CompareVersion(versionA, versionB);
        }

        #endregion
    }
}
