/* Stand-in for the disc drive library ProDiscAPI.dll (PdOpenFile/PdReadFile/PdCloseFile) that the
   disc explorer (part 019, FAMTransfer) calls to read a range of frames of a clip on a disc mounted
   as a folder. Plain stand-in over the local file system: a clip file is read as a run of frames of
   PD_FRAME_BYTES bytes each; opening with a start frame and a frame count gives those frames (a count
   of 0 gives every frame from the start frame on). Built by 019's project with cc into
   libProDiscAPI.so and mapped for Mono by Sony.RaldaVo.XDCAMExp.dll.config. */
#include <stdio.h>
#include <stdint.h>
#include <string.h>

#define PD_FRAME_BYTES 1024
#define PD_MAX_FILES 16
#define PD_INVALID_FILE_HANDLE UINT64_MAX

typedef struct {
    FILE *fp;
    long long remaining; /* bytes of the range still to read */
} pd_file;

static pd_file g_files[PD_MAX_FILES];

__attribute__((visibility("default")))
uint64_t PdOpenFile(const char *filePath, uint32_t fileOpenMode, uint32_t startFrame, uint32_t frameCount)
{
    int i;
    (void)fileOpenMode;
    for (i = 0; i < PD_MAX_FILES; i++) {
        if (g_files[i].fp == NULL) {
            FILE *fp = fopen(filePath, "rb");
            long long size, start;
            if (fp == NULL)
                return PD_INVALID_FILE_HANDLE;
            fseeko(fp, 0, SEEK_END);
            size = (long long)ftello(fp);
            start = (long long)startFrame * PD_FRAME_BYTES;
            if (start > size) {
                fclose(fp);
                return PD_INVALID_FILE_HANDLE;
            }
            fseeko(fp, (off_t)start, SEEK_SET);
            g_files[i].fp = fp;
            g_files[i].remaining = size - start;
            if (frameCount != 0 && (long long)frameCount * PD_FRAME_BYTES < g_files[i].remaining)
                g_files[i].remaining = (long long)frameCount * PD_FRAME_BYTES;
            return (uint64_t)i;
        }
    }
    return PD_INVALID_FILE_HANDLE; /* as the drive does: only so many files open at once */
}

__attribute__((visibility("default")))
int PdReadFile(uint64_t pdFileHandle, void *pBuffer, uint32_t cbBuffer, uint32_t *cbRead)
{
    size_t want, got;
    *cbRead = 0;
    if (pdFileHandle >= PD_MAX_FILES || g_files[pdFileHandle].fp == NULL)
        return 0;
    want = cbBuffer;
    if ((long long)want > g_files[pdFileHandle].remaining)
        want = (size_t)g_files[pdFileHandle].remaining;
    got = want ? fread(pBuffer, 1, want, g_files[pdFileHandle].fp) : 0;
    if (got < want && ferror(g_files[pdFileHandle].fp))
        return 0;
    g_files[pdFileHandle].remaining -= (long long)got;
    *cbRead = (uint32_t)got;
    return 1;
}

__attribute__((visibility("default")))
int PdCloseFile(uint64_t pdFileHandle)
{
    if (pdFileHandle >= PD_MAX_FILES || g_files[pdFileHandle].fp == NULL)
        return 0;
    fclose(g_files[pdFileHandle].fp);
    g_files[pdFileHandle].fp = NULL;
    return 1;
}
