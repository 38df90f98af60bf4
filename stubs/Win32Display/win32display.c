/*
 * Stand-in for the few Windows calls of part 018 (Sony.RaldaVo.VideoEffectsUI) under Mono:
 * kernel32 QueryPerformanceCounter/QueryPerformanceFrequency (MiniProfile) and
 * user32 GetDC/ReleaseDC + gdi32 GetClipBox/GetPixel (ScreenEyedropper), answered from
 * the monotonic clock and the X display (libX11 opened at run time, so no X headers are
 * needed to build it). 018's dll.config maps the three DLL names here.
 */
#include <stdint.h>
#include <stddef.h>
#include <time.h>
#include <dlfcn.h>

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { unsigned long pixel; unsigned short red, green, blue; char flags, pad; } XColor;

static void *x11;
static void *(*pXOpenDisplay)(const char *);
static int (*pXCloseDisplay)(void *);
static int (*pXDefaultScreen)(void *);
static int (*pXDisplayWidth)(void *, int);
static int (*pXDisplayHeight)(void *, int);
static unsigned long (*pXRootWindow)(void *, int);
static unsigned long (*pXDefaultColormap)(void *, int);
static void *(*pXGetImage)(void *, unsigned long, int, int, unsigned int, unsigned int, unsigned long, int);
static unsigned long (*pXGetPixel)(void *, int, int);
static int (*pXDestroyImage)(void *);
static int (*pXQueryColor)(void *, unsigned long, XColor *);

static int load_x11(void)
{
    if (x11)
        return 1;
    void *h = dlopen("libX11.so.6", RTLD_NOW);
    if (h == NULL)
        return 0;
    pXOpenDisplay = dlsym(h, "XOpenDisplay");
    pXCloseDisplay = dlsym(h, "XCloseDisplay");
    pXDefaultScreen = dlsym(h, "XDefaultScreen");
    pXDisplayWidth = dlsym(h, "XDisplayWidth");
    pXDisplayHeight = dlsym(h, "XDisplayHeight");
    pXRootWindow = dlsym(h, "XRootWindow");
    pXDefaultColormap = dlsym(h, "XDefaultColormap");
    pXGetImage = dlsym(h, "XGetImage");
    pXGetPixel = dlsym(h, "XGetPixel");
    pXDestroyImage = dlsym(h, "XDestroyImage");
    pXQueryColor = dlsym(h, "XQueryColor");
    if (!pXOpenDisplay || !pXCloseDisplay || !pXDefaultScreen || !pXDisplayWidth || !pXDisplayHeight ||
        !pXRootWindow || !pXDefaultColormap || !pXGetImage || !pXGetPixel || !pXDestroyImage || !pXQueryColor)
        return 0;
    x11 = h;
    return 1;
}

int QueryPerformanceFrequency(int64_t *frequency)
{
    *frequency = 1000000000LL;
    return 1;
}

int QueryPerformanceCounter(int64_t *count)
{
    struct timespec ts;
    if (clock_gettime(CLOCK_MONOTONIC, &ts) != 0)
        return 0;
    *count = (int64_t)ts.tv_sec * 1000000000LL + ts.tv_nsec;
    return 1;
}

/* The "device context" of the whole screen is an open connection to the display. */
void *GetDC(void *hwnd)
{
    (void)hwnd;
    if (!load_x11())
        return NULL;
    return pXOpenDisplay(NULL);
}

int ReleaseDC(void *hwnd, void *hdc)
{
    (void)hwnd;
    if (hdc == NULL || !x11)
        return 0;
    pXCloseDisplay(hdc);
    return 1;
}

/* SIMPLEREGION (2) with the screen's bounds; NULLREGION (1) without a display. */
int GetClipBox(void *hdc, RECT *r)
{
    r->left = r->top = r->right = r->bottom = 0;
    if (hdc == NULL || !x11)
        return 1;
    int screen = pXDefaultScreen(hdc);
    r->right = pXDisplayWidth(hdc, screen);
    r->bottom = pXDisplayHeight(hdc, screen);
    return 2;
}

/* COLORREF 0x00BBGGRR of a screen pixel; CLR_INVALID (0xFFFFFFFF) outside the screen. */
int GetPixel(void *hdc, int x, int y)
{
    if (hdc == NULL || !x11)
        return -1;
    int screen = pXDefaultScreen(hdc);
    if (x < 0 || y < 0 || x >= pXDisplayWidth(hdc, screen) || y >= pXDisplayHeight(hdc, screen))
        return -1;
    void *img = pXGetImage(hdc, pXRootWindow(hdc, screen), x, y, 1, 1, ~0UL, 2 /* ZPixmap */);
    if (img == NULL)
        return -1;
    XColor c;
    c.pixel = pXGetPixel(img, 0, 0);
    pXQueryColor(hdc, pXDefaultColormap(hdc, screen), &c);
    pXDestroyImage(img);
    return (c.red >> 8) | ((c.green >> 8) << 8) | ((c.blue >> 8) << 16);
}
