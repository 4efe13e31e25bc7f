/*
 * Combinable bit flags for file picker parts; Disable is 0 and All adds the four bits to 15.
 */
using System;

namespace GALDALOR.Sesam.Manager.Model.Activities
{
    [Flags]
    public enum FilePickerEnableOption
    {
        Disable = 0,
        Text = 1,
        ClearBtn = 2,
        BrowseBtn = 4,
        EditBtn = 8,
        All = Text + ClearBtn + BrowseBtn + EditBtn
    }
}
