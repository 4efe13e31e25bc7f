/*
 * Serializable search depth: the top directory only, or all subdirectories as well.
 */
using System;

namespace GALDALOR.Sesam.Manager.Model
{
    [Serializable]
    public enum FileSearchOption
    {
        TopDirectoryOnly,
        AllDirectories
    }
}
