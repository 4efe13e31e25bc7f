using System;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    ///     This is used to describe the aspects of a model change that are important to a view.
    /// </summary>
    [Flags]
    public enum PropertyChangedFlags
    {
        /// <remarks> No flags set. </remarks>
        None = 0,

        /// <remarks> The model change affects how the model is rendered in the view. </remarks>
        AffectsRender = 1,

        /// <remarks> The model change affects the results of an analysis on the model. </remarks>
        AffectsResults = 2
    }
}
