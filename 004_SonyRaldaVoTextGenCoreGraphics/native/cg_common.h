// CoreGraphics.Native: the pixel library the managed filters of
// Sony.RaldaVo.TextGen.CoreGraphics call through P/Invoke ("CoreGraphics.Native.dll").
// Built as libCoreGraphics.Native.so; Mono finds it by that name next to the assembly.
//
// Pixel layouts (see PixelFormat.cs / ImageLock.BytesPerPixelFromPixelFormat):
//   PArgb32bpp  4 bytes per pixel, bytes B, G, R, A, premultiplied, 0..255
//   PArgbFloat 16 bytes per pixel, floats B, G, R, A, premultiplied, 0..1
//   Mask8bpp    1 byte, MaskFloat 4 bytes (one float)
// Functions that take a cbPixel tell the two ARGB layouts apart by it: 16 means floats,
// anything else bytes. Managed "bool" is marshalled as a 4-byte Win32 BOOL, so it is an int here.
#pragma once

#include <stdint.h>
#include <stddef.h>
#include <math.h>

#define CG_API extern "C" __attribute__((visibility("default")))

typedef int BOOL;
#define CG_TRUE 1
#define CG_FALSE 0

// ARGBPACKED / ARGBFLOATPACKED / RECTFLOAT in XMLColorFloat.cs and RECTFLOAT.cs
struct ARGBPACKED { uint8_t b, g, r, a; };
struct ARGBFLOATPACKED { float b, g, r, a; };
struct RECTFLOAT { float left, top, width, height; };

namespace cg {

static inline uint8_t* Row(void* base, int stride, int y) {
    return (uint8_t*)base + (ptrdiff_t)stride * y;
}
static inline const uint8_t* Row(const void* base, int stride, int y) {
    return (const uint8_t*)base + (ptrdiff_t)stride * y;
}
static inline bool IsFloat(int cbPixel) { return cbPixel == 16; }
// full scale of a channel: 255 for bytes, 1 for floats
static inline double Full(int cbPixel) { return IsFloat(cbPixel) ? 1.0 : 255.0; }

static inline uint8_t ClampByte(double v) {
    if (!(v > 0)) return 0;
    if (v >= 255) return 255;
    return (uint8_t)(v + 0.5);
}
static inline double Clamp(double v, double lo, double hi) {
    return v < lo ? lo : (v > hi ? hi : v);
}

// raw channel value (0..255 for bytes, as stored for floats) of the pixel starting at px
static inline double GetC(const uint8_t* px, int cbPixel, int c) {
    return IsFloat(cbPixel) ? (double)((const float*)px)[c] : (double)px[c];
}
static inline void SetC(uint8_t* px, int cbPixel, int c, double v) {
    if (IsFloat(cbPixel)) ((float*)px)[c] = (float)v;
    else px[c] = ClampByte(v);
}

// Rec.601 luma, the weights the managed colour code uses as well (0.299 red)
static inline double Luma(double r, double g, double b) {
    return 0.299 * r + 0.587 * g + 0.114 * b;
}

} // namespace cg
