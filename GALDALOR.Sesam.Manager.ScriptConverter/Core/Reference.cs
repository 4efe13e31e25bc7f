using System.Collections.Generic;

namespace GALDALOR.Sesam.Manager.ScriptConverter.Core
{
    /// <summary>
    /// Define a reference data of a behavior found. The parameters are passed by a behavior verb, and its sequence of parameter.
    /// </summary>
    public class Reference
    {
        #region Properties
        /// <summary>
        /// Gets or sets the behavior types.
        /// </summary>
        /// <value>The behavior types.</value>
        public IList<string> BehaviorTypes { get; set; }

        /// <summary>
        /// Gets or sets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        public IDictionary<string, string> Parameters { get; set; }
        #endregion
    }
}
