/*
 * Stand-in of the few Windows kernel32 functions that QUANOVAN.Soldario.Util (IniFile, WinApi) and
 * QUANOVAN.Soldario.TmsClient (Win32) import, for running under Mono on Linux, where Mono loads
 * this file as libkernel32.so for DllImport("kernel32") / ("kernel32.dll").
 *   GetPrivateProfileString / WritePrivateProfileString: read and write .ini files (the callers
 *     declare no CharSet, so strings arrive as UTF-8 char*; sizes count bytes of the buffer);
 *   IsBadReadPtr: whether a memory span can be read;
 *   AttachConsole: gives the standard handles that lead nowhere the terminal of the given process;
 *   LoadLibrary / GetProcAddress / FreeLibrary: dlopen / dlsym / dlclose.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <signal.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <sys/uio.h>
#include <unistd.h>

typedef int BOOL;
typedef unsigned int DWORD;
typedef uintptr_t UINT_PTR;
typedef void *HMODULE;

/* ---------- ini files ---------- */

/* One line of the file: kind 's' section, 'k' key=value, 'b' blank, 'o' anything else; the name and the
 * value are spans of the line with the surrounding blanks left out. */
typedef struct { const char *text; size_t len; char kind; const char *name, *val; size_t nlen, vlen; } Line;
typedef struct { char *data; size_t size; Line *lines; size_t count; } Ini;

static void trim(const char **s, size_t *n) {
    while (*n && (**s == ' ' || **s == '\t')) { (*s)++; (*n)--; }
    while (*n && ((*s)[*n - 1] == ' ' || (*s)[*n - 1] == '\t' || (*s)[*n - 1] == '\r' || (*s)[*n - 1] == '\n')) (*n)--;
}

static int same(const char *a, size_t n, const char *b) { return strlen(b) == n && strncasecmp(a, b, n) == 0; }

static void ini_parse(Ini *ini) {
    size_t cap = 16, pos = 0;
    ini->lines = malloc(cap * sizeof(Line));
    ini->count = 0;
    if (ini->size >= 3 && memcmp(ini->data, "\xEF\xBB\xBF", 3) == 0) pos = 3; /* a UTF-8 BOM is kept, not read */
    if (pos) ini->lines[ini->count++] = (Line){ ini->data, 3, 'o' };
    while (pos < ini->size) {
        const char *s = ini->data + pos, *nl = memchr(s, '\n', ini->size - pos);
        size_t len = nl ? (size_t)(nl - s) + 1 : ini->size - pos, n = len;
        Line l = { s, len, 'o' };
        const char *t = s;
        trim(&t, &n);
        const char *close = n ? memchr(t, ']', n) : NULL;
        const char *eq = n ? memchr(t, '=', n) : NULL;
        if (!n) {
            l.kind = 'b';
        } else if (t[0] == '[' && close) {
            l.kind = 's'; l.name = t + 1; l.nlen = (size_t)(close - t) - 1; trim(&l.name, &l.nlen);
        } else if (t[0] != ';' && eq) {
            l.kind = 'k'; l.name = t; l.nlen = (size_t)(eq - t); trim(&l.name, &l.nlen);
            l.val = eq + 1; l.vlen = n - (size_t)(eq - t) - 1; trim(&l.val, &l.vlen);
        }
        if (ini->count == cap) ini->lines = realloc(ini->lines, (cap *= 2) * sizeof(Line));
        ini->lines[ini->count++] = l;
        pos += len;
    }
}

static int ini_load(Ini *ini, const char *path) {
    memset(ini, 0, sizeof *ini);
    FILE *f = fopen(path, "rb");
    if (!f) return 0;
    size_t cap = 4096;
    ini->data = malloc(cap);
    for (size_t r; (r = fread(ini->data + ini->size, 1, cap - ini->size, f)) > 0;)
        if ((ini->size += r) == cap) ini->data = realloc(ini->data, cap *= 2);
    fclose(f);
    ini_parse(ini);
    return 1;
}

static void ini_free(Ini *ini) { free(ini->data); free(ini->lines); }

/* Index of the section's header line, or -1. */
static long find_section(const Ini *ini, const char *section) {
    for (size_t i = 0; i < ini->count; i++)
        if (ini->lines[i].kind == 's' && same(ini->lines[i].name, ini->lines[i].nlen, section)) return (long)i;
    return -1;
}

/* Index just past the section's last line. */
static size_t section_end(const Ini *ini, long head) {
    size_t i = (size_t)head + 1;
    while (i < ini->count && ini->lines[i].kind != 's') i++;
    return i;
}

static long find_key(const Ini *ini, long head, const char *key) {
    for (size_t i = (size_t)head + 1, end = section_end(ini, head); i < end; i++)
        if (ini->lines[i].kind == 'k' && same(ini->lines[i].name, ini->lines[i].nlen, key)) return (long)i;
    return -1;
}

/* Copies n bytes to buf (size bytes), cut short at a whole UTF-8 character; returns the bytes copied. */
static size_t put(char *buf, size_t size, const char *s, size_t n) {
    if (n >= size) {
        n = size - 1;
        while (n && (s[n] & 0xC0) == 0x80) n--;
    }
    memcpy(buf, s, n);
    buf[n] = 0;
    return n;
}

/* Section names (section NULL) or key names (key NULL): each ends with a NUL, and one more NUL ends
 * the list; a list that does not fit is cut and still ends with two NULs, and the result is size - 2. */
static DWORD put_list(const Ini *ini, const char *section, char *buf, DWORD size) {
    size_t pos = 0, from = 0, to = ini->count;
    long head = section ? find_section(ini, section) : 0;
    if (head < 0) to = 0;
    else if (section) { from = (size_t)head + 1; to = section_end(ini, head); }
    for (size_t i = from; i < to; i++) {
        const Line *l = &ini->lines[i];
        if (l->kind != (section ? 'k' : 's')) continue;
        if (pos + l->nlen + 2 > size) {
            if (size < 2) { buf[0] = 0; return 0; }
            if (pos + 2 <= size) memcpy(buf + pos, l->name, size - 2 - pos);
            buf[size - 2] = buf[size - 1] = 0;
            return size - 2;
        }
        memcpy(buf + pos, l->name, l->nlen);
        buf[pos += l->nlen] = 0;
        pos++;
    }
    buf[pos] = 0;
    return (DWORD)pos;
}

DWORD GetPrivateProfileString(const char *section, const char *key, const char *def, char *buf, DWORD size, const char *path) {
    if (!buf || size == 0) return 0;
    Ini ini;
    int loaded = path && ini_load(&ini, path);
    if (!section || !key) {
        if (!loaded) { buf[0] = 0; if (size > 1) buf[1] = 0; return 0; }
        DWORD r = put_list(&ini, section, buf, size);
        ini_free(&ini);
        return r;
    }
    long head = loaded ? find_section(&ini, section) : -1;
    long at = head >= 0 ? find_key(&ini, head, key) : -1;
    DWORD r;
    if (at >= 0) {
        const char *v = ini.lines[at].val;
        size_t n = ini.lines[at].vlen;
        if (n >= 2 && (v[0] == '"' || v[0] == '\'') && v[n - 1] == v[0]) { v++; n -= 2; }
        r = (DWORD)put(buf, size, v, n);
    } else {
        const char *d = def ? def : "";
        size_t n = strlen(d);
        while (n && d[n - 1] == ' ') n--;
        r = (DWORD)put(buf, size, d, n);
    }
    if (loaded) ini_free(&ini);
    return r;
}

/* The line end of a line: "\r\n", "\n", or "" for a last line without one. */
static const char *ending(const Line *l) {
    if (l->len >= 2 && l->text[l->len - 2] == '\r' && l->text[l->len - 1] == '\n') return "\r\n";
    return l->text[l->len - 1] == '\n' ? "\n" : "";
}

static int ini_save(const Ini *ini, const char *path, size_t skip_from, size_t skip_to,
                    size_t insert_at, const char *insert) {
    FILE *f = fopen(path, "wb");
    if (!f) return 0;
    for (size_t i = 0; i <= ini->count; i++) {
        if (i == insert_at && insert) fputs(insert, f);
        if (i < ini->count && (i < skip_from || i >= skip_to)) fwrite(ini->lines[i].text, 1, ini->lines[i].len, f);
    }
    return fclose(f) == 0;
}

/* key NULL removes the section, value NULL removes the key, otherwise the key gets the value
 * (the section and the file are made when missing). */
BOOL WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path) {
    if (!section || !path) return !section && !key && !value; /* all NULL: a flush, nothing is cached */
    Ini ini;
    if (!ini_load(&ini, path)) {
        if (!key || !value) return 1;
        ini_parse(&ini);
    }
    const char *eol = "\n"; /* new lines end as the file's first line does */
    for (size_t i = 0; i < ini.count; i++)
        if (*ending(&ini.lines[i])) { eol = ending(&ini.lines[i]); break; }
    int lastOpen = ini.count && !*ending(&ini.lines[ini.count - 1]);
    long head = find_section(&ini, section);
    size_t none = (size_t)-1;
    int ok = 1;
    if (!key) {
        if (head >= 0) ok = ini_save(&ini, path, (size_t)head, section_end(&ini, head), none, NULL);
    } else if (!value) {
        long at = head >= 0 ? find_key(&ini, head, key) : -1;
        if (at >= 0) ok = ini_save(&ini, path, (size_t)at, (size_t)at + 1, none, NULL);
    } else {
        size_t len = strlen(section) + strlen(key) + strlen(value) + 16;
        char *text = malloc(len);
        long at = head >= 0 ? find_key(&ini, head, key) : -1;
        if (at >= 0) {
            snprintf(text, len, "%s=%s%s", key, value, ending(&ini.lines[at]));
            ok = ini_save(&ini, path, (size_t)at, (size_t)at + 1, (size_t)at, text);
        } else if (head >= 0) {
            size_t end = section_end(&ini, head);
            while (end > (size_t)head + 1 && ini.lines[end - 1].kind == 'b') end--;
            int open = !*ending(&ini.lines[end - 1]);
            snprintf(text, len, "%s%s=%s%s", open ? eol : "", key, value, eol);
            ok = ini_save(&ini, path, none, none, end, text);
        } else {
            snprintf(text, len, "%s%s[%s]%s%s=%s%s", lastOpen ? eol : "", ini.count > 0 ? eol : "", section, eol, key, value, eol);
            ok = ini_save(&ini, path, none, none, ini.count, text);
        }
        free(text);
    }
    ini_free(&ini);
    return ok;
}

/* ---------- memory ---------- */

static int pipe_fds[2] = { -1, -1 };
static pthread_mutex_t pipe_lock = PTHREAD_MUTEX_INITIALIZER;

/* Whether the byte at p can be read: the kernel copies it for us and reports EFAULT if it can't. */
static int readable(uintptr_t p) {
    char b;
    struct iovec local = { &b, 1 }, remote = { (void *)p, 1 };
    if (process_vm_readv(getpid(), &local, 1, &remote, 1, 0) == 1) return 1;
    if (errno == EFAULT) return 0;
    /* process_vm_readv not allowed here: write the byte into a pipe instead */
    pthread_mutex_lock(&pipe_lock);
    if (pipe_fds[0] < 0 && pipe2(pipe_fds, O_CLOEXEC) != 0) pipe_fds[0] = -1;
    int ok = pipe_fds[0] >= 0 && write(pipe_fds[1], (void *)p, 1) == 1;
    if (ok && read(pipe_fds[0], &b, 1) != 1) ok = 0;
    pthread_mutex_unlock(&pipe_lock);
    return ok;
}

/* Nonzero when any byte of the span [lp, lp + ucb) cannot be read; an empty span is fine. */
BOOL IsBadReadPtr(const void *lp, UINT_PTR ucb) {
    if (ucb == 0) return 0;
    uintptr_t p = (uintptr_t)lp, last = p + ucb - 1;
    if (!lp || last < p) return 1;
    uintptr_t page = (uintptr_t)sysconf(_SC_PAGESIZE);
    for (;;) {
        if (!readable(p)) return 1;
        uintptr_t next = (p & ~(page - 1)) + page;
        if (next == 0 || next > last) return 0;
        p = next;
    }
}

/* ---------- console ---------- */

static int leads_nowhere(int fd) {
    struct stat st;
    if (fstat(fd, &st) != 0) return 1;
    return S_ISCHR(st.st_mode) && major(st.st_rdev) == 1 && minor(st.st_rdev) == 3; /* /dev/null */
}

/* The "console" of a process is the terminal on its standard handles. A process that already has
 * one on any of its own standard handles can't attach (as Windows refuses an attached process);
 * otherwise those of its standard handles that lead nowhere get the terminal of process pid
 * (ATTACH_PARENT_PROCESS, -1: the parent). */
BOOL AttachConsole(DWORD pid) {
    pid_t target = pid == (DWORD)-1 ? getppid() : (pid_t)pid;
    if (target <= 0 || (kill(target, 0) != 0 && errno == ESRCH)) return 0;
    for (int fd = 0; fd < 3; fd++)
        if (isatty(fd)) return 0;
    int tty = -1;
    for (int fd = 0; fd < 3 && tty < 0; fd++) {
        char path[64];
        snprintf(path, sizeof path, "/proc/%d/fd/%d", (int)target, fd);
        tty = open(path, O_RDWR | O_NOCTTY | O_CLOEXEC);
        if (tty >= 0 && !isatty(tty)) { close(tty); tty = -1; }
    }
    if (tty < 0) return 0;
    for (int fd = 0; fd < 3; fd++)
        if (fd != tty && leads_nowhere(fd)) dup2(tty, fd);
    if (tty > 2) close(tty);
    return 1;
}

/* ---------- modules ---------- */

static void *open_in(const char *dir, const char *name) {
    char path[PATH_MAX];
    if (!dir) return dlopen(name, RTLD_NOW);
    if ((size_t)snprintf(path, sizeof path, "%s/%s", dir, name) >= sizeof path) return NULL;
    return dlopen(path, RTLD_NOW);
}

/* A path is opened as it is. A bare name ("x", "x.dll", "libx.so.1") is looked for as it is and as
 * "x.dll", "libx.so" and "x.so", first in the folder of this library (the application's folder,
 * where Mono found it), then where dlopen looks. */
HMODULE LoadLibrary(const char *name) {
    if (!name || !*name) return NULL;
    if (strchr(name, '/')) return dlopen(name, RTLD_NOW);
    char base[NAME_MAX], dir[PATH_MAX], file[NAME_MAX + 8];
    size_t n = strlen(name);
    if (n >= sizeof base) return NULL;
    memcpy(base, name, n + 1);
    if (n > 4 && strcasecmp(base + n - 4, ".dll") == 0) base[n - 4] = 0;
    Dl_info info;
    const char *dirs[2] = { NULL, NULL };
    if (dladdr((void *)LoadLibrary, &info) && info.dli_fname && strchr(info.dli_fname, '/')) {
        snprintf(dir, sizeof dir, "%s", info.dli_fname);
        *strrchr(dir, '/') = 0;
        dirs[0] = dir;
    }
    for (int d = dirs[0] ? 0 : 1; d < 2; d++)
        for (int v = 0; v < 4; v++) {
            if (v == 0) snprintf(file, sizeof file, "%s", name);
            else if (v == 1) snprintf(file, sizeof file, "%s.dll", base);
            else snprintf(file, sizeof file, v == 2 ? "lib%s.so" : "%s.so", base);
            void *h = open_in(dirs[d], file);
            if (h) return h;
        }
    return NULL;
}

void *GetProcAddress(HMODULE module, const char *name) {
    return module && name ? dlsym(module, name) : NULL;
}

BOOL FreeLibrary(HMODULE module) {
    return module && dlclose(module) == 0;
}
