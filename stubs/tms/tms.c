/*
 * Stand-in of the telemetry server's client libraries (tmconn.dll and cfshare.dll), so that
 * QUANOVAN.Soldario.TmsClient and the TallaNix program run on Linux without the server. It is
 * written from the calls of QUANOVAN.Soldario.TmsClient (Wraps/Tmconn.cs, Wraps/CfShare.cs);
 * the structures are the ones declared there (packed to 1 byte).
 *
 * Built as libtmconn.so (all the code here); libcfshare.so is an empty library that needs
 * libtmconn.so (rpath $ORIGIN), so both names share one state.
 *
 * The server is a folder on this machine:
 *   $TMS_STUB_ROOT/<location>/                 a server machine (empty location: "localhost");
 *                                              remote file paths are relative to it, '\' is '/'
 *   $TMS_STUB_ROOT/<location>/TM_SERVER/<name>/ must exist to connect to server <name>
 *   .../TM_SERVER/<name>/objects.txt           the server's objects, read on every query
 *   $TMS_STUB_ROOT/<location>.grab             edit-grab holders: "<file>\t<user>\t<uxtime>" lines
 * TMS_STUB_ROOT is read at every connect.
 *
 * objects.txt: one object a line; fields separated by blanks; the name is the rest of the line
 * (UTF-8); blank lines and lines starting with '#' are skipped.
 *   CH  <ch>                                     <name>
 *   RTU <ch>:<rtu>                               <name>
 *   TS  <ch>:<rtu>:<point> <value> <flags>        <name>
 *   TIT <ch>:<rtu>:<point> <value> <unit> <flags> <name>
 *   TII <ch>:<rtu>:<point> <value> <unit> <flags> <name>
 * value is a number, or '-' for no data (the point then reads with NODATA flags, -1); unit '-'
 * is none (at most 15 bytes); flags is an integer (decimal or 0x hex) of TagFlags bits.
 * Channels and RTUs are enumerated from the addresses of all lines; only the current values
 * are kept, so a query for a past time (unixTime != 0) gives NODATA.
 *
 * Host services with no local meaning (process monitor, trace server, domain info) answer
 * "not available"; the init-data block says "not a developer".
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fnmatch.h>
#include <limits.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include <zlib.h>

#define EXPORT __attribute__((visibility("default")))
#define NODATA 0xFFFFFFFFu
enum { T_STATUS = 32768, T_ANALOG = 32769, T_ACCUM = 32770, T_CHANNEL = 36864, T_RTU = 36865 };
enum { E_NOT_FOUND = 2, E_PATH = 3, E_ACCESS = 5, E_HANDLE = 6, E_NOT_SUPPORTED = 50,
       E_BAD_NETPATH = 53, E_INVALID = 87 };
#define MAXCONN 64
#define EXT_SLOT 32

#pragma pack(push, 1)
typedef struct { int16_t ch, rtu, point; } adr_t;
typedef struct { float value; int32_t flags; char unit[16]; } analog_t;
typedef struct { double value; int32_t flags; char unit[16]; } accum_t;
typedef struct {
  const char *name; uint8_t cp_flags, res1; uint16_t type, ch, rtu, point; uint32_t tm_flags;
  uint16_t tm_s2, tm_flags2; uint32_t local_ut, remote_ut; uint16_t local_ms, remote_ms;
} common_t;
typedef struct { uint32_t lo, hi; } filetime_t;
typedef struct { uint32_t cb, attributes; uint64_t size; filetime_t write_time; } fprops_t;
typedef struct { char name[260]; uint32_t attributes; uint64_t size; filetime_t write_time; } ffind_t;
typedef struct { uint32_t cb; int32_t domain_error; char domain[256]; } domain_t;
typedef struct { uint32_t version; int64_t reserved[32]; } init_data_t;
typedef struct { uint32_t sp_flags; } secure_t;
#pragma pack(pop)

typedef struct {
  int type, ch, rtu, point, has_value, flags;
  double value;
  char unit[16], name[512];
} object_t;

/* A tmc connection owns a cfs handle; a cfs handle alone only names a machine folder. */
static struct { int used; char server[PATH_MAX]; unsigned cfs; } g_tmc[MAXCONN];
static struct { int used; char root[PATH_MAX], machine[PATH_MAX]; } g_cfs[MAXCONN];
static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static char g_user[65], g_pass[65];
static int g_console_debug;

/* ---- helpers ---- */

static void set_err(uint32_t *code, char *buf, uint32_t cb, uint32_t value, const char *fmt, ...) {
  if (code) *code = value;
  if (buf && cb > 0) {
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(buf, cb, fmt, ap);
    va_end(ap);
  }
}

static uint32_t errno_code(int e) {
  switch (e) {
    case ENOENT: return E_NOT_FOUND;
    case ENOTDIR: return E_PATH;
    case EACCES: case EPERM: case EISDIR: return E_ACCESS;
    default: return 31; /* a device does not work */
  }
}

/* A single folder name: not empty, no separators, not "." or "..". */
static int plain_name(const char *s) {
  return s && *s && !strpbrk(s, "/\\") && strcmp(s, ".") && strcmp(s, "..");
}

static int machine_dir(const char *location, char *out, char *root_out) {
  const char *root = getenv("TMS_STUB_ROOT");
  struct stat st;
  if (!location || !*location) location = "localhost";
  if (!root || !*root || !plain_name(location)) return 0;
  if (root_out) snprintf(root_out, PATH_MAX, "%s", root);
  snprintf(out, PATH_MAX, "%s/%s", root, location);
  return stat(out, &st) == 0 && S_ISDIR(st.st_mode);
}

static unsigned cfs_open(const char *location) {
  char dir[PATH_MAX], root[PATH_MAX];
  unsigned h = 0;
  int i;
  if (!machine_dir(location, dir, root)) return 0;
  pthread_mutex_lock(&g_lock);
  for (i = 0; i < MAXCONN; i++) {
    if (!g_cfs[i].used) {
      g_cfs[i].used = 1;
      strcpy(g_cfs[i].machine, dir);
      strcpy(g_cfs[i].root, root);
      h = i + 1;
      break;
    }
  }
  pthread_mutex_unlock(&g_lock);
  return h;
}

static const char *cfs_machine(unsigned h) {
  return h >= 1 && h <= MAXCONN && g_cfs[h - 1].used ? g_cfs[h - 1].machine : NULL;
}

/* Local path of a remote path of connection h; '\' read as '/', ".." refused. */
static int remote_path(unsigned h, const char *remote, char *out) {
  const char *m = cfs_machine(h);
  char *p;
  if (!m || !remote) return 0;
  while (*remote == '\\' || *remote == '/') remote++;
  snprintf(out, PATH_MAX, "%s/%s", m, remote);
  for (p = out; *p; p++) if (*p == '\\') *p = '/';
  return strstr(out, "/../") == NULL && !(strlen(out) >= 3 && !strcmp(out + strlen(out) - 3, "/.."));
}

static const char *tmc_server(int cid) {
  return cid >= 1 && cid <= MAXCONN && g_tmc[cid - 1].used ? g_tmc[cid - 1].server : NULL;
}

static char *skip_blank(char *s) { while (*s == ' ' || *s == '\t') s++; return s; }

static char *next_token(char **s) {
  char *t = skip_blank(*s), *e = t;
  while (*e && *e != ' ' && *e != '\t') e++;
  if (*e) *e++ = 0;
  *s = e;
  return t;
}

/* Reads objects.txt of the server of cid; returns a malloc'd array (count in *n) or NULL. */
static object_t *load_objects(int cid, int *n) {
  char path[PATH_MAX], line[2048];
  const char *server = tmc_server(cid);
  object_t *res = NULL;
  int cap = 0;
  FILE *f;
  *n = 0;
  if (!server) return NULL;
  snprintf(path, sizeof path, "%s/objects.txt", server);
  if (!(f = fopen(path, "r"))) return calloc(1, sizeof(object_t));
  while (fgets(line, sizeof line, f)) {
    char *s = line, *kind, *adr, *tok, *end;
    object_t o;
    size_t len = strlen(line);
    while (len && (line[len - 1] == '\n' || line[len - 1] == '\r' || line[len - 1] == ' ')) line[--len] = 0;
    s = skip_blank(s);
    if (!*s || *s == '#') continue;
    memset(&o, 0, sizeof o);
    kind = next_token(&s);
    adr = next_token(&s);
    if (!strcasecmp(kind, "CH")) o.type = T_CHANNEL;
    else if (!strcasecmp(kind, "RTU")) o.type = T_RTU;
    else if (!strcasecmp(kind, "TS")) o.type = T_STATUS;
    else if (!strcasecmp(kind, "TIT")) o.type = T_ANALOG;
    else if (!strcasecmp(kind, "TII")) o.type = T_ACCUM;
    else continue;
    if (sscanf(adr, "%d:%d:%d", &o.ch, &o.rtu, &o.point) != (o.type == T_CHANNEL ? 1 : o.type == T_RTU ? 2 : 3))
      continue;
    if (o.type != T_CHANNEL && o.type != T_RTU) {
      tok = next_token(&s);
      o.has_value = strcmp(tok, "-") != 0;
      o.value = o.has_value ? strtod(tok, NULL) : 0;
      if (o.type != T_STATUS) {
        tok = next_token(&s);
        if (strcmp(tok, "-")) snprintf(o.unit, sizeof o.unit, "%s", tok);
      }
      tok = next_token(&s);
      o.flags = (int)strtol(tok, &end, 0);
      if (!o.has_value) o.flags = -1;
    }
    snprintf(o.name, sizeof o.name, "%s", skip_blank(s));
    if (*n == cap) {
      cap = cap ? cap * 2 : 64;
      res = realloc(res, cap * sizeof(object_t));
    }
    res[(*n)++] = o;
  }
  fclose(f);
  return res ? res : calloc(1, sizeof(object_t));
}

static object_t *find_object(object_t *objs, int n, int type, int ch, int rtu, int point) {
  int i;
  for (i = 0; i < n; i++) {
    object_t *o = &objs[i];
    if (o->type == type && o->ch == ch && (type == T_CHANNEL || (o->rtu == rtu && (type == T_RTU || o->point == point))))
      return o;
  }
  return NULL;
}

static void to_filetime(const struct stat *st, filetime_t *ft) {
  uint64_t t = ((uint64_t)st->st_mtim.tv_sec + 11644473600ull) * 10000000ull + st->st_mtim.tv_nsec / 100;
  ft->lo = (uint32_t)t;
  ft->hi = (uint32_t)(t >> 32);
}

static uint32_t attributes(const struct stat *st) {
  return S_ISDIR(st->st_mode) ? 0x10 : 0x80;
}

static int copy_file(const char *from, const char *to, uint32_t *code, char *eb, uint32_t cb) {
  char buf[65536];
  size_t k;
  FILE *in, *out;
  if (!(in = fopen(from, "rb"))) {
    uint32_t c = errno == ENOENT ? E_NOT_FOUND : errno_code(errno);
    set_err(code, eb, cb, c, "cannot read %s: %s", from, strerror(errno));
    return 0;
  }
  if (!(out = fopen(to, "wb"))) {
    set_err(code, eb, cb, errno == ENOENT ? E_PATH : errno_code(errno), "cannot write %s: %s", to, strerror(errno));
    fclose(in);
    return 0;
  }
  while ((k = fread(buf, 1, sizeof buf, in)) > 0) {
    if (fwrite(buf, 1, k, out) != k) break;
  }
  k = ferror(in);
  fclose(in);
  if (fclose(out) != 0 || k) {
    set_err(code, eb, cb, 29, "write failed: %s", to);
    return 0;
  }
  set_err(code, eb, cb, 0, "");
  return 1;
}

/* ini file: [section] lines and key=value lines, names without case; ';' or '#' comments. */
static char *ini_read(const char *path, const char *section, const char *key, int *found_file) {
  char line[4096], cur[256] = "";
  FILE *f = fopen(path, "r");
  *found_file = f != NULL;
  if (!f) return NULL;
  while (fgets(line, sizeof line, f)) {
    char *s = skip_blank(line), *e, *eq;
    size_t len = strlen(s);
    while (len && strchr("\r\n \t", s[len - 1])) s[--len] = 0;
    if (*s == ';' || *s == '#' || !*s) continue;
    if (*s == '[' && (e = strchr(s, ']'))) {
      *e = 0;
      snprintf(cur, sizeof cur, "%s", s + 1);
      continue;
    }
    if (!(eq = strchr(s, '=')) || strcasecmp(cur, section ? section : "")) continue;
    for (e = eq; e > s && (e[-1] == ' ' || e[-1] == '\t'); e--) {}
    *e = 0;
    if (!strcasecmp(s, key ? key : "")) {
      fclose(f);
      return strdup(skip_blank(eq + 1));
    }
  }
  fclose(f);
  return NULL;
}

/* ---- tmconn.dll ---- */

EXPORT int tmcConnect(const char *server, const char *pipe, const char *user) {
  char dir[PATH_MAX];
  struct stat st;
  unsigned h;
  int i, cid = 0;
  (void)user;
  if (!plain_name(pipe) || !machine_dir(server, dir, NULL)) return 0;
  snprintf(dir + strlen(dir), sizeof dir - strlen(dir), "/TM_SERVER/%s", pipe);
  if (stat(dir, &st) != 0 || !S_ISDIR(st.st_mode)) return 0;
  if (!(h = cfs_open(server))) return 0;
  pthread_mutex_lock(&g_lock);
  for (i = 0; i < MAXCONN; i++) {
    if (!g_tmc[i].used) {
      g_tmc[i].used = 1;
      strcpy(g_tmc[i].server, dir);
      g_tmc[i].cfs = h;
      cid = i + 1;
      break;
    }
  }
  if (!cid) g_cfs[h - 1].used = 0;
  pthread_mutex_unlock(&g_lock);
  return cid;
}

EXPORT void tmcDisconnect(int cid) {
  pthread_mutex_lock(&g_lock);
  if (tmc_server(cid)) {
    unsigned h = g_tmc[cid - 1].cfs;
    if (h >= 1 && h <= MAXCONN) g_cfs[h - 1].used = 0;
    g_tmc[cid - 1].used = 0;
  }
  pthread_mutex_unlock(&g_lock);
}

EXPORT uint32_t tmcGetCfsHandle(int cid) {
  return tmc_server(cid) ? g_tmc[cid - 1].cfs : 0;
}

EXPORT void tmcFreeMemory(void *p) { free(p); }

EXPORT int tmcGetObjectName(int cid, uint16_t type, int16_t ch, int16_t rtu, int16_t point, char *buf, int cb) {
  int n, ok = 0;
  object_t *objs = load_objects(cid, &n), *o;
  if (objs && (o = find_object(objs, n, type, ch, rtu, point)) && buf && cb > 0) {
    snprintf(buf, cb, "%s", o->name);
    ok = 1;
  }
  free(objs);
  return ok;
}

static int cmp_short(const void *a, const void *b) { return *(const int16_t *)a - *(const int16_t *)b; }

EXPORT int tmcEnumObjects(int cid, uint16_t type, int count, int16_t *buf, int16_t ch, int16_t rtu, int16_t point) {
  int n, i, k = 0, w = 0;
  object_t *objs = load_objects(cid, &n);
  int16_t *ids;
  if (!objs) return -1;
  ids = malloc((n + 1) * sizeof(int16_t));
  for (i = 0; i < n; i++) {
    object_t *o = &objs[i];
    if (type == T_CHANNEL) {
      if (o->ch >= ch) ids[k++] = (int16_t)o->ch;
    } else if (type == T_RTU) {
      if (o->type != T_CHANNEL && o->ch == ch && o->rtu >= rtu) ids[k++] = (int16_t)o->rtu;
    } else if (o->type == type && o->ch == ch && o->rtu == rtu && o->point >= point) {
      ids[k++] = (int16_t)o->point;
    }
  }
  qsort(ids, k, sizeof(int16_t), cmp_short);
  for (i = 0; i < k && w < count; i++) {
    if (i == 0 || ids[i] != ids[i - 1]) buf[w++] = ids[i];
  }
  free(ids);
  free(objs);
  return w;
}

EXPORT int tmcAnalogByList(int cid, int count, const adr_t *addrs, analog_t *values, uint32_t ut, int flags) {
  int n, i, got = 0;
  object_t *objs = load_objects(cid, &n), *o;
  (void)flags;
  if (!objs) return -1;
  for (i = 0; i < count; i++) {
    o = find_object(objs, n, T_ANALOG, addrs[i].ch, addrs[i].rtu, addrs[i].point);
    memset(&values[i], 0, sizeof values[i]);
    values[i].flags = -1;
    if (!o) continue;
    memcpy(values[i].unit, o->unit, sizeof o->unit);
    if (o->has_value && ut == 0) {
      values[i].value = (float)o->value;
      values[i].flags = o->flags;
      got++;
    }
  }
  free(objs);
  return got;
}

EXPORT int tmcAccumByList(int cid, int count, const adr_t *addrs, accum_t *values, uint32_t ut) {
  int n, i, got = 0;
  object_t *objs = load_objects(cid, &n), *o;
  if (!objs) return -1;
  for (i = 0; i < count; i++) {
    o = find_object(objs, n, T_ACCUM, addrs[i].ch, addrs[i].rtu, addrs[i].point);
    memset(&values[i], 0, sizeof values[i]);
    values[i].flags = -1;
    if (!o) continue;
    memcpy(values[i].unit, o->unit, sizeof o->unit);
    if (o->has_value && ut == 0) {
      values[i].value = o->value;
      values[i].flags = o->flags;
      got++;
    }
  }
  free(objs);
  return got;
}

/* count records of common_t + EXT_SLOT bytes, then the names they point to; one free. */
EXPORT void *tmcTMValuesByListEx(int cid, uint16_t type, uint8_t qflags, uint32_t count, const adr_t *addrs) {
  const size_t rec = sizeof(common_t) + EXT_SLOT;
  size_t names = 0, i;
  int n;
  object_t *objs, **found;
  char *block, *str;
  struct stat st;
  char path[PATH_MAX];
  uint32_t ut = 0;
  (void)qflags;
  if (type != T_STATUS && type != T_ANALOG && type != T_ACCUM) return NULL;
  if (!(objs = load_objects(cid, &n))) return NULL;
  snprintf(path, sizeof path, "%s/objects.txt", tmc_server(cid));
  if (stat(path, &st) == 0) ut = (uint32_t)st.st_mtime;
  found = calloc(count + 1, sizeof *found);
  for (i = 0; i < count; i++) {
    found[i] = find_object(objs, n, type, addrs[i].ch, addrs[i].rtu, addrs[i].point);
    if (found[i]) names += strlen(found[i]->name) + 1;
  }
  block = calloc(1, count * rec + names + 1);
  str = block + count * rec;
  for (i = 0; i < count; i++) {
    common_t *c = (common_t *)(block + i * rec);
    char *ext = block + i * rec + sizeof(common_t);
    object_t *o = found[i];
    c->type = type;
    c->ch = (uint16_t)addrs[i].ch;
    c->rtu = (uint16_t)addrs[i].rtu;
    c->point = (uint16_t)addrs[i].point;
    c->tm_flags = NODATA;
    if (!o) continue;
    strcpy(str, o->name);
    c->name = str;
    str += strlen(o->name) + 1;
    if (!o->has_value) continue;
    c->tm_flags = (uint32_t)o->flags;
    c->local_ut = c->remote_ut = ut;
    if (type == T_STATUS) {
      int32_t v = (int32_t)o->value;
      memcpy(ext, &v, sizeof v);
    } else if (type == T_ANALOG) {
      float v = (float)o->value;
      memcpy(ext, &v, sizeof v);
      memcpy(ext + sizeof v, o->unit, sizeof o->unit);
    } else {
      memcpy(ext, &o->value, sizeof o->value);
      memcpy(ext + sizeof o->value, o->unit, sizeof o->unit);
    }
  }
  free(found);
  free(objs);
  return block;
}

/* ---- cfshare.dll ---- */

EXPORT uint32_t uxtime(void) { return (uint32_t)time(NULL); }

EXPORT uint32_t mk_uxtime(int year, int month, int day, int hour, int minute, int second) {
  struct tm t;
  memset(&t, 0, sizeof t);
  t.tm_year = year - 1900;
  t.tm_mon = month - 1;
  t.tm_mday = day;
  t.tm_hour = hour;
  t.tm_min = minute;
  t.tm_sec = second;
  t.tm_isdst = -1;
  return (uint32_t)mktime(&t);
}

EXPORT void strac_SetConsoleDebug(int debug) { g_console_debug = debug; }

EXPORT void d_printf(const char *fmt, ...) {
  va_list ap;
  if (!g_console_debug) return;
  va_start(ap, fmt);
  vfprintf(stderr, fmt, ap);
  va_end(ap);
}

EXPORT void e_printf(const char *fmt, ...) {
  va_list ap;
  va_start(ap, fmt);
  vfprintf(stderr, fmt, ap);
  va_end(ap);
}

EXPORT void m_printf(const char *fmt, ...) {
  va_list ap;
  va_start(ap, fmt);
  vfprintf(stderr, fmt, ap);
  va_end(ap);
}

/* No process monitor and no trace server here. */
EXPORT int cfsPmonLocalRegisterProcess(int argc, char **argv, uint32_t *start, uint32_t *stop) {
  (void)argc; (void)argv; (void)start; (void)stop;
  return 0;
}

EXPORT int strac_AllocServer(void *tis, uint32_t pid, uint32_t ppid, void *name, void *comment) {
  (void)tis; (void)pid; (void)ppid; (void)name; (void)comment;
  return 0;
}

EXPORT void strac_SetServerState(void *tis, uint32_t state) { (void)tis; (void)state; }

EXPORT int cfslzCompress(const uint8_t *in, uint32_t in_len, uint8_t *out, uint32_t *out_len) {
  uLongf len = *out_len;
  if (compress2(out, &len, in, in_len, Z_BEST_COMPRESSION) != Z_OK) return 1;
  *out_len = (uint32_t)len;
  return 0;
}

EXPORT int cfslzDecompress(const uint8_t *in, uint32_t in_len, uint8_t *out, uint32_t *out_len) {
  uLongf len = *out_len;
  if (uncompress(out, &len, in, in_len) != Z_OK) return 1;
  *out_len = (uint32_t)len;
  return 0;
}

EXPORT uint32_t cfsConnect(const char *server, uint32_t *code, char *eb, uint32_t cb) {
  unsigned h = cfs_open(server);
  if (!h) set_err(code, eb, cb, E_BAD_NETPATH, "no server machine '%s'", server ? server : "");
  else set_err(code, eb, cb, 0, "");
  return h;
}

/* 2 (local) for "localhost", 3 (network) for other machines, 0 for an unknown handle. */
EXPORT uint32_t cfsGetConnectionType(uint32_t h) {
  const char *m = cfs_machine(h), *base;
  if (!m) return 0;
  base = strrchr(m, '/');
  return base && !strcmp(base + 1, "localhost") ? 2 : 3;
}

EXPORT uint32_t cfsDisconnect(uint32_t h) {
  uint32_t res = E_HANDLE;
  pthread_mutex_lock(&g_lock);
  if (cfs_machine(h)) {
    g_cfs[h - 1].used = 0;
    res = 0;
  }
  pthread_mutex_unlock(&g_lock);
  return res;
}

EXPORT void cfsFreeMemory(void *p) { free(p); }

/* Names of the entries of a folder, each ended by a zero, the list by an empty name. */
EXPORT int cfsDirEnum(uint32_t h, const char *dirname, char *buf, uint32_t len, uint32_t *code, char *eb, uint32_t cb) {
  char path[PATH_MAX];
  uint32_t pos = 0;
  struct dirent *e;
  DIR *d;
  if (!remote_path(h, dirname, path)) {
    set_err(code, eb, cb, E_HANDLE, "bad handle or path");
    return 0;
  }
  if (!(d = opendir(path))) {
    set_err(code, eb, cb, errno == ENOENT ? E_PATH : errno_code(errno), "cannot list %s", dirname);
    return 0;
  }
  while ((e = readdir(d)) != NULL) {
    size_t k = strlen(e->d_name);
    if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..")) continue;
    if (pos + k + 2 > len) break;
    memcpy(buf + pos, e->d_name, k + 1);
    pos += k + 1;
  }
  closedir(d);
  if (len > pos) buf[pos] = 0;
  set_err(code, eb, cb, 0, "");
  return 1;
}

/* fname is a folder path and a name pattern (* and ?); the result is a count and the items. */
EXPORT void *cfsFFindItems(uint32_t h, const char *fname, uint32_t *code, char *eb, uint32_t cb) {
  char path[PATH_MAX], full[PATH_MAX * 2], *slash, *pattern;
  uint32_t count = 0, cap = 16;
  char *block;
  struct dirent *e;
  struct stat st;
  DIR *d;
  if (!remote_path(h, fname, path)) {
    set_err(code, eb, cb, E_HANDLE, "bad handle or path");
    return NULL;
  }
  slash = strrchr(path, '/');
  *slash = 0;
  pattern = slash + 1;
  if (!(d = opendir(path))) {
    set_err(code, eb, cb, E_PATH, "no folder for %s", fname);
    return NULL;
  }
  block = malloc(sizeof(uint32_t) + cap * sizeof(ffind_t));
  while ((e = readdir(d)) != NULL) {
    ffind_t *fi;
    if (!strcmp(e->d_name, ".") || !strcmp(e->d_name, "..") || fnmatch(pattern, e->d_name, FNM_CASEFOLD)) continue;
    snprintf(full, sizeof full, "%s/%s", path, e->d_name);
    if (stat(full, &st) != 0) continue;
    if (count == cap) {
      cap *= 2;
      block = realloc(block, sizeof(uint32_t) + cap * sizeof(ffind_t));
    }
    fi = (ffind_t *)(block + sizeof(uint32_t)) + count++;
    memset(fi, 0, sizeof *fi);
    snprintf(fi->name, sizeof fi->name, "%s", e->d_name);
    fi->attributes = attributes(&st);
    fi->size = (uint64_t)st.st_size;
    to_filetime(&st, &fi->write_time);
  }
  closedir(d);
  memcpy(block, &count, sizeof count);
  set_err(code, eb, cb, 0, "");
  return block;
}

/* No account domains here. */
EXPORT int cfsGetDomainInfo(uint32_t h, domain_t *dis, uint32_t *code, char *eb, uint32_t cb) {
  (void)h;
  if (dis) dis->domain_error = E_NOT_SUPPORTED;
  set_err(code, eb, cb, E_NOT_SUPPORTED, "domain information is not available");
  return 0;
}

EXPORT uint32_t cfsGetLocalDomainInfo(domain_t *dis) {
  if (dis) dis->domain_error = E_NOT_SUPPORTED;
  return E_NOT_SUPPORTED;
}

/* The local folder of the server machine. */
EXPORT int cfsGetBasePath(uint32_t h, char *path, uint32_t cb_path, uint32_t *code, char *eb, uint32_t cb) {
  char real[PATH_MAX];
  const char *m = cfs_machine(h);
  if (!m || !realpath(m, real)) {
    set_err(code, eb, cb, E_HANDLE, "bad handle");
    return 0;
  }
  snprintf(path, cb_path, "%s/", real);
  set_err(code, eb, cb, 0, "");
  return 1;
}

/* path is relative to this machine's folder, $TMS_STUB_ROOT/localhost; def when not found. */
EXPORT char *cfsGetConfStringEx(const char *path, const char *section, const char *key, const char *def) {
  char dir[PATH_MAX], full[PATH_MAX * 2], *p, *v = NULL;
  int found_file;
  if (path && machine_dir("localhost", dir, NULL)) {
    while (*path == '\\' || *path == '/') path++;
    snprintf(full, sizeof full, "%s/%s", dir, path);
    for (p = full; *p; p++) if (*p == '\\') *p = '/';
    v = ini_read(full, section, key, &found_file);
  }
  return v ? v : def ? strdup(def) : NULL;
}

EXPORT int cfsGetIniString(uint32_t h, const char *path, const char *section, const char *key, const char *def,
                           char *value, uint32_t *cb_value, uint32_t *code, char *eb, uint32_t cb) {
  char full[PATH_MAX];
  int found_file;
  char *v;
  if (!remote_path(h, path, full)) {
    set_err(code, eb, cb, E_HANDLE, "bad handle or path");
    return 0;
  }
  v = ini_read(full, section, key, &found_file);
  if (!found_file) {
    set_err(code, eb, cb, E_NOT_FOUND, "no file %s", path);
    return 0;
  }
  if (value && *cb_value > 0) {
    snprintf(value, *cb_value, "%s", v ? v : def ? def : "");
    *cb_value = (uint32_t)strlen(value);
  }
  free(v);
  set_err(code, eb, cb, 0, "");
  return 1;
}

/* The host's init data: version 1.2, no developer flag in the secure block. */
static secure_t g_secure;
static init_data_t g_init;

EXPORT void *cfsInitApp(void) {
  g_init.version = 1u << 16 | 2;
  g_init.reserved[31] = (int64_t)(intptr_t)&g_secure;
  return &g_init;
}

/* No such host service here. */
EXPORT void *cfsSAEO(void) { return NULL; }

/* stat of a remote path; on failure the error is set and 0 returned. */
static int stat_remote(uint32_t h, const char *path, struct stat *st, uint32_t *code, char *eb, uint32_t cb) {
  char full[PATH_MAX];
  if (!remote_path(h, path, full)) {
    set_err(code, eb, cb, E_HANDLE, "bad handle or path");
    return 0;
  }
  if (stat(full, st) != 0) {
    set_err(code, eb, cb, errno_code(errno), "%s: %s", path, strerror(errno));
    return 0;
  }
  return 1;
}

EXPORT int cfsFileGetPropreties(uint32_t h, const char *path, fprops_t *props, uint32_t *code, char *eb, uint32_t cb) {
  struct stat st;
  if (!stat_remote(h, path, &st, code, eb, cb)) return 0;
  props->attributes = attributes(&st);
  props->size = (uint64_t)st.st_size;
  to_filetime(&st, &props->write_time);
  set_err(code, eb, cb, 0, "");
  return 1;
}

EXPORT int cfsFileGetTime(uint32_t h, const char *path, filetime_t *ft, uint32_t *code, char *eb, uint32_t cb) {
  struct stat st;
  if (!stat_remote(h, path, &st, code, eb, cb)) return 0;
  to_filetime(&st, ft);
  set_err(code, eb, cb, 0, "");
  return 1;
}

EXPORT int cfsFileGet(uint32_t h, const char *remote, const char *local, uint32_t timeout, filetime_t *ft,
                      uint32_t *code, char *eb, uint32_t cb) {
  char full[PATH_MAX];
  struct stat st;
  (void)timeout;
  if (!remote_path(h, remote, full)) {
    set_err(code, eb, cb, E_HANDLE, "bad handle or path");
    return 0;
  }
  if (stat(full, &st) != 0) {
    set_err(code, eb, cb, errno_code(errno), "%s: %s", remote, strerror(errno));
    return 0;
  }
  if (!copy_file(full, local, code, eb, cb)) return 0;
  if (ft) to_filetime(&st, ft);
  return 1;
}

EXPORT int cfsFilePut(uint32_t h, const char *remote, const char *local, uint32_t timeout,
                      uint32_t *code, char *eb, uint32_t cb) {
  char full[PATH_MAX];
  (void)timeout;
  if (!remote_path(h, remote, full)) {
    set_err(code, eb, cb, E_HANDLE, "bad handle or path");
    return 0;
  }
  return copy_file(local, full, code, eb, cb);
}

EXPORT int cfsFileDelete(uint32_t h, const char *path, uint32_t *code, char *eb, uint32_t cb) {
  char full[PATH_MAX];
  if (!remote_path(h, path, full)) {
    set_err(code, eb, cb, E_HANDLE, "bad handle or path");
    return 0;
  }
  if (unlink(full) != 0) {
    set_err(code, eb, cb, errno_code(errno), "%s: %s", path, strerror(errno));
    return 0;
  }
  set_err(code, eb, cb, 0, "");
  return 1;
}

EXPORT void cfsSetUser(const char *name, const char *pass) {
  snprintf(g_user, sizeof g_user, "%s", name ? name : "");
  snprintf(g_pass, sizeof g_pass, "%s", pass ? pass : "");
}

EXPORT void cfsGetUser(char *name, uint32_t cb_name, char *pass, uint32_t cb_pass) {
  if (name && cb_name) snprintf(name, cb_name, "%s", g_user);
  if (pass && cb_pass) snprintf(pass, cb_pass, "%s", g_pass);
}

/*
 * grab: returns the other holders of fname as "user=uxtime\n" lines (malloc'd, maybe empty)
 * and records user as a holder from now; release (grab 0): drops user, returns NULL.
 */
EXPORT char *cfsEditGrab(const char *machine, int grab, const char *fname, const char *user,
                         uint32_t *code, char *eb, uint32_t cb) {
  char dir[PATH_MAX], path[PATH_MAX * 2], file[PATH_MAX], line[PATH_MAX * 2];
  char *kept = NULL, *others = NULL, *p;
  size_t kept_len = 0, others_len = 0;
  FILE *f;
  if (!fname || !user || !machine_dir(machine, dir, NULL)) {
    set_err(code, eb, cb, E_BAD_NETPATH, "no server machine");
    return NULL;
  }
  snprintf(path, sizeof path, "%s.grab", dir);
  snprintf(file, sizeof file, "%s", fname);
  for (p = file; *p; p++) if (*p == '\\') *p = '/';
  pthread_mutex_lock(&g_lock);
  if ((f = fopen(path, "r")) != NULL) {
    while (fgets(line, sizeof line, f)) {
      char *u = strchr(line, '\t'), *t = u ? strchr(u + 1, '\t') : NULL;
      size_t k = strlen(line);
      if (!t) continue;
      *u++ = 0;
      *t++ = 0;
      if (!strcmp(line, file) && !strcmp(u, user)) continue;
      if (!strcmp(line, file)) {
        others = realloc(others, others_len + strlen(u) + strlen(t) + 3);
        others_len += sprintf(others + others_len, "%s=%.*s\n", u, (int)strcspn(t, "\r\n"), t);
      }
      kept = realloc(kept, kept_len + k + 2);
      kept_len += sprintf(kept + kept_len, "%s\t%s\t%.*s\n", line, u, (int)strcspn(t, "\r\n"), t);
    }
    fclose(f);
  }
  if ((f = fopen(path, "w")) != NULL) {
    if (kept) fputs(kept, f);
    if (grab) fprintf(f, "%s\t%s\t%u\n", file, user, (unsigned)time(NULL));
    fclose(f);
  }
  pthread_mutex_unlock(&g_lock);
  free(kept);
  set_err(code, eb, cb, 0, "");
  if (!grab) {
    free(others);
    return NULL;
  }
  return others ? others : strdup("");
}
