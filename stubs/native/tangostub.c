/*
 * Stand-in for the device's native libraries: Windows CE coredll, gdi32, and the Vybrid hardware
 * library TangoHwVf50.Dll. Only the entries the program calls. Keys and GPIO input levels come
 * from the file named by TANGO_KEYS: one hex mask of pressed keys a line, or "gpio N LEVEL".
 * Built by TangoUI.csproj; App.config maps the DLL names to it.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <X11/Xlib.h>
#include <X11/XKBlib.h>
#include <X11/keysym.h>

typedef int (*PostMessageSink)(void *aHwnd, unsigned aMsg, void *aWParam, void *aLParam);
typedef void (*KeyCallback)(unsigned aRawKeys);

static PostMessageSink sSink;
static unsigned sCodec[256];
static int sGpio[256];
static KeyCallback sKeyCallback;
static FILE *sKeyFile;
static pthread_t sKeyThread;
static volatile int sKeyStop;
static Display *sDisplay;

/* ---- coredll ---- */

unsigned GetTickCount(void)
{
	struct timespec lNow;
	clock_gettime(CLOCK_MONOTONIC, &lNow);
	return (unsigned)(lNow.tv_sec * 1000ULL + lNow.tv_nsec / 1000000);
}

void StubSetPostMessageSink(PostMessageSink aSink)
{
	sSink = aSink;
}

int PostMessage(void *aHwnd, unsigned aMsg, void *aWParam, void *aLParam)
{
	return sSink ? sSink(aHwnd, aMsg, aWParam, aLParam) : 0;
}

/* Caps Lock and Num Lock report toggled (low bit), Shift reports pressed (0x8000). */
short GetKeyState(int aVirtualKey)
{
	char lKeys[32];
	Bool lOn = False;
	if (!sDisplay && !(sDisplay = XOpenDisplay(NULL)))
		return 0;
	if (aVirtualKey == 0x14 || aVirtualKey == 0x90)
	{
		const char *lName = aVirtualKey == 0x14 ? "Caps Lock" : "Num Lock";
		XkbGetNamedIndicator(sDisplay, XInternAtom(sDisplay, lName, False), NULL, &lOn, NULL, NULL);
		return lOn ? 1 : 0;
	}
	if (aVirtualKey == 0x10)
	{
		KeyCode lLeft = XKeysymToKeycode(sDisplay, XK_Shift_L);
		KeyCode lRight = XKeysymToKeycode(sDisplay, XK_Shift_R);
		XQueryKeymap(sDisplay, lKeys);
		if ((lKeys[lLeft / 8] >> (lLeft % 8) & 1) || (lKeys[lRight / 8] >> (lRight % 8) & 1))
			return (short)0x8000;
	}
	return 0;
}

int ShowCursor(int aShow) { return 0; }
void *FindWindow(const char *aClass, const char *aName) { return (void *)1; }
int ShowWindow(void *aHwnd, int aCmdShow) { return 1; }
int EnableWindow(void *aHwnd, int aEnable) { return 1; }
int GetSystemMemoryDivision(int *aStore, int *aRam, int *aPageSize) { return 1; }
int SetSystemMemoryDivision(int aStorePages) { return 1; }
unsigned CeGetThreadQuantum(void *aThread) { return 100; }
int CeSetThreadQuantum(void *aThread, unsigned aTime) { return 1; }
int SetThreadPriority(void *aThread, int aPriority) { return 1; }
int AddFontResource(const char *aFileName) { return 1; }
void SystemIdleTimerReset(void) { }
int SetSystemPowerState(const char *aState, int aFlags, int aOptions) { return 0; }
int SetSystemTime(void *aSystemTime) { return 1; }

/* ---- GDI (coredll and gdi32): handles and success, no drawing ---- */

int BitBlt(void *aDest, int aX, int aY, int aW, int aH, void *aSrc, int aSrcX, int aSrcY, unsigned aRop) { return 1; }
void *CreatePatternBrush(void *aBitmap) { return (void *)1; }
void *CreateSolidBrush(int aColor) { return (void *)1; }
void *CreatePen(int aStyle, int aWidth, int aColor) { return (void *)1; }
void *SelectObject(void *aHdc, void *aObject) { return (void *)1; }
int DeleteObject(void *aObject) { return 1; }
int RoundRect(void *aHdc, int aLeft, int aTop, int aRight, int aBottom, int aW, int aH) { return 1; }

/* ---- TangoHwVf50.Dll ---- */

int VF50_TangoInit(void) { return 0; }
void VF50_TangoDeinit(void) { }
void VF50_SetGpioInputEnable(unsigned aGpio, int aWantEnable) { }
void VF50_SetGpioAlternateFunction(unsigned aGpio, unsigned aFunction, int aSetAsOutput) { }
void VF50_SetGpioDirection(unsigned aGpio, int aSetAsOutput) { }
void VF50_SetGpioLevel(unsigned aGpio, unsigned aValue) { sGpio[aGpio & 0xFF] = aValue; }
int VF50_GetGpioLevel(unsigned aGpio) { return sGpio[aGpio & 0xFF]; }
int VF50_SetBacklightDutyCycle(int aPercent) { return 1; }
int VF50_GetCodecRegister(unsigned aAddress, unsigned *aValue) { *aValue = sCodec[aAddress & 0xFF]; return 1; }
int VF50_SetCodecRegister(unsigned aAddress, unsigned aValue) { sCodec[aAddress & 0xFF] = aValue; return 1; }
int VF50_SetSpeakerVolume(int aMute, int aAdjustNow, int aAttenuation) { return 1; }
int VF50_SetSpeakerSource(int aWantHeadphone) { return 1; }
int VF50_SetLineInGain(int aHeadphone, int aSpeaker, int aPhone, int aGain) { return 1; }
int VF50_BeeperStart(void) { return 1; }
int VF50_BeeperStop(void) { return 1; }
void VF50_I2CInit(void) { }
void VF50_I2CDeInit(void) { }
int CreateI2CMutex(void) { return 1; }
int GetI2CLock(unsigned aTimeout) { return 1; }
int ReleaseI2CLock(void) { return 1; }
int VF50_I2CBurstRead(unsigned char aSlave, unsigned char *aBuffer, unsigned char aOffset, unsigned aCount) { return 1; }
void VF50_EnableLcd(void) { }
void VF50_DoTransparentMode(void) { }
void VF50_RebootUnit(int aWantColdBoot) { exit(0); }
void *VF50_UsbGetUfnController(void) { return (void *)1; }
int VF50_UsbChangeClient(void *aController, void *aNewClient) { return 1; }

/* Reads the next whole line of the key file; 0 at its current end (a partial line is kept). */
static int ReadKeyLine(char *aLine, size_t aSize)
{
	static char sPartial[64];
	static size_t sLength;
	int lChar;
	while ((lChar = fgetc(sKeyFile)) != EOF)
	{
		if (lChar == '\n')
		{
			sPartial[sLength] = 0;
			snprintf(aLine, aSize, "%s", sPartial);
			sLength = 0;
			return 1;
		}
		if (sLength < sizeof(sPartial) - 1)
			sPartial[sLength++] = (char)lChar;
	}
	clearerr(sKeyFile);
	return 0;
}

/* Handles one line; 1 when it was a key state. */
static int HandleKeyLine(const char *aLine)
{
	unsigned lGpio;
	int lLevel;
	char *lEnd;
	unsigned long lMask;
	if (sscanf(aLine, "gpio %u %d", &lGpio, &lLevel) == 2)
	{
		sGpio[lGpio & 0xFF] = lLevel;
		return 0;
	}
	lMask = strtoul(aLine, &lEnd, 16);
	if (lEnd == aLine)
		return 0;
	sKeyCallback(~lMask & 0x3F);
	return 1;
}

static void *KeyThread(void *aUnused)
{
	char lLine[64];
	int lWasKey = 1;
	while (!sKeyStop)
	{
		if (lWasKey)
			usleep(150000);
		lWasKey = 0;
		if (ReadKeyLine(lLine, sizeof(lLine)))
			lWasKey = HandleKeyLine(lLine);
		else
			usleep(50000);
	}
	return NULL;
}

int VF50_KeypadStartInterrupt(unsigned aPriority, KeyCallback aCallback)
{
	char lLine[64];
	const char *lPath = getenv("TANGO_KEYS");
	sKeyCallback = aCallback;
	if (!lPath || !(sKeyFile = fopen(lPath, "r")))
		return 1;
	while (ReadKeyLine(lLine, sizeof(lLine)) && !HandleKeyLine(lLine))
		;
	sKeyStop = 0;
	pthread_create(&sKeyThread, NULL, KeyThread, NULL);
	return 1;
}

int VF50_KeypadStopInterrupt(void)
{
	if (!sKeyFile)
		return 1;
	sKeyStop = 1;
	pthread_join(sKeyThread, NULL);
	fclose(sKeyFile);
	sKeyFile = NULL;
	return 1;
}
