/* Stand-in for timeGetTime of the Windows multimedia library (winmm.dll), which Mono has not:
   milliseconds since an arbitrary start, wrapping at 2^32 like the original. */
#include <stdint.h>
#include <time.h>

uint32_t timeGetTime(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)((uint64_t)ts.tv_sec * 1000u + (uint64_t)ts.tv_nsec / 1000000u);
}
