// Stand-in for Prism (not served here): starts the container, modules and shell without an Application of its own.
using System.Windows;
using Prism.Ioc;
using Prism.Modularity;

namespace Prism.Unity
{
    public abstract class PrismBootstrapper
    {
        private readonly UnityContainerExtension _container = new UnityContainerExtension();

        public IContainerProvider Container => _container;

        public void Run()
        {
            PrismStart.Run(_container, ConfigureViewModelLocator, RegisterTypes, ConfigureModuleCatalog, CreateShell);
        }

        protected abstract DependencyObject CreateShell();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void ConfigureViewModelLocator()
        {
        }

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }
    }
}
