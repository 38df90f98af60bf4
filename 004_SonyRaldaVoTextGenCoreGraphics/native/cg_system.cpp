// FPU control (SystemCheck.cs), the OpenCL entry points (GaussianBlur.cs, Composite.cs,
// OpenCLImage.cs), the plug-in hooks 003's FilterFactory3 calls, and VirtualAlloc/VirtualFree
// for RawBitmap (mapped from kernel32.dll by Sony.RaldaVo.TextGen.CoreGraphics.dll.config).
#include "cg_common.h"
#include <fenv.h>
#include <sys/mman.h>
#include <errno.h>
#include <map>
#include <mutex>

// ---- FPU -------------------------------------------------------------------------------------
// FPU_Control(n, mask): bits under mask take n's value; returns the control word after it
// (x87 control word on x86, FPCR on ARM64).
CG_API int FPU_Control(int n, int mask)
{
#if defined(__x86_64__) || defined(__i386__)
    unsigned short cw;
    __asm__ __volatile__("fnstcw %0" : "=m"(cw));
    if (mask) {
        cw = (unsigned short)((cw & ~mask) | (n & mask));
        __asm__ __volatile__("fldcw %0" : : "m"(cw));
    }
    return cw;
#elif defined(__aarch64__)
    unsigned long cr;
    __asm__ __volatile__("mrs %0, fpcr" : "=r"(cr));
    if (mask) {
        cr = (cr & ~(unsigned long)(unsigned)mask) | ((unsigned long)(unsigned)n & (unsigned)mask);
        __asm__ __volatile__("msr fpcr, %0" : : "r"(cr));
    }
    return (int)cr;
#else
    (void)n; (void)mask;
    return fegetround();
#endif
}

// The FPU status word (x87 status word on x86, FPSR on ARM64).
CG_API int FPU_Status()
{
#if defined(__x86_64__) || defined(__i386__)
    unsigned short sw;
    __asm__ __volatile__("fnstsw %0" : "=m"(sw));
    return sw;
#elif defined(__aarch64__)
    unsigned long sr;
    __asm__ __volatile__("mrs %0, fpsr" : "=r"(sr));
    return (int)sr;
#else
    return fetestexcept(FE_ALL_EXCEPT);
#endif
}

// Clears the exception flags and puts the default environment back.
CG_API void FPU_Reset()
{
    feclearexcept(FE_ALL_EXCEPT);
    fesetenv(FE_DFL_ENV);
}

// ---- OpenCL -----------------------------------------------------------------------------------
// The host hands an OpenCL context through FilterObject.SetContext; only then do the managed
// filters take the OpenCL path (OpenCLContext.IsValid). This library carries no OpenCL runtime,
// so every OpenCL entry answers with failure: false, a null image, or the OpenCL error code
// CL_INVALID_CONTEXT (no context handed) / CL_INVALID_OPERATION (context handed, but no runtime).
static const int CL_INVALID_CONTEXT_ = -34;
static const int CL_INVALID_OPERATION_ = -59;

static void* g_compileProgram = nullptr;   // from PluginLoad

static unsigned ClFailure(void* context)
{
    return (unsigned)(context ? CL_INVALID_OPERATION_ : CL_INVALID_CONTEXT_);
}

CG_API void PluginLoad(void* pCompileProgram) { g_compileProgram = pCompileProgram; }
CG_API void PluginUnload() { g_compileProgram = nullptr; }

CG_API void* CreateCLImage(void* clContext, int width, int height)
{
    (void)clContext; (void)width; (void)height;
    return nullptr;
}
CG_API void ReleaseOpenCLImage(void* clImage) { (void)clImage; }

CG_API unsigned CopyOpenCLImageToMemory(void* clContext, void* clImage, void* ptrSrc, int cbSrc, int width, int height)
{
    (void)clImage; (void)ptrSrc; (void)cbSrc; (void)width; (void)height;
    return ClFailure(clContext);
}
CG_API unsigned CopyMemoryToOpenCLImage(void* clImage, void* clCommandQueue, const void* ptrSrc, int cbSrc, int width, int height)
{
    (void)clImage; (void)ptrSrc; (void)cbSrc; (void)width; (void)height;
    return ClFailure(clCommandQueue);
}
CG_API unsigned FlipCopyMemoryToOpenCLImage(void* clImage, void* clCommandQueue, void* clContext,
                                            const void* ptrSrc, int cbSrc, int width, int height)
{
    (void)clImage; (void)clCommandQueue; (void)ptrSrc; (void)cbSrc; (void)width; (void)height;
    return ClFailure(clContext);
}
CG_API BOOL GaussianBlurOCL(void*, void*, void*, void*, void*, int, int, double, double, const double*, const double*)
{
    return CG_FALSE;
}
CG_API BOOL CompositeOCL(void*, void*, void*, void*, void*, void*, int, int, int, double)
{
    return CG_FALSE;
}
CG_API BOOL MaskMultiplyOCL(void*, void*, void*, void*, void*, void*, int, int, int, double, double)
{
    return CG_FALSE;
}
CG_API BOOL FillOCL(void*, void*, void*, void*, int, int, float, float, float, float)
{
    return CG_FALSE;
}
CG_API BOOL ScaleOCL(void*, void*, void*, void*, void*, int, int)
{
    return CG_FALSE;
}

// ---- VirtualAlloc / VirtualFree -------------------------------------------------------------
// RawBitmap reserves and commits zeroed read-write memory at an address of the system's
// choosing and releases it whole (MEM_RELEASE, size 0). Anonymous mappings give the same.
static std::mutex g_allocLock;
static std::map<void*, size_t> g_allocs;

static const unsigned MEM_COMMIT_ = 0x1000, MEM_RESERVE_ = 0x2000, MEM_RELEASE_ = 0x8000;
static const unsigned PAGE_READONLY_ = 0x02, PAGE_READWRITE_ = 0x04;

CG_API void* VirtualAlloc(void* lpAddress, size_t dwSize, unsigned flAllocationType, unsigned flProtect)
{
    if (lpAddress || dwSize == 0 || !(flAllocationType & (MEM_COMMIT_ | MEM_RESERVE_))) {
        errno = EINVAL;
        return nullptr;
    }
    int prot = PROT_NONE;
    if (flProtect == PAGE_READWRITE_) prot = PROT_READ | PROT_WRITE;
    else if (flProtect == PAGE_READONLY_) prot = PROT_READ;
    void* p = mmap(nullptr, dwSize, prot, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
    if (p == MAP_FAILED) return nullptr;
    std::lock_guard<std::mutex> g(g_allocLock);
    g_allocs[p] = dwSize;
    return p;
}

CG_API BOOL VirtualFree(void* lpAddress, size_t dwSize, unsigned dwFreeType)
{
    if (dwFreeType != MEM_RELEASE_ || dwSize != 0) {
        errno = EINVAL;
        return CG_FALSE;
    }
    size_t size;
    {
        std::lock_guard<std::mutex> g(g_allocLock);
        auto it = g_allocs.find(lpAddress);
        if (it == g_allocs.end()) {
            errno = EINVAL;
            return CG_FALSE;
        }
        size = it->second;
        g_allocs.erase(it);
    }
    return munmap(lpAddress, size) == 0 ? CG_TRUE : CG_FALSE;
}
