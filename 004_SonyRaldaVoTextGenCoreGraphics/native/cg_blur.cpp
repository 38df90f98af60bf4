// Blurs: the 3x3 anti-flicker blur and the separable Gaussian blur (all channels or one).
#include "cg_common.h"
#include <vector>
#include <string.h>

using namespace cg;

// 3x3 binomial blur (1 2 1 / 2 4 2 / 1 2 1, over 16) from ptr into ptrDst, edges repeated.
// Used before thresholds so single-pixel highlights do not pop between frames.
CG_API BOOL Blur3x3(void* ptrDst, int cbScanDst, const void* ptr, int cbScan, int cbPixel, int width, int height)
{
    if (!ptrDst || !ptr || width < 1 || height < 1) return CG_FALSE;
    static const int k[3] = { 1, 2, 1 };
    for (int y = 0; y < height; y++) {
        uint8_t* d = Row(ptrDst, cbScanDst, y);
        for (int x = 0; x < width; x++, d += cbPixel) {
            double acc[4] = { 0, 0, 0, 0 };
            for (int j = -1; j <= 1; j++) {
                int yy = y + j < 0 ? 0 : (y + j >= height ? height - 1 : y + j);
                const uint8_t* r = Row(ptr, cbScan, yy);
                for (int i = -1; i <= 1; i++) {
                    int xx = x + i < 0 ? 0 : (x + i >= width ? width - 1 : x + i);
                    int w = k[j + 1] * k[i + 1];
                    const uint8_t* s = r + (size_t)xx * cbPixel;
                    for (int c = 0; c < 4; c++) acc[c] += GetC(s, cbPixel, c) * w;
                }
            }
            for (int c = 0; c < 4; c++) SetC(d, cbPixel, c, acc[c] / 16.0);
        }
    }
    return CG_TRUE;
}

// One line blurred in place with a Gaussian of standard deviation sigma, the ends repeated.
// Small deviations use the sampled kernel; larger ones the recursive filter of Young and
// van Vliet, whose cost does not grow with sigma (the map in GaussianBlur.cs reaches 54).
static void BlurLine(double* x, int n, double sigma, std::vector<double>& tmp)
{
    if (n < 2 || !(sigma > 0.05)) return;
    if (sigma < 3.0) {
        int r = (int)ceil(sigma * 3.0);
        std::vector<double> k(2 * r + 1);
        double sum = 0;
        for (int i = -r; i <= r; i++) sum += (k[i + r] = exp(-(double)i * i / (2 * sigma * sigma)));
        for (int i = 0; i <= 2 * r; i++) k[i] /= sum;
        tmp.assign(x, x + n);
        for (int i = 0; i < n; i++) {
            double acc = 0;
            for (int j = -r; j <= r; j++) {
                int p = i + j < 0 ? 0 : (i + j >= n ? n - 1 : i + j);
                acc += tmp[p] * k[j + r];
            }
            x[i] = acc;
        }
        return;
    }
    double q = 0.98711 * sigma - 0.96330;
    double q2 = q * q, q3 = q2 * q;
    double b0 = 1.57825 + 2.44413 * q + 1.4281 * q2 + 0.422205 * q3;
    double b1 = 2.44413 * q + 2.85619 * q2 + 1.26661 * q3;
    double b2 = -(1.4281 * q2 + 1.26661 * q3);
    double b3 = 0.422205 * q3;
    double B = 1.0 - (b1 + b2 + b3) / b0;
    b1 /= b0; b2 /= b0; b3 /= b0;
    // forward
    double w1 = x[0], w2 = x[0], w3 = x[0];
    for (int i = 0; i < n; i++) {
        double w = B * x[i] + b1 * w1 + b2 * w2 + b3 * w3;
        w3 = w2; w2 = w1; w1 = w;
        x[i] = w;
    }
    // backward
    double y1 = x[n - 1], y2 = x[n - 1], y3 = x[n - 1];
    for (int i = n - 1; i >= 0; i--) {
        double y = B * x[i] + b1 * y1 + b2 * y2 + b3 * y3;
        y3 = y2; y2 = y1; y1 = y;
        x[i] = y;
    }
}

// Shared core. nch channels (4, or 1 for a single channel at ptr) of pixels cbPixel apart,
// bytes unless cbPixel is 16. Rows are blurred with dx (or adx[row]) into the float scratch,
// columns with dy (or ady[column]) back into the image; the single-channel result is then
// times dScale plus dOffset (in channel units).
static BOOL BlurCore(void* ptr, int cbScan, int cbPixel, int width, int height, int nch,
                     void* ptrTemp, int cbTemp, double dx, double dy, const double* adx, const double* ady,
                     double dScale, double dOffset)
{
    if (!ptr || width < 1 || height < 1) return CG_FALSE;
    size_t count = (size_t)width * height * nch;
    std::vector<float> own;
    float* temp = (float*)ptrTemp;
    if (!temp || (size_t)cbTemp < count * sizeof(float)) {
        own.resize(count);
        temp = own.data();
    }
    std::vector<double> line(width > height ? width : height), scratch;

    for (int y = 0; y < height; y++) {
        const uint8_t* r = Row(ptr, cbScan, y);
        double sigma = adx ? adx[y] : dx;
        for (int c = 0; c < nch; c++) {
            for (int x = 0; x < width; x++) line[x] = GetC(r + (size_t)x * cbPixel, cbPixel, c);
            BlurLine(line.data(), width, sigma, scratch);
            for (int x = 0; x < width; x++) temp[((size_t)y * width + x) * nch + c] = (float)line[x];
        }
    }
    for (int x = 0; x < width; x++) {
        double sigma = ady ? ady[x] : dy;
        for (int c = 0; c < nch; c++) {
            for (int y = 0; y < height; y++) line[y] = temp[((size_t)y * width + x) * nch + c];
            BlurLine(line.data(), height, sigma, scratch);
            for (int y = 0; y < height; y++) {
                double v = line[y];
                if (nch == 1) v = v * dScale + dOffset;
                SetC(Row(ptr, cbScan, y) + (size_t)x * cbPixel, cbPixel, c, v);
            }
        }
    }
    return CG_TRUE;
}

// GaussianBlur.cs, all channels: dx/dy are standard deviations in pixels; adx (one per row) and
// ady (one per column) replace them when given. ptrTemp holds width*height*4 floats.
CG_API BOOL GaussianBlur(void* ptr, int cbScan, int cbPixel, int width, int height,
                         void* ptrTemp, int cbTemp, double dx, double dy, const double* adx, const double* ady)
{
    return BlurCore(ptr, cbScan, cbPixel, width, height, 4, ptrTemp, cbTemp, dx, dy, adx, ady, 1.0, 0.0);
}

// GaussianBlur.cs, one channel: ptr points at that channel of the first pixel; the blurred
// value is scaled by dScale and offset by dOffset.
CG_API BOOL GaussianBlurMask(void* ptr, int cbScan, int cbPixel, int width, int height,
                             void* ptrTemp, int cbTemp, double dx, double dy, double dScale, double dOffset,
                             const double* adx, const double* ady)
{
    // the channel is a byte of a 4-byte pixel or a float of a 16-byte pixel; reading it as
    // channel 0 of a pixel at ptr keeps the type right
    return BlurCore(ptr, cbScan, cbPixel, width, height, 1, ptrTemp, cbTemp, dx, dy, adx, ady, dScale, dOffset);
}
