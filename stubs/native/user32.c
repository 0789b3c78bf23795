/* Stand-in for the Windows user32.dll calls DemoEditor makes through DllImport
   (EnumDisplaySettings, GetAsyncKeyState, GetWindowLong, SetWindowLong,
   SetLayeredWindowAttributes), answered from the X server or kept here. */
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <string.h>

/* Win32 DEVMODE (ANSI) as src/DEVMODE.cs lays it out. */
typedef struct {
    char dmDeviceName[32];
    short dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
    int dmFields, dmPositionX, dmPositionY, dmDisplayOrientation, dmDisplayFixedOutput;
    short dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
    char dmFormName[32];
    short dmLogPixels;
    int dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
    int dmICMMethod, dmICMIntent, dmMediaType, dmDitherType, dmReserved1, dmReserved2,
        dmPanningWidth, dmPanningHeight;
} DEVMODE;

static Display *display;

static Display *getDisplay(void)
{
    if (!display) display = XOpenDisplay(NULL);
    return display;
}

/* Mode 0 is the X screen's current mode; there are no others. */
int EnumDisplaySettings(const char *deviceName, int modeNum, DEVMODE *dm)
{
    Display *d = getDisplay();
    if (!d || !dm || modeNum != 0) return 0;
    int s = DefaultScreen(d);
    strncpy(dm->dmDeviceName, DisplayString(d), sizeof dm->dmDeviceName - 1);
    dm->dmSpecVersion = 0x0401;
    dm->dmFields = 0x40000 | 0x80000 | 0x100000 | 0x200000 | 0x400000;
    dm->dmBitsPerPel = DefaultDepth(d, s);
    dm->dmPelsWidth = DisplayWidth(d, s);
    dm->dmPelsHeight = DisplayHeight(d, s);
    dm->dmDisplayFlags = 0;
    dm->dmDisplayFrequency = 60;
    return 1;
}

/* Only Esc (virtual key 0x1B) is known; any other key reads as up. */
short GetAsyncKeyState(int vKey)
{
    Display *d = getDisplay();
    if (!d || vKey != 0x1B) return 0;
    KeyCode kc = XKeysymToKeycode(d, XK_Escape);
    char keys[32];
    if (!kc) return 0;
    XQueryKeymap(d, keys);
    return (keys[kc / 8] & (1 << (kc % 8))) ? (short)0x8000 : 0;
}

/* Window longs kept per window handle and index. */
static struct { void *hWnd; int index; unsigned int value; } longs[64];

static int slot(void *hWnd, int index, int add)
{
    for (int i = 0; i < 64; i++)
        if (longs[i].hWnd == hWnd && longs[i].index == index) return i;
    for (int i = 0; add && i < 64; i++)
        if (!longs[i].hWnd) { longs[i].hWnd = hWnd; longs[i].index = index; longs[i].value = 0; return i; }
    return -1;
}

unsigned int GetWindowLong(void *hWnd, int nIndex)
{
    int i = slot(hWnd, nIndex, 0);
    return i < 0 ? 0 : longs[i].value;
}

unsigned int SetWindowLong(void *hWnd, int nIndex, unsigned int dwNewLong)
{
    int i = slot(hWnd, nIndex, 1);
    unsigned int old = 0;
    if (i >= 0) { old = longs[i].value; longs[i].value = dwNewLong; }
    return old;
}

int SetLayeredWindowAttributes(void *hWnd, unsigned int crKey, unsigned char alpha, unsigned int dwFlags)
{
    return 1;
}
