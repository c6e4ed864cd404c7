/* Stand-in for SLM2D_Patterns.dll: phase patterns for a w x h panel, one grey level a pixel, rows
   of w bytes. Each phase is wrapped to one wave of the working wavelength (lambda) and mapped to
   grey levels so that the 256 levels span designWaveCount waves of designLambda (levels past 255
   are cut to 255); with lambda = designLambda and one design wave a whole wave spans 0..255.
   Lengths are in metres, angles in degrees. Each returns 0, or -1 on bad arguments. */
#include <math.h>

#define RAD (M_PI / 180.0)

/* waves: the phase in waves of lambda; scale: lambda / (designLambda * designWaveCount). */
static unsigned char level(double waves, double scale)
{
    double g = (waves - floor(waves)) * scale * 256.0;
    return g >= 255.0 ? 255 : (unsigned char)g;
}

static int bad(int w, int h, double lambda, double designLambda, double designWaveCount, const unsigned char* buf)
{
    return w <= 0 || h <= 0 || !buf || !(lambda > 0) || !(designLambda > 0) || !(designWaveCount > 0);
}

/* Adds to the grey levels in buf (modulo 256) the linear phase that tilts the beam by angleX
   and angleY. */
int GenerateTilt(int w, int h, double pixelPitch, double lambda, double angleX, double angleY, unsigned char* buf)
{
    if (bad(w, h, lambda, 1, 1, buf))
    {
        return -1;
    }
    double kx = pixelPitch * sin(angleX * RAD) / lambda, ky = pixelPitch * sin(angleY * RAD) / lambda;
    for (int y = 0; y < h; y++)
    {
        for (int x = 0; x < w; x++)
        {
            buf[y * w + x] += level(kx * x + ky * y, 1);
        }
    }
    return 0;
}

/* A blazed grating that deviates the beam by devAngle, its lines turned by rotAngle. */
int GenerateDiffraction(int w, int h, double pixelPitch, double lambda, double devAngle, double rotAngle, unsigned char* buf)
{
    if (bad(w, h, lambda, 1, 1, buf))
    {
        return -1;
    }
    double k = pixelPitch * sin(devAngle * RAD) / lambda, c = cos(rotAngle * RAD), s = sin(rotAngle * RAD);
    for (int y = 0; y < h; y++)
    {
        for (int x = 0; x < w; x++)
        {
            buf[y * w + x] = level(k * (x * c + y * s), 1);
        }
    }
    return 0;
}

/* A lens of the given focal length centred on the panel: phase -pi r^2 / (lambda f). */
int GenerateFresnelLens(int w, int h, double pixelPitch, double focalLength, double lambda, double designLambda, double designWaveCount, unsigned char* buf)
{
    if (bad(w, h, lambda, designLambda, designWaveCount, buf) || focalLength == 0)
    {
        return -1;
    }
    double scale = lambda / (designLambda * designWaveCount);
    for (int y = 0; y < h; y++)
    {
        for (int x = 0; x < w; x++)
        {
            double dx = (x + 0.5 - w / 2.0) * pixelPitch, dy = (y + 0.5 - h / 2.0) * pixelPitch;
            buf[y * w + x] = level(-(dx * dx + dy * dy) / (2 * lambda * focalLength), scale);
        }
    }
    return 0;
}

/* A vortex of the given order around the panel's centre: phase order * atan2(y, x). */
int GenerateVortex(int w, int h, int order, double lambda, double designLambda, double designWaveCount, unsigned char* buf)
{
    if (bad(w, h, lambda, designLambda, designWaveCount, buf))
    {
        return -1;
    }
    double scale = lambda / (designLambda * designWaveCount);
    for (int y = 0; y < h; y++)
    {
        for (int x = 0; x < w; x++)
        {
            buf[y * w + x] = level(order * atan2(y + 0.5 - h / 2.0, x + 0.5 - w / 2.0) / (2 * M_PI), scale);
        }
    }
    return 0;
}

/* A cubic phase alpha (x^3 + y^3) in radians, x and y running from -1 to 1 across the panel's
   longer side (so the pixel pitch drops out). */
int GenerateCubicPhase(int w, int h, double pixelPitch, double alpha, double lambda, double designLambda, double designWaveCount, unsigned char* buf)
{
    (void)pixelPitch;
    if (bad(w, h, lambda, designLambda, designWaveCount, buf))
    {
        return -1;
    }
    double scale = lambda / (designLambda * designWaveCount), half = (w > h ? w : h) / 2.0;
    for (int y = 0; y < h; y++)
    {
        for (int x = 0; x < w; x++)
        {
            double u = (x + 0.5 - w / 2.0) / half, v = (y + 0.5 - h / 2.0) / half;
            buf[y * w + x] = level(alpha * (u * u * u + v * v * v) / (2 * M_PI), scale);
        }
    }
    return 0;
}
