/* Stand-in for the LK220 temperature controller's command library: the attached
   USB devices (LK220s and other products), handles, the control sensor commands and the actual
   temperature. Results: 0 ok, -1 for an unknown serial, a handle that is not open or a failing
   temperature read. Tests attach devices with stub_setup (none at start). */
#include <stdlib.h>
#include "devices.h"

/* spec: devices separated by ';', each "serial,VID&PID&Product&Manufactory&Port[,temp]", e.g.
   "LK-01,0001&0002&LK220&Maker&COM5,24.5;K-01,0001&0003&KPC101&Maker&COM6"; temp is the actual
   temperature in degrees C (25 when left out), or "fail" to make reading it fail; "" detaches all.
   A device listed at the same place as before stays open. */
void stub_setup(const char* spec)
{
    attach(spec);
}

/* Writes "serial,detail," for each attached device and returns their count. */
int List(unsigned char* buf, int size)
{
    int used = 0;
    if (!buf || size <= 0)
    {
        return -1;
    }
    buf[0] = '\0';
    for (int i = 0; i < count && used < size; i++)
    {
        used += snprintf((char*)buf + used, size - used, "%s,%s,", devices[i].sn, devices[i].desc);
    }
    return count;
}

int Open(const char* sn, int baud, int timeout)
{
    (void)baud;
    (void)timeout;
    return open_device(sn);
}

int Close(int hdl)
{
    Device* d = opened(hdl);
    return d ? (d->open = 0, 0) : -1;
}

int SetControlSensorMode(int hdl, int mode)
{
    (void)mode;
    return opened(hdl) ? 0 : -1;
}

int SetExtSensorConstant(int hdl, int value)
{
    (void)value;
    return opened(hdl) ? 0 : -1;
}

int GetActualTemp(int hdl, double* value)
{
    Device* d = opened(hdl);
    if (!d || !value || strcmp(d->flag, "fail") == 0)
    {
        return -1;
    }
    *value = d->flag[0] ? atof(d->flag) : 25.0;
    return 0;
}
