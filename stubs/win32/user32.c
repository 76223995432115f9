/*
 * Stand-in of the few Windows user32 functions that QUANOVAN.Soldario.Util (WinApi) imports, for
 * running under Mono on Linux, where Mono loads this file as libuser32.so for DllImport("user32") /
 * ("user32.dll").
 *   RegisterWindowMessage: the same name (case aside) gives the same id within the process, ids
 *     from 0xC000 up; the name arrives as a UTF-8 char* (the caller declares no CharSet);
 *   SendMessage, ShowWindow, SetForegroundWindow: there are no Windows windows here, so every
 *     handle is an invalid window and each answers 0 as Windows does for one.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef int BOOL;
typedef unsigned int UINT;
typedef void *HWND;
typedef uintptr_t WPARAM;
typedef intptr_t LPARAM, LRESULT;

enum { FIRST_ID = 0xC000, ID_COUNT = 0x4000, MAX_NAME = 255 };

static char *names[ID_COUNT];
static UINT count;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* 0 for a missing or empty name, one longer than 255 characters, or a full table. */
UINT RegisterWindowMessage(const char *name) {
    if (!name || !*name) return 0;
    size_t chars = 0;
    for (const char *p = name; *p; p++)
        if ((*p & 0xC0) != 0x80) chars++;
    if (chars > MAX_NAME) return 0;
    UINT id = 0, i;
    pthread_mutex_lock(&lock);
    for (i = 0; i < count && strcasecmp(names[i], name) != 0; i++) {}
    if (i < count) id = FIRST_ID + i;
    else if (count < ID_COUNT && (names[count] = strdup(name)) != NULL) id = FIRST_ID + count++;
    pthread_mutex_unlock(&lock);
    return id;
}

/* All the shapes WinApi declares (IntPtr, ref struct, LPStr lparam) pass a pointer-sized lparam. */
LRESULT SendMessage(HWND hwnd, UINT msg, WPARAM wparam, LPARAM lparam) {
    (void)hwnd; (void)msg; (void)wparam; (void)lparam;
    return 0;
}

/* 0: the window was not visible before (there is none). */
BOOL ShowWindow(HWND hwnd, int cmd) {
    (void)hwnd; (void)cmd;
    return 0;
}

BOOL SetForegroundWindow(HWND hwnd) {
    (void)hwnd;
    return 0;
}
