// Per-pixel entry points: copies, format conversions, fill, multiply, composite, LUTs and
// channel maps, masks, thresholds, desaturate, HSL scale/offset, histogram.
#include "cg_common.h"
#include <string.h>

using namespace cg;

// ImageLock.Copy: same size and format, rows copied as they are.
CG_API BOOL BitmapCopy(void* ptrDst, int cbScanDst, const void* ptr, int cbScan, int cbPixel, int width, int height)
{
    if (!ptrDst || !ptr) return CG_FALSE;
    size_t cb = (size_t)cbPixel * width;
    for (int y = 0; y < height; y++)
        memmove(Row(ptrDst, cbScanDst, y), Row(ptr, cbScan, y), cb);
    return CG_TRUE;
}

// Composite.CopyChannel: both pointers already point at the channel byte of the first pixel;
// one byte per pixel is copied, stepping each side by its pixel size.
CG_API BOOL ChannelCopy(void* ptrDst, int cbScanDst, int cbPixelDst, int width, int height,
                        const void* ptrSrc, int cbScanSrc, int cbPixelSrc)
{
    if (!ptrDst || !ptrSrc) return CG_FALSE;
    for (int y = 0; y < height; y++) {
        uint8_t* d = Row(ptrDst, cbScanDst, y);
        const uint8_t* s = Row(ptrSrc, cbScanSrc, y);
        for (int x = 0; x < width; x++)
            d[(size_t)x * cbPixelDst] = s[(size_t)x * cbPixelSrc];
    }
    return CG_TRUE;
}

// PArgb32bpp -> PArgbFloat, each channel times scale (1/255 when rescaling).
CG_API BOOL ConvertARGBToARGBFloat(void* ptrDst, int cbScanDst, const void* ptrSrc, int cbScanSrc,
                                   int width, int height, double scale)
{
    if (!ptrDst || !ptrSrc) return CG_FALSE;
    for (int y = 0; y < height; y++) {
        float* d = (float*)Row(ptrDst, cbScanDst, y);
        const uint8_t* s = Row(ptrSrc, cbScanSrc, y);
        for (int i = 0; i < width * 4; i++)
            d[i] = (float)(s[i] * scale);
    }
    return CG_TRUE;
}

// PArgbFloat -> PArgb32bpp, each channel times scale (255 when rescaling), rounded and clamped.
CG_API BOOL ConvertARGBFloatToARGB(void* ptrDst, int cbScanDst, const void* ptrSrc, int cbScanSrc,
                                   int width, int height, double scale)
{
    if (!ptrDst || !ptrSrc) return CG_FALSE;
    for (int y = 0; y < height; y++) {
        uint8_t* d = Row(ptrDst, cbScanDst, y);
        const float* s = (const float*)Row(ptrSrc, cbScanSrc, y);
        for (int i = 0; i < width * 4; i++)
            d[i] = ClampByte(s[i] * scale);
    }
    return CG_TRUE;
}

// Composite.Fill: colour given unpremultiplied in 0..1 (XmlColorFloat.FromColor); stored
// premultiplied, as the PArgb formats hold it.
CG_API BOOL Fill(void* ptrDst, int cbScanDst, int cbPixel, int width, int height,
                 float a, float r, float g, float b)
{
    if (!ptrDst) return CG_FALSE;
    double v[4] = { (double)b * a, (double)g * a, (double)r * a, (double)a };
    for (int y = 0; y < height; y++) {
        uint8_t* p = Row(ptrDst, cbScanDst, y);
        for (int x = 0; x < width; x++, p += cbPixel) {
            if (cbPixel == 16) {
                for (int c = 0; c < 4; c++) ((float*)p)[c] = (float)v[c];
            } else if (cbPixel == 4) {
                for (int c = 0; c < 4; c++) p[c] = ClampByte(v[c] * 255.0);
            } else {
                // single-channel mask: the coverage
                p[0] = ClampByte(a * 255.0);
            }
        }
    }
    return CG_TRUE;
}

// Composite.Multiply: every channel (or only B, G, R with colorsOnly) times val.
CG_API BOOL Multiply(void* ptrDst, int cbScanDst, int cbPixel, int width, int height, double val, BOOL colorsOnly)
{
    if (!ptrDst) return CG_FALSE;
    int nc = colorsOnly ? 3 : 4;
    for (int y = 0; y < height; y++) {
        uint8_t* p = Row(ptrDst, cbScanDst, y);
        for (int x = 0; x < width; x++, p += cbPixel)
            for (int c = 0; c < nc; c++)
                SetC(p, cbPixel, c, GetC(p, cbPixel, c) * val);
    }
    return CG_TRUE;
}

// Composite.CompositeMode
enum { ModeCopy = 0, ModeOver, ModeUnder, ModeAdd, ModeMultiply, ModeOverlay, ModeScreen, ModeAverage };

// Separable blend function on unpremultiplied colours (0..1).
static inline double Blend(int mode, double cb, double cs)
{
    switch (mode) {
    case ModeMultiply: return cb * cs;
    case ModeScreen: return cb + cs - cb * cs;
    case ModeOverlay: // hard light with the roles swapped: the backdrop picks multiply or screen
        return cb <= 0.5 ? cs * 2 * cb : cs + (2 * cb - 1) - cs * (2 * cb - 1);
    }
    return cs;
}

// Composite.CompositeOp: src onto dst, both premultiplied and of the same pixel size; level
// (0..1) is the opacity of the source.
CG_API BOOL Composite(void* ptrDst, int cbScanDst, const void* ptrSrc, int cbScanSrc, int cbPixel,
                      int width, int height, int mode, double level)
{
    if (!ptrDst || !ptrSrc) return CG_FALSE;
    const double full = Full(cbPixel);
    for (int y = 0; y < height; y++) {
        uint8_t* pd = Row(ptrDst, cbScanDst, y);
        const uint8_t* ps = Row(ptrSrc, cbScanSrc, y);
        for (int x = 0; x < width; x++, pd += cbPixel, ps += cbPixel) {
            double d[4], s[4], o[4];
            for (int c = 0; c < 4; c++) {
                d[c] = GetC(pd, cbPixel, c) / full;
                s[c] = GetC(ps, cbPixel, c) / full;
            }
            switch (mode) {
            case ModeCopy:
                for (int c = 0; c < 4; c++) o[c] = d[c] + (s[c] - d[c]) * level;
                break;
            case ModeOver:
                for (int c = 0; c < 4; c++) o[c] = s[c] * level + d[c] * (1 - s[3] * level);
                break;
            case ModeUnder:
                for (int c = 0; c < 4; c++) o[c] = d[c] + s[c] * level * (1 - d[3]);
                break;
            case ModeAdd:
                // additive blend, clamped at full scale
                for (int c = 0; c < 4; c++) o[c] = Clamp(d[c] + s[c] * level, 0, 1);
                break;
            case ModeAverage:
                for (int c = 0; c < 4; c++) o[c] = d[c] + ((d[c] + s[c]) * 0.5 - d[c]) * level;
                break;
            case ModeMultiply:
            case ModeOverlay:
            case ModeScreen:
            default: {
                double as = s[3] * level, ab = d[3];
                for (int c = 0; c < 3; c++) {
                    double cs = s[c] * level;
                    double ucs = as > 0 ? cs / as : 0, ucb = ab > 0 ? d[c] / ab : 0;
                    o[c] = cs * (1 - ab) + d[c] * (1 - as) + as * ab * Blend(mode, ucb, ucs);
                }
                o[3] = as + ab - as * ab;
                break;
            }
            }
            for (int c = 0; c < 4; c++) SetC(pd, cbPixel, c, o[c] * full);
        }
    }
    return CG_TRUE;
}

// Per-channel table on 32bpp pixels: b = lut[b].b, g = lut[g].g, r = lut[r].r, a = lut[a].a.
CG_API BOOL Lut(void* ptr, int cbScan, int width, int height, const ARGBPACKED* lut)
{
    if (!ptr || !lut) return CG_FALSE;
    for (int y = 0; y < height; y++) {
        uint8_t* p = Row(ptr, cbScan, y);
        for (int x = 0; x < width; x++, p += 4) {
            p[0] = lut[p[0]].b;
            p[1] = lut[p[1]].g;
            p[2] = lut[p[2]].r;
            p[3] = lut[p[3]].a;
        }
    }
    return CG_TRUE;
}

// Lut, then the colour channels are held at or below alpha so the pixel stays a valid
// premultiplied value.
CG_API BOOL LutWithAlphaClamp(void* ptr, int cbScan, int width, int height, const ARGBPACKED* lut)
{
    if (!Lut(ptr, cbScan, width, height, lut)) return CG_FALSE;
    for (int y = 0; y < height; y++) {
        uint8_t* p = Row(ptr, cbScan, y);
        for (int x = 0; x < width; x++, p += 4)
            for (int c = 0; c < 3; c++)
                if (p[c] > p[3]) p[c] = p[3];
    }
    return CG_TRUE;
}

// 32bpp in place: the whole pixel becomes lut[value of channel].
CG_API BOOL ChannelMap(void* ptr, int cbScan, int channel, int width, int height, const ARGBPACKED* lut)
{
    if (!ptr || !lut || channel < 0 || channel > 3) return CG_FALSE;
    for (int y = 0; y < height; y++) {
        ARGBPACKED* p = (ARGBPACKED*)Row(ptr, cbScan, y);
        for (int x = 0; x < width; x++)
            p[x] = lut[((uint8_t*)&p[x])[channel]];
    }
    return CG_TRUE;
}

// 32bpp: dst pixel = lut[channel of the src pixel]; dst may be src.
CG_API BOOL ChannelMapEx(void* ptrDst, int cbScanDst, const void* ptr, int cbScan, int channel,
                         int width, int height, const ARGBPACKED* lut)
{
    if (!ptrDst || !ptr || !lut || channel < 0 || channel > 3) return CG_FALSE;
    for (int y = 0; y < height; y++) {
        ARGBPACKED* d = (ARGBPACKED*)Row(ptrDst, cbScanDst, y);
        const uint8_t* s = Row(ptr, cbScan, y);
        for (int x = 0; x < width; x++)
            d[x] = lut[s[x * 4 + channel]];
    }
    return CG_TRUE;
}

// Float table lookup: v in 0..1 spread over the entries, linear between neighbours.
static inline void LookupFloat(const ARGBFLOATPACKED* lut, int n, double v, float* out)
{
    double pos = Clamp(v, 0, 1) * (n - 1);
    int i = (int)pos;
    if (i >= n - 1) { i = n - 1; pos = i; }
    double f = pos - i;
    const ARGBFLOATPACKED& a = lut[i];
    const ARGBFLOATPACKED& b = lut[i + 1 < n ? i + 1 : i];
    out[0] = (float)(a.b + (b.b - a.b) * f);
    out[1] = (float)(a.g + (b.g - a.g) * f);
    out[2] = (float)(a.r + (b.r - a.r) * f);
    out[3] = (float)(a.a + (b.a - a.a) * f);
}

// PArgbFloat: dst pixel = lut[channel of the src pixel], the channel's 0..1 spread over lutEntries.
CG_API BOOL ChannelMapExFloat(void* ptrDst, int cbScanDst, const void* ptr, int cbScan, int channel,
                              int width, int height, const ARGBFLOATPACKED* lut, int lutEntries)
{
    if (!ptrDst || !ptr || !lut || lutEntries < 1 || channel < 0 || channel > 3) return CG_FALSE;
    for (int y = 0; y < height; y++) {
        float* d = (float*)Row(ptrDst, cbScanDst, y);
        const float* s = (const float*)Row(ptr, cbScan, y);
        for (int x = 0; x < width; x++)
            LookupFloat(lut, lutEntries, s[x * 4 + channel], d + x * 4);
    }
    return CG_TRUE;
}

// Vignette: ptr0 = ptr0 * (1 - m) + ptr1 * m, m the 32bpp mask (first byte) over 255.
CG_API BOOL MaskedFade(void* ptr0, int cbScan0, const void* ptr1, int cbScan1, int cbPixelImages,
                       const void* maskPtr, int cbScanMask, int width, int height)
{
    if (!ptr0 || !ptr1 || !maskPtr) return CG_FALSE;
    for (int y = 0; y < height; y++) {
        uint8_t* p0 = Row(ptr0, cbScan0, y);
        const uint8_t* p1 = Row(ptr1, cbScan1, y);
        const uint8_t* pm = Row(maskPtr, cbScanMask, y);
        for (int x = 0; x < width; x++, p0 += cbPixelImages, p1 += cbPixelImages, pm += 4) {
            double m = pm[0] / 255.0;
            for (int c = 0; c < 4; c++) {
                double a = GetC(p0, cbPixelImages, c), b = GetC(p1, cbPixelImages, c);
                SetC(p0, cbPixelImages, c, a + (b - a) * m);
            }
        }
    }
    return CG_TRUE;
}

// Mask factor from channel ixChannel of a 32bpp mask pixel, in the image's units: the byte as is
// for 32bpp images, byte/255 for float images; then times maskScale plus maskOffset, over full
// scale. Inverted masks pass scale -1 and offset full scale.
static inline double MaskFactor(uint8_t m, int cbPixel, double maskScale, double maskOffset)
{
    double full = Full(cbPixel);
    double mv = m * (full / 255.0);
    return (mv * maskScale + maskOffset) / full;
}

// Masks: every channel of the image pixel times the mask factor.
CG_API BOOL MaskMultiply(void* ptr, int cbScan, int cbPixel, const void* ptrMask, int cbScanMask,
                         int width, int height, int ixChannel, double maskScale, double maskOffset)
{
    if (!ptr || !ptrMask || ixChannel < 0 || ixChannel > 3) return CG_FALSE;
    for (int y = 0; y < height; y++) {
        uint8_t* p = Row(ptr, cbScan, y);
        const uint8_t* pm = Row(ptrMask, cbScanMask, y);
        for (int x = 0; x < width; x++, p += cbPixel, pm += 4) {
            double f = MaskFactor(pm[ixChannel], cbPixel, maskScale, maskOffset);
            for (int c = 0; c < 4; c++)
                SetC(p, cbPixel, c, GetC(p, cbPixel, c) * f);
        }
    }
    return CG_TRUE;
}

// Alpha masks: only channel ixChannel of the image times the factor from channel ixChannelMask.
CG_API BOOL MultiplyChannel(void* ptr, int cbScan, int cbPixel, int ixChannel, const void* ptrMask,
                            int cbScanMask, int ixChannelMask, int width, int height,
                            double maskScale, double maskOffset)
{
    if (!ptr || !ptrMask || ixChannel < 0 || ixChannel > 3 || ixChannelMask < 0 || ixChannelMask > 3)
        return CG_FALSE;
    for (int y = 0; y < height; y++) {
        uint8_t* p = Row(ptr, cbScan, y);
        const uint8_t* pm = Row(ptrMask, cbScanMask, y);
        for (int x = 0; x < width; x++, p += cbPixel, pm += 4) {
            double f = MaskFactor(pm[ixChannelMask], cbPixel, maskScale, maskOffset);
            SetC(p, cbPixel, ixChannel, GetC(p, cbPixel, ixChannel) * f);
        }
    }
    return CG_TRUE;
}

// Desaturate: B, G, R become the pixel's luma; with convertToMask alpha becomes it too, so every
// channel carries the brightness (a luma mask).
CG_API BOOL Desaturate(void* ptrDst, int cbScanDst, int cbPixel, int width, int height, BOOL convertToMask)
{
    if (!ptrDst) return CG_FALSE;
    for (int y = 0; y < height; y++) {
        uint8_t* p = Row(ptrDst, cbScanDst, y);
        for (int x = 0; x < width; x++, p += cbPixel) {
            double l = Luma(GetC(p, cbPixel, 2), GetC(p, cbPixel, 1), GetC(p, cbPixel, 0));
            for (int c = 0; c < (convertToMask ? 4 : 3); c++) SetC(p, cbPixel, c, l);
        }
    }
    return CG_TRUE;
}

// Glint (float path): every channel ramps from 0 at low to 1 at high, as the 8-bit path's
// gradient table does.
CG_API BOOL ThresholdFloat(void* ptrDst, int cbScanDst, int width, int height, double low, double high)
{
    if (!ptrDst) return CG_FALSE;
    double range = high - low;
    for (int y = 0; y < height; y++) {
        float* p = (float*)Row(ptrDst, cbScanDst, y);
        for (int i = 0; i < width * 4; i++) {
            double v = p[i];
            double o = range > 0 ? (v - low) / range : (v >= high ? 1 : 0);
            p[i] = (float)Clamp(o, 0, 1);
        }
    }
    return CG_TRUE;
}

// Starburst: pixels whose luma is below threshold (a fraction of full scale) are cleared to
// transparent black, leaving only the highlights.
CG_API BOOL ThresholdClear(void* ptrDst, int cbScanDst, int cbPixel, int width, int height, float threshold)
{
    if (!ptrDst) return CG_FALSE;
    double full = Full(cbPixel);
    for (int y = 0; y < height; y++) {
        uint8_t* p = Row(ptrDst, cbScanDst, y);
        for (int x = 0; x < width; x++, p += cbPixel) {
            double l = Luma(GetC(p, cbPixel, 2), GetC(p, cbPixel, 1), GetC(p, cbPixel, 0)) / full;
            if (l < threshold)
                for (int c = 0; c < 4; c++) SetC(p, cbPixel, c, 0);
        }
    }
    return CG_TRUE;
}

// RGB (0..1) <-> HSL (hue in degrees, saturation and lightness 0..1)
static void RgbToHsl(double r, double g, double b, double& h, double& s, double& l)
{
    double mx = r > g ? (r > b ? r : b) : (g > b ? g : b);
    double mn = r < g ? (r < b ? r : b) : (g < b ? g : b);
    l = (mx + mn) / 2;
    double d = mx - mn;
    if (d <= 0) { h = 0; s = 0; return; }
    s = l > 0.5 ? d / (2 - mx - mn) : d / (mx + mn);
    if (mx == r) h = (g - b) / d + (g < b ? 6 : 0);
    else if (mx == g) h = (b - r) / d + 2;
    else h = (r - g) / d + 4;
    h *= 60;
}
static double HueToRgb(double p, double q, double t)
{
    if (t < 0) t += 1;
    if (t > 1) t -= 1;
    if (t < 1.0 / 6) return p + (q - p) * 6 * t;
    if (t < 0.5) return q;
    if (t < 2.0 / 3) return p + (q - p) * (2.0 / 3 - t) * 6;
    return p;
}
static void HslToRgb(double h, double s, double l, double& r, double& g, double& b)
{
    if (s <= 0) { r = g = b = l; return; }
    double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
    double p = 2 * l - q;
    double t = h / 360.0;
    r = HueToRgb(p, q, t + 1.0 / 3);
    g = HueToRgb(p, q, t);
    b = HueToRgb(p, q, t - 1.0 / 3);
}

// HslAdjust: each 32bpp pixel is unpremultiplied, taken to HSL, h*h_scale+h_offset (degrees,
// wrapped), s and l scaled and offset (clamped 0..1), and written back premultiplied.
CG_API BOOL HslScaleOffset(void* ptr, int cbScan, int width, int height,
                           double h_scale, double s_scale, double l_scale,
                           double h_offset, double s_offset, double l_offset)
{
    if (!ptr) return CG_FALSE;
    for (int y = 0; y < height; y++) {
        uint8_t* p = Row(ptr, cbScan, y);
        for (int x = 0; x < width; x++, p += 4) {
            double a = p[3] / 255.0;
            if (a <= 0) continue;
            double r = Clamp(p[2] / 255.0 / a, 0, 1), g = Clamp(p[1] / 255.0 / a, 0, 1), b = Clamp(p[0] / 255.0 / a, 0, 1);
            double h, s, l;
            RgbToHsl(r, g, b, h, s, l);
            h = fmod(h * h_scale + h_offset, 360.0);
            if (h < 0) h += 360.0;
            s = Clamp(s * s_scale + s_offset, 0, 1);
            l = Clamp(l * l_scale + l_offset, 0, 1);
            HslToRgb(h, s, l, r, g, b);
            p[2] = ClampByte(r * a * 255.0);
            p[1] = ClampByte(g * a * 255.0);
            p[0] = ClampByte(b * a * 255.0);
        }
    }
    return CG_TRUE;
}

// Histogram of a 32bpp image: 256 bins each for red, green, blue and luma. Returns the largest
// bin count, which scales a histogram display.
CG_API int Histogram(const void* ptr, int cbScan, int width, int height, int* red, int* green, int* blue, int* luma)
{
    if (!ptr || !red || !green || !blue || !luma) return 0;
    memset(red, 0, 256 * sizeof(int));
    memset(green, 0, 256 * sizeof(int));
    memset(blue, 0, 256 * sizeof(int));
    memset(luma, 0, 256 * sizeof(int));
    for (int y = 0; y < height; y++) {
        const uint8_t* p = Row(ptr, cbScan, y);
        for (int x = 0; x < width; x++, p += 4) {
            blue[p[0]]++;
            green[p[1]]++;
            red[p[2]]++;
            luma[ClampByte(Luma(p[2], p[1], p[0]))]++;
        }
    }
    int mx = 0;
    for (int i = 0; i < 256; i++) {
        if (red[i] > mx) mx = red[i];
        if (green[i] > mx) mx = green[i];
        if (blue[i] > mx) mx = blue[i];
        if (luma[i] > mx) mx = luma[i];
    }
    return mx;
}
