#region Using Directives

using System;
using System.Reflection;
using System.Windows;

#endregion

namespace GALDALOR.Sesam.Manager.Presentation.Core
{
    /// <summary>
    /// Standard View Factory
    /// </summary>
    public class ViewFactory : IViewFactory
    {
        #region Fields

        private readonly IViewModelFactory _viewModelFactory;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewFactory"/> class.
        /// </summary>
        /// <param name="viewModelFactory">The view model factory.</param>
        public ViewFactory(
            IViewModelFactory viewModelFactory)
        {
            _viewModelFactory = viewModelFactory;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates the window.
        /// </summary>
        /// <typeparam name="TViewModel">The type of the view model.</typeparam>
        /// <returns></returns>
        public object CreateWindow<TViewModel>() where TViewModel : ViewModelBase
        {
            // The view model comes from the injected factory, so its dependencies are resolved
            // before the view is built.
            TViewModel model = _viewModelFactory.CreateViewModel<TViewModel>();
            object window = CreateViewInternal(model);
            return window;
        }

        /// <summary>
        /// Creates the window.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        /// <returns></returns>
        public object CreateWindow(ViewModelBase viewModel)
        {
            var window = CreateViewInternal(viewModel);
            return window;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Creates the view internal.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        /// <returns></returns>
        private object CreateViewInternal(ViewModelBase viewModel)
        {
            string viewId = viewModel.GetType().AssemblyQualifiedName;
            if (!string.IsNullOrEmpty(viewId))
            {
                // Every "Model" in the full name is removed, including in namespace and assembly
                // names. E.g. "App.FooViewModel, App" becomes "App.FooView, App".
                viewId = viewId.Replace("Model", string.Empty);
                var viewType = Type.GetType(viewId);
                if (viewType == null)
                {
                    throw new InvalidOperationException(string.Format("Cannot locate view :{0}", viewId));
                }
                object view = null;
                try
                {
                    view = Activator.CreateInstance(viewType);
                    // Only FrameworkElement views receive the view model as DataContext; other
                    // objects are returned without it.
                    var dependencyObject = view as FrameworkElement;
                    if (dependencyObject != null)
                    {
                        dependencyObject.DataContext = viewModel;
                    }
                }
                catch (TargetInvocationException ex)
                {
                    throw new ViewFactoryException(viewType, ex);
                }
                return view;
            }

            // With no assembly-qualified name, the view model itself is returned in place of a
            // view.
            return viewModel;
        }

        #endregion
    }

    /// <summary>
    /// View Factory Exception
    /// </summary>
    public class ViewFactoryException : Exception
    {
        public ViewFactoryException(Type type, Exception innerException)
            : base(string.Format("View {0} cannot be located.", type), innerException)
        {
            
        }
    }
}
