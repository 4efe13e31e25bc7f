using System;
using System.Windows;
using System.Windows.Threading;
using GALDALOR.Sesam.Manager.Common;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    public class DispatcherService : IDispatcherService
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherService()
        {
            _dispatcher = Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher;
        }

        public void Invoke(Action action)
        {
            if (_dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                _dispatcher.Invoke(action);
            }
        }

        public bool CheckAccess()
        {
            return _dispatcher.CheckAccess();
        }
    }
}
