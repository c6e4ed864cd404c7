/*
 * Manages one LK220 connection, held as a native handle plus a data service built on it, and lists
 * attached LK220 units. Connect first closes any open device, and both Connect and Disconnect
 * change the handle, data service and serial number under a single lock. Operations copy the data
 * service reference under the lock and call the device outside it. The sensor mode and the
 * temperature window limits are plain stored values: the mode is also pushed to a connected
 * device, while the window limits are only kept in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenviZo.Plugin.Model;
using FenviZo.Shared.Common;
using FenviZo.Shared.Interfaces;

namespace FenviZo.Plugin.Service
{
    public class LK220ConnectService : ILK220ConnectService
    {
        private readonly object lockObj = new object();
        /// <summary>
        /// -1 means no device is open; LK220Open returns a negative value on failure.
        /// </summary>
        private int hdl = -1;
        private LK220DataService ds;

        private string connectedSN;
        private SensorMode currentSensorMode;

        private double temperatureWindowMin;
        private double temperatureWindowMax;
        #region ILK220ConnectService

        public bool IsConnected
        {
            get
            {
                lock (lockObj)
                {
                    // Connection is judged by the data service, not the handle, so a handle opened
                    // without a data service counts as disconnected.
                    return ds != null;
                }
            }
        }

        /// <summary>
        /// Read without the lock; it is null whenever nothing is connected.
        /// </summary>
        public string ConnectedSN => connectedSN;

        /// <summary>
        /// Scan USB devices and return only LK220 detail entries.
        /// </summary>
        public DeviceDetail[] TryListDevice()
        {
            var result = new List<DeviceDetail>();
            string buffer = string.Empty;

            // A zero or negative count means nothing was found, and the list returns empty.
            if (TryListLK220Devices(ref buffer) <= 0)
                return result.ToArray();

            // Raw SN/detail list (as returned by SDK)
            var sns = buffer.Split(',').Where(r => !string.IsNullOrEmpty(r) && r[0] != '\0').ToList();

            // At least one complete serial and detail pair is needed.
            if (sns.Count <= 1)
                return result.ToArray();

            // Entries come in pairs: SN followed by its detail
            for (int i = 0; i < sns.Count - 1; i += 2)
            {
                string sn     = sns[i];
                // Detail fields are separated by '&', and the product name at index 2 must contain
                // "LK220" in any case for the device to be listed.
                string[] detailParts = sns[i + 1].Split('&');

                // Detail format: VID, PID, Product, Manufactory, NamePortPath
                if (detailParts.Length >= 3 &&
                    detailParts[2]?.IndexOf("LK220", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // The connected unit is left out, so the list shows only devices that can
                    // still be opened.
                    if (IsConnected && sn == connectedSN)
                        continue;  // skip already-connected device
                    string product       = detailParts[2];
                    string manufactory   = detailParts.Length > 3 ? detailParts[3] : string.Empty;
                    string namePortPath  = detailParts.Length > 4 ? detailParts[4] : string.Empty;
                    if (!string.IsNullOrEmpty(sn))
                    {
                        result.Add(new DeviceDetail(new DeviceInfo
                        {
                            SerialNumber = sn,
                            Product      = product,
                            Manufactory  = manufactory,
                            Port         = namePortPath
                        }));
                    }
                }
            }

            return result.ToArray();
        }

        private int TryListLK220Devices(ref string result)
        {
            const int bufferSize = 1024;
            byte[] buffer = new byte[bufferSize];
            int devCount = Model.LK220CommandProvider.LK220List(buffer);
            if (devCount > 0)
            {
                // The native call writes a zero-terminated string; without a terminator all 1024
                // bytes are decoded.
                int nullIndex = Array.IndexOf(buffer, (byte)0);
                int length = nullIndex >= 0 ? nullIndex : bufferSize;
                result = System.Text.Encoding.UTF8.GetString(buffer, 0, length);
            }
            return devCount;
        }

        public bool Connect(string serialNumber)
        {
            lock (lockObj)
            {
                try
                {
                    // Any open device is closed first, so a failed Connect leaves nothing
                    // connected.
                    DisconnectInternal();
                    hdl = LK220CommandProvider.LK220Open(serialNumber, 115200, 3);
                    if (hdl >= 0)
                    {
                        connectedSN = serialNumber;
                        try
                        {
                            ds = new LK220DataService(hdl);
                            return true;
                        }
                        catch
                        {
                            // If the data service cannot be built, the freshly opened handle is
                            // closed so it is not left open.
                            LK220CommandProvider.LK220Close(hdl);
                            hdl = -1;
                            connectedSN = null;
                            return false;
                        }
                    }
                    return false;
                }
                catch (Exception)
                {
                    // This path resets the fields without calling LK220Close.
                    hdl = -1;
                    connectedSN = null;
                    ds = null;
                    return false;
                }
            }
        }

        public bool Disconnect()
        {
            lock (lockObj)
            {
                return DisconnectInternal();
            }
        }

        private bool DisconnectInternal()
        {
            // The data service is closed before its handle.
            if (ds != null)
            {
                ds.TryCloseDevice();
                ds = null;
            }
            if (hdl >= 0)
            {
                int ret = LK220CommandProvider.LK220Close(hdl);
                hdl = -1;
                connectedSN = null;
                currentSensorMode = SensorMode.Internal;
                // True only when a handle was open and LK220Close succeeded; with nothing open the
                // result is false. The sensor mode is reset to Internal only in the first case.
                return ret >= 0;
            }
            return false;
        }

        public int GetControlSensorMode()
        {
            return (int)currentSensorMode;
        }

        public void SetControlSensorMode(int mode)
        {
            var newMode = (SensorMode)mode;
            LK220DataService localDs;
            lock (lockObj)
            {
                // The mode is stored even while disconnected, so GetControlSensorMode reports it,
                // but it is only sent to a device connected at this moment.
                currentSensorMode = newMode;
                localDs = ds;
            }
            localDs?.SetControlSensorMode(newMode);
        }

        public void SetExtSensorConstant(int constant)
        {
            LK220DataService localDs;
            lock (lockObj)
            {
                localDs = ds;
            }
            // Does nothing when not connected.
            localDs?.SetExtSensorConstant(constant);
        }

        public double GetActualTemp()
        {
            LK220DataService localDs;
            lock (lockObj)
            {
                localDs = ds;
            }
            // Unlike the setters, reading the temperature throws when no device is connected.
            if(localDs == null)
                throw new Exception("LK220 is not Connected");
            return localDs.GetActualTemp();
        }

        public double GetTemperatureWindowMin() => temperatureWindowMin;

        public double GetTemperatureWindowMax() => temperatureWindowMax;

        public void SetTemperatureWindowMin(double value) => temperatureWindowMin = value;

        public void SetTemperatureWindowMax(double value) => temperatureWindowMax = value;

        #endregion ILK220ConnectService
    }
}
