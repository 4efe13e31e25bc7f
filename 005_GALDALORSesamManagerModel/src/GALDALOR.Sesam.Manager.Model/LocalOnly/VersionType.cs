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
        LatestInAVM
    }
}
