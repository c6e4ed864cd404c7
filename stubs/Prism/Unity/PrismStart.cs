// Stand-in for Prism (not served here): the start sequence shared by PrismApplication and PrismBootstrapper.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace Prism.Unity
{
    internal static class PrismStart
    {
        /// <summary>
        /// Makes container the global one, registers the event aggregator and region manager,
        /// runs the program's registrations, initialises the catalog's modules (RegisterTypes,
        /// then OnInitialized) and returns the shell.
        /// </summary>
        internal static DependencyObject? Run(IContainerExtension container, Action configureViewModelLocator,
            Action<IContainerRegistry> registerTypes, Action<IModuleCatalog> configureModuleCatalog, Func<DependencyObject?> createShell)
        {
            ContainerLocator.SetContainerExtension(container);
            container.RegisterInstance(typeof(IEventAggregator), new EventAggregator());
            container.RegisterInstance(typeof(IRegionManager), new RegionManager());
            configureViewModelLocator();
            registerTypes(container);

            var moduleCatalog = new ModuleCatalog();
            container.RegisterInstance(typeof(IModuleCatalog), moduleCatalog);
            configureModuleCatalog(moduleCatalog);
            foreach (Type moduleType in moduleCatalog.Modules)
            {
                var module = (IModule)container.Resolve(moduleType);
                module.RegisterTypes(container);
                module.OnInitialized(container);
            }

            return createShell();
        }
    }
}
