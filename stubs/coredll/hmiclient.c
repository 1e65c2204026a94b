/*
 * Stand-in for the panel OS entry points that 001 HMIClient calls beyond those in coredll.c:
 * PostKeybdMessage and EnumSystemLocales (coredll.dll) and the shell change notifications
 * (aygshell.dll). Plain POSIX equivalents: posted keys go to the X window of the handle (Mono's
 * WinForms), there is no shell that sends file notifications, and locales are offered as every LCID
 * the caller can test.
 * Compiled into libcoredll.so with the other *.c files here (coredll.targets).
 */
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))

typedef int BOOL;
typedef uint32_t DWORD;

/*
 * Under Mono a control's handle is its X window: the posted keys go to it as X key press and release
 * events, which Mono's X11 driver turns into the key and character messages of the focused control (the
 * caller focuses the target first). libX11 is loaded when first needed; without a display the keys are
 * dropped. vKey (when no characters are given) is a Windows virtual key; characters are Unicode.
 */
/* The few Xlib types and values used here (as in Xlib.h and keysymdef.h, which a build machine may lack). */
typedef unsigned long XID;
typedef struct
{
    int type;
    unsigned long serial;
    int send_event;
    void *display;
    XID window, root, subwindow;
    unsigned long time;
    int x, y, x_root, y_root;
    unsigned int state, keycode;
    int same_screen;
} XKeyEvent;
typedef union { XKeyEvent key; long pad[24]; } XEvent;
enum { KeyPress = 2, KeyRelease = 3, KeyPressMask = 1, KeyReleaseMask = 2, ShiftMask = 1 };
enum { XK_BackSpace = 0xff08, XK_Tab = 0xff09, XK_Return = 0xff0d, XK_Escape = 0xff1b, XK_Left = 0xff51 };

static void *x_display;
static void *(*x_OpenDisplay)(const char *);
static XID (*x_DefaultRootWindow)(void *);
static unsigned char (*x_KeysymToKeycode)(void *, XID);
static XID (*x_KeycodeToKeysym)(void *, unsigned char, int);
static int (*x_SendEvent)(void *, XID, int, long, XEvent *);
static int (*x_Flush)(void *);

static int x_open(void)
{
    static int tried;
    if (!tried)
    {
        void *lib = dlopen("libX11.so.6", RTLD_NOW);
        tried = 1;
        if (lib == NULL)
            return 0;
        *(void **)&x_OpenDisplay = dlsym(lib, "XOpenDisplay");
        *(void **)&x_DefaultRootWindow = dlsym(lib, "XDefaultRootWindow");
        *(void **)&x_KeysymToKeycode = dlsym(lib, "XKeysymToKeycode");
        *(void **)&x_KeycodeToKeysym = dlsym(lib, "XKeycodeToKeysym");
        *(void **)&x_SendEvent = dlsym(lib, "XSendEvent");
        *(void **)&x_Flush = dlsym(lib, "XFlush");
        if (x_OpenDisplay && x_DefaultRootWindow && x_KeysymToKeycode && x_KeycodeToKeysym && x_SendEvent && x_Flush)
            x_display = x_OpenDisplay(NULL);
    }
    return x_display != NULL;
}

static void x_key(XID w, XID ks)
{
    XEvent ev;
    unsigned char kc = ks == 0 ? 0 : x_KeysymToKeycode(x_display, ks);
    if (kc == 0)
        return;
    memset(&ev, 0, sizeof ev);
    ev.key.display = x_display;
    ev.key.window = w;
    ev.key.root = x_DefaultRootWindow(x_display);
    ev.key.same_screen = 1;
    ev.key.keycode = kc;
    ev.key.state = x_KeycodeToKeysym(x_display, kc, 0) == ks ? 0 : ShiftMask;
    ev.key.type = KeyPress;
    x_SendEvent(x_display, w, 1, KeyPressMask, &ev);
    ev.key.type = KeyRelease;
    x_SendEvent(x_display, w, 1, KeyReleaseMask, &ev);
}

static XID x_keysym(uint32_t c, int virtualKey)
{
    switch (c)
    {
    case 0x08: return XK_BackSpace;
    case 0x09: return XK_Tab;
    case 0x0d: return XK_Return;
    case 0x1b: return XK_Escape;
    }
    if (virtualKey)
    {
        if (c >= 0x25 && c <= 0x28)
            return XK_Left + (c - 0x25); /* left, up, right, down */
        if (c >= 'A' && c <= 'Z')
            return c + ('a' - 'A');
        return c >= '0' && c <= '9' ? c : 0;
    }
    if (c < 0x20)
        return 0;
    return c < 0x100 ? c : 0x1000000 | c;
}

EXPORT void PostKeybdMessage(int32_t hwnd, uint32_t vKey, uint32_t flags, uint32_t cCharacters,
                             const uint32_t *pShiftStateBuffer, const uint32_t *pCharacterBuffer)
{
    (void)flags; (void)pShiftStateBuffer;
    if (!x_open())
        return;
    if (cCharacters == 0)
        x_key((XID)(uint32_t)hwnd, x_keysym(vKey, 1));
    for (uint32_t i = 0; i < cCharacters; i++)
        x_key((XID)(uint32_t)hwnd, x_keysym(pCharacterBuffer[i], 0));
    x_Flush(x_display);
}

/*
 * Calls the callback with each locale id as 8 hex digits, as the panel OS does, until it
 * returns 0. Without a locale id table, every primary language (1..0x7f) with sublanguages
 * 1..0x10 is offered; the caller keeps the ones its runtime knows.
 */
typedef int (*LOCALE_ENUMPROC)(const char *lpLocaleString);

EXPORT BOOL EnumSystemLocales(LOCALE_ENUMPROC proc, DWORD flags)
{
    char buf[16];
    (void)flags;
    if (proc == NULL)
        return 0;
    for (unsigned sub = 1; sub <= 0x10; sub++)
        for (unsigned primary = 1; primary <= 0x7f; primary++)
        {
            snprintf(buf, sizeof buf, "%08x", (sub << 10) | primary);
            if (proc(buf) == 0)
                return 1;
        }
    return 1;
}

/* No shell sends file change notifications here: registering is refused. */
EXPORT BOOL SHChangeNotifyRegister(void *hwnd, void *pshcne)
{
    (void)hwnd; (void)pshcne;
    return 0;
}

EXPORT BOOL SHChangeNotifyDeregister(void *hwnd)
{
    (void)hwnd;
    return 1;
}

EXPORT void SHChangeNotifyFree(void *pfcn)
{
    (void)pfcn;
}
