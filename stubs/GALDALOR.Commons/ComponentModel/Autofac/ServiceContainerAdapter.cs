// Stands in for the maker's GALDALOR.Commons.ComponentModel.Autofac adapter; hands the work on to Autofac 4.9.
using System;
using System.Collections.Generic;
using Autofac;

namespace GALDALOR.Commons.ComponentModel.Autofac
{
    public class ServiceContainerAdapter : IContainerAdapter
    {
        private readonly ContainerBuilder _builder = new ContainerBuilder();
        private readonly HashSet<Type> _registered = new HashSet<Type>();
        private readonly Dictionary<Guid, ILifetimeScope> _scopes = new Dictionary<Guid, ILifetimeScope>();
        private readonly object _lock = new object();
        private IContainer _container;

        public ServiceContainerAdapter()
        {
            _builder.RegisterInstance(this).As<IContainerFacade>().As<IContainerAdapter>();
            _registered.Add(typeof(IContainerFacade));
            _registered.Add(typeof(IContainerAdapter));
        }

        /// <summary>Registers TTo as TFrom unless TFrom is known already; after the first resolve the container is updated.</summary>
        public void RegisterTypeIfMissing<TFrom, TTo>(ServiceLifetimeOption lifetime) where TTo : TFrom
        {
            lock (_lock)
            {
                if (!_registered.Add(typeof(TFrom)))
                {
                    return;
                }
                var builder = _container == null ? _builder : new ContainerBuilder();
                var registration = builder.RegisterType<TTo>().As<TFrom>();
                if (lifetime == ServiceLifetimeOption.Singleton)
                {
                    registration.SingleInstance();
                }
                else
                {
                    registration.InstancePerLifetimeScope();
                }
                if (_container != null)
                {
                    builder.Update(_container);
                }
            }
        }

        public T Resolve<T>()
        {
            return Root.Resolve<T>();
        }

        public T Resolve<T>(Guid scopeId)
        {
            return GetScope(scopeId).Resolve<T>();
        }

        public T TryResolve<T>()
        {
            object value;
            return Root.TryResolve(typeof(T), out value) ? (T)value : default(T);
        }

        public T TryResolve<T>(Guid scopeId)
        {
            object value;
            return GetScope(scopeId).TryResolve(typeof(T), out value) ? (T)value : default(T);
        }

        public object Resolve(Type type)
        {
            return Root.Resolve(type);
        }

        public void ReleaseServiceLifeTimeScope(Guid scopeId)
        {
            ILifetimeScope scope;
            lock (_lock)
            {
                if (!_scopes.TryGetValue(scopeId, out scope))
                {
                    return;
                }
                _scopes.Remove(scopeId);
            }
            scope.Dispose();
        }

        private IContainer Root
        {
            get
            {
                lock (_lock)
                {
                    return _container ?? (_container = _builder.Build());
                }
            }
        }

        private ILifetimeScope GetScope(Guid scopeId)
        {
            var root = Root;
            lock (_lock)
            {
                ILifetimeScope scope;
                if (!_scopes.TryGetValue(scopeId, out scope))
                {
                    scope = root.BeginLifetimeScope(scopeId);
                    _scopes.Add(scopeId, scope);
                }
                return scope;
            }
        }
    }
}
