/*
 * Gives the host a controller, an SDK wrapper and a UI for one EXULUS data service. Each part is
 * resolved from the Prism container the first time it is asked for, then cached and returned on
 * every later call. The controller and the SDK are resolved with this plugin's own data service
 * passed as a typed override, so both work on the same device instance that the entry created this
 * plugin for.
 */
using FenviZo.Plugin.Localization;
using FenviZo.Plugin.Model;
using FenviZo.Plugin.Plugin;
using FenviZo.Shared.DeviceDataService;
using FenviZo.Shared.Event;
using FenviZo.Shared.Interfaces;
using FenviZo.Shared.Localization;
using Thorlabs.PluginInterfaces;
using Prism.Ioc;
using System.Windows;
using FenviZo.Shared;
using FenviZo.Plugin.Service;
using Prism.Events;

namespace FenviZo.Plugin.Plugin
{
    public class EXULUSPlugin : DevicePlugin
    {
        private PluginControler controller;
        private IPluginUI ui;
        private DeviceSDK sdk;
        private IContainerExtension container;
        private EXULUSDataService dataService;

        public EXULUSPlugin(EXULUSDataService dataService, IContainerExtension container)
        {
            this.container = container;
            this.dataService = dataService;
        }

        public override void Dispose()
        {           
        }

        public override PluginControler GetControler()
        {
            if (controller == null)
            {
                // The override ties the controller to this plugin's data service rather than to
                // whatever instance the container currently holds for that type.
                controller = container.Resolve<EXULUSPluginController>((typeof(DataService), dataService));
            }
            return controller;
        }

        public override DeviceSDK GetDeviceSDK()
        {
            if (sdk == null)
            {
                sdk = container.Resolve<EXULUSSDK>((typeof(DataService), dataService));
            }
            return sdk;
        }

        public override IPluginUI GetPluginUI()
        {
            if (ui == null)
            {
                // No override is given here, so the UI gets its dependencies from the container's
                // current registrations.
                ui = container.Resolve<EXULUSPluginUI>();
            }
            return ui;
        }
    }
}
