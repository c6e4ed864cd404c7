/* Stand-in for p2d_lib.dll, the 2-D image library: 8-bit one-channel images addressed by a
   handle, either with their own buffer (p2d_init_image) or over the caller's (p2d_init_image_ex),
   with nearest-neighbour resize, rectangle copy, rotation and mirroring. Any interpolation type
   is taken as nearest. int results: 0 ok, -1 error; unsigned char results: 1 ok, 0 error. */
#include <math.h>
#include <stdlib.h>
#include <string.h>

#define MAX_IMAGES 256
#define P2D_8U 1
#define PIXEL(im, x, y) (im)->data[(size_t)(y) * (im)->stride + (x)]

typedef struct { int x, y; } P2dPoint;
typedef struct { int w, h; } P2dRegion;

typedef struct
{
    int x_size, y_size;
    float x_physical_um, y_physical_um;
    int line_bytes, pix_type, valid_bits, channels;
    unsigned char* data_buf;
} P2dInfo;

typedef struct
{
    int used, w, h, stride;
    unsigned char *data, *owned;
} Image;

static Image images[MAX_IMAGES];

static Image* created(int hdl)
{
    return hdl >= 0 && hdl < MAX_IMAGES && images[hdl].used ? &images[hdl] : NULL;
}

static Image* initialised(int hdl)
{
    Image* im = created(hdl);
    return im && im->data ? im : NULL;
}

static int inside(const Image* im, P2dPoint p, P2dRegion r)
{
    return p.x >= 0 && p.y >= 0 && r.w > 0 && r.h > 0 && p.x + r.w <= im->w && p.y + r.h <= im->h;
}

int p2d_create_image(void)
{
    for (int i = 0; i < MAX_IMAGES; i++)
    {
        if (__sync_bool_compare_and_swap(&images[i].used, 0, 1))
        {
            return i;
        }
    }
    return -1;
}

int p2d_init_image(int hdl, int x, int y, int pix_type, int channels, int valid_bits)
{
    Image* im = created(hdl);
    (void)valid_bits;
    if (!im || x <= 0 || y <= 0 || pix_type != P2D_8U || channels != 1)
    {
        return -1;
    }
    unsigned char* buf = calloc((size_t)x * y, 1);
    if (!buf)
    {
        return -1;
    }
    free(im->owned);
    im->owned = im->data = buf;
    im->w = im->stride = x;
    im->h = y;
    return 0;
}

int p2d_init_image_ex(int hdl, const P2dInfo* info)
{
    Image* im = created(hdl);
    if (!im || !info || !info->data_buf || info->x_size <= 0 || info->y_size <= 0
        || info->line_bytes < info->x_size || info->pix_type != P2D_8U || info->channels != 1)
    {
        return -1;
    }
    free(im->owned);
    im->owned = NULL;
    im->data = info->data_buf;
    im->w = info->x_size;
    im->h = info->y_size;
    im->stride = info->line_bytes;
    return 0;
}

int p2d_destroy_image(int hdl)
{
    Image* im = created(hdl);
    if (!im)
    {
        return -1;
    }
    free(im->owned);
    im->owned = im->data = NULL;
    __sync_lock_release(&im->used);
    return 0;
}

/* Scales the source region onto the destination region. */
int p2d_resize(int src, P2dPoint sp, P2dRegion sr, int dst, P2dPoint dp, P2dRegion dr, int interp)
{
    Image *s = initialised(src), *d = initialised(dst);
    (void)interp;
    if (!s || !d || !inside(s, sp, sr) || !inside(d, dp, dr))
    {
        return -1;
    }
    for (int y = 0; y < dr.h; y++)
    {
        for (int x = 0; x < dr.w; x++)
        {
            PIXEL(d, dp.x + x, dp.y + y) = PIXEL(s, sp.x + (int)((x + 0.5) * sr.w / dr.w), sp.y + (int)((y + 0.5) * sr.h / dr.h));
        }
    }
    return 0;
}

unsigned char p2d_copy_rect(int src, P2dPoint sp, int dst, P2dPoint dp, P2dRegion r)
{
    Image *s = initialised(src), *d = initialised(dst);
    if (!s || !d || !inside(s, sp, r) || !inside(d, dp, r))
    {
        return 0;
    }
    for (int y = 0; y < r.h; y++)
    {
        memmove(&PIXEL(d, dp.x, dp.y + y), &PIXEL(s, sp.x, sp.y + y), r.w);
    }
    return 1;
}

/* Turns the image by angle degrees counter-clockwise as seen on screen (y pointing down) and
   shifts it: source pixel (x, y) lands at (x cos a + y sin a + xShift, -x sin a + y cos a + yShift).
   So 270 with xShift = source height turns a w x h image clockwise into an h x w one, 90 with
   yShift = source width turns it counter-clockwise. Destination pixels no source pixel reaches
   are left as they are. */
unsigned char p2d_rotate(int src, int dst, double angle, double xShift, double yShift, int interp)
{
    Image *s = initialised(src), *d = initialised(dst);
    double a = angle * M_PI / 180.0, c = cos(a), sn = sin(a);
    (void)interp;
    if (!s || !d || s == d)
    {
        return 0;
    }
    c = fabs(c) < 1e-9 ? 0 : c;
    sn = fabs(sn) < 1e-9 ? 0 : sn;
    for (int y = 0; y < d->h; y++)
    {
        for (int x = 0; x < d->w; x++)
        {
            double u = x + 0.5 - xShift, v = y + 0.5 - yShift;
            int sx = (int)floor(c * u - sn * v), sy = (int)floor(sn * u + c * v);
            if (sx >= 0 && sx < s->w && sy >= 0 && sy < s->h)
            {
                PIXEL(d, x, y) = PIXEL(s, sx, sy);
            }
        }
    }
    return 1;
}

/* axis 0 = horizontal axis (upside down), 1 = vertical axis (left to right), 2 = both. */
unsigned char p2d_mirrorI(int hdl, int axis)
{
    Image* im = initialised(hdl);
    if (!im || axis < 0 || axis > 2)
    {
        return 0;
    }
    for (int y = 0; y < im->h; y++)
    {
        for (int x = 0; x < im->w; x++)
        {
            int mx = axis == 0 ? x : im->w - 1 - x, my = axis == 1 ? y : im->h - 1 - y;
            if (my * im->w + mx > y * im->w + x)
            {
                unsigned char t = PIXEL(im, x, y);
                PIXEL(im, x, y) = PIXEL(im, mx, my);
                PIXEL(im, mx, my) = t;
            }
        }
    }
    return 1;
}
