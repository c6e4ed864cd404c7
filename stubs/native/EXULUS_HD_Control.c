/* Stand-in for EXULUS_HD_Control.dll, the control library of the HD modulators: the attached
   devices with their description, handles, the communication check, closing, screen flips,
   phase stroke mode, test pattern and the save-defaults command. Results: 0 ok, -1 for an
   unknown serial, a handle that is not open or a device without power.
   Tests attach devices with stub_setup (none at start). */
#include "devices.h"

enum { HFLIP, VFLIP, HALF_WAVE, TEST_PATTERN };

/* spec: devices separated by ';', each "serial,description[,nopower]", e.g.
   "HD-01,0001&0002&SLM-HD2&Maker&COM3;HD-02,0001&0002&SLM-HD3&Maker&COM4,nopower";
   "nopower" makes every command fail (open still succeeds); "" detaches all. A device listed at
   the same place as before keeps its state (open handle, settings). */
void stub_setup(const char* spec)
{
    attach(spec);
}

static Device* ready(int hdl)
{
    Device* d = opened(hdl);
    return d && strcmp(d->flag, "nopower") != 0 ? d : NULL;
}

/* Writes "serial,description" pairs joined by ',' (no ',' at the end) and returns their count. */
int list(char* buf, int len)
{
    int used = 0;
    if (!buf || len <= 0)
    {
        return -1;
    }
    buf[0] = '\0';
    for (int i = 0; i < count && used < len; i++)
    {
        used += snprintf(buf + used, len - used, "%s%s,%s", i ? "," : "", devices[i].sn, devices[i].desc);
    }
    return count;
}

int open(const char* sn, int baud, int timeout)
{
    (void)baud;
    (void)timeout;
    return open_device(sn);
}

int close(int hdl)
{
    Device* d = opened(hdl);
    return d ? (d->open = 0, 0) : -1;
}

int check_communication(int hdl, unsigned char* ack)
{
    Device* d = ready(hdl);
    if (d && ack)
    {
        *ack = 1;
    }
    return d ? 0 : -1;
}

static int set(int hdl, int which, unsigned char value)
{
    Device* d = ready(hdl);
    return d ? (d->settings[which] = value != 0, 0) : -1;
}

static int get(int hdl, int which, unsigned char* value)
{
    Device* d = ready(hdl);
    return d && value ? (*value = d->settings[which], 0) : -1;
}

int set_screen_horizontal_flip(int hdl, unsigned char flip) { return set(hdl, HFLIP, flip); }
int get_screen_horizontal_flip(int hdl, unsigned char* flip) { return get(hdl, HFLIP, flip); }
int set_screen_vertical_flip(int hdl, unsigned char flip) { return set(hdl, VFLIP, flip); }
int get_screen_vertical_flip(int hdl, unsigned char* flip) { return get(hdl, VFLIP, flip); }
int set_phase_stroke_mode(int hdl, unsigned char halfWave) { return set(hdl, HALF_WAVE, halfWave); }
int get_phase_stroke_mode(int hdl, unsigned char* halfWave) { return get(hdl, HALF_WAVE, halfWave); }
int set_test_pattern_status(int hdl, unsigned char enabled) { return set(hdl, TEST_PATTERN, enabled); }
int get_test_pattern_status(int hdl, unsigned char* enabled) { return get(hdl, TEST_PATTERN, enabled); }

int save_default_setting(int hdl)
{
    return ready(hdl) ? 0 : -1;
}
