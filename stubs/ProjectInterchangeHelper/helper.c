/* Stand-in for ProjectInterchangeHelper.dll, the native helper of 009 (ProjectInterchange) that reads
   header fields of media files: the channel layout of the audio tracks, whether a file is a
   QuickTime movie, and the start time code. Paths come as UTF-16 (CharSet.Unicode), null-terminated.
   It reads RIFF/WAVE ("fmt ", "bext") and AIFF ("COMM") headers and the top-level QuickTime atoms. */
#include <stdio.h>
#include <stdint.h>
#include <string.h>
#include <stdlib.h>

static FILE *open_utf16(const uint16_t *path)
{
    char buf[4096];
    size_t n = 0;
    for (; path && *path && n + 4 < sizeof buf; path++) {
        uint32_t c = *path;
        if (c >= 0xD800 && c < 0xDC00 && path[1] >= 0xDC00 && path[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (path[1] - 0xDC00); path++;
        }
        if (c == '\\') c = '/';
        if (c < 0x80) buf[n++] = (char)c;
        else if (c < 0x800) { buf[n++] = 0xC0 | (c >> 6); buf[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { buf[n++] = 0xE0 | (c >> 12); buf[n++] = 0x80 | ((c >> 6) & 0x3F); buf[n++] = 0x80 | (c & 0x3F); }
        else { buf[n++] = 0xF0 | (c >> 18); buf[n++] = 0x80 | ((c >> 12) & 0x3F); buf[n++] = 0x80 | ((c >> 6) & 0x3F); buf[n++] = 0x80 | (c & 0x3F); }
    }
    buf[n] = 0;
    return fopen(buf, "rb");
}

static uint32_t le32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }
static uint32_t be32(const unsigned char *p) { return (uint32_t)p[0] << 24 | p[1] << 16 | p[2] << 8 | p[3]; }

/* finds a RIFF chunk; leaves the file after its header and returns its size, or -1 */
static long riff_chunk(FILE *f, const char *id)
{
    unsigned char h[8];
    if (fseek(f, 12, SEEK_SET) != 0) return -1;
    while (fread(h, 1, 8, f) == 8) {
        uint32_t size = le32(h + 4);
        if (memcmp(h, id, 4) == 0) return (long)size;
        if (fseek(f, (long)(size + (size & 1)), SEEK_CUR) != 0) return -1;
    }
    return -1;
}

/* channels[] gets one channel count per audio track; returns the track count, -1 without track information */
int GetTrackChannels(const uint16_t *path, int *channels)
{
    FILE *f = open_utf16(path);
    unsigned char h[12], b[18];
    int result = -1;
    if (!f) return -1;
    if (fread(h, 1, 12, f) == 12) {
        if (memcmp(h, "RIFF", 4) == 0 && memcmp(h + 8, "WAVE", 4) == 0) {
            if (riff_chunk(f, "fmt ") >= 16 && fread(b, 1, 16, f) == 16) {
                channels[0] = b[2] | b[3] << 8;
                result = 1;
            }
        } else if (memcmp(h, "FORM", 4) == 0 && (memcmp(h + 8, "AIFF", 4) == 0 || memcmp(h + 8, "AIFC", 4) == 0)) {
            unsigned char c[8];
            while (fread(c, 1, 8, f) == 8) {
                uint32_t size = be32(c + 4);
                if (memcmp(c, "COMM", 4) == 0) {
                    if (fread(b, 1, 2, f) == 2) { channels[0] = b[0] << 8 | b[1]; result = 1; }
                    break;
                }
                if (fseek(f, (long)(size + (size & 1)), SEEK_CUR) != 0) break;
            }
        }
    }
    fclose(f);
    return result;
}

/* 1 when the file starts with QuickTime atoms (ftyp with the "qt  " brand, or moov/mdat/wide/free/skip) */
int IsMovFile(const uint16_t *path)
{
    FILE *f = open_utf16(path);
    unsigned char h[12];
    int result = 0;
    if (!f) return 0;
    if (fread(h, 1, 12, f) == 12) {
        if (memcmp(h + 4, "ftyp", 4) == 0)
            result = memcmp(h + 8, "qt  ", 4) == 0;
        else if (!memcmp(h + 4, "moov", 4) || !memcmp(h + 4, "mdat", 4) || !memcmp(h + 4, "wide", 4) ||
                 !memcmp(h + 4, "free", 4) || !memcmp(h + 4, "skip", 4))
            result = 1;
    }
    fclose(f);
    return result;
}

/* start time code of a broadcast wave file: the bext time reference (samples since midnight) in
   seconds; 0 when the file carries none */
int GetStartTimeCode(const uint16_t *path)
{
    FILE *f = open_utf16(path);
    unsigned char h[12], fmt[16], ref[8];
    int result = 0;
    if (!f) return 0;
    if (fread(h, 1, 12, f) == 12 && memcmp(h, "RIFF", 4) == 0 && memcmp(h + 8, "WAVE", 4) == 0 &&
        riff_chunk(f, "fmt ") >= 16 && fread(fmt, 1, 16, f) == 16) {
        uint32_t rate = le32(fmt + 4);
        if (rate > 0 && riff_chunk(f, "bext") >= 346 && fseek(f, 338, SEEK_CUR) == 0 && fread(ref, 1, 8, f) == 8) {
            uint64_t samples = le32(ref) | (uint64_t)le32(ref + 4) << 32;
            result = (int)(samples / rate);
        }
    }
    fclose(f);
    return result;
}
