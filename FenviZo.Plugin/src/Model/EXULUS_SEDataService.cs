/*
 * Drives a device through EXULUS_SECommandProvider, on top of the queue and displayer handling in
 * EXULUSDataService. OpenDevice opens a handle and then starts the queue thread and the displayer,
 * closing the device again if either step fails; unlike the HDx service, it runs no communication
 * check first. Flip setters are queued without waiting, getters wait and throw on a nonzero native
 * code, and PollingCheck uses the horizontal flip read as its check.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Prism.Events;
using System;

namespace FenviZo.Plugin.Model
{
    public class EXULUS_SEDataService : EXULUSDataService
    {
        public EXULUS_SEDataService(IEventAggregator ea) : base(ea)
        {

        }

        public override int TryOpenDevice(string sn)
        {
            return OpenDevice(sn);
        }

        public int OpenDevice(string sn)
        {
            try
            {
                // Any device that is already open is closed before a new handle is opened.
                TryCloseDevice();
                this.deviceHandle = EXULUS_SECommandProvider.EXULUS_SE_OpenDevice(sn);
                // A negative handle means the open failed; it yields -1 and clears the serial
                // number.
                if (this.deviceHandle >= 0)
                {
                    this.SerialNO = sn;
                    StartQueueThread();
                    // A nonzero displayer result closes the device and is passed back to the
                    // caller unchanged.
                    int retEnsure = EnsureD2DDisplayer();
                    if (retEnsure != 0)
                    {
                        TryCloseDevice();
                        return retEnsure;
                    }
                    return 0;
                }
                else
                {
                    this.SerialNO = "";
                    return -1;
                }
            }
            catch (Exception)
            {
                this.SerialNO = "";
                TryCloseDevice();
                return -1;
            }
        }

        /// <summary>
        /// Lets the queued commands finish, then closes the device's handle.
        /// </summary>
        public override int TryCloseDevice()
        {
            // The handle is read before the base call, so the native close still receives the open
            // handle even if the base call changes deviceHandle.
            int handle = this.deviceHandle;
            int result = base.TryCloseDevice();
            if (handle >= 0)
            {
                EXULUS_SECommandProvider.EXULUS_SE_CloseDevice(handle);
            }
            return result;
        }

        [ExportAction]
        public override void SetHorizontalFlip([Parameter(Name = "Flip")] bool flip)
        {
            // The command is queued without waiting, and its native return code is not checked
            // here.
            InvokeAsync(() => { return EXULUS_SECommandProvider.EXULUS_SE_SetHorizontalFlip(this.deviceHandle, flip); });
        }

        [ExportAction]
        public override void SetVerticalFlip([Parameter(Name = "Flip")] bool flip)
        {
            InvokeAsync(() => { return EXULUS_SECommandProvider.EXULUS_SE_SetVerticalFlip(this.deviceHandle, flip); });
        }

        [ExportAction]
        public override bool GetHorizontalFlip()
        {
            bool flip = false;
            // The lambda captures flip, so the ref write inside it is visible here after Invoke
            // returns.
            int ret = Invoke(() => { return EXULUS_SECommandProvider.EXULUS_SE_GetHorizontalFlip(this.deviceHandle, ref flip); });
            if (ret != 0)
            {
                throw new Exception("GetHorizontalFlip Failed");
            }
            return flip;
        }

        [ExportAction]
        public override bool GetVerticalFlip()
        {
            bool flip = false;
            int ret = Invoke(() => { return EXULUS_SECommandProvider.EXULUS_SE_GetVerticalFlip(this.deviceHandle, ref flip); });
            if (ret != 0)
            {
                throw new Exception("GetVerticalFlip Failed");
            }
            return flip;
        }

        public override void PollingCheck()
        {
            // The flip value is discarded; a nonzero native code surfaces as the GetHorizontalFlip
            // exception.
            GetHorizontalFlip();
        }

    }
}
