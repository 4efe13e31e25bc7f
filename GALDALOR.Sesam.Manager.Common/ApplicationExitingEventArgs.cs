using System;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// 应用正退出
    /// </summary>
    public class ApplicationExitingEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether  要不要取消退出.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
