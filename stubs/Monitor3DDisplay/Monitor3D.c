/* Stand-in for Monitor3D.dll, the native OpenGL display library of part 008 (Sony.Monitor3D).
   No window and no OpenGL: the "display" keeps what the device sends it (the multiview mode, the
   shader texts, the shown state) and the last frame pushed, composed for the mode the way the
   display would show it: mono as is, line-by-line with even rows from the left view and odd rows
   from the right, checkerboard alternating pixels, quad-buffer with both eyes side by side.
   Monitor3D_GetDisplayState and Monitor3D_SaveLastFrame (a 24-bit BMP) let a try look at it; when
   the window is hidden, the last frame is saved to the display's BMP (see M_Hide).
   The object is a COM object (IUnknown + IMonitor3D, see 008's IMonitor3D.cs); it calls the
   managed buffers and messenger through their vtables. Built by 008's csproj into libMonitor3D.so. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

typedef int32_t HRESULT;
#define S_OK 0
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_FAIL ((HRESULT)0x80004005)

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IMonitor3D = { 0x6D1F3A52, 0x9C47, 0x4E0B, { 0x8B, 0x3E, 0x2F, 0x5A, 0x7C, 0x9D, 0x1E, 0x64 } };
static const GUID IID_IVideoBuffer = { 0x6A5F0BDD, 0xBD65, 0x4851, { 0xA0, 0xA6, 0xB0, 0xEF, 0x1C, 0xDD, 0x4B, 0x2A } };
static const GUID IID_IMultiviewBuffer = { 0x75D49B7E, 0x47A9, 0x431a, { 0xAC, 0xC8, 0x98, 0x2E, 0xBC, 0x45, 0x64, 0xB1 } };

/* Calling a method of a COM object by its vtable slot (0-2 are IUnknown's). */
#define VT(obj, slot) ((*(void ***)(obj))[(slot)])
typedef HRESULT (*QIFn)(void *, const GUID *, void **);
typedef uint32_t (*RefFn)(void *);
static HRESULT com_qi(void *o, const GUID *iid, void **out) { return ((QIFn)VT(o, 0))(o, iid, out); }
static void com_addref(void *o) { if (o) ((RefFn)VT(o, 1))(o); }
static void com_release(void *o) { if (o) ((RefFn)VT(o, 2))(o); }

/* IVideoBuffer slots (after IUnknown): ImageBits 30, RowBytes 31, RowCount 32, GetVideoInfo 35.
   IVideoInfo: Width 7. IMultiviewBuffer: ViewCount 30, GetView 31. IMessenger: PostMessage 1. */
typedef intptr_t (*PtrFn)(void *);
typedef int32_t (*IntFn)(void *);
typedef HRESULT (*OutObjFn)(void *, void **);
typedef HRESULT (*GetViewFn)(void *, int32_t, void **);
typedef HRESULT (*PostFn)(void *, void *);

enum { Mono = 0, CheckerBoard = 1, LineByLine = 2, QuadBuffer = 4 };

/* What the display shows; shared by every monitor object, as there is one display. */
typedef struct
{
    int32_t shown;
    int32_t multiviewMode;
    int32_t frameCount;
    int32_t width;
    int32_t height;
    int32_t viewCount;
    int32_t lastFlags;
    int32_t hasOverlay;
    int32_t vertexShaderLength;
    int32_t fragmentShaderLength;
    int32_t liveMonitors;
} DisplayState;

static pthread_mutex_t theLock = PTHREAD_MUTEX_INITIALIZER;
static DisplayState theState;
static uint8_t *theFrame;            /* BGRA, top row first, width * height */
static char *theVertexShader;
static char *theFragmentShader;

typedef struct Monitor
{
    void **vtbl;
    int32_t refs;
    int32_t mode;
    void *callback;
    void *overlay;
} Monitor;

static HRESULT M_QueryInterface(Monitor *m, const GUID *iid, void **out)
{
    if (!out)
        return E_POINTER;
    if (0 == memcmp(iid, &IID_IUnknown, sizeof(GUID)) || 0 == memcmp(iid, &IID_IMonitor3D, sizeof(GUID)))
    {
        __sync_add_and_fetch(&m->refs, 1);
        *out = m;
        return S_OK;
    }
    *out = NULL;
    return E_NOINTERFACE;
}

static uint32_t M_AddRef(Monitor *m) { return __sync_add_and_fetch(&m->refs, 1); }

static uint32_t M_Release(Monitor *m)
{
    int32_t n = __sync_sub_and_fetch(&m->refs, 1);
    if (0 == n)
    {
        com_release(m->callback);
        com_release(m->overlay);
        pthread_mutex_lock(&theLock);
        theState.liveMonitors--;
        pthread_mutex_unlock(&theLock);
        free(m);
    }
    return (uint32_t)n;
}

static HRESULT M_Initialize(Monitor *m, void *callback)
{
    com_addref(callback);
    com_release(m->callback);
    m->callback = callback;
    return S_OK;
}

static HRESULT M_SetOverlaySources(Monitor *m, void *overlay)
{
    com_addref(overlay);
    com_release(m->overlay);
    m->overlay = overlay;
    pthread_mutex_lock(&theLock);
    theState.hasOverlay = (NULL != overlay);
    pthread_mutex_unlock(&theLock);
    return S_OK;
}

static char *copy_text(const char *s) { return s ? strdup(s) : NULL; }

static HRESULT M_SetShaderSources(Monitor *m, const char *vertex, const char *fragment)
{
    (void)m;
    pthread_mutex_lock(&theLock);
    free(theVertexShader);
    free(theFragmentShader);
    theVertexShader = copy_text(vertex);
    theFragmentShader = copy_text(fragment);
    theState.vertexShaderLength = vertex ? (int32_t)strlen(vertex) : -1;
    theState.fragmentShaderLength = fragment ? (int32_t)strlen(fragment) : -1;
    pthread_mutex_unlock(&theLock);
    return S_OK;
}

/* The window opens at once; success is posted as no message. */
static HRESULT M_Show(Monitor *m, void *settings, void *messenger)
{
    (void)settings;
    pthread_mutex_lock(&theLock);
    theState.shown = 1;
    theState.multiviewMode = m->mode;
    theState.frameCount = 0;
    pthread_mutex_unlock(&theLock);
    if (messenger)
        ((PostFn)VT(messenger, 3 + 1))(messenger, NULL);
    return S_OK;
}

int32_t Monitor3D_SaveLastFrame(const char *path);

/* The window closes; its last frame stays in the display's BMP: $MONITOR3D_BMP, else
   Monitor3D.bmp in $TMPDIR or /tmp. */
static HRESULT M_Hide(Monitor *m, void *messenger)
{
    char path[4096];
    const char *bmp = getenv("MONITOR3D_BMP"), *tmp = getenv("TMPDIR");
    (void)m;
    pthread_mutex_lock(&theLock);
    theState.shown = 0;
    pthread_mutex_unlock(&theLock);
    snprintf(path, sizeof path, "%s/Monitor3D.bmp", tmp ? tmp : "/tmp");
    Monitor3D_SaveLastFrame(bmp ? bmp : path);
    if (messenger)
        ((PostFn)VT(messenger, 3 + 1))(messenger, NULL);
    return S_OK;
}

typedef struct { const uint8_t *bits; intptr_t rowBytes; int32_t width, height; } View;

static int read_view(void *vb, View *v)
{
    void *info = NULL;
    v->bits = (const uint8_t *)((PtrFn)VT(vb, 3 + 30))(vb);
    v->rowBytes = ((PtrFn)VT(vb, 3 + 31))(vb);
    v->height = ((IntFn)VT(vb, 3 + 32))(vb);
    if (S_OK != ((OutObjFn)VT(vb, 3 + 35))(vb, &info) || !info)
        return 0;
    v->width = ((IntFn)VT(info, 3 + 7))(info);
    com_release(info);
    return v->bits && v->width > 0 && v->height > 0;
}

static const uint8_t *pixel(const View *v, int x, int y)
{
    return v->bits + (intptr_t)y * v->rowBytes + (intptr_t)x * 4;
}

static HRESULT M_PushFrame(Monitor *m, void *buffer, int32_t flags)
{
    View views[2];
    int count = 0;
    void *mv = NULL, *vb = NULL;
    HRESULT hr = S_OK;

    if (!buffer)
        return E_POINTER;
    if (S_OK == com_qi(buffer, &IID_IMultiviewBuffer, &mv) && mv)
    {
        int32_t n = ((IntFn)VT(mv, 3 + 30))(mv);
        for (int i = 0; i < n && i < 2; ++i)
        {
            void *view = NULL;
            if (S_OK == ((GetViewFn)VT(mv, 3 + 31))(mv, i, &view) && view)
            {
                if (read_view(view, &views[count]))
                    count++;
                com_release(view);    /* the multiview buffer keeps its views alive */
            }
        }
        com_release(mv);
    }
    else if (S_OK == com_qi(buffer, &IID_IVideoBuffer, &vb) && vb)
    {
        if (read_view(vb, &views[0]))
            count = 1;
        com_release(vb);
    }
    else
        return E_NOINTERFACE;
    if (0 == count)
        return E_FAIL;

    int stereo = (2 == count) && (Mono != m->mode);
    int w = views[0].width, h = views[0].height;
    int outW = (stereo && QuadBuffer == m->mode) ? w * 2 : w;
    uint8_t *frame = (uint8_t *)malloc((size_t)outW * h * 4);
    if (!frame)
        return E_FAIL;
    for (int y = 0; y < h; ++y)
        for (int x = 0; x < outW; ++x)
        {
            const View *src = &views[0];
            int sx = x;
            if (stereo)
            {
                if (QuadBuffer == m->mode) { if (x >= w) { src = &views[1]; sx = x - w; } }
                else if (LineByLine == m->mode) { if (y & 1) src = &views[1]; }
                else if (CheckerBoard == m->mode) { if ((x + y) & 1) src = &views[1]; }
            }
            if (sx >= src->width || y >= src->height)
                memset(frame + ((size_t)y * outW + x) * 4, 0, 4);
            else
                memcpy(frame + ((size_t)y * outW + x) * 4, pixel(src, sx, y), 4);
        }

    pthread_mutex_lock(&theLock);
    free(theFrame);
    theFrame = frame;
    theState.width = outW;
    theState.height = h;
    theState.viewCount = count;
    theState.lastFlags = flags;
    theState.multiviewMode = m->mode;
    theState.frameCount++;
    pthread_mutex_unlock(&theLock);
    return hr;
}

static void *theVtbl[] = {
    (void *)M_QueryInterface, (void *)M_AddRef, (void *)M_Release,
    (void *)M_Initialize, (void *)M_SetOverlaySources, (void *)M_SetShaderSources,
    (void *)M_Show, (void *)M_Hide, (void *)M_PushFrame,
};

#define EXPORT __attribute__((visibility("default")))

EXPORT int32_t Monitor3D_Create(int32_t mvMode, const char *displayName, void **monitor)
{
    (void)displayName;
    if (!monitor)
        return 1;
    Monitor *m = (Monitor *)calloc(1, sizeof(Monitor));
    if (!m)
        return 1;
    m->vtbl = theVtbl;
    m->refs = 1;
    m->mode = mvMode;
    pthread_mutex_lock(&theLock);
    theState.liveMonitors++;
    pthread_mutex_unlock(&theLock);
    *monitor = m;
    return 0;
}

/* The stand-in display can show every multiview mode. */
EXPORT int32_t Monitor3D_GetMVCaps(const char *displayName, int32_t *caps)
{
    (void)displayName;
    if (!caps)
        return 1;
    *caps = CheckerBoard | LineByLine | QuadBuffer;
    return 0;
}

EXPORT int32_t Monitor3D_GetDisplayState(DisplayState *state)
{
    if (!state)
        return 1;
    pthread_mutex_lock(&theLock);
    *state = theState;
    pthread_mutex_unlock(&theLock);
    return 0;
}

/* The last frame as a 24-bit BMP; 1 when there is none or the file can't be written. */
EXPORT int32_t Monitor3D_SaveLastFrame(const char *path)
{
    int32_t rc = 1;
    pthread_mutex_lock(&theLock);
    FILE *f = theFrame ? fopen(path, "wb") : NULL;
    if (f)
    {
        int32_t w = theState.width, h = theState.height;
        uint32_t row = (uint32_t)((w * 3 + 3) & ~3), image = row * (uint32_t)h;
        uint8_t hdr[54] = { 'B', 'M' };
        uint32_t v;
        v = 54 + image; memcpy(hdr + 2, &v, 4);
        v = 54; memcpy(hdr + 10, &v, 4);
        v = 40; memcpy(hdr + 14, &v, 4);
        memcpy(hdr + 18, &w, 4);
        memcpy(hdr + 22, &h, 4);
        hdr[26] = 1; hdr[28] = 24;
        memcpy(hdr + 34, &image, 4);
        fwrite(hdr, 1, 54, f);
        uint8_t *line = (uint8_t *)calloc(1, row);
        for (int32_t y = h - 1; y >= 0; --y)
        {
            for (int32_t x = 0; x < w; ++x)
                memcpy(line + x * 3, theFrame + ((size_t)y * w + x) * 4, 3);
            fwrite(line, 1, row, f);
        }
        free(line);
        rc = ferror(f) ? 1 : 0;
        fclose(f);
    }
    pthread_mutex_unlock(&theLock);
    return rc;
}
