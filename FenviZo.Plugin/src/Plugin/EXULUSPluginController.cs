/*
 * Connects and disconnects the device through the shared data service and tracks the connection in
 * its own flag. A failed open is reported to the user as a localized warning over the main window
 * and leaves the flag false. A successful open records the serial number globally. Both Connect
 * and Disconnect publish a ConnectDeviceEvent, but only when the plugin runs standalone.
 */
using System;
using System.Windows;
using FenviZo.Plugin.Localization;
using FenviZo.Plugin.Model;
using FenviZo.Plugin.Plugin;
using FenviZo.Shared;
using FenviZo.Shared.Event;
using FenviZo.Shared.Localization;
using Thorlabs.PluginInterfaces;
using Prism.Events;

namespace FenviZo.Plugin.Plugin
{
    public class EXULUSPluginController : PluginControler
    {
        private string id = string.Empty;
        private LocalizationManager localizationManager;
        private EXULUSDataService dataSerivce;
        private bool isConnect;
        private IEventAggregator eventAggregator;

        public EXULUSPluginController(EXULUSDataService dataService, IEventAggregator ea)
        {
            this.dataSerivce = dataService;
            localizationManager = Shared.Localization.LocalizationManager.GetInstance();
            eventAggregator = ea;
        }

        public override void Connect(string id)
        {
            // A second Connect while already connected is ignored, even when it names a different
            // id.
            if (isConnect == true)
                return;
           
            int result = dataSerivce.TryOpenDevice(id);
            if (result != 0)
            {
                PluginLocalziationKey key;
                // Each known error code from TryOpenDevice maps to a message key, and any other
                // nonzero code falls back to the generic connect-failed message.
                switch (result)
                {
                    case EXULUSDataService.ERROR_NO_POWER:
                        key = PluginLocalziationKey.ConnectFailedNoPower;
                        break;
                    case EXULUSDataService.ERROR_NO_SLM_SCREEN:
                        key = PluginLocalziationKey.ConnectFailedNoHdmi;
                        break;
                    case EXULUSDataService.ERROR_NOT_EXTENDED:
                        key = PluginLocalziationKey.SingleScreenError;
                        break;
                    default:
                        key = PluginLocalziationKey.ConnectFailedInfo;
                        break;
                }
               
                MessageBox.Show(Application.Current.MainWindow, 
                    PluginLocalizationService.GetInstance().GetLocalizationString(key),
                    ThorlabsProduct.ProductName, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The id is written both to the product-wide serial number and to the field that
            // BroadcastDeviceStateMessage puts into the event.
            ThorlabsProduct.SerialNo =this.id = id;
            isConnect = true;

            BroadcastDeviceStateMessage(ConnectState.Connected);
        }

        public override void Disconnect()
        {
            if (isConnect == false)
                return;

            // When closing fails, the exception leaves isConnect true and no Disconnect event is
            // published.
            if (dataSerivce.TryCloseDevice() != 0)
            {
                throw new Exception("disconnect failed");
            }

            BroadcastDeviceStateMessage(ConnectState.Disconnect);
            ThorlabsProduct.SerialNo = "";
            isConnect = false;
        }

        public override bool IsConnected()
        {
            return isConnect;
        }

        public override void SetLocalization(string lanId)
        {
            // SetLanguage is only called when the language actually changes.
            if (localizationManager.CurrentLanguage != lanId)
            {
                localizationManager.SetLanguage(lanId);
            }
        }

        private void BroadcastDeviceStateMessage(ConnectState connectState)
        {
            if (EXULUSPluginEntry.IsStandAlone)
            {
                eventAggregator.GetEvent<ConnectDeviceEvent>().Publish(new DeviceStatus(id, connectState));
            }
        }
    }
}
