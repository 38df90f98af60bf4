/* Stand-in for the native AAF writer of the AAF SDK (the 18 entry points of 009's
   AafWriterWrapper.ExporterExternals). It keeps the composition that the exporter builds as
   records in memory and WriteAafFile writes them to a plain text file of its own format
   ("AAF-STANDIN 1", one record a line), which stubs/AafSdk's AafParserWrapper reads back.
   No AAF (structured storage) file is written. */
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <stdarg.h>
#include <stdint.h>

enum { LAST_NONE, LAST_FILLER, LAST_CLIP, LAST_TRANSITION };

typedef struct {
    char *buf; size_t len, cap;
    int clips, tracks;
    int composition;
    /* per composition track: the kind of the last component, and filler still owed to a transition */
    int *last; long long *owed;
} Ctx;

static void put(Ctx *c, const char *fmt, ...)
{
    va_list ap;
    for (;;) {
        size_t room = c->cap - c->len;
        va_start(ap, fmt);
        int n = vsnprintf(c->buf + c->len, room, fmt, ap);
        va_end(ap);
        if (n >= 0 && (size_t)n < room) { c->len += n; return; }
        c->cap = c->cap * 2 + (n > 0 ? n : 256) + 1;
        c->buf = realloc(c->buf, c->cap);
    }
}

/* strings are written percent-escaped so that a record stays one line of space-separated fields */
static void put_str(Ctx *c, const char *s)
{
    put(c, " ");
    if (!s || !*s) { put(c, "%%"); return; }
    for (; *s; s++) {
        unsigned char ch = (unsigned char)*s;
        if (ch <= ' ' || ch == '%') put(c, "%%%02X", ch); else put(c, "%c", ch);
    }
}

static void put_umid(Ctx *c, const unsigned char *u)
{
    put(c, " ");
    if (!u) { put(c, "-"); return; }
    for (int i = 0; i < 32; i++) put(c, "%02x", u[i]);
}

static void put_doubles(Ctx *c, const double *v, int n)
{
    put(c, " %d", n);
    for (int i = 0; i < n; i++) put(c, " %.17g", v[i]);
}

unsigned int CreateAafWriterContext(void **context)
{
    Ctx *c = calloc(1, sizeof(Ctx));
    if (!c) return 1;
    c->cap = 4096; c->buf = malloc(c->cap); c->buf[0] = 0;
    put(c, "AAF-STANDIN 1\n");
    *context = c;
    return 0;
}

unsigned int FreeAafWriterContext(void *context)
{
    Ctx *c = context;
    if (!c) return 1;
    free(c->buf); free(c->last); free(c->owed); free(c);
    return 0;
}

int AddClip(const char *name, const char *path, int64_t duration, int64_t startTc, int isDropFrame,
            const unsigned char *materialUmid, const unsigned char *sourceUmid,
            unsigned int editRateNum, unsigned int editRateDenom, void *context)
{
    Ctx *c = context;
    if (!c || editRateDenom == 0) return -1;
    int id = ++c->clips;
    put(c, "CLIP %d %lld %lld %d %u %u", id, (long long)duration, (long long)startTc, isDropFrame ? 1 : 0, editRateNum, editRateDenom);
    put_umid(c, materialUmid); put_umid(c, sourceUmid);
    put_str(c, name); put_str(c, path); put(c, "\n");
    return id;
}

int AddSubClip(const char *name, const char *path, int64_t duration, int64_t start, void *context)
{
    Ctx *c = context;
    if (!c) return -1;
    int id = ++c->clips;
    put(c, "SUBCLIP %d %lld %lld", id, (long long)duration, (long long)start);
    put_str(c, name); put_str(c, path); put(c, "\n");
    return id;
}

unsigned int AddClipTrack(int clipId, int isVideo, unsigned int editRateNum, unsigned int editRateDenom, int64_t duration, void *context)
{
    Ctx *c = context;
    if (!c || clipId < 1 || clipId > c->clips || editRateDenom == 0) return 2;
    put(c, "CLIPTRACK %d %d %u %u %lld\n", clipId, isVideo ? 1 : 0, editRateNum, editRateDenom, (long long)duration);
    return 0;
}

unsigned int SetVideoTrackInfo(int clipId, unsigned int trackNo, unsigned int width, unsigned int height, void *context)
{
    Ctx *c = context;
    if (!c || clipId < 1 || clipId > c->clips) return 2;
    put(c, "VIDEOINFO %d %u %u %u\n", clipId, trackNo, width, height);
    return 0;
}

unsigned int SetAudioTrackInfo(int clipId, unsigned int trackNo, unsigned int channels, unsigned int bitDepth,
                               unsigned int sampleRate, int64_t samples, void *context)
{
    Ctx *c = context;
    if (!c || clipId < 1 || clipId > c->clips) return 2;
    put(c, "AUDIOINFO %d %u %u %u %u %lld\n", clipId, trackNo, channels, bitDepth, sampleRate, (long long)samples);
    return 0;
}

unsigned int InitComposition(unsigned int tcNum, unsigned int tcDenom, int64_t length, int isTimecode,
                             int64_t startFrames, const char *title, void *context)
{
    Ctx *c = context;
    if (!c || tcDenom == 0 || c->composition) return 3;
    c->composition = 1;
    put(c, "COMPOSITION %u %u %lld %d %lld", tcNum, tcDenom, (long long)length, isTimecode ? 1 : 0, (long long)startFrames);
    put_str(c, title); put(c, "\n");
    return 0;
}

int AddTrackToComposition(double sampleRate, int isVideo, void *context)
{
    Ctx *c = context;
    if (!c || !c->composition) return -3;
    int id = ++c->tracks;
    c->last = realloc(c->last, (id + 1) * sizeof *c->last);
    c->owed = realloc(c->owed, (id + 1) * sizeof *c->owed);
    c->last[id] = LAST_NONE; c->owed[id] = 0;
    put(c, "TRACK %d %d %.17g\n", id, isVideo ? 1 : 0, sampleRate);
    return id;
}

static int bad_track(Ctx *c, int trackId) { return !c || trackId < 1 || trackId > c->tracks; }

/* As in AAF, a transition overlaps the component before it and the one after it. A fade from or
   to black therefore needs filler on its open side: a transition that follows filler (or the track
   start) gets the filler lengthened by its duration; one that follows a clip and is not followed by
   a clip (a fade-out) is owed filler of its duration, added to the next filler or written alone. */
static void pay_owed(Ctx *c, int trackId)
{
    if (c->owed[trackId] > 0) {
        put(c, "FILLER %d %lld\n", trackId, c->owed[trackId]);
        c->last[trackId] = LAST_FILLER;
    }
    c->owed[trackId] = 0;
}

unsigned int AppendFiller(int trackId, int64_t length, void *context)
{
    Ctx *c = context;
    if (bad_track(c, trackId)) return 4;
    put(c, "FILLER %d %lld\n", trackId, (long long)length + c->owed[trackId]);
    c->owed[trackId] = 0;
    c->last[trackId] = LAST_FILLER;
    return 0;
}

unsigned int AppendTransition(int trackId, int64_t begin, int64_t duration, void *context)
{
    Ctx *c = context;
    if (bad_track(c, trackId)) return 4;
    pay_owed(c, trackId);
    if (c->last[trackId] != LAST_CLIP)
        put(c, "FILLER %d %lld\n", trackId, (long long)duration);
    put(c, "TRANSITION %d %lld %lld\n", trackId, (long long)begin, (long long)duration);
    if (c->last[trackId] == LAST_CLIP)
        c->owed[trackId] = duration; /* cancelled if a clip follows (a cross-fade) */
    c->last[trackId] = LAST_TRANSITION;
    return 0;
}

unsigned int AppendClipToTrack(int trackId, int64_t offset, int64_t length, int isSubclip, int clipId, int channel, void *context)
{
    Ctx *c = context;
    if (bad_track(c, trackId) || clipId < 1 || clipId > c->clips) return 4;
    c->owed[trackId] = 0;
    c->last[trackId] = LAST_CLIP;
    put(c, "SOURCECLIP %d %lld %lld %d %d %d\n", trackId, (long long)offset, (long long)length, isSubclip ? 1 : 0, clipId, channel);
    return 0;
}

static unsigned int effect(void *context, const char *kind, int trackId, int64_t duration,
                           const double *params, int paramsCount, const double *points, int pointsCount)
{
    Ctx *c = context;
    if (bad_track(c, trackId) || paramsCount < 0 || pointsCount < 0) return 5;
    put(c, "EFFECT %d %s %lld", trackId, kind, (long long)duration);
    put_doubles(c, params, paramsCount); put_doubles(c, points, pointsCount); put(c, "\n");
    return 0;
}

unsigned int AppendSpeedEffect(int trackId, int isVideo, int64_t duration, const double *params, int paramsCount,
                               const double *points, int pointsCount, void *context)
{
    (void)isVideo;
    return effect(context, "SPEED", trackId, duration, params, paramsCount, points, 0);
}

unsigned int AppendVideoCompositeEffect(int trackId, int64_t duration, const double *params, int paramsCount,
                                        const double *points, int pointsCount, void *context)
{
    return effect(context, "COMPOSITE", trackId, duration, params, paramsCount, points, pointsCount);
}

unsigned int AppendVolumeEffect(int trackId, int64_t duration, const double *params, int paramsCount,
                                const double *points, int pointsCount, void *context)
{
    return effect(context, "GAIN", trackId, duration, params, paramsCount, points, pointsCount);
}

unsigned int AppendPanEffect(int trackId, int64_t duration, const double *params, int paramsCount,
                             const double *points, int pointsCount, void *context)
{
    return effect(context, "PAN", trackId, duration, params, paramsCount, points, pointsCount);
}

unsigned int AddMarker(unsigned int position, const char *label, void *context)
{
    Ctx *c = context;
    if (!c) return 6;
    put(c, "MARKER %u", position);
    put_str(c, label); put(c, "\n");
    return 0;
}

unsigned int WriteAafFile(const char *path, void *context)
{
    Ctx *c = context;
    if (!c || !path) return 7;
    for (int t = 1; t <= c->tracks; t++)
        pay_owed(c, t);
    FILE *f = fopen(path, "wb");
    if (!f) return 8;
    size_t n = fwrite(c->buf, 1, c->len, f);
    if (fclose(f) != 0 || n != c->len) return 9;
    return 0;
}
