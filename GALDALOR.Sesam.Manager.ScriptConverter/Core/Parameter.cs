namespace GALDALOR.Sesam.Manager.ScriptConverter.Core
{
    #region Class ****
    /// <summary>
    /// Define a parameter that saves the name of parameter and its value.
    /// </summary>
    public class Parameter
    {
        #region Properties

        /// <summary>
        /// Gets or sets the name of parameter.
        /// </summary>
        /// <value>
        /// The name of parameter.
        /// </value>     
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value of parameter.
        /// </summary>
        /// <value>
        /// The value of parameter.
        /// </value> 
        public string Value { get; set; }

        #endregion
    }
    #endregion
}
