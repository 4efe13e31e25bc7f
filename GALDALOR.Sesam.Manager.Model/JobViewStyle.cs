/*
 * View styles with display texts; Tree and Grid equal Simple and Advanced and share their texts.
 */
using System.ComponentModel;

namespace GALDALOR.Sesam.Manager.Model
{
    public enum JobViewStyle
    {
        [Description("Tree View")]
        Simple,
        [Description("Flowchart")]
        Advanced,
        [Description("Tree View")]
        Tree = Simple,
        [Description("Flowchart")]
        Grid = Advanced
    }
}
