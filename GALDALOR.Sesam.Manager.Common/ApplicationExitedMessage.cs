namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// 程序退出后发生的事件
    /// </summary>
    public class ApplicationExitedMessage
    {
        /// <summary>
        /// Gets or sets 程序退出码.
        /// </summary>
        public int ExitCode { get; set; }
    }
}
