/*
 * Stand-in for the panel OS entry points that 001 HMIClient calls beyond those in coredll.c:
 * PostKeybdMessage and EnumSystemLocales (coredll.dll) and the shell change notifications
 * (aygshell.dll). Plain POSIX equivalents: there is no system keyboard queue to post to and no
 * shell that sends file notifications; locales are offered as every LCID the caller can test.
 * Compiled into libcoredll.so with the other *.c files here (coredll.targets).
 */
#include <stdint.h>
#include <stdio.h>

#define EXPORT __attribute__((visibility("default")))

typedef int BOOL;
typedef uint32_t DWORD;

/* The X server's keyboard queue is not reachable from here: the posted keys are dropped. */
EXPORT void PostKeybdMessage(int32_t hwnd, uint32_t vKey, uint32_t flags, uint32_t cCharacters,
                             const uint32_t *pShiftStateBuffer, const uint32_t *pCharacterBuffer)
{
    (void)hwnd; (void)vKey; (void)flags; (void)cCharacters;
    (void)pShiftStateBuffer; (void)pCharacterBuffer;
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
