/*
 * Serializable filter choice: none, or ignoring a timestamp prefix.
 */
using System;

namespace GALDALOR.Sesam.Manager.Model
{
    [Serializable]
    public enum FileFilter
    {
        None,
        IgnoreTimestampPrefix
    }
}
