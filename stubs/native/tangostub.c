/*
 * Stand-in for the device's native libraries: Windows CE coredll, gdi32, and the Vybrid hardware
 * library TangoHwVf50.Dll. Only the entries the program calls. Keys and GPIO input levels come
 * from the file named by TANGO_KEYS: one hex mask of pressed keys a line, or "gpio N LEVEL".
 * Built by TangoUI.csproj; App.config maps the DLL names to it.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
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
int GetThreadPriority(void *aThread) { return 0; }
int AddFontResource(const char *aFileName) { return 1; }
void SystemIdleTimerReset(void) { }
int SetSystemPowerState(const char *aState, int aFlags, int aOptions) { return 0; }

/* The device's clock: the UTC time given as a SYSTEMTIME becomes the program's real-time clock,
 * through the clock offset of the preloaded shim (ptyshim.c); without the shim it fails. */
int SetSystemTime(const unsigned short *aSystemTime)
{
	void (*lShiftClock)(long long) = (void (*)(long long))dlsym(RTLD_DEFAULT, "StubShiftClock");
	struct tm lTime = { 0 };
	struct timespec lNow;
	if (!lShiftClock)
		return 0;
	lTime.tm_year = aSystemTime[0] - 1900;
	lTime.tm_mon = aSystemTime[1] - 1;
	lTime.tm_mday = aSystemTime[3];
	lTime.tm_hour = aSystemTime[4];
	lTime.tm_min = aSystemTime[5];
	lTime.tm_sec = aSystemTime[6];
	clock_gettime(CLOCK_REALTIME, &lNow);
	lShiftClock((timegm(&lTime) - lNow.tv_sec) * 1000000LL + aSystemTime[7] * 1000LL - lNow.tv_nsec / 1000);
	return 1;
}

/* ---- GDI (coredll and gdi32) ----
 * An HDC here is libgdiplus's graphics pointer (Graphics.GetHdc under mono); its cairo context is
 * the structure's second pointer-sized member. Brushes and pens live in a small pool; a pattern
 * brush's art is a placeholder, so a round rectangle with it is only outlined. */

typedef struct _cairo cairo_t;
typedef struct _cairo_surface cairo_surface_t;
typedef void (*CairoStep)(cairo_t *);
typedef void (*CairoStepXY)(cairo_t *, double, double);
typedef void (*SurfaceStep)(cairo_surface_t *);
typedef int (*SurfaceSize)(cairo_surface_t *);
enum { cGdiFree, cGdiSolidBrush, cGdiPatternBrush, cGdiPen };
typedef struct { int Kind; int Color; int Width; } GdiObject;
typedef struct { void *Hdc; GdiObject *Brush; GdiObject *Pen; } GdiSelection;

static GdiObject sGdiObjects[64];
static GdiObject sStockBrush = { cGdiSolidBrush, 0xFFFFFF, 0 };
static GdiObject sStockPen = { cGdiPen, 0, 1 };
static GdiSelection sSelections[16];
static pthread_mutex_t sGdiLock = PTHREAD_MUTEX_INITIALIZER;

static void *Cairo(const char *aName)
{
	static void *sCairo;
	if (!sCairo)
		sCairo = dlopen("libcairo.so.2", RTLD_NOW);
	return sCairo ? dlsym(sCairo, aName) : NULL;
}

static cairo_t *CairoOf(void *aHdc)
{
	return ((cairo_t **)aHdc)[1];
}

static void *NewGdiObject(int aKind, int aColor, int aWidth)
{
	int i;
	pthread_mutex_lock(&sGdiLock);
	for (i = 0; i < 64 && sGdiObjects[i].Kind != cGdiFree; i++)
		;
	if (i < 64)
		sGdiObjects[i] = (GdiObject){ aKind, aColor, aWidth };
	pthread_mutex_unlock(&sGdiLock);
	return i < 64 ? &sGdiObjects[i] : NULL;
}

static GdiSelection *SelectionOf(void *aHdc)
{
	int i, lFree = -1;
	for (i = 0; i < 16; i++)
	{
		if (sSelections[i].Hdc == aHdc)
			return &sSelections[i];
		if (!sSelections[i].Hdc && lFree < 0)
			lFree = i;
	}
	if (lFree < 0)
		lFree = 0;
	sSelections[lFree] = (GdiSelection){ aHdc, &sStockBrush, &sStockPen };
	return &sSelections[lFree];
}

void *CreatePatternBrush(void *aBitmap) { return NewGdiObject(cGdiPatternBrush, 0, 0); }
void *CreateSolidBrush(int aColor) { return NewGdiObject(cGdiSolidBrush, aColor, 0); }
void *CreatePen(int aStyle, int aWidth, int aColor) { return NewGdiObject(cGdiPen, aColor, aWidth < 1 ? 1 : aWidth); }

void *SelectObject(void *aHdc, void *aObject)
{
	GdiObject *lObject = aObject, *lOld = NULL;
	GdiSelection *lSelection;
	if (!aHdc || !lObject)
		return NULL;
	pthread_mutex_lock(&sGdiLock);
	lSelection = SelectionOf(aHdc);
	if (lObject->Kind == cGdiPen)
	{
		lOld = lSelection->Pen;
		lSelection->Pen = lObject;
	}
	else
	{
		lOld = lSelection->Brush;
		lSelection->Brush = lObject;
	}
	pthread_mutex_unlock(&sGdiLock);
	return lOld;
}

/* Only the pool's own objects are freed; other handles (a bitmap's) are left to their owner. */
int DeleteObject(void *aObject)
{
	GdiObject *lObject = aObject;
	if (lObject < sGdiObjects || lObject >= sGdiObjects + 64)
		return 0;
	lObject->Kind = cGdiFree;
	return 1;
}

static void SetCairoColor(cairo_t *aCairo, int aColor)
{
	((void (*)(cairo_t *, double, double, double))Cairo("cairo_set_source_rgb"))(aCairo,
		(aColor & 0xFF) / 255.0, (aColor >> 8 & 0xFF) / 255.0, (aColor >> 16 & 0xFF) / 255.0);
}

/* One elliptic corner arc of the rounded rectangle's path. */
static void CornerArc(cairo_t *aCairo, double aX, double aY, double aRadiusX, double aRadiusY, double aFrom)
{
	((CairoStep)Cairo("cairo_save"))(aCairo);
	((CairoStepXY)Cairo("cairo_translate"))(aCairo, aX, aY);
	((CairoStepXY)Cairo("cairo_scale"))(aCairo, aRadiusX, aRadiusY);
	((void (*)(cairo_t *, double, double, double, double, double))Cairo("cairo_arc"))(aCairo, 0, 0, 1, aFrom, aFrom + 1.5707963267948966);
	((CairoStep)Cairo("cairo_restore"))(aCairo);
}

int RoundRect(void *aHdc, int aLeft, int aTop, int aRight, int aBottom, int aW, int aH)
{
	cairo_t *lCairo;
	GdiSelection lSelection;
	double lLeft = aLeft + 0.5, lTop = aTop + 0.5, lRight = aRight - 0.5, lBottom = aBottom - 0.5;
	double lRadiusX = aW / 2.0, lRadiusY = aH / 2.0;
	if (!aHdc || !Cairo("cairo_arc") || !(lCairo = CairoOf(aHdc)))
		return 0;
	pthread_mutex_lock(&sGdiLock);
	lSelection = *SelectionOf(aHdc);
	pthread_mutex_unlock(&sGdiLock);
	if (lRadiusX > (lRight - lLeft) / 2)
		lRadiusX = (lRight - lLeft) / 2;
	if (lRadiusY > (lBottom - lTop) / 2)
		lRadiusY = (lBottom - lTop) / 2;
	((CairoStep)Cairo("cairo_save"))(lCairo);
	((CairoStep)Cairo("cairo_identity_matrix"))(lCairo);
	((CairoStep)Cairo("cairo_reset_clip"))(lCairo);
	((CairoStep)Cairo("cairo_new_path"))(lCairo);
	CornerArc(lCairo, lRight - lRadiusX, lTop + lRadiusY, lRadiusX, lRadiusY, -1.5707963267948966);
	CornerArc(lCairo, lRight - lRadiusX, lBottom - lRadiusY, lRadiusX, lRadiusY, 0);
	CornerArc(lCairo, lLeft + lRadiusX, lBottom - lRadiusY, lRadiusX, lRadiusY, 1.5707963267948966);
	CornerArc(lCairo, lLeft + lRadiusX, lTop + lRadiusY, lRadiusX, lRadiusY, 3.141592653589793);
	((CairoStep)Cairo("cairo_close_path"))(lCairo);
	if (lSelection.Brush->Kind == cGdiSolidBrush)
	{
		SetCairoColor(lCairo, lSelection.Brush->Color);
		((CairoStep)Cairo("cairo_fill_preserve"))(lCairo);
	}
	SetCairoColor(lCairo, lSelection.Pen->Color);
	((void (*)(cairo_t *, double))Cairo("cairo_set_line_width"))(lCairo, lSelection.Pen->Width);
	((CairoStep)Cairo("cairo_stroke"))(lCairo);
	((CairoStep)Cairo("cairo_restore"))(lCairo);
	return 1;
}

/* SRCCOPY within one HDC (the program's only use): the rows of the image surface are moved. */
int BitBlt(void *aDest, int aX, int aY, int aW, int aH, void *aSrc, int aSrcX, int aSrcY, unsigned aRop)
{
	cairo_surface_t *lSurface;
	unsigned char *lData;
	int lStride, lWidth, lHeight, lRow, lStep;
	if (!aDest || aDest != aSrc || !Cairo("cairo_get_target"))
		return 0;
	lSurface = ((cairo_surface_t *(*)(cairo_t *))Cairo("cairo_get_target"))(CairoOf(aDest));
	((SurfaceStep)Cairo("cairo_surface_flush"))(lSurface);
	lData = ((unsigned char *(*)(cairo_surface_t *))Cairo("cairo_image_surface_get_data"))(lSurface);
	lStride = ((SurfaceSize)Cairo("cairo_image_surface_get_stride"))(lSurface);
	lWidth = ((SurfaceSize)Cairo("cairo_image_surface_get_width"))(lSurface);
	lHeight = ((SurfaceSize)Cairo("cairo_image_surface_get_height"))(lSurface);
	if (!lData || aW <= 0 || aH <= 0 || aX < 0 || aY < 0 || aSrcX < 0 || aSrcY < 0
		|| aX + aW > lWidth || aSrcX + aW > lWidth || aY + aH > lHeight || aSrcY + aH > lHeight)
		return 0;
	/* Rows are taken in the order that leaves overlapping source rows unread until moved. */
	lStep = aY > aSrcY ? -1 : 1;
	for (lRow = lStep > 0 ? 0 : aH - 1; lRow >= 0 && lRow < aH; lRow += lStep)
		memmove(lData + (aY + lRow) * lStride + aX * 4, lData + (aSrcY + lRow) * lStride + aSrcX * 4, aW * 4);
	((SurfaceStep)Cairo("cairo_surface_mark_dirty"))(lSurface);
	return 1;
}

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
