namespace GALDALOR.Sesam.Manager.Task
{
    /// <summary>
    /// Stores the current CallBack result
    /// </summary>
    public class CallBackStatus
    {
        /// <summary>
        /// Initializes a new instance of the CallBackStatus class.
        /// </summary>
        public CallBackStatus()
        {
            // A new status reports success with an empty message until a callback changes it.
            Result = CallBackResult.Success;
            ErrorMessage = string.Empty;
        }

        /// <summary>
        /// CallBack Result
        /// </summary>
        public CallBackResult Result { get; set; }

        /// <summary>
        /// CallBack Error Message
        /// </summary>
        public string ErrorMessage { get; set; }
    }

    public enum CallBackResult
    {
        Success,
        Fail,
        Error
    }
}
