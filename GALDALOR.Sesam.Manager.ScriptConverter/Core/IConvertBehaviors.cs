/*
 * Status flag of a Behavior; every new behavior starts at Default.
 */
using GALDALOR.Sesam.Manager.ScriptConverter.Utility;

namespace GALDALOR.Sesam.Manager.ScriptConverter.Core
{
    public enum BehaviorStatus
    {
        Ignore, Default,
    }
}
