/*
 * Boots the plugin when a host loads it without a container, and creates data services and plugins
 * per device family. The parameterless entry constructor runs a Prism bootstrapper. That
 * bootstrapper hands its container to the entry, registers shared services and builds the first
 * plugin. The standalone constructor takes an existing container instead. Devices are listed as
 * serial/description pairs. Each listed device gets a factory that picks the HD or SE data
 * service, closes the previously used family's device, and returns that family's cached plugin.
 */
using Prism.Unity;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using FenviZo.Plugin.Model;
using FenviZo.Plugin.Service;
using FenviZo.Shared.Common;
using FenviZo.Shared.Interfaces;
using Prism.Ioc;
using FenviZo.Shared.DeviceDataService;
using Thorlabs.PluginInterfaces;
using FenviZo.Shared;

namespace FenviZo.Plugin.Plugin
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class XplatFormBootstrapper : PrismBootstrapper
    {
        private DevicePlugin plugin;
        private PluginEntry entry;
        public XplatFormBootstrapper(PluginEntry entry) 
        {
            this.entry = entry;
        }

        protected override DependencyObject CreateShell()
        {
            // The host asks for the main view after it connected a device: the views need the device's screen.
            return null;
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The container has to reach the entry before CreatePlugin on the last line of this
            // method, because CreatePluginInternal resolves everything from it.
            IContainerExtension containerExtension = Container.Resolve<IContainerExtension>();
            entry.GetType().GetMethod("InjectContianerExtension", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(entry, new object[] { containerExtension });
            // Registered under a name, so resolving PluginEntry requires that name.
            containerRegistry.RegisterInstance(typeof(PluginEntry), entry, nameof(EXULUSPluginEntry));
            containerRegistry.RegisterSingleton<ILK220ConnectService, LK220ConnectService>();
            containerRegistry.RegisterSingleton(typeof(ImageService));
            new PluginModule().OnInitialized(Container);
            plugin = entry.CreatePlugin();
        }

        protected override void ConfigureViewModelLocator()
        {
            base.ConfigureViewModelLocator();
            SetViewModelLocatorRule();
        }

        /// <summary>
        /// The view to view-model rule of the plug-in's views, which the shell uses too.
        /// </summary>
        public static void SetViewModelLocatorRule()
        {
            // For example, "A.View.MainView" becomes "A.ViewModel.MainView" plus "Model", giving
            // "A.ViewModel.MainViewModel", while "A.View.Settings" gets "ViewModel" appended.
            // GetType is called with throwOnError set, so a view without a matching view-model
            // throws.
            Prism.Mvvm.ViewModelLocationProvider.SetDefaultViewTypeToViewModelTypeResolver((viewType) =>
            {
                var newFullName = viewType.FullName;
                newFullName = newFullName.Replace(".View.", ".ViewModel.");

                var suffix = newFullName.EndsWith("View") ? "Model" : "ViewModel";

                var viewModelFullName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", newFullName, suffix);
                return viewType.Assembly.GetType(viewModelFullName, true);
            });
        }
    }

    public class EXULUSPluginEntry : PluginEntry
    {
        private string _lastTypeKey;
        /// <summary>
        /// One data service and plugin pair per type key ("HD" or "SE"), created on first use and
        /// kept for the life of the entry.
        /// </summary>
        private readonly Dictionary<string, (EXULUSDataService dataService, DevicePlugin plugin)> _deviceCache
            = new Dictionary<string, (EXULUSDataService, DevicePlugin)>();
        private IContainerExtension container;
        /// <summary>
        /// Static and overwritten by whichever constructor ran last; the controller reads it to
        /// decide whether to publish connection events.
        /// </summary>
        public static bool IsStandAlone = false;
        public EXULUSPluginEntry(IContainerExtension container)
        {
            IsStandAlone = true;
            PluginExtension.Init(true);
            this.container = container;
            this.container.RegisterSingleton(typeof(ImageService));
        }

        public EXULUSPluginEntry()
        {
            IsStandAlone = false;
            PluginExtension.Init(false);
            XplatFormBootstrapper bootstrapper = new XplatFormBootstrapper(this);
            bootstrapper.Run();
        }

        public override DevicePlugin CreatePlugin()
        {
            // Returns the plugin of the most recently used family, or builds the SE one when none
            // has been used yet, because a null product name maps to "SE".
            if (_lastTypeKey != null && _deviceCache.TryGetValue(_lastTypeKey, out var cached))
                return cached.plugin;
            return CreatePluginInternal(null);
        }

        /// <summary>
        /// Create or retrieve a cached plugin for the specific device identified by productName.
        /// When the type key changes, the previously used device is closed and the new one's
        /// DataService instance is used from the start.
        /// </summary>
        private DevicePlugin CreatePluginInternal(string productName)
        {
            // Only the presence of "HD" in the product name matters: any name containing it, such
            // as one ending in "-HD2", gives "HD"; a null or other name gives "SE".
            string typeKey = productName?.Contains("HD") == true ? "HD" : "SE";

            // When the family changes, the old family's device is closed before the new one's data
            // service becomes current.
            if (_lastTypeKey != null && _lastTypeKey != typeKey
                && _deviceCache.TryGetValue(_lastTypeKey, out var prevEntry))
                prevEntry.dataService.TryCloseDevice();

            if (!_deviceCache.TryGetValue(typeKey, out var entry))
            {
                EXULUSDataService ds = typeKey == "HD"
                    ? container.Resolve<EXULUS_HDxDataService>()
                    : container.Resolve<EXULUS_SEDataService>();
                // Registering the concrete type makes later resolves of EXULUS_HDxDataService or
                // EXULUS_SEDataService return this same instance.
                container.RegisterInstance(ds.GetType(), ds);

                EXULUSPlugin plugin = container.Resolve<EXULUSPlugin>((typeof(EXULUSDataService), ds));
                entry = (ds, plugin);
                _deviceCache[typeKey] = entry;
            }

            // Runs on every call, cached or not, so that the container and the image service
            // always point at the family that was used last.
            container.RegisterInstance(typeof(EXULUSDataService), entry.dataService);
            container.Resolve<ImageService>().SetDataService(entry.dataService);

            _lastTypeKey = typeKey;
            if (productName != null)
                ThorlabsProduct.ProductDescription = productName;
            return entry.plugin;
        }

        public override int GetAvailableDevices(out string devices)
        {
            DeviceInfo[] deviceInfos = GetAvailableDevices();
            devices = string.Join(",", deviceInfos.Select(d => d.SerialNumber));
            return deviceInfos.Length;
        }

        private void InjectContianerExtension(IContainerExtension containerExtension)
        {
            this.container = containerExtension;
        }

        /// <summary>
        /// Enumerate all connected EXULUS devices (both SE and HD).
        /// Each DeviceInfo carries its own lazy CreatePlugin factory.
        /// </summary>
        private DeviceInfo[] GetAvailableDevices()
        {
            var availableDevices = new List<DeviceInfo>();
            string buffer = string.Empty;
            if (EXULUSDataService.TryListAllDevices(ref buffer) > 0)
            {
                var snFullList = buffer.Split(',');
                // The buffer holds serial and description in alternating order, so "S1,D1,S2,D2"
                // yields two devices; a trailing unpaired entry is skipped by the bound.
                for (int i = 0; i < snFullList.Length - 1; i += 2)
                {
                    string rawDesc = snFullList[i + 1];
                    string modelName = ExtractModelName(rawDesc);
                    availableDevices.Add(new DeviceInfo
                    {
                        SerialNumber = snFullList[i],
                        Product      = modelName,
                        CreatePlugin = () => CreatePluginInternal(modelName),
                    });
                }
            }
            return availableDevices.ToArray();
        }

        private static string ExtractModelName(string rawDescription)
        {
            // Only descriptions containing "HD" are searched; the description is split on '&' and
            // the first token containing "HD" is returned, so "x&y-HD&z" gives "y-HD", and every
            // other case gives "EXULUS-SE1".
            if (string.IsNullOrEmpty(rawDescription)) return "EXULUS-SE1";
            if (!rawDescription.Contains("HD")) return "EXULUS-SE1";
            foreach (var token in rawDescription.Split('&'))
                if (token.Contains("HD")) return token;
            return "EXULUS-SE1";
        }
    }
}
