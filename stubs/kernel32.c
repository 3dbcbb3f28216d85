/* Stand-in for Windows' kernel32.dll: Sleep, the one function of it that PalNet calls. */
#include <stdint.h>
#include <time.h>

void Sleep(uint32_t milliseconds)
{
    struct timespec delay = { milliseconds / 1000, (long)(milliseconds % 1000) * 1000000L };
    nanosleep(&delay, NULL);
}
