/*
 * Version choice kinds with display texts. Specific and Stable equal Common (0), Default and
 * Quality equal DefaultInAVM (1), and Latest and Development equal LatestInAVM (2), each sharing
 * its base member's text.
 */
using System.ComponentModel;

namespace GALDALOR.Sesam.Manager.Model
{
    public enum VersionType
    {
        [Description("Fixed")]
        Common,
        [Description("DefaultInAVM")]
        DefaultInAVM,
        [Description("LatestInAVM")]
        LatestInAVM,
        [Description("Fixed")]
        Specific = Common,
        [Description("DefaultInAVM")]
        Default = DefaultInAVM,
        [Description("LatestInAVM")]
        Latest = LatestInAVM,
        [Description("Fixed")]
        Stable = Common,
        [Description("DefaultInAVM")]
        Quality = DefaultInAVM,
        [Description("LatestInAVM")]
        Development = LatestInAVM
    }
}
