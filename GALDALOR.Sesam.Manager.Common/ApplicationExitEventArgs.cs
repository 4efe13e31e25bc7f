using System;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// 应用退出 参数
    /// </summary>
    public class ApplicationExitEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref= "ApplicationExitEventArgs"/> class.
        /// </summary>
        /// <param name="exitCode">程序退出时代表的返回值</param>
        public ApplicationExitEventArgs(int exitCode)
        {
            // ExitCode has a private setter, so the code passed here stays fixed for every handler
            // that reads these args.
            this.ExitCode = exitCode;
        }

        /// <summary>
        /// 程序退出时代表的返回值
        /// </summary>
        public int ExitCode { get; private set; }
    }
}
