/* Runtime stand-in (libxprm_rt.so): every file name goes through a driver - plain files, "null:",
   "tmp:", "cb:" (the caller's function pointer) and the drivers modules register (module
   registry); default streams (global and per model), messages, paths, work/temp/locale dirs. */
#include "rt.h"
#include <stdarg.h>
#include <errno.h>
#include <unistd.h>
#include <dirent.h>
#include <sys/stat.h>

xr_ctx xr_gctx;
static xr_stream *gds[3];
static char workdir[4096], tmpdir[4096], localedir[4096];

/* ---------- own drivers ---------- */
static void *file_open(XPRMctx ctx, int *mode, const char *fname, int *enc)
{
  char p[4096];
  FILE *f = NULL;
  if (!xr_pathcheck(fname, p, sizeof p, 1))
    f = fopen(p, (*mode & XPRM_F_WRITE) ? ((*mode & XPRM_F_APPEND) ? "ab" : "wb") : "rb");
  if (!f) snprintf(ctx->ioerr, sizeof ctx->ioerr, "%s", strerror(errno));
  return f;
}
static int file_close(XPRMctx ctx, void *h, int mode) { return fclose(h); }
static int file_read(XPRMctx ctx, void *h, char *buf, unsigned size) { return ferror(h) ? -1 : (int)fread(buf, 1, size, h); }
static int file_write(XPRMctx ctx, void *h, char *buf, unsigned size) { return fwrite(buf, 1, size, h) == size ? (int)size : -1; }

static void *tmp_open(XPRMctx ctx, int *mode, const char *fname, int *enc)
{
  char p[4096];
  snprintf(p, sizeof p, "tmp:%s", fname);
  return file_open(ctx, mode, p, enc);
}

static void *null_open(XPRMctx ctx, int *mode, const char *fname, int *enc) { return &xr_gctx; }
static int null_close(XPRMctx ctx, void *h, int mode) { return 0; }
static int null_read(XPRMctx ctx, void *h, char *buf, unsigned size) { return 0; }
static int null_write(XPRMctx ctx, void *h, char *buf, unsigned size) { return (int)size; }

/* "cb:0x<address>/<reference>": the caller's function called with the model, the reference and
   the bytes (output) or a buffer to fill (input, returns the count; 0 at the end). */
typedef int (*xr_iocb)(void *model, void *ref, char *buf, unsigned int size);
typedef struct { xr_iocb fn; void *ref; } xr_cb;

static void *cb_open(XPRMctx ctx, int *mode, const char *fname, int *enc)
{
  unsigned long long a, r = 0;
  xr_cb *c;
  if (sscanf(fname, "%llx/%llu", &a, &r) < 1 || !a) {
    snprintf(ctx->ioerr, sizeof ctx->ioerr, "invalid callback address");
    return NULL;
  }
  c = malloc(sizeof *c);
  c->fn = (xr_iocb)(size_t)a;
  c->ref = (void *)(size_t)r;
  return c;
}
static int cb_close(XPRMctx ctx, void *h, int mode) { free(h); return 0; }
static int cb_read(XPRMctx ctx, void *h, char *buf, unsigned size) { return ((xr_cb *)h)->fn(ctx->model, ((xr_cb *)h)->ref, buf, size); }
static int cb_write(XPRMctx ctx, void *h, char *buf, unsigned size)
{
  ((xr_cb *)h)->fn(ctx->model, ((xr_cb *)h)->ref, buf, size);
  return (int)size;
}

static const XPRMiodrv filedrv = { "", "files", file_open, file_close, file_read, file_write, NULL, NULL };
static const XPRMiodrv owndrv[] = {
  { "null", "discards output, reads nothing", null_open, null_close, null_read, null_write, NULL, NULL },
  { "tmp", "files in the temporary directory", tmp_open, file_close, file_read, file_write, NULL, NULL },
  { "cb", "caller's callback functions", cb_open, cb_close, cb_read, cb_write, NULL, NULL },
};

/* ---------- module registry ---------- */
typedef struct xr_mod { const XPRMmoddesc *d; struct xr_mod *next; } xr_mod;
static xr_mod own = { &xr_lpsmod, NULL }, *mods = &own;   /* the runtime's own module stays last */

static xr_mod *findmod(const char *name)
{
  for (xr_mod *m = mods; m; m = m->next)
    if (!strcmp(m->d->name, name)) return m;
  return NULL;
}

EXP const XPRMnitable *XPRMregmod(const XPRMmoddesc *desc)
{
  xr_mod *m = findmod(desc->name);
  if (!m) {
    m = calloc(1, sizeof *m);
    m->next = mods;
    mods = m;
  }
  m->d = desc;
  return &xr_ni;
}

int xr_hasmod(const char *name) { return findmod(name) != NULL; }

const XPRMmoddesc *xr_nextmod(const XPRMmoddesc *prev)
{
  xr_mod *m = mods;
  while (prev && m && m->d != prev) m = m->next;
  if (prev && m) m = m->next;
  return m ? m->d : NULL;
}

/* The runtime's own drivers (no module), then those of each module. */
EXP void *XPRMgetnextiodrv(void *prev, const char **name, const char **module, const char **info)
{
  const XPRMiodrv *d = prev;
  const XPRMmoddesc *md = NULL;
  size_t nown = sizeof owndrv / sizeof *owndrv;
  if (!d) d = owndrv;
  else if (d >= owndrv && d < owndrv + nown - 1) d++;
  else {
    for (md = xr_nextmod(NULL); md && !(d >= md->drivers && d < md->drivers + md->nbdrv); md = xr_nextmod(md));
    if (md && d + 1 < md->drivers + md->nbdrv) d++;
    else for (d = NULL; !d && (md = xr_nextmod(md));) d = md->nbdrv ? md->drivers : NULL;
  }
  if (!d) return NULL;
  *name = d->name;
  *module = md ? md->name : NULL;
  *info = d->info;
  return (void *)d;
}

static const XPRMiodrv *finddrv(const char *name, size_t len)
{
  for (size_t i = 0; i < sizeof owndrv / sizeof *owndrv; i++)
    if (strlen(owndrv[i].name) == len && !strncmp(owndrv[i].name, name, len)) return &owndrv[i];
  for (xr_mod *m = mods; m; m = m->next)
    for (int i = 0; i < m->d->nbdrv; i++)
      if (strlen(m->d->drivers[i].name) == len && !strncmp(m->d->drivers[i].name, name, len)) return &m->d->drivers[i];
  return NULL;
}

/* Length of a "driver:" prefix, 0 for a plain path. */
static size_t drvprefix(const char *name)
{
  size_t n = strspn(name, "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_");
  return n >= 2 && name[n] == ':' ? n : 0;
}

void xr_finish_streams(void)
{
  for (int i = 0; i < 3; i++)
    if (gds[i]) { xs_close(gds[i]); gds[i] = NULL; }
  while (mods != &own) { xr_mod *m = mods; mods = m->next; free(m); }
}

/* ---------- streams ---------- */
xr_stream *xs_open(xr_ctx *ctx, const char *name, int mode)
{
  size_t n = name ? drvprefix(name) : 0;
  const XPRMiodrv *d = n ? finddrv(name, n) : &filedrv;
  int enc = 0;
  void *h = NULL;
  ctx->ioerr[0] = 0;
  if (!name || !*name) snprintf(ctx->ioerr, sizeof ctx->ioerr, "empty file name");
  else if (!d) snprintf(ctx->ioerr, sizeof ctx->ioerr, "driver '%.*s' not found", (int)n, name);
  else if (!d->open) snprintf(ctx->ioerr, sizeof ctx->ioerr, "driver '%s' cannot open streams", d->name);
  else h = d->open(ctx, &mode, name + (n ? n + 1 : 0), &enc);
  if (!h) {
    char e[512];
    snprintf(e, sizeof e, "%s", ctx->ioerr);
    xr_msg(ctx, 1, "Cannot open '%s'%s%s.\n", name ? name : "", *e ? ": " : "", e);
    return NULL;
  }
  xr_stream *s = malloc(sizeof *s);
  s->drv = d;
  s->h = h;
  s->mode = mode;
  s->ctx = ctx;
  return s;
}

int xs_read(xr_stream *s, char *buf, int size) { return s->drv->read ? s->drv->read(s->ctx, s->h, buf, size) : -1; }

int xs_write(xr_stream *s, const char *buf, size_t size)
{
  if (!size) return 0;
  return s->drv->write && s->drv->write(s->ctx, s->h, (char *)buf, (unsigned)size) >= 0 ? 0 : -1;
}

int xs_close(xr_stream *s)
{
  int r = s->drv->close ? s->drv->close(s->ctx, s->h, s->mode) : 0;
  free(s);
  return r;
}

char *xs_readall(xr_ctx *ctx, const char *name, int mode, size_t *len)
{
  xr_stream *s = xs_open(ctx, name, mode);
  xr_buf b = { 0 };
  int r = 0;
  char tmp[4096];
  if (!s) return NULL;
  xb_add(&b, "", 0);
  while ((r = xs_read(s, tmp, sizeof tmp)) > 0) xb_add(&b, tmp, r);
  xs_close(s);
  if (r < 0) {
    xr_msg(ctx, 1, "Error reading '%s'%s%s.\n", name, *ctx->ioerr ? ": " : "", ctx->ioerr);
    free(b.p);
    return NULL;
  }
  *len = b.n;
  return b.p;
}

/* Writes to the error (err=1) or output stream of the model of ctx, or else the global one. */
int xr_out(xr_ctx *ctx, int err, const char *buf, size_t n)
{
  xr_model *m = ctx ? ctx->model : NULL;
  xr_stream *s = m && m->ds[1 + err] ? m->ds[1 + err] : gds[1 + err];
  if (s) return xs_write(s, buf, n);
  fwrite(buf, 1, n, err ? stderr : stdout);
  return fflush(err ? stderr : stdout) ? -1 : 0;
}

void xr_msg(xr_ctx *ctx, int err, const char *fmt, ...)
{
  char buf[8192];
  va_list ap;
  va_start(ap, fmt);
  vsnprintf(buf, sizeof buf, fmt, ap);
  va_end(ap);
  xr_out(ctx, err, buf, strlen(buf));
}

EXP int XPRMsetdefstream(void *model, int wmd, const char *name)
{
  xr_model *m = model;
  int i = (wmd & XPRM_F_ERROR) ? 2 : (wmd & XPRM_F_WRITE) ? 1 : 0;
  xr_stream **slot = m ? &m->ds[i] : &gds[i], *s = NULL;
  if (name && *name && strcmp(name, "-")) {
    s = xs_open(m ? &m->ctx : &xr_gctx, name, (wmd & ~XPRM_F_BINARY) | (i ? XPRM_F_WRITE : 0));
    if (!s) return 1;
  }
  if (*slot) xs_close(*slot);
  *slot = s;
  return 0;
}

/* ---------- paths and directories ---------- */
static const char *getwdir(void)
{
  if (!*workdir && !getcwd(workdir, sizeof workdir)) strcpy(workdir, "/");
  return workdir;
}

static void normpath(char *p)
{
  char out[8192];
  size_t n = 0, l;
  for (const char *s = p; *s; s += l) {
    while (*s == '/') s++;
    l = strcspn(s, "/");
    if (!l || (l == 1 && s[0] == '.')) continue;
    if (l == 2 && s[0] == '.' && s[1] == '.') { while (n > 0 && out[--n] != '/'); continue; }
    out[n++] = '/';
    memcpy(out + n, s, l);
    n += l;
  }
  if (!n) out[n++] = '/';
  out[n] = 0;
  strcpy(p, out);
}

/* Expands a name to the path it stands for; acc: 0 must be readable, 2 writable, 1 no check. */
int xr_pathcheck(const char *str, char *path, int rlen, int acc)
{
  char b[8192];
  size_t n = drvprefix(str);
  int drv = n && strncmp(str, "tmp:", 4);
  if (n && !drv) {
    if (!*tmpdir) {
      snprintf(tmpdir, sizeof tmpdir, "%s/xprmtmpXXXXXX", getenv("TMPDIR") ? getenv("TMPDIR") : "/tmp");
      if (!mkdtemp(tmpdir)) { tmpdir[0] = 0; return 1; }
    }
    snprintf(b, sizeof b, "%s/%s", tmpdir, str + 4);
  } else if (drv || str[0] == '/') snprintf(b, sizeof b, "%s", str);
  else snprintf(b, sizeof b, "%s/%s", getwdir(), str);
  if (!drv) normpath(b);
  if ((int)strlen(b) >= rlen) return 1;
  strcpy(path, b);
  if (acc == 0 && !drv && access(b, R_OK)) return 1;
  if (acc == 2 && !drv && access(b, W_OK)) {
    char *sl = strrchr(b, '/');
    *sl = 0;
    if (errno != ENOENT || access(*b ? b : "/", W_OK)) return 1;
  }
  return 0;
}

EXP int XPRMpathcheck(const char *str, char *path, int rlen, int acc) { return str ? xr_pathcheck(str, path, rlen, acc) : 1; }

EXP void XPRMsetdefworkdir(const char *path)
{
  char b[4096];
  if (!path || !*path) workdir[0] = 0;
  else if (!xr_pathcheck(path, b, sizeof b, 1)) strcpy(workdir, b);
}

EXP const char *XPRMgetdefworkdir(void) { return getwdir(); }

EXP int XPRMremovetmpdir(void)
{
  DIR *d;
  struct dirent *e;
  char p[8192];
  if (!*tmpdir) return 0;
  if ((d = opendir(tmpdir))) {
    while ((e = readdir(d)))
      if (strcmp(e->d_name, ".") && strcmp(e->d_name, "..")) {
        snprintf(p, sizeof p, "%s/%s", tmpdir, e->d_name);
        unlink(p);
      }
    closedir(d);
  }
  if (rmdir(tmpdir)) return 1;
  tmpdir[0] = 0;
  return 0;
}

EXP void XPRMsetlocaledir(const char *path) { snprintf(localedir, sizeof localedir, "%s", path ? path : ""); }
EXP const char *XPRMgetlocaledir(void) { return localedir; }
