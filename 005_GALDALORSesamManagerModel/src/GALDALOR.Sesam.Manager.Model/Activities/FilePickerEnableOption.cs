using System;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    [Flags]
    public enum FilePickerEnableOption
    {
        Disable = 0,
        EnableEdit = 1,
        EnableAll = EnableEdit + 2 + 4 + 8
    }
}
