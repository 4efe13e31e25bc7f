using System;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// Declares no members, so applying it attaches only the attribute type.
    /// </summary>
    public class CallerMemberNameAttribute : Attribute
    {
    }
}
