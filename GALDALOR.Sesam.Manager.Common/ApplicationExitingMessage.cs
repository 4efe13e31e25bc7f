namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// Publish 的消息
    /// </summary>
    public class ApplicationExitingMessage
    {
        /// <summary>
        /// Gets or sets a value indicating whether 要不要取消退出.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
