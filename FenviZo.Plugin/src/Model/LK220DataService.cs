/*
 * Wraps an already opened LK220 handle in the shared DataService queue. Opening and listing here
 * are no-ops that return 0. Closing only stops the queue thread and does not call LK220Close on
 * the handle. The setters are handed to InvokeAsync and their status is dropped, while
 * GetActualTemp reads its status from Invoke and throws on failure.
 */
using FenviZo.Shared.DeviceDataService;

namespace FenviZo.Plugin.Model;
public class LK220DataService : DataService
{
    public LK220DataService(int handle)
    {
        // The handle is stored before the queue thread starts because queued commands read it.
        deviceHandle = handle;
        StartQueueThread();
    }

    /// <summary>
    /// use LK220CommandProvider.LK220Open
    /// </summary>
    public override int TryOpenDevice(string sn)
    {
        return 0;
    }
    public override int TryCloseDevice()
    {
        StopQueueThread();

        return 0;
    }
    public override int TryListDevice(ref string result)
    {
        return 0;
    }

    public void SetControlSensorMode(SensorMode mode)
    {
        InvokeAsync(() =>
        {
            return LK220CommandProvider.LK220SetControlSensorMode(deviceHandle, (int)mode);
        });
    }
    public void SetExtSensorConstant(int constant)
    {
        InvokeAsync(() =>
        {
            return LK220CommandProvider.LK220SetExtSensorConstant(deviceHandle, constant);
        });

    }


    public double GetActualTemp()
    {
        // The lambda captures this local, so the native write through ref lands in the same
        // variable that is returned afterwards.
        double value = 0;
        int code = Invoke(() =>
        {
            return LK220CommandProvider.LK220GetActualTemp(deviceHandle, ref value);
        });
        // Any nonzero status counts as failure, and the partial reading is discarded.
        if(code != 0)
        {
            throw new Exception("GetActualTemp Failed");
        }
        return value;
    }


}
