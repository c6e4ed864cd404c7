/* Stand-in for EXULUS_SE_Control.dll, the control library of the SE modulators: the attached
   devices, their handles and their screen flips. Results: 0 ok, -1 for an unknown serial, a bad
   index or a handle that is not open. Tests attach devices with stub_setup (none at start). */
#include "devices.h"

enum { HFLIP, VFLIP };

/* spec: the attached serials separated by ';', e.g. "SE-01;SE-02"; "" detaches all. A device
   listed at the same place as before keeps its state (open handle, flips). */
void stub_setup(const char* spec)
{
    attach(spec);
}

int GetDeviceCount(void)
{
    return count;
}

int GetDeviceSerialNumber(int index, char* buf)
{
    if (index < 0 || index >= count || !buf)
    {
        return -1;
    }
    strcpy(buf, devices[index].sn);
    return 0;
}

int OpenDevice(const char* sn)
{
    return open_device(sn);
}

void CloseDevice(int hdl)
{
    Device* d = opened(hdl);
    if (d)
    {
        d->open = 0;
    }
}

static int set(int hdl, int which, int flip)
{
    Device* d = opened(hdl);
    return d ? (d->settings[which] = flip != 0, 0) : -1;
}

static int get(int hdl, int which, int* flip)
{
    Device* d = opened(hdl);
    return d && flip ? (*flip = d->settings[which], 0) : -1;
}

int SetHorizontalFlip(int hdl, int flip) { return set(hdl, HFLIP, flip); }
int SetVerticalFlip(int hdl, int flip) { return set(hdl, VFLIP, flip); }
int GetHorizontalFlip(int hdl, int* flip) { return get(hdl, HFLIP, flip); }
int GetVerticalFlip(int hdl, int* flip) { return get(hdl, VFLIP, flip); }
