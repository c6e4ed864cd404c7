/*
 * Declares the temperature controller operations: listing units, connecting by serial number,
 * reading the temperature, and reading or setting the sensor mode, external sensor constant and
 * temperature window.
 */
using FenviZo.Shared.Common;

namespace FenviZo.Shared.Interfaces
{
    /// <summary>The connection to the temperature controller beside the device.</summary>
    public interface ILK220ConnectService
    {
        bool IsConnected { get; }

        string? ConnectedSN { get; }

        /// <summary>
        /// Units come back as DeviceDetail, the same type the device lists show.
        /// </summary>
        DeviceDetail[] TryListDevice();

        bool Connect(string serialNumber);

        bool Disconnect();

        /// <summary>0 = internal sensor, 1 = external sensor.</summary>
        int GetControlSensorMode();

        void SetControlSensorMode(int mode);

        void SetExtSensorConstant(int constant);

        double GetActualTemp();

        double GetTemperatureWindowMin();

        double GetTemperatureWindowMax();

        void SetTemperatureWindowMin(double value);

        void SetTemperatureWindowMax(double value);
    }
}
