/* The list of attached devices the device stand-ins share (the SE and HD modulator libraries
   and the LK220 command library each build it into their own library). A device's handle is its
   place in the list. */
#include <stdio.h>
#include <string.h>

#define MAX_DEVICES 8

typedef struct
{
    char sn[64], desc[256], flag[32];
    int open;
    unsigned char settings[4];
} Device;

static Device devices[MAX_DEVICES];
static int count;

/* spec: devices separated by ';', each "serial[,description[,flag]]"; "" detaches all. A device
   listed at the same place as before keeps its state (open handle, settings). */
static void attach(const char* spec)
{
    char buf[2048], *save = NULL;
    int n = 0;
    snprintf(buf, sizeof buf, "%s", spec ? spec : "");
    for (char* e = strtok_r(buf, ";", &save); e && n < MAX_DEVICES; e = strtok_r(NULL, ";", &save), n++)
    {
        Device d = { 0 };
        sscanf(e, "%63[^,],%255[^,],%31s", d.sn, d.desc, d.flag);
        if (strcmp(devices[n].sn, d.sn) == 0)
        {
            d.open = devices[n].open;
            memcpy(d.settings, devices[n].settings, sizeof d.settings);
        }
        devices[n] = d;
    }
    memset(&devices[n], 0, (MAX_DEVICES - n) * sizeof devices[0]);
    count = n;
}

/* Opens the device with this serial and returns its handle, or -1 when none is attached. */
static int open_device(const char* sn)
{
    for (int i = 0; sn && i < count; i++)
    {
        if (strcmp(devices[i].sn, sn) == 0)
        {
            devices[i].open = 1;
            return i;
        }
    }
    return -1;
}

static Device* opened(int hdl)
{
    return hdl >= 0 && hdl < count && devices[hdl].open ? &devices[hdl] : NULL;
}
