/* Stand-in for Windows' Kernel32 timers under Mono (which maps kernel32.dll onto itself, where they
   do not exist): QueryPerformanceCounter and QueryPerformanceFrequency over the monotonic clock, in ns. */
#include <time.h>

int QueryPerformanceCounter(long long *ticks)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	*ticks = (long long)now.tv_sec * 1000000000LL + now.tv_nsec;
	return 1;
}

int QueryPerformanceFrequency(long long *freq)
{
	*freq = 1000000000LL;
	return 1;
}
