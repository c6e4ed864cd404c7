// Stand-in for Prism (not served here): an Application that starts the container, modules and main window.
using System.Windows;
using Prism.Ioc;
using Prism.Modularity;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        private readonly UnityContainerExtension _container = new UnityContainerExtension();

        public IContainerProvider Container => _container;

        /// <summary>Runs the start sequence, makes the shell the main window, calls OnInitialized and shows the window.</summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Window shell = (Window)PrismStart.Run(_container, ConfigureViewModelLocator, RegisterTypes, ConfigureModuleCatalog, CreateShell)!;
            MainWindow = shell;
            OnInitialized();
            shell.Show();
        }

        protected abstract Window CreateShell();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void ConfigureViewModelLocator()
        {
        }

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        protected virtual void OnInitialized()
        {
        }
    }
}
