/*
 * Drives a device through the native calls in EXULUS_HDxCommandProvider, on top of the queue,
 * handle and displayer handling that EXULUSDataService provides. OpenDevice opens a handle, checks
 * communication, and then starts the base queue thread and the displayer; if any of these steps
 * fails, the device is closed again. The flip and test-pattern setters go through InvokeAsync and
 * return at once. The getters, SetPhaseStrokeMode, SaveDefaultSetting and PollingCheck go through
 * Invoke, wait for the native return code and throw when it is not 0. Every command uses the
 * shared deviceHandle, so it targets whatever device OpenDevice last opened.
 */
using System;
using Microsoft.Win32;
using Newtonsoft.Json;
using Prism.Events;

namespace FenviZo.Plugin.Model
{
    public class EXULUS_HDxDataService : EXULUSDataService
    {
        public EXULUS_HDxDataService(IEventAggregator ea) : base(ea)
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
                // Any device that is already open is closed first, so reopening does not leave the
                // previous native handle open.
                TryCloseDevice();
                // A negative handle means the open failed, and 0 and above are valid;
                // TryCloseDevice applies the same test before it closes.
                this.deviceHandle = EXULUS_HDxCommandProvider.EXULUS_HDx_Open(sn, 38400, 3);
                if (this.deviceHandle >= 0)
                {
                    this.SerialNO = sn;
                    byte ackCode = 0;
                    // This check calls the native function directly, before StartQueueThread, so a
                    // device that does not answer is closed before StartQueueThread is ever called
                    // for it.
                    int ret = EXULUS_HDxCommandProvider.EXULUS_HDx_CheckCommunication(this.deviceHandle, ref ackCode);
                    if (ret != 0)
                    {
                        TryCloseDevice();
                        // A failed check is reported as ERROR_NO_POWER, whatever the native return
                        // code was.
                        return ERROR_NO_POWER;
                    }
                    StartQueueThread();
                    // The displayer is set up only after the queue thread has started; a nonzero
                    // result closes the device and is passed back to the caller unchanged.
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
                // Any exception from the native calls or the base helpers clears the serial
                // number, closes the device and becomes -1.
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
            // The handle is read before the base call, so the native close still receives the
            // handle that was open even if the base call changes deviceHandle; the native close's
            // own result is not returned.
            int handle = this.deviceHandle;
            int result = base.TryCloseDevice();
            if (handle >= 0)
            {
                EXULUS_HDxCommandProvider.EXULUS_HDx_Close(handle);
            }
            return result;
        }

        [ExportAction]
        public override void SetHorizontalFlip([Parameter(Name = "Flip")] bool flip)
        {
            // The command is queued without waiting; the native return code is handed to
            // InvokeAsync and is not checked here.
            InvokeAsync(() => { return EXULUS_HDxCommandProvider.EXULUS_HDx_SetScreenHorizontalFlip(this.deviceHandle, flip); });
        }

        [ExportAction]
        public override void SetVerticalFlip([Parameter(Name = "Flip")] bool flip)
        {
            InvokeAsync(() => { return EXULUS_HDxCommandProvider.EXULUS_HDx_SetScreenVerticalFlip(this.deviceHandle, flip); });
        }

        [ExportAction]
        public override bool GetHorizontalFlip()
        {
            bool flip = false;
            // The lambda captures flip, so the value written through ref inside it is visible here
            // once Invoke has returned the native code.
            int ret = Invoke(() => { return EXULUS_HDxCommandProvider.EXULUS_HDx_GetScreenHorizontalFlip(this.deviceHandle, ref flip); });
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
            int ret = Invoke(() => { return EXULUS_HDxCommandProvider.EXULUS_HDx_GetScreenVerticalFlip(this.deviceHandle, ref flip); });
            if (ret != 0)
            {
                throw new Exception("GetVerticalFlip Failed");
            }
            return flip;
        }

        [ExportAction]
        public bool GetPhaseStrokeMode()
        {
            bool isHalfWave = false;
            int ret = Invoke(() => { return EXULUS_HDxCommandProvider.EXULUS_HDx_GetPhaseStrokeMode(this.deviceHandle, ref isHalfWave); });
            if (ret != 0)
            {
                throw new Exception("GetPhaseStrokeMode Failed");
            }

            return isHalfWave;
        }

        [ExportAction]
        public void SetPhaseStrokeMode([Parameter(Name = "IsHalfWave")] bool isHalfWave)
        {
            // Unlike the flip setters, this call waits through Invoke and throws with the native
            // return code in the message.
            int ret = Invoke(() => { return EXULUS_HDxCommandProvider.EXULUS_HDx_SetPhaseStrokeMode(this.deviceHandle, isHalfWave); });
            if (ret != 0)
            {
                throw new Exception("SetPhaseStrokeMode failed: return=" + ret);
            }
        }

        [ExportAction]
        public bool GetTestPatternStatus()
        {
            bool enabled = false;
            int ret = Invoke(() => { return EXULUS_HDxCommandProvider.EXULUS_HDx_GetTestPatternStatus(this.deviceHandle, ref enabled); });
            if (ret != 0)
            {
                throw new Exception("GetTestPatternStatus Failed");
            }

            return enabled;
        }

        [ExportAction]
        public void SetTestPatternStatus([Parameter(Name = "Enabled")] bool enabled)
        {
            // The command is queued the same way as the flip setters, with no return-code check
            // here.
            InvokeAsync(() => { return EXULUS_HDxCommandProvider.EXULUS_HDx_SetTestPatternStatus(this.deviceHandle, enabled); });
        }

        [ExportAction]
        public bool SaveDefaultSetting()
        {
            // This method returns true or throws; it never returns false.
            int ret = Invoke(() => { return EXULUS_HDxCommandProvider.EXULUS_HDx_SaveDefaultSetting(this.deviceHandle); });
            if (ret != 0)
            {
                throw new Exception("SaveDefaultSetting Failed");
            }
            return true;
        }

        public override void PollingCheck()
        {
            byte ackCode = 0;
            // The check runs through the queue like the other commands; a nonzero return throws
            // with the code and with ackCode as two hex digits, so ackCode 10 appears as 0x0A.
            int ret = Invoke(() => { return EXULUS_HDxCommandProvider.EXULUS_HDx_CheckCommunication(this.deviceHandle, ref ackCode); });
            if (ret != 0)
            {
                throw new Exception($"Communication check failed: return={ret}, ackCode=0x{ackCode:X2}");
            }
        }

    }
}
