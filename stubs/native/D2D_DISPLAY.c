/* Stand-in for D2D_DISPLAY.dll, which shows frames full screen on a monitor: the monitors (one of
   them may be the modulator's, found by GetDefaultID), displayers made on a monitor with its size,
   and the last frame any displayer showed. At start there are two 1920x1080 monitors on adapter 0,
   "Primary" (0) and "SLM" (1, the modulator's). Tests change them with stub_setup. */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_MONITORS 8

typedef struct
{
    int adapterId, monitorId, width, height, slm;
    char name[64];
} Monitor;

typedef struct
{
    int adapterId, monitorId, width, height;
} Displayer;

static Monitor monitors[MAX_MONITORS] = { { 0, 0, 1920, 1080, 0, "Primary" }, { 0, 1, 1920, 1080, 1, "SLM" } };
static int monitorCount = 2;
static unsigned char* frame;
static int frameLength;
static pthread_mutex_t frameLock = PTHREAD_MUTEX_INITIALIZER;

/* When spec is not NULL it replaces the monitors and forgets the last frame. spec: monitors
   separated by ';', each "adapterId,monitorId,width,height,name[,slm]", e.g.
   "0,0,1920,1080,Primary;0,1,1920,1080,SLM,slm"; "slm" marks the modulator's monitor.
   When lastFrame is not NULL, up to size bytes of the last frame (BGRA, width*4 bytes a row, no
   padding) are copied into it. Returns the last frame's length in bytes (0 when none). */
int stub_setup(const char* spec, unsigned char* lastFrame, int size)
{
    pthread_mutex_lock(&frameLock);
    if (spec)
    {
        char buf[2048], *save = NULL;
        monitorCount = 0;
        frameLength = 0;
        snprintf(buf, sizeof buf, "%s", spec);
        for (char* e = strtok_r(buf, ";", &save); e && monitorCount < MAX_MONITORS; e = strtok_r(NULL, ";", &save))
        {
            Monitor* m = &monitors[monitorCount];
            char flag[8] = "";
            if (sscanf(e, "%d,%d,%d,%d,%63[^,],%7s", &m->adapterId, &m->monitorId, &m->width, &m->height, m->name, flag) >= 5)
            {
                m->slm = strcmp(flag, "slm") == 0;
                monitorCount++;
            }
        }
    }
    if (lastFrame && size > 0)
    {
        memcpy(lastFrame, frame, size < frameLength ? size : frameLength);
    }
    int length = frameLength;
    pthread_mutex_unlock(&frameLock);
    return length;
}

void* CreateD2DDisplayer(int adapterId, int monitorId)
{
    for (int i = 0; i < monitorCount; i++)
    {
        if (monitors[i].adapterId == adapterId && monitors[i].monitorId == monitorId)
        {
            Displayer* d = malloc(sizeof *d);
            if (d)
            {
                *d = (Displayer){ adapterId, monitorId, monitors[i].width, monitors[i].height };
            }
            return d;
        }
    }
    return NULL;
}

void DestroyD2DDisplayer(void* displayer)
{
    free(displayer);
}

void DisplayImage(void* displayer, const unsigned char* bgra, int width, int height, int stride)
{
    if (!displayer || !bgra || width <= 0 || height <= 0 || stride < width * 4)
    {
        return;
    }
    pthread_mutex_lock(&frameLock);
    unsigned char* copy = realloc(frame, (size_t)width * 4 * height);
    if (copy)
    {
        frame = copy;
        frameLength = width * 4 * height;
        for (int y = 0; y < height; y++)
        {
            memcpy(frame + (size_t)y * width * 4, bgra + (size_t)y * stride, (size_t)width * 4);
        }
    }
    pthread_mutex_unlock(&frameLock);
}

void GetD2DDisplayerSize(void* displayer, int* width, int* height)
{
    Displayer* d = displayer;
    *width = d ? d->width : 0;
    *height = d ? d->height : 0;
}

void GetD2DDisplayerScreenID(void* displayer, int* adapterId, int* monitorId)
{
    Displayer* d = displayer;
    *adapterId = d ? d->adapterId : -1;
    *monitorId = d ? d->monitorId : -1;
}

/* Finds the modulator's monitor, whatever deviceInfo says. */
int GetDefaultID(const char* deviceInfo, int* adapterId, int* monitorId)
{
    (void)deviceInfo;
    for (int i = 0; i < monitorCount; i++)
    {
        if (monitors[i].slm)
        {
            *adapterId = monitors[i].adapterId;
            *monitorId = monitors[i].monitorId;
            return 1;
        }
    }
    *adapterId = -1;
    *monitorId = -1;
    return 0;
}

/* Writes "adapterId&monitorId&name," for each monitor into the caller's 1024-byte buffer. */
void GetDisplayMonitors(char* buf)
{
    int used = 0;
    buf[0] = '\0';
    for (int i = 0; i < monitorCount && used < 1024; i++)
    {
        used += snprintf(buf + used, 1024 - used, "%d&%d&%s,", monitors[i].adapterId, monitors[i].monitorId, monitors[i].name);
    }
}
