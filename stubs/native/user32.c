/* Stand-in for the one user32.dll function the program calls, EnumDisplayDevices (the ANSI
   layout, as .NET marshals it on Linux): one active display adapter with the active monitors
   under it. stub_setup sets the number of monitors (2 at start). */
#include <stdio.h>
#include <string.h>

typedef struct
{
    int cb;
    char DeviceName[32];
    char DeviceString[128];
    unsigned int StateFlags;
    char DeviceID[128];
    char DeviceKey[128];
} DISPLAY_DEVICE;

#define DISPLAY_DEVICE_ACTIVE 1

static int activeMonitors = 2;

void stub_setup(int monitors)
{
    activeMonitors = monitors;
}

/* device NULL enumerates the adapters, an adapter's name enumerates its monitors. */
int EnumDisplayDevices(const char* device, unsigned int index, DISPLAY_DEVICE* dd, unsigned int flags)
{
    (void)flags;
    if (!dd || (int)index >= (device ? activeMonitors : activeMonitors > 0))
    {
        return 0;
    }
    int cb = dd->cb;
    memset(dd, 0, sizeof *dd);
    dd->cb = cb;
    if (device)
    {
        snprintf(dd->DeviceName, sizeof dd->DeviceName, "%s\\Monitor%u", device, index);
    }
    else
    {
        strcpy(dd->DeviceName, "\\\\.\\DISPLAY1");
    }
    dd->StateFlags = DISPLAY_DEVICE_ACTIVE;
    return 1;
}
