// FFT convolution used by Defocus and Starburst (FFTImage.cs).
// A plane is width*height complex values (two floats, real then imaginary), row after row;
// width and height are powers of two. An image tile goes in with FFT_Forward, is multiplied by
// the transform of a kernel with FFT_Multiply, and comes back with FFT_Inverse.
#include "cg_common.h"
#include <complex>
#include <vector>
#include <string.h>

using namespace cg;
typedef std::complex<double> cpx;

static void Fft1d(cpx* a, int n, bool inverse, const std::vector<cpx>& tw)
{
    for (int i = 1, j = 0; i < n; i++) {
        int bit = n >> 1;
        for (; j & bit; bit >>= 1) j ^= bit;
        j ^= bit;
        if (i < j) std::swap(a[i], a[j]);
    }
    for (int len = 2; len <= n; len <<= 1) {
        int step = n / len, half = len / 2;
        for (int i = 0; i < n; i += len)
            for (int j = 0; j < half; j++) {
                cpx w = inverse ? std::conj(tw[j * step]) : tw[j * step];
                cpx u = a[i + j], v = a[i + j + half] * w;
                a[i + j] = u + v;
                a[i + j + half] = u - v;
            }
    }
}

static void Twiddles(int n, std::vector<cpx>& tw)
{
    tw.resize(n / 2 > 0 ? n / 2 : 1);
    for (int k = 0; k < n / 2; k++) tw[k] = std::polar(1.0, -2.0 * M_PI * k / n);
}

// 2D transform of a plane in place; the inverse is scaled by 1/(width*height).
static void Fft2d(float* plane, int width, int height, bool inverse)
{
    std::vector<cpx> line(width > height ? width : height), twx, twy;
    Twiddles(width, twx);
    Twiddles(height, twy);
    for (int y = 0; y < height; y++) {
        float* r = plane + (size_t)y * width * 2;
        for (int x = 0; x < width; x++) line[x] = cpx(r[2 * x], r[2 * x + 1]);
        Fft1d(line.data(), width, inverse, twx);
        for (int x = 0; x < width; x++) { r[2 * x] = (float)line[x].real(); r[2 * x + 1] = (float)line[x].imag(); }
    }
    double scale = inverse ? 1.0 / ((double)width * height) : 1.0;
    for (int x = 0; x < width; x++) {
        for (int y = 0; y < height; y++) {
            float* p = plane + ((size_t)y * width + x) * 2;
            line[y] = cpx(p[0], p[1]);
        }
        Fft1d(line.data(), height, inverse, twy);
        for (int y = 0; y < height; y++) {
            float* p = plane + ((size_t)y * width + x) * 2;
            p[0] = (float)(line[y].real() * scale);
            p[1] = (float)(line[y].imag() * scale);
        }
    }
}

// Bytes for complexplanes planes of width x height; plane n starts at n * FFT_BufferSize(w, h, 1).
CG_API int FFT_BufferSize(int width, int height, int complexplanes)
{
    return width * height * 2 * (int)sizeof(float) * complexplanes;
}

// Samples a width x height tile at (ixIn, iyIn) of the image (widthIn x heightIn, edges repeated
// for the parts outside), channel ixChannel as the real part and, with channels 2, channel
// ixChannel+1 as the imaginary part, each in 0..1. Values over bloomThreshold are boosted, up to
// bloomStrength times at full scale. normalizeForConvolution makes the tile a kernel: its sum
// becomes 1 and its centre moves to (0,0), so the convolution does not shift the image.
CG_API BOOL FFT_Forward(void* pvOut, int cbOut, int width, int height,
                        const void* pargbIn, int cbScan, int cbPixel,
                        int ixIn, int iyIn, int widthIn, int heightIn,
                        BOOL normalizeForConvolution, double bloomThreshold, double bloomStrength,
                        int channels, int ixChannel, void* ptrTemp, int cbTemp)
{
    if (!pvOut || !pargbIn || width < 1 || height < 1 || widthIn < 1 || heightIn < 1) return CG_FALSE;
    if (cbOut < FFT_BufferSize(width, height, 1)) return CG_FALSE;
    float* plane = (float*)pvOut;
    double full = Full(cbPixel);
    bool bloom = !normalizeForConvolution && bloomThreshold < 1.0 && bloomStrength != 1.0;
    double sum[2] = { 0, 0 };
    for (int ty = 0; ty < height; ty++) {
        int sy = iyIn + ty;
        sy = sy < 0 ? 0 : (sy >= heightIn ? heightIn - 1 : sy);
        const uint8_t* r = Row(pargbIn, cbScan, sy);
        for (int tx = 0; tx < width; tx++) {
            int sx = ixIn + tx;
            sx = sx < 0 ? 0 : (sx >= widthIn ? widthIn - 1 : sx);
            const uint8_t* px = r + (size_t)sx * cbPixel;
            double v[2] = { 0, 0 };
            for (int k = 0; k < channels && k < 2; k++) {
                int c = ixChannel + k;
                double val = (c >= 0 && c < 4) ? GetC(px, cbPixel, c) / full : 0;
                if (bloom && val > bloomThreshold)
                    val *= 1.0 + (bloomStrength - 1.0) * (val - bloomThreshold) / (1.0 - bloomThreshold);
                v[k] = val;
                sum[k] += val;
            }
            int ox = tx, oy = ty;
            if (normalizeForConvolution) {
                ox = (tx - width / 2 + width) % width;
                oy = (ty - height / 2 + height) % height;
            }
            float* o = plane + ((size_t)oy * width + ox) * 2;
            o[0] = (float)v[0];
            o[1] = (float)v[1];
        }
    }
    if (normalizeForConvolution) {
        for (int k = 0; k < 2; k++) {
            if (!(sum[k] > 0)) continue;
            float inv = (float)(1.0 / sum[k]);
            for (size_t i = 0; i < (size_t)width * height; i++) plane[i * 2 + k] *= inv;
        }
    }
    (void)ptrTemp; (void)cbTemp;
    Fft2d(plane, width, height, false);
    return CG_TRUE;
}

// Transforms a plane back (in the scratch buffer, so the plane stays intact) and writes the part
// srcX, srcY, srcWidth x srcHeight of the tile to the image at (ixOut + srcX, iyOut + srcY):
// the real part into channel ixChannelOut and, with channels 2, the imaginary part into the
// next channel. Pixels outside the image (widthOut x heightOut) are skipped.
CG_API BOOL FFT_Inverse(void* pargbOut, int cbScan, int cbPixel, int widthOut, int heightOut,
                        const void* pvIn, int cbIn, int width, int height,
                        int ixOut, int iyOut, int srcX, int srcY, int srcWidth, int srcHeight,
                        int channels, int ixChannelOut, void* ptrTemp, int cbTemp)
{
    if (!pargbOut || !pvIn || width < 1 || height < 1) return CG_FALSE;
    size_t cbPlane = (size_t)FFT_BufferSize(width, height, 1);
    if ((size_t)cbIn < cbPlane) return CG_FALSE;
    std::vector<float> own;
    float* plane = (float*)ptrTemp;
    if (!plane || (size_t)cbTemp < cbPlane) {
        own.resize(cbPlane / sizeof(float));
        plane = own.data();
    }
    memcpy(plane, pvIn, cbPlane);
    Fft2d(plane, width, height, true);
    double full = Full(cbPixel);
    for (int j = 0; j < srcHeight; j++) {
        int ty = srcY + j, oy = iyOut + ty;
        if (ty < 0 || ty >= height || oy < 0 || oy >= heightOut) continue;
        uint8_t* r = Row(pargbOut, cbScan, oy);
        for (int i = 0; i < srcWidth; i++) {
            int tx = srcX + i, ox = ixOut + tx;
            if (tx < 0 || tx >= width || ox < 0 || ox >= widthOut) continue;
            const float* v = plane + ((size_t)ty * width + tx) * 2;
            uint8_t* px = r + (size_t)ox * cbPixel;
            for (int k = 0; k < channels && k < 2; k++) {
                int c = ixChannelOut + k;
                if (c >= 0 && c < 4) SetC(px, cbPixel, c, v[k] * full);
            }
        }
    }
    return CG_TRUE;
}

// pvOut = pvIn * pvOut, element by element (convolution in the frequency domain).
CG_API BOOL FFT_Multiply(void* pvOut, int cbOut, const void* pvIn, int cbIn, int width, int height)
{
    size_t cbPlane = (size_t)FFT_BufferSize(width, height, 1);
    if (!pvOut || !pvIn || (size_t)cbOut < cbPlane || (size_t)cbIn < cbPlane) return CG_FALSE;
    float* o = (float*)pvOut;
    const float* in = (const float*)pvIn;
    for (size_t i = 0; i < (size_t)width * height; i++) {
        double ar = o[2 * i], ai = o[2 * i + 1], br = in[2 * i], bi = in[2 * i + 1];
        o[2 * i] = (float)(ar * br - ai * bi);
        o[2 * i + 1] = (float)(ar * bi + ai * br);
    }
    return CG_TRUE;
}

// Picture of the first plane's spectrum: log magnitude as opaque grey, zero frequency in the
// middle, brightest at the largest magnitude.
CG_API BOOL FFT_Plot(void* pargbOut, int cbScan, const void* pvIn, int cbIn, int width, int height)
{
    size_t cbPlane = (size_t)FFT_BufferSize(width, height, 1);
    if (!pargbOut || !pvIn || (size_t)cbIn < cbPlane) return CG_FALSE;
    const float* in = (const float*)pvIn;
    double mx = 0;
    for (size_t i = 0; i < (size_t)width * height; i++) {
        double m = log1p(hypot(in[2 * i], in[2 * i + 1]));
        if (m > mx) mx = m;
    }
    for (int y = 0; y < height; y++) {
        uint8_t* r = Row(pargbOut, cbScan, y);
        int fy = (y + height / 2) % height;
        for (int x = 0; x < width; x++) {
            int fx = (x + width / 2) % width;
            const float* v = in + ((size_t)fy * width + fx) * 2;
            double m = mx > 0 ? log1p(hypot(v[0], v[1])) / mx : 0;
            uint8_t g = ClampByte(m * 255.0);
            r[x * 4 + 0] = g; r[x * 4 + 1] = g; r[x * 4 + 2] = g; r[x * 4 + 3] = 255;
        }
    }
    return CG_TRUE;
}
