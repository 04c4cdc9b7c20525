/*
 * Stand-in for the modem control lines of a real serial port and for the device's clock
 * (LD_PRELOAD). The program's COM ports are pseudo-terminals here, which refuse the DTR/RTS
 * ioctls that mono's SerialPort.Open makes ("Inappropriate ioctl for device"); for a terminal
 * this answers them from one stored set of lines instead. A pty also drops the character size,
 * parity and stop bits that a port is set to (mono then refuses to open it with 7 data bits):
 * those are kept per descriptor and reported back. The real-time clock that the program
 * reads runs at an offset from the machine's, which SetSystemTime (tangostub.c) shifts through
 * StubShiftClock; the machine's own clock is left alone. Built by TangoUI.csproj; the start
 * script and tests/run preload it.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/time.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

static int sLines;
static volatile long long sClockOffsetMicroseconds;
static tcflag_t sFrames[1024];
static char sIsFrameKept[1024];

#define cFrameFlags (CSIZE | PARENB | PARODD | CSTOPB | CMSPAR)

int tcgetattr(int aFd, struct termios *aTermios)
{
	static int (*sRealTcgetattr)(int, struct termios *);
	int lResult;
	if (!sRealTcgetattr)
		sRealTcgetattr = (int (*)(int, struct termios *))dlsym(RTLD_NEXT, "tcgetattr");
	lResult = sRealTcgetattr(aFd, aTermios);
	if (lResult == 0 && aFd >= 0 && aFd < 1024 && sIsFrameKept[aFd])
		aTermios->c_cflag = (aTermios->c_cflag & ~cFrameFlags) | sFrames[aFd];
	return lResult;
}

/* glibc reports the frame bits that a pty dropped as EINVAL, though the rest was set. */
int tcsetattr(int aFd, int aWhen, const struct termios *aTermios)
{
	static int (*sRealTcsetattr)(int, int, const struct termios *);
	struct termios lSet;
	int lResult;
	if (!sRealTcsetattr)
		sRealTcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
	lResult = sRealTcsetattr(aFd, aWhen, aTermios);
	if (aFd < 0 || aFd >= 1024)
		return lResult;
	sIsFrameKept[aFd] = 0;
	if (lResult != 0 && errno == EINVAL && isatty(aFd) && tcgetattr(aFd, &lSet) == 0
		&& ((lSet.c_cflag ^ aTermios->c_cflag) & ~cFrameFlags) == 0)
	{
		sFrames[aFd] = aTermios->c_cflag & cFrameFlags;
		sIsFrameKept[aFd] = 1;
		return 0;
	}
	return lResult;
}

void StubShiftClock(long long aMicroseconds)
{
	sClockOffsetMicroseconds += aMicroseconds;
}

int clock_gettime(clockid_t aClock, struct timespec *aTime)
{
	static int (*sRealClockGettime)(clockid_t, struct timespec *);
	long long lNanoseconds;
	int lResult;
	if (!sRealClockGettime)
		sRealClockGettime = (int (*)(clockid_t, struct timespec *))dlsym(RTLD_NEXT, "clock_gettime");
	lResult = sRealClockGettime(aClock, aTime);
	if (lResult == 0 && aClock == CLOCK_REALTIME)
	{
		lNanoseconds = aTime->tv_sec * 1000000000LL + aTime->tv_nsec + sClockOffsetMicroseconds * 1000;
		aTime->tv_sec = lNanoseconds / 1000000000;
		aTime->tv_nsec = lNanoseconds % 1000000000;
	}
	return lResult;
}

int gettimeofday(struct timeval *restrict aTime, void *restrict aZone)
{
	static int (*sRealGettimeofday)(struct timeval *, void *);
	long long lMicroseconds;
	int lResult;
	if (!sRealGettimeofday)
		sRealGettimeofday = (int (*)(struct timeval *, void *))dlsym(RTLD_NEXT, "gettimeofday");
	lResult = sRealGettimeofday(aTime, aZone);
	if (lResult == 0)
	{
		lMicroseconds = aTime->tv_sec * 1000000LL + aTime->tv_usec + sClockOffsetMicroseconds;
		aTime->tv_sec = lMicroseconds / 1000000;
		aTime->tv_usec = lMicroseconds % 1000000;
	}
	return lResult;
}

int ioctl(int aFd, unsigned long aRequest, ...)
{
	static int (*sRealIoctl)(int, unsigned long, ...);
	va_list lArgs;
	int *lArg;
	int lResult;
	va_start(lArgs, aRequest);
	lArg = va_arg(lArgs, int *);
	va_end(lArgs);
	if (!sRealIoctl)
		sRealIoctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	lResult = sRealIoctl(aFd, aRequest, lArg);
	if (lResult != -1 || errno != ENOTTY || !isatty(aFd))
		return lResult;
	switch (aRequest)
	{
	case TIOCMGET: *lArg = sLines; return 0;
	case TIOCMSET: sLines = *lArg; return 0;
	case TIOCMBIS: sLines |= *lArg; return 0;
	case TIOCMBIC: sLines &= ~*lArg; return 0;
	}
	errno = ENOTTY;
	return lResult;
}
