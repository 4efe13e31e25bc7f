/*
 * Creates view models by reflection and fills each constructor parameter from the dependency
 * container. BuildInstance requires exactly one public constructor and throws
 * ViewModelFactoryException otherwise. Both public overloads pass no override type or argument, so
 * every parameter is resolved from the container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GALDALOR.Commons.ComponentModel;

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    public class ViewModelFactory : IViewModelFactory
    {
        private readonly IContainerFacade _containerFacade;

        public ViewModelFactory(IContainerFacade containerFacade)
        {
            _containerFacade = containerFacade;
        }

        public TViewModel CreateViewModel<TViewModel>() where TViewModel : ViewModelBase
        {
            return (TViewModel)BuildInstance(typeof(TViewModel), null, null);
        }

        public object CreateViewModel(Type type)
        {
            return BuildInstance(type, null, null);
        }

        /// <summary>
        /// Create a new instance of the requested <paramref name="viewModelType"/>, taking into consideration that the specified constructor
        /// parameters of the supplied <paramref name="argument"/> should be used instead of resolving the dependency in the container.
        /// </summary>                                                                                                           
        private object BuildInstance(Type viewModelType, Type inputParameterType, object argument)
        {
            // GetConstructors returns only public instance constructors, so a type with only
            // private or protected constructors counts as having none.
            var ctorInfos = viewModelType.GetConstructors();

            if (ctorInfos.Length > 1)
                throw new ViewModelFactoryException($"{viewModelType.Name} should define only one constructor.");

            if (ctorInfos.Length == 0)
                throw new ViewModelFactoryException($"{viewModelType.Name} have to define a public constructor.");

            var ctorInfo = ctorInfos[0];
            var parameterInfos = ctorInfo.GetParameters();
            var injected = new List<object>(parameterInfos.Length+1);

            foreach (var parameterInfo in parameterInfos)
            {
                // When an override type is given, every parameter whose type accepts it (the same
                // type, a base class or an interface) receives the argument instead of a container
                // lookup. Several matching parameters all receive the same argument.
                if (inputParameterType != null && parameterInfo.ParameterType.IsAssignableFrom(inputParameterType))
                {
                    injected.Add(argument);
                }
                else
                {
                    injected.Add(_containerFacade.Resolve(parameterInfo.ParameterType));
                }
            }

            // Arguments are passed in parameter order. Because exactly one public constructor
            // exists, a null resolved value still binds to that constructor.
            return Activator.CreateInstance(viewModelType, injected.ToArray());
        }
    }
}
