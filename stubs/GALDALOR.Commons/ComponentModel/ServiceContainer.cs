// Stands in for the maker's GALDALOR.Commons.ComponentModel service location (container adapter, bootstrapper, lifetimes).
using System;

namespace GALDALOR.Commons.ComponentModel
{
    public enum ServiceLifetimeOption
    {
        Singleton,
        Scoped,
        PerContainer
    }

    public interface IServiceProvider
    {
    }

    public interface IContainerFacade
    {
        object Resolve(Type type);
        T TryResolve<T>();
    }

    public interface IContainerAdapter : IContainerFacade
    {
        void RegisterTypeIfMissing<TFrom, TTo>(ServiceLifetimeOption lifetime) where TTo : TFrom;
        T Resolve<T>();
        T Resolve<T>(Guid scopeId);
        T TryResolve<T>(Guid scopeId);
        void ReleaseServiceLifeTimeScope(Guid scopeId);
    }

    public static class ServiceContainer
    {
        public static IContainerAdapter Current { get; internal set; }
    }

    public abstract class ServiceContainerBootstrapper
    {
        protected IContainerAdapter Container { get; private set; }

        protected abstract IContainerAdapter CreateContainer();

        protected virtual void ConfigureServices()
        {
        }

        protected virtual void RunCore()
        {
        }

        public void Run()
        {
            Container = CreateContainer();
            ServiceContainer.Current = Container;
            ConfigureServices();
            RunCore();
        }
    }
}
