/*
 * Starts the shell: registers the shared device services, loads the plug-in module, uses the
 * plug-in's view to view-model rule, applies the saved theme and language, hands the plug-in's
 * entry to the device services and shows the main window. On exit it tells the plug-in to close
 * the SLM screen's displayer.
 */
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using FenviZo.Plugin;
using FenviZo.Plugin.Plugin;
using FenviZo.Shared;
using FenviZo.Shared.Event;
using FenviZo.Shared.Interfaces;
using FenviZo.Shared.Localization;
using FenviZo.Shell.Infrastructure;
using FenviZo.Shell.Localization;
using FenviZo.Shell.View;
using Thorlabs.PluginInterfaces;

namespace FenviZo.Shell
{
    public partial class App : PrismApplication
    {
        protected override Window CreateShell()
        {
            // The theme and language are set before the main window's XAML reads them.
            ApplicationTheme.SetFontFamily();
            ApplicationTheme.SetColorStyle(Shell.Properties.Settings.Default.ColorStyle == "Light" ? ColorStyle.LightStyle : ColorStyle.DarkStyle);
            LocalizationManager.GetInstance().AddListener(LocalizationService.GetInstance());
            LocalizationManager.GetInstance().SetLanguage(Shell.Properties.Settings.Default.Language);
            return Container.Resolve<MainWindow>();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<ICommonServices, CommonServices>();
        }

        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            moduleCatalog.AddModule<PluginModule>();
        }

        protected override void ConfigureViewModelLocator()
        {
            base.ConfigureViewModelLocator();
            XplatFormBootstrapper.SetViewModelLocatorRule();
        }

        protected override void OnInitialized()
        {
            // The named entry is registered by PluginModule, so it resolves only once the modules
            // are loaded.
            var commonServices = (CommonServices)Container.Resolve<ICommonServices>();
            commonServices.GetPluginEntries().Add(Container.Resolve<PluginEntry>("EXULUSPluginEntry"));
            base.OnInitialized();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Container.Resolve<IEventAggregator>().GetEvent<DestroyD2DDisplayerEvent>().Publish();
            base.OnExit(e);
        }
    }
}
