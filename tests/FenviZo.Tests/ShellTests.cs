/*
 * Drives the shell's view models against real services: the device selection dialog,
 * CommonServices disconnection, the support window and the options window. Fake plug-in entries
 * list chosen serial numbers and count plug-in creations; settings are checked after Reload.
 * Product data lives in static ThorlabsProduct fields, so tests set them and reset them in finally
 * blocks.
 */
using System.Configuration;
using FenviZo.Plugin.Model;
using FenviZo.Plugin.Plugin;
using FenviZo.Plugin.Service;
using FenviZo.Shared;
using FenviZo.Shared.Common;
using FenviZo.Shared.Helper;
using FenviZo.Shell.Infrastructure;
using FenviZo.Shell.ViewModel;
using Prism.Events;
using Thorlabs.PluginInterfaces;
using Xunit;

namespace FenviZo.Tests
{
    /// <summary>
    /// The shell's dialogs over its device services and settings. The settings are the program's
    /// user settings file; Reload reads back what the settings provider stored.
    /// </summary>
    [Collection("devices")]
    public class ShellTests
    {
        /// <summary>
        /// Reaches the generated Settings.Default by reflection through the assembly that holds
        /// CommonServices.
        /// </summary>
        private static ApplicationSettingsBase Settings =>
            (ApplicationSettingsBase)typeof(CommonServices).Assembly.GetType("FenviZo.Shell.Properties.Settings")!
                .GetProperty("Default")!.GetValue(null)!;

        /// <summary>
        /// A plug-in entry listing these devices, as the shell asks for them. Their plug-ins share one
        /// controller; each device's CreatePlugin calls are counted.
        /// </summary>
        private class ListedDevicesEntry : PluginEntry
        {
            /// <summary>
            /// Null in entries whose plug-ins are never created.
            /// </summary>
            private readonly PluginControler? controler;
            private readonly string[] serialNumbers;

            public ListedDevicesEntry(PluginControler? controler, params string[] serialNumbers)
            {
                this.controler = controler;
                this.serialNumbers = serialNumbers;
            }

            public Dictionary<string, int> Created { get; } = new Dictionary<string, int>();

            /// <summary>
            /// Either override throws, so a test fails if the shell reaches it.
            /// </summary>
            public override DevicePlugin CreatePlugin() => throw new NotSupportedException();

            public override int GetAvailableDevices(out string devices) => throw new NotSupportedException();

            private DeviceInfo[] GetAvailableDevices() => serialNumbers.Select(sn => new DeviceInfo
            {
                SerialNumber = sn,
                CreatePlugin = () =>
                {
                    // GetValueOrDefault yields 0 the first time, so the first creation counts 1.
                    Created[sn] = Created.GetValueOrDefault(sn) + 1;
                    return new SharedControllerPlugin(controler!);
                },
            }).ToArray();
        }

        private class SharedControllerPlugin : DevicePlugin
        {
            private readonly PluginControler controler;

            public SharedControllerPlugin(PluginControler controler) => this.controler = controler;

            public override PluginControler GetControler() => controler;

            public override DeviceSDK GetDeviceSDK() => throw new NotSupportedException();

            public override IPluginUI GetPluginUI() => throw new NotSupportedException();

            public override void Dispose()
            {
            }
        }

        /// <summary>
        /// Without an entry, the services list one device, SE-01, with no controller.
        /// </summary>
        private static CommonServices Services(PluginEntry? entry = null)
        {
            var services = new CommonServices(new EventAggregator());
            services.GetPluginEntries().Add(entry ?? new ListedDevicesEntry(null, "SE-01"));
            return services;
        }

        [Fact]
        public void FriendlyNamesAreKeptForTheNextRunOnlyWithMultiConnection()
        {
            // A fresh GUID means the reloaded name can only come from this run.
            string name = "Bench " + Guid.NewGuid();
            ThorlabsProduct.IsAllowMultiConnection = true;
            try
            {
                var dialog = new SelectDeviceWindowViewModel(Services());
                dialog.DeviceDetailList[0].FriendlyName = name;
                // Confirming stores the friendly names; Reload then reads them back and new
                // CommonServices see them.
                dialog.ConfirmCommand.Execute(null);

                Settings.Reload();
                Assert.Equal(name, Services().GetAllDevicesDetailList().Single().FriendlyName);
            }
            finally
            {
                ThorlabsProduct.IsAllowMultiConnection = false;
            }
            // With multi-connection off, the listed device has no friendly name.
            Assert.Null(Services().GetAllDevicesDetailList().Single().FriendlyName);
        }

        [Fact]
        public void EachUseOfADeviceAsksItsFactoryAgain()
        {
            var ea = new EventAggregator();
            // Both devices share one EXULUS controller over an SE data service.
            var entry = new ListedDevicesEntry(new EXULUSPluginController(new EXULUS_SEDataService(ea), ea), "SE-01", "HD-01");
            var services = Services(entry);
            services.GetAllDevicesDetailList();

            // ConnectDevice names MessageBox, which needs WPF; disconnecting reaches the plug-in the same way.
            services.DisconnectDevice("SE-01");
            services.DisconnectDevice("HD-01");
            services.DisconnectDevice("SE-01");
            // SE-01 was disconnected twice and each call built a new plug-in, so 2 rather than 1.
            Assert.Equal(2, entry.Created["SE-01"]);
        }

        [Fact]
        public void SupportShowsTheHeaderAndTheLogOfTheConnectedDevice()
        {
            ThorlabsProduct.ProductDescription = "EXULUS-SE1";
            // A GUID serial number keeps the log file name unique for this test.
            ThorlabsProduct.SerialNo = "SE-" + Guid.NewGuid().ToString("N");
            string logFile = $"{ThorlabsProduct.ProductDescription}-{ThorlabsProduct.SerialNo}.txt";
            try
            {
                // The header lists product name, serial number and version, framed by --- lines.
                string header = new SupportWindowViewModel().LogMessage;
                Assert.StartsWith($"Product Name : {ThorlabsProduct.ProductName}{Environment.NewLine}Serial Number : {ThorlabsProduct.SerialNo}{Environment.NewLine}Software Version : {ThorlabsProduct.Version}{Environment.NewLine}---", header);
                Assert.EndsWith("---" + Environment.NewLine, header);

                LogHelper.Error(logFile, "connect lost");
                string log = File.ReadAllText(Path.Combine(LogHelper.LogDirectory, logFile));
                Assert.EndsWith("[ERROR] connect lost" + Environment.NewLine, log);
                // Once the log exists, LogMessage is the header followed by the log's full text.
                Assert.Equal(header + log, new SupportWindowViewModel().LogMessage);
            }
            finally
            {
                // Removes the log and clears the serial number shared through ThorlabsProduct.
                File.Delete(Path.Combine(LogHelper.LogDirectory, logFile));
                ThorlabsProduct.SerialNo = string.Empty;
            }
        }

        [Fact]
        public void OptionsOnAnSeDeviceReachTheDeviceTheLk220AndTheSettings()
        {
            // Only the event aggregator and data service of the connected SE device are used.
            var (ea, ds, _) = Devices.ConnectSE();
            ThorlabsProduct.ProductDescription = "EXULUS-SE1";
            var lk220 = new LK220ConnectService();
            var options = new OptionWindowViewModel(ds, ea, lk220);

            // The two flips are independent: clearing horizontal keeps vertical on.
            options.HorizontalFlipOn = true;
            Assert.True(ds.GetHorizontalFlip());
            options.VerticalFlipOn = true;
            options.HorizontalFlipOn = false;
            Assert.False(ds.GetHorizontalFlip());
            Assert.True(ds.GetVerticalFlip());

            // The window stays within [-10, 70] and min <= max.
            options.LK220TemperatureWindowMax = 100;
            options.LK220TemperatureWindowMin = 80;
            options.LK220TemperatureWindowMax = 20;
            Assert.Equal((70.0, 70.0), (options.LK220TemperatureWindowMin, options.LK220TemperatureWindowMax));
            // Reload shows each change is saved at once.
            Settings.Reload();
            Assert.Equal(70.0, Settings["TemperatureWindowMin"]);
            // -20 is raised to -10, and the new window reaches the LK220 service.
            options.LK220TemperatureWindowMin = -20;
            Assert.Equal(-10.0, lk220.GetTemperatureWindowMin());
            Assert.Equal(70.0, lk220.GetTemperatureWindowMax());
            Settings.Reload();
            Assert.Equal((-10.0, 70.0), ((double)Settings["TemperatureWindowMin"], (double)Settings["TemperatureWindowMax"]));

            // The displayer starts on the SLM's monitor; choosing the other listed screen moves it there.
            Assert.Equal(new[] { "Primary", "SLM" }, options.DisplayItems.Select(d => d.Name));
            Assert.Equal("SLM", options.SelectedDisplay.Name);
            // Choosing Primary moves the displayer to screen (0, 0).
            options.SelectedDisplay = options.DisplayItems[0];
            Assert.Equal((0, 0), ds.GetD2DDisplayerScreenID());
            // The chosen item becomes the selection itself, not a copy.
            Assert.Same(options.DisplayItems[0], options.SelectedDisplay);
        }
    }
}
