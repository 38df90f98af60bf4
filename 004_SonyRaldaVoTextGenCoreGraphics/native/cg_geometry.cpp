// Float masks (Rays), mask resampling, noise, and the shear used by DirectionalBlur.
#include "cg_common.h"
#include <stdint.h>

using namespace cg;

// Channel ixChannel of an ARGB image (32bpp or float) into a MaskFloat image through a float
// table: the channel's 0..full range is spread over lutEntries, linear between neighbours.
// Without a table the raw value is copied.
CG_API BOOL ConvertChannelToFloatMask(void* pmask, int cbScanMask, const void* pargbSrc, int cbScanSrc,
                                      int cbPixelSrc, int ixChannel, int width, int height,
                                      const float* lut, int lutEntries)
{
    if (!pmask || !pargbSrc || ixChannel < 0 || ixChannel > 3) return CG_FALSE;
    double full = Full(cbPixelSrc);
    for (int y = 0; y < height; y++) {
        float* m = (float*)Row(pmask, cbScanMask, y);
        const uint8_t* s = Row(pargbSrc, cbScanSrc, y);
        for (int x = 0; x < width; x++, s += cbPixelSrc) {
            double v = GetC(s, cbPixelSrc, ixChannel);
            if (!lut || lutEntries < 1) { m[x] = (float)v; continue; }
            double pos = Clamp(v / full, 0, 1) * (lutEntries - 1);
            int i = (int)pos;
            if (i >= lutEntries - 1) { m[x] = lut[lutEntries - 1]; continue; }
            double f = pos - i;
            m[x] = (float)(lut[i] + (lut[i + 1] - lut[i]) * f);
        }
    }
    return CG_TRUE;
}

// The MaskFloat value goes into all four channels of the ARGB image (rounded and clamped for 32bpp).
CG_API BOOL ConvertFloatMaskToARGB(void* pargbDst, int cbScanDst, int cbPixelDst, const void* pmask,
                                   int cbScanMask, int width, int height)
{
    if (!pargbDst || !pmask) return CG_FALSE;
    for (int y = 0; y < height; y++) {
        uint8_t* d = Row(pargbDst, cbScanDst, y);
        const float* m = (const float*)Row(pmask, cbScanMask, y);
        for (int x = 0; x < width; x++, d += cbPixelDst)
            for (int c = 0; c < 4; c++) SetC(d, cbPixelDst, c, m[x]);
    }
    return CG_TRUE;
}

// MaskFloat filled with uniform noise in [low, high]; the same seed gives the same map.
CG_API BOOL GenerateNoiseMask(void* pmask, int cbScanMask, int width, int height, float low, float high, int seed)
{
    if (!pmask) return CG_FALSE;
    uint64_t state = (uint64_t)(uint32_t)seed * 0x9E3779B97F4A7C15ull + 0x2545F4914F6CDD1Dull;
    for (int y = 0; y < height; y++) {
        float* m = (float*)Row(pmask, cbScanMask, y);
        for (int x = 0; x < width; x++) {
            // xorshift64*
            state ^= state >> 12;
            state ^= state << 25;
            state ^= state >> 27;
            uint64_t r = state * 0x2545F4914F6CDD1Dull;
            double u = (double)(r >> 11) / 9007199254740992.0; // [0,1)
            m[x] = (float)(low + (high - low) * u);
        }
    }
    return CG_TRUE;
}

// Bilinear sample of a MaskFloat image at pixel-centre coordinates, edges clamped.
static inline double SampleMask(const void* p, int cbScan, int w, int h, double fx, double fy)
{
    fx = Clamp(fx, 0, w - 1);
    fy = Clamp(fy, 0, h - 1);
    int x0 = (int)fx, y0 = (int)fy;
    int x1 = x0 + 1 < w ? x0 + 1 : x0, y1 = y0 + 1 < h ? y0 + 1 : y0;
    double ax = fx - x0, ay = fy - y0;
    const float* r0 = (const float*)Row(p, cbScan, y0);
    const float* r1 = (const float*)Row(p, cbScan, y1);
    double top = r0[x0] + (r0[x1] - r0[x0]) * ax;
    double bot = r1[x0] + (r1[x1] - r1[x0]) * ax;
    return top + (bot - top) * ay;
}

// Resamples rectSrc of a MaskFloat source onto rectDst of a MaskFloat destination (bilinear)
// and combines it with what is there. mode 0: replace; 1: blend towards the resampled value
// by param (0..1), which is how Rays' zoom feedback builds its radial blur; 2: multiply, which
// is how Rays applies its noise map. Destination pixels outside rectDst stay as they are.
CG_API BOOL ScaleMask(void* ptrDst, int cbScanDst, int widthDst, int heightDst, RECTFLOAT rectDst,
                      const void* ptrSrc, int cbScanSrc, int widthSrc, int heightSrc, RECTFLOAT rectSrc,
                      int mode, float param)
{
    if (!ptrDst || !ptrSrc || widthSrc < 1 || heightSrc < 1) return CG_FALSE;
    if (!(rectDst.width != 0) || !(rectDst.height != 0)) return CG_TRUE;
    double sx = rectSrc.width / rectDst.width, sy = rectSrc.height / rectDst.height;
    int x0 = (int)floor(rectDst.left), x1 = (int)ceil(rectDst.left + rectDst.width);
    int y0 = (int)floor(rectDst.top), y1 = (int)ceil(rectDst.top + rectDst.height);
    if (x0 < 0) x0 = 0;
    if (y0 < 0) y0 = 0;
    if (x1 > widthDst) x1 = widthDst;
    if (y1 > heightDst) y1 = heightDst;
    // the source may be the destination's own buffer only when nothing moves; Rays passes a copy
    for (int y = y0; y < y1; y++) {
        float* d = (float*)Row(ptrDst, cbScanDst, y);
        double fy = rectSrc.top + (y + 0.5 - rectDst.top) * sy - 0.5;
        for (int x = x0; x < x1; x++) {
            double fx = rectSrc.left + (x + 0.5 - rectDst.left) * sx - 0.5;
            double s = SampleMask(ptrSrc, cbScanSrc, widthSrc, heightSrc, fx, fy);
            switch (mode) {
            case 0: d[x] = (float)s; break;
            case 1: d[x] = (float)(d[x] + (s - d[x]) * param); break;
            case 2: d[x] = (float)(d[x] * s); break;
            default: d[x] = (float)s; break;
            }
        }
    }
    return CG_TRUE;
}

// DirectionalBlur's shear. quadrant 1 and 2 shift rows sideways (row y moves by shear*(y+0.5),
// or by shear*(H-y-0.5) in quadrant 1, which keeps the shift positive for negative angles);
// quadrant 0 and 3 shift columns down the same way. The destination holds the slanted image;
// calling again with -shear and the buffers swapped shears it back. Samples are linear between
// the two nearest pixels; past the source's ends the edge pixel repeats (as in the blurs), so an
// opaque frame stays opaque at its borders after the blur.
CG_API BOOL Shear(const void* ptr, int cbScan, int width, int height,
                  void* ptrOut, int cbScanOut, int widthOut, int heightOut,
                  int cbPixel, int quadrant, double shear)
{
    if (!ptr || !ptrOut) return CG_FALSE;
    bool rows = (quadrant == 1 || quadrant == 2);
    for (int y = 0; y < heightOut; y++) {
        uint8_t* d = Row(ptrOut, cbScanOut, y);
        for (int x = 0; x < widthOut; x++, d += cbPixel) {
            double sxf = x, syf = y;
            if (rows) {
                double f = (quadrant == 2) ? (y + 0.5) : (heightOut - y - 0.5);
                sxf = x - shear * f;
            } else {
                double f = (quadrant == 3) ? (x + 0.5) : (widthOut - x - 0.5);
                syf = y - shear * f;
            }
            double acc[4] = { 0, 0, 0, 0 };
            int n = rows ? width : height;
            double pos = Clamp(rows ? sxf : syf, 0, n - 1);
            int i0 = (int)pos;
            double frac = pos - i0;
            if (rows ? y >= height : x >= width) {   // row or column the source does not have
                for (int c = 0; c < 4; c++) SetC(d, cbPixel, c, 0);
                continue;
            }
            for (int k = 0; k < 2; k++) {
                int idx = i0 + k < n ? i0 + k : n - 1;
                int sxi = rows ? idx : x;
                int syi = rows ? y : idx;
                double wgt = k ? frac : 1 - frac;
                if (wgt <= 0) continue;
                const uint8_t* s = Row(ptr, cbScan, syi) + (size_t)sxi * cbPixel;
                for (int c = 0; c < 4; c++) acc[c] += GetC(s, cbPixel, c) * wgt;
            }
            for (int c = 0; c < 4; c++) SetC(d, cbPixel, c, acc[c]);
        }
    }
    return CG_TRUE;
}
