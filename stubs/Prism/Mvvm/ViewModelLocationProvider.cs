// Stand-in for Prism (not served here): finds and creates the view model of a view.
using Prism.Ioc;

namespace Prism.Mvvm
{
    public static class ViewModelLocationProvider
    {
        // No rule until the program sets one: a view is then left without a view model.
        private static Func<Type, Type?> _viewTypeToViewModelType = _ => null;

        public static void SetDefaultViewTypeToViewModelTypeResolver(Func<Type, Type> viewTypeToViewModelTypeResolver)
        {
            _viewTypeToViewModelType = viewTypeToViewModelTypeResolver;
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
                setDataContextCallback(view, ContainerLocator.Container.Resolve(viewModelType));
            }
        }
    }
}
