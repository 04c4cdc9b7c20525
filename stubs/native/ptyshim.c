/*
 * Stand-in for the modem control lines of a real serial port (LD_PRELOAD). The program's COM
 * ports are pseudo-terminals here, which refuse the DTR/RTS ioctls that mono's SerialPort.Open
 * makes ("Inappropriate ioctl for device"); for a terminal this answers them from one stored
 * set of lines instead. Built by TangoUI.csproj; the start script preloads it.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int sLines;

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
