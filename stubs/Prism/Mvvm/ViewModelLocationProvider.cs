// Stand-in for Prism (not served here): finds and creates the view model of a view.
using Prism.Ioc;

namespace Prism.Mvvm
{
    public static class ViewModelLocationProvider
    {
        // No rule until the program sets one: a view is then left without a view model.
        private static Func<Type, Type?> _viewTypeToViewModelType = _ => null;
        private static Func<Type, object> _viewModelFactory = type => ContainerLocator.Container.Resolve(type);

        public static void SetDefaultViewTypeToViewModelTypeResolver(Func<Type, Type> viewTypeToViewModelTypeResolver)
        {
            _viewTypeToViewModelType = viewTypeToViewModelTypeResolver;
        }

        public static void SetDefaultViewModelFactory(Func<Type, object> viewModelFactory)
        {
            _viewModelFactory = viewModelFactory;
        }

        /// <summary>
        /// Creates the view model that the rule gives for the view's type and hands it to
        /// setDataContextCallback(view, viewModel).
        /// </summary>
        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContextCallback)
        {
            Type? viewModelType = _viewTypeToViewModelType(view.GetType());
            if (viewModelType != null)
            {
                setDataContextCallback(view, _viewModelFactory(viewModelType));
            }
        }
    }
}
