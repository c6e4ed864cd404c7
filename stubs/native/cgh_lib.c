/* Stand-in for cgh_lib.dll (computer-generated holograms). cgh_core_calc_ext computes no hologram:
   it adds to the image the phase of a lens focusing at the given distance, wrapped to one phase
   stroke, as grey levels modulo 256. cgh_image_resize is a real nearest-neighbour resize; its
   modes: 0 = CenterNoScale (centred, not scaled, cut where larger), 1 = Fit (scaled to fit whole,
   keeping the aspect ratio), 2 = Fill (scaled to cover, keeping the aspect ratio, cut where
   larger), 3 = Stretch (scaled to the destination size); what the source does not cover takes
   the background level. Each returns 0, or -1 on bad arguments. */
#include <math.h>

int cgh_core_calc_ext(int w, int h, float pixelSize, float distance, float wavelength, unsigned char* buf, float stroke)
{
    if (w <= 0 || h <= 0 || !buf || distance == 0 || !(wavelength > 0) || !(stroke > 0))
    {
        return -1;
    }
    for (int y = 0; y < h; y++)
    {
        for (int x = 0; x < w; x++)
        {
            double dx = (x + 0.5 - w / 2.0) * pixelSize, dy = (y + 0.5 - h / 2.0) * pixelSize;
            double t = -(dx * dx + dy * dy) / (2.0 * distance * stroke);
            buf[y * w + x] += (int)((t - floor(t)) * 256.0) & 255;
        }
    }
    return 0;
}

int cgh_image_resize(const unsigned char* src, int sw, int sh, unsigned char* dst, int dw, int dh, int mode, unsigned char background)
{
    if (!src || !dst || sw <= 0 || sh <= 0 || dw <= 0 || dh <= 0 || mode < 0 || mode > 3)
    {
        return -1;
    }
    double fx = (double)dw / sw, fy = (double)dh / sh;
    if (mode != 3)
    {
        fx = fy = mode == 0 ? 1.0 : mode == 1 ? fmin(fx, fy) : fmax(fx, fy);
    }
    double ox = (dw - sw * fx) / 2.0, oy = (dh - sh * fy) / 2.0;
    for (int y = 0; y < dh; y++)
    {
        int sy = (int)floor((y + 0.5 - oy) / fy);
        for (int x = 0; x < dw; x++)
        {
            int sx = (int)floor((x + 0.5 - ox) / fx);
            dst[y * dw + x] = sx >= 0 && sx < sw && sy >= 0 && sy < sh ? src[sy * sw + sx] : background;
        }
    }
    return 0;
}
