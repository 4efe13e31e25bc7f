using System;

namespace GALDALOR.Sesam.Manager.Common
{
    /// <summary>
    /// 应用服务
    /// </summary>
    public abstract class ApplicationServiceBase : IApplicationService
    {
        /// <summary>
        /// The event aggregator.
        /// </summary>
        private readonly IEventAggregator eventAggregator;
        /// <summary>
        /// Set once by Exit and never cleared, so after exiting starts, CanExit answers yes without
        /// asking anyone and later Exit calls return early.
        /// </summary>
        private bool isExiting;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationServiceBase"/> class.
        /// </summary>
        /// <param name="eventAggregator"> 事件聚合器 </param>
        public ApplicationServiceBase(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
        }

        /// <summary>
        /// 应用退出
        /// </summary>
        public event EventHandler<ApplicationExitEventArgs> ApplicationExit;

        /// <summary>
        /// 应用正退出
        /// </summary>
        public event EventHandler<ApplicationExitingEventArgs> ApplicationExiting;

        /// <summary>
        /// 询问是否可以退出
        /// </summary>
        /// <returns>可不可以退出</returns>
        public bool CanExit()
        {
            // Once exiting has started, no exiting message or event is raised again and the answer
            // is always true.
            if (isExiting)
            {
                return true;
            }

            // Raise Exiting
            var exitingMessage = new ApplicationExitingMessage();
            // Aggregator subscribers get the first say: if any of them sets Cancel, the
            // ApplicationExiting event is not raised at all.
            this.eventAggregator.Publish(exitingMessage);
            if (exitingMessage.Cancel)
            {
                return false;
            }

            var exitingArgs = new ApplicationExitingEventArgs();
            this.RaiseApplicationExiting(exitingArgs);

            return !exitingArgs.Cancel;
        }

        /// <summary>
        /// 退出应用程序，并返回指定的错误码。
        /// </summary>
        /// <param name="exitCode">退出代码</param>
        public void Exit(int exitCode)
        {
            if (this.isExiting)
            {
                return;
            }

            // The flag is set before ExitCore and the notifications, so a handler that calls Exit
            // again during them is ignored rather than re-entering.
            this.isExiting = true;

            // ExitCore runs before the exited message and the ApplicationExit event. If it throws,
            // neither is raised, but isExiting stays set.
            this.ExitCore(exitCode);

            // Raise Exited Event
            var exitedMessage = new ApplicationExitedMessage { ExitCode = exitCode };
            this.eventAggregator.Publish(exitedMessage);

            // Raise Exit
            var exitingArgs = new ApplicationExitEventArgs(exitCode);
            this.RaiseApplicationExit(exitingArgs);
        }

        /// <summary>
        /// 请求退出应用程序，并返回指定的错误码。
        /// </summary>
        /// <param name="exitCode">返回值.</param>
        /// <returns>是否可以退出</returns>
        public bool RequestExit(int exitCode)
        {
            // While already exiting, CanExit returns true and Exit returns early, so a repeated
            // request reports true without doing anything.
            bool canExit = this.CanExit();
            if (canExit)
            {
                this.Exit(exitCode);
            }

            return canExit;
        }

        /// <summary>
        /// 触发应用程序退出
        /// </summary>
        /// <param name="args"> 
        /// 应用程序退出 参数
        /// </param>
        protected void RaiseApplicationExit(ApplicationExitEventArgs args)
        {
            // Copied to a local so the null check and the call use the same delegate even if a
            // handler is removed in between.
            var handler = this.ApplicationExit;

            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// 触发退出程序
        /// </summary>
        /// <param name="args">退出程序参数</param>
        protected void RaiseApplicationExiting(ApplicationExitingEventArgs args)
        {
            var handler = this.ApplicationExiting;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// 退出命令
        /// </summary>
        /// <param name="exitCode">退出代码</param>
        protected abstract void ExitCore(int exitCode);
    }
}
