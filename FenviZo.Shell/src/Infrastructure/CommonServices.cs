/*
 * Keeps the device state for the shell: it asks each plugin entry for its available devices,
 * caches one DeviceDetail per serial number, and connects or disconnects devices through each
 * plugin's controller. The constructor loads the serial-number-to-friendly-name map from the
 * FriendlyName user setting, but only when IsAllowMultiConnection is set. It then subscribes to
 * ConnectDeviceEvent so that a disconnect raised elsewhere clears the cached connected flag. The
 * cache is rebuilt only when GetAllDevicesDetailList is called, so connect, disconnect and lookup
 * calls see only serials found by the most recent refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Windows;
using System.Xml;
using Prism.Events;

using FenviZo.Shared;
using FenviZo.Shared.Event;
using FenviZo.Shared.Common;
using FenviZo.Shared.Interfaces;
using Thorlabs.PluginInterfaces;


namespace FenviZo.Shell.Infrastructure
{
    public class CommonServices : ICommonServices
    {
        private List<PluginEntry> entries;
        private List<DeviceDetail> deviceDetails;
        /// <summary>
        /// Stays null when multi-connection is off, and GetFriendlyName then returns null for every
        /// serial.
        /// </summary>
        private Dictionary<string, string> serialNumberFriendlyNameDictionary = null;
        private IEventAggregator eventAggregator;

        public CommonServices(IEventAggregator eventAggregator)
        {
            this.eventAggregator = eventAggregator;
            entries = new List<PluginEntry>();
            deviceDetails = new List<DeviceDetail>();
            if (ThorlabsProduct.IsAllowMultiConnection)
            {
                // An empty setting is first replaced by a serialized empty map, so the deserialize
                // step below always has XML to read.
                if (string.IsNullOrEmpty(Properties.Settings.Default.FriendlyName))
                {
                    serialNumberFriendlyNameDictionary = new Dictionary<string, string>();
                    SerializeFriendlyNames();
                }
                DeserializeFriendlyNames();
            }

            eventAggregator.GetEvent<ConnectDeviceEvent>().Subscribe(ConnectDeviceExcute);
        }

        private void ConnectDeviceExcute(DeviceStatus status)
        {
            // Other states are ignored, and a serial that is not in the cache leaves everything
            // unchanged.
            if (status.State == ConnectState.Disconnect)
            {
                DeviceDetail device = GetDeviceDetail(status.DeviceDetailNo);
                if (device != null) device.IsConnected = false;
            }
        }

        public List<PluginEntry> GetPluginEntries()
        {
            // Returns the live list rather than a copy, so anything added to it is queried by the
            // next device refresh.
            return entries;
        }

        private void SerializeFriendlyNames()
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, string>));
            MemoryStream memoryStream = new MemoryStream();
            serializer.WriteObject(memoryStream, serialNumberFriendlyNameDictionary);
            // The stream must be rewound after writing, or the reader would start at the end and
            // store an empty string.
            memoryStream.Seek(0, SeekOrigin.Begin);
            StreamReader streamReader = new StreamReader(memoryStream);
            Properties.Settings.Default.FriendlyName = streamReader.ReadToEnd();
            streamReader.Close();
            memoryStream.Close();
            // Save writes the user settings to disk, so each friendly-name change persists at
            // once.
            Properties.Settings.Default.Save();
        }

        private void DeserializeFriendlyNames()
        {
            // Leaves the dictionary as it was when there is nothing stored.
            if (string.IsNullOrEmpty(Properties.Settings.Default.FriendlyName)) return;
            XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(
                Encoding.UTF8.GetBytes(Properties.Settings.Default.FriendlyName), new XmlDictionaryReaderQuotas());
            DataContractSerializer deserializer = new DataContractSerializer(typeof(Dictionary<string, string>));
            serialNumberFriendlyNameDictionary = (Dictionary<string, string>)deserializer.ReadObject(reader);
        }

        private string GetFriendlyName(string serialNumber)
        {
            if (serialNumberFriendlyNameDictionary == null) return null;
            if (serialNumberFriendlyNameDictionary.ContainsKey(serialNumber))
            {
                return serialNumberFriendlyNameDictionary[serialNumber];
            }
            return null;
        }

        public void UpdateFriendlyName(string serialNumber, string friendlyName)
        {
            if (ThorlabsProduct.IsAllowMultiConnection)
            {
                // The indexer adds a new serial or overwrites an existing name, and the whole map
                // is then written back to settings.
                serialNumberFriendlyNameDictionary[serialNumber] = friendlyName;
                SerializeFriendlyNames();
            }
        }

        private List<DeviceInfo> GetAllDeviceInfoList()
        {
            List<DeviceInfo> result = new List<DeviceInfo>();
            foreach (var entry in entries)
            {
                // GetAvailableDevices is looked up by name as a non-public instance method on each
                // entry's runtime type and invoked with no arguments; results are appended in
                // entry order.
                var entryGetAvailableDevicesMethod = entry.GetType().GetMethod("GetAvailableDevices", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                var deviceArray =  entryGetAvailableDevicesMethod!.Invoke(entry, null) as DeviceInfo[];

                result.AddRange(deviceArray!);
            }
            return result;
        }

        public List<DeviceDetail> GetAllDevicesDetailList()
        {
            var devices = GetAllDeviceInfoList();
            // Reconciles the cache by serial number. For example, with cached {A, B} and found {B,
            // C}, A is removed and C is added, giving {B, C}. B keeps its existing object, so its
            // IsConnected flag survives the refresh.
            var newDevices = devices.Where(d => deviceDetails.All(di => di.SerialNumber != d.SerialNumber))
                .Select(d => new DeviceDetail(d) { FriendlyName = GetFriendlyName(d.SerialNumber) }).ToList();

            // ToList takes a snapshot first, because removing from deviceDetails while enumerating
            // it would throw.
            foreach (var deviceDetail in deviceDetails.Where(di => devices.All(d => di.SerialNumber != d.SerialNumber)).ToList())
            {
                deviceDetails.Remove(deviceDetail);
            }

            foreach (var newDevice in newDevices)
            {
                deviceDetails.Add(newDevice);
            }

            // Returns the cached list itself, so callers see later refreshes and connection-flag
            // changes.
            return deviceDetails;
        }

        public void ConnectDevice(string serialNumber)
        {
            try
            {
                var deviceDetail = deviceDetails.FirstOrDefault(di => di.SerialNumber == serialNumber);
                // This exception and any failure from Connect are caught below and shown to the
                // user, not passed to the caller.
                if (deviceDetail == null) throw new ArgumentException(serialNumber + " is not a available device serial number");
                deviceDetail!.Plugin.GetControler().Connect(deviceDetail.SerialNumber);
                // The controller reports a failed connect itself and returns, and it holds one device
                // at a time, so the flag is taken from the controller and the serial it connected.
                deviceDetail!.IsConnected = deviceDetail.Plugin.GetControler().IsConnected()
                    && ThorlabsProduct.SerialNo == deviceDetail.SerialNumber;
            }
            catch (Exception excp)
            {
                MessageBox.Show(Application.Current.MainWindow, excp.ToString(), ThorlabsProduct.ProductName);
            }

        }
        /// <summary>
        /// Unlike ConnectDevice, exceptions here reach the caller, including the one for an unknown
        /// serial.
        /// </summary>
        public void DisconnectDevice(string serialNumber)
        {
            var deviceDetail = deviceDetails.FirstOrDefault(di => di.SerialNumber == serialNumber);
            if (deviceDetail == null) throw new ArgumentException(serialNumber + " is not a available device serial number");
            deviceDetail!.Plugin.GetControler().Disconnect();
            deviceDetail!.IsConnected = false;
        }

        public DeviceDetail? GetDeviceDetail(string serialNumber)
        {
            // Returns null for serials not present after the last refresh.
            return deviceDetails.FirstOrDefault(di => di.SerialNumber == serialNumber);
        }
    }
}
