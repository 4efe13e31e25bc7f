namespace Allegro.TaskExecution {
    using System;
    using System.Xml.XPath;
    using System.Xml.Serialization;

#if !WIDGETS_1_0_0
    /// <summary>
    /// Invokes the specified RunInContext delegate
    /// </summary>
    public class RunDelegate : Task {
        public RunInContext Execute;

        public RunDelegate() : base() {
        }

        public RunDelegate(RunInContext exec) : base() {
            this.Execute = delegate(IExecutionContext c) { exec(c); };
        }

        #region Overrides

        protected override void ExecuteTask(IExecutionContext context) {
            if (Execute != null) {
                Execute(context);
            }
        }
        #endregion

        #region XmlPersist Support
        // Already provided by the Task Base Class
        #endregion
    }
#endif

    /// <summary>
    /// Invokes the action
    /// </summary>
    public class RunAction : Task {
        private System.Threading.SynchronizationContext _syncContext;
        bool _invokeOnCurrentThread;
        public Action ExecuteAction { get; set; }

        public bool InvokeActionOnCurrentThread {
            get { return _invokeOnCurrentThread; }
            set {
                _invokeOnCurrentThread = value;
                if (_invokeOnCurrentThread) {
                    _syncContext = System.Threading.SynchronizationContext.Current;
                }
            }
        }

        public RunAction() : base() {
            InvokeActionOnCurrentThread = false;
        }
        public RunAction(Action exec, bool invokeActionOnCurrentThread) : base() {
            ExecuteAction = exec;
            InvokeActionOnCurrentThread = invokeActionOnCurrentThread;
        }

        #region Overrides

        protected override void ExecuteTask(IExecutionContext context) {
            if (ExecuteAction != null) {
                if (_syncContext == null) {
                    ExecuteAction();
                } else {
                    System.Threading.SendOrPostCallback callback = delegate(Object o) {
                        ExecuteAction();
                    };
                    _syncContext.Send(callback, context);
                }
            }
        }
        #endregion

        #region XmlPersist Support
        // Already provided by the Task Base Class
        #endregion
    }

    [Serializable]
    [XmlType]
    public abstract class Task<TData> : Task, ITask<TData>, IIdentity where TData : IExecutionContext {
        protected abstract void ExecuteTask(TData data);

        public void Execute(TData data) { base.Execute(data); }
        protected sealed override void ExecuteTask(IExecutionContext context) {
            if (context is TData)
                ExecuteTask((TData)context);
        }

    }

    public class RunAction<T> : Task<T> where T : IExecutionContext {
        private System.Threading.SynchronizationContext _syncContext;
        bool _invokeOnCurrentThread;
        public Action<T> ExecuteAction { get; set; }

        public bool InvokeActionOnCurrentThread {
            get { return _invokeOnCurrentThread; }
            set {
                _invokeOnCurrentThread = value;
                if (_invokeOnCurrentThread) {
                    _syncContext = System.Threading.SynchronizationContext.Current;
                }
            }
        }

        public RunAction() : base() {
            InvokeActionOnCurrentThread = false;
        }
        public RunAction(Action<T> exec, bool invokeActionOnCurrentThread) : base() {
            ExecuteAction = exec;
            InvokeActionOnCurrentThread = invokeActionOnCurrentThread;
        }

        #region Overrides

        protected override void ExecuteTask(T context) {
            if (ExecuteAction != null) {
                if (_syncContext == null) {
                    ExecuteAction(context);
                } else {
                    System.Threading.SendOrPostCallback callback = delegate(Object o) {
                        if (o is T) {
                            ExecuteAction((T)o);
                        }
                    };
                    _syncContext.Send(callback, context);
                }
            }
        }
        #endregion

        #region XmlPersisit Support
        // Already provided by the Task Base Class
        #endregion
    }
}
