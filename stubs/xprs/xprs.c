/* Small working replacement for the native modelling layer "xprs" that BCL calls through
 * DllImport: the library settings, its memory accounting, messages, errors, problems and their
 * names. It keeps everything in plain C data structures (xb.h) and hands solving on to lp_solve
 * (solve.c). It grants no licence: XPRBinit always refuses. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdarg.h>
#include <pthread.h>
#include <time.h>
#include <limits.h>
#include "xb.h"

typedef void (*memcb)(size_t);
typedef void (*exitcb)(int, const char *);

static memcb grow_cb, shrink_cb;
static exitcb exit_cb;
static pthread_mutex_t mem_mx = PTHREAD_MUTEX_INITIALIZER;
static long mem_now, mem_told;
static size_t mem_kb = 64;
static int g_msglevel = 3, g_colorder, g_errctrl = 1;
static char g_fmt[32] = "%12.6f";
static struct timespec t0;

/* ---- memory: every allocation is counted; changes past the threshold go to the callbacks ---- */
typedef union { size_t n; max_align_t a; } mhead;

static void mem_change(long d)
{
  pthread_mutex_lock(&mem_mx);
  mem_now += d;
  long diff = mem_now - mem_told, thr = mem_kb > (size_t)LONG_MAX / 1024 ? LONG_MAX : (long)(mem_kb * 1024);
  if (diff > 0 && diff >= thr && grow_cb) { grow_cb((size_t)diff); mem_told += diff; }
  else if (diff < 0 && -diff >= thr && shrink_cb) { shrink_cb((size_t)-diff); mem_told += diff; }
  pthread_mutex_unlock(&mem_mx);
}

void *xb_alloc(size_t n)
{
  mhead *h = calloc(1, sizeof *h + n);
  if (!h) abort();
  h->n = n;
  mem_change((long)n);
  return h + 1;
}

void *xb_realloc(void *p, size_t n)
{
  if (!p) return xb_alloc(n);
  mhead *h = (mhead *)p - 1;
  long old = (long)h->n;
  if (!(h = realloc(h, sizeof *h + n))) abort();
  h->n = n;
  mem_change((long)n - old);
  return h + 1;
}

void xb_free(void *p)
{
  if (!p) return;
  mhead *h = (mhead *)p - 1;
  mem_change(-(long)h->n);
  free(h);
}

char *xb_strdup(const char *s)
{
  if (!s) return NULL;
  return strcpy(xb_alloc(strlen(s) + 1), s);
}

void xbsetmemoryusagechangethreshold(size_t kb) { mem_kb = kb; }
size_t xbgetmemoryusagechangethreshold(void) { return mem_kb; }

/* ---- small containers ---- */
void vec_push(vec *v, void *x)
{
  if (v->n == v->cap) v->a = xb_realloc(v->a, (v->cap = v->cap ? 2 * v->cap : 8) * sizeof *v->a);
  v->a[v->n++] = x;
}

int vec_find(vec *v, void *x)
{
  for (int i = 0; i < v->n; i++) if (v->a[i] == x) return i;
  return -1;
}

void vec_del(vec *v, int i)
{
  memmove(v->a + i, v->a + i + 1, (--v->n - i) * sizeof *v->a);
}

static unsigned hash(int kind, const char *s)
{
  unsigned h = 5381u + (unsigned)kind;
  while (*s) h = h * 33u + (unsigned char)*s++;
  return h;
}

void dict_init(dict *d, int size)
{
  d->size = size < 256 ? 256 : size;
  d->n = 0;
  d->b = xb_alloc(d->size * sizeof *d->b);
}

void dict_free(dict *d)
{
  for (int i = 0; i < d->size; i++)
    for (hent *e = d->b[i], *nx; e; e = nx) { nx = e->next; xb_free(e->key); xb_free(e); }
  xb_free(d->b);
  d->b = NULL;
}

static void dict_resize(dict *d, int size)
{
  dict nd;
  dict_init(&nd, size);
  for (int i = 0; i < d->size; i++)
    for (hent *e = d->b[i], *nx; e; e = nx) {
      unsigned h = hash(e->kind, e->key) % nd.size;
      nx = e->next; e->next = nd.b[h]; nd.b[h] = e;
    }
  nd.n = d->n;
  xb_free(d->b);
  *d = nd;
}

void *dict_get(dict *d, int kind, const char *key)
{
  for (hent *e = d->b[hash(kind, key) % d->size]; e; e = e->next)
    if (e->kind == kind && !strcmp(e->key, key)) return e->obj;
  return NULL;
}

void dict_put(dict *d, int kind, const char *key, void *obj)
{
  hent *e = xb_alloc(sizeof *e), **b = &d->b[hash(kind, key) % d->size];
  e->kind = kind; e->key = xb_strdup(key); e->obj = obj; e->next = *b; *b = e;
  d->n++;
}

void dict_del(dict *d, int kind, const char *key)
{
  for (hent **e = &d->b[hash(kind, key) % d->size]; *e; e = &(*e)->next)
    if ((*e)->kind == kind && !strcmp((*e)->key, key)) {
      hent *x = *e; *e = x->next; xb_free(x->key); xb_free(x); d->n--;
      return;
    }
}

void sb_add(sbuf *b, const char *fmt, ...)
{
  va_list ap;
  va_start(ap, fmt);
  int n = vsnprintf(NULL, 0, fmt, ap);
  va_end(ap);
  if (b->n + n + 1 > b->cap) b->s = xb_realloc(b->s, b->cap = 2 * (b->n + n + 1));
  va_start(ap, fmt);
  vsnprintf(b->s + b->n, n + 1, fmt, ap);
  va_end(ap);
  b->n += n;
}

/* A real number in the given format; infinities by name. */
void sb_num(sbuf *b, const char *fmt, double x)
{
  if (x >= XB_INF || x <= -XB_INF) sb_add(b, x > 0 ? "+inf" : "-inf");
  else sb_add(b, fmt, x == 0 ? 0.0 : x);
}

/* The real number format of a problem, or the library's for no problem. */
const char *xb_fmt(prob *p) { return p ? p->realfmt : g_fmt; }

/* ---- messages and errors ---- */
void xb_out(prob *p, int level, const char *s)
{
  if (level > (p ? p->msglevel : g_msglevel)) return;
  if (p && p->mcb) p->mcb(p, p->mdata, s);
  else { fputs(s, stdout); fflush(stdout); }
}

/* Reports an error (war 0) or a warning (war 1): to the problem's error callback, else as a
 * message; an error then takes the fatal path to the caller unless error control is off.
 * Returns 1, the return value of a failed call. */
int xb_err(prob *p, int num, int war, const char *fmt, ...)
{
  char msg[512];
  va_list ap;
  va_start(ap, fmt);
  vsnprintf(msg, sizeof msg, fmt, ap);
  va_end(ap);
  if (p && p->ecb) p->ecb(p, p->edata, num, war ? 0 : 1, msg);
  else {
    char line[600];
    snprintf(line, sizeof line, "?%d %s: %s\n", num, war ? "Warning" : "Error", msg);
    xb_out(p, war ? 2 : 1, line);
  }
  if (!war && g_errctrl && exit_cb) exit_cb(num, msg);
  return 1;
}

int xbslinitdn(memcb grow, memcb shrink, exitcb onexit)
{
  grow_cb = grow;
  shrink_cb = shrink;
  exit_cb = onexit;
  if (!t0.tv_sec) clock_gettime(CLOCK_MONOTONIC, &t0);
  return 0;
}

/* No licence is available to the replacement, under any key or setting. */
int XPRBinit(void) { return 279; }

int XPRBfinish(void) { return 0; }

const char *XPRBgetversion(void) { return "47.01.01"; }

/* Milliseconds since the library was started. */
int XPRBgettime(void)
{
  struct timespec t;
  clock_gettime(CLOCK_MONOTONIC, &t);
  return (int)(((t.tv_sec - t0.tv_sec) * 1000000000LL + t.tv_nsec - t0.tv_nsec) / 1000000);
}

int XPRBseterrctrl(int flag) { g_errctrl = flag; return 0; }

int XPRBsetmsglevel(prob *p, int level)
{
  if (level < 0 || level > 4) return xb_err(p, 2, 0, "invalid message level %d", level);
  *(p ? &p->msglevel : &g_msglevel) = level;
  return 0;
}

int XPRBsetrealfmt(prob *p, const char *fmt)
{
  if (!fmt || !strchr(fmt, '%') || strlen(fmt) >= sizeof g_fmt)
    return xb_err(p, 2, 0, "invalid real number format '%s'", fmt ? fmt : "");
  strcpy(p ? p->realfmt : g_fmt, fmt);
  return 0;
}

int XPRBsetcolorder(prob *p, int order)
{
  if (order < -1 || order > 1) return xb_err(p, 2, 0, "invalid column order %d", order);
  *(p ? &p->colorder : &g_colorder) = order;
  xb_mod(p);
  return 0;
}

/* ---- problems ---- */
static long probseq;

prob *XPRBnewprob(const char *name)
{
  prob *p = xb_alloc(sizeof *p);
  char buf[32];
  snprintf(buf, sizeof buf, "prob%ld", ++probseq);
  p->name = xb_strdup(name ? name : buf);
  dict_init(&p->names, 0);
  p->msglevel = g_msglevel;
  p->colorder = g_colorder;
  strcpy(p->realfmt, g_fmt);
  return p;
}

/* Marks a problem as changed since its matrix was loaded. */
void xb_mod(prob *p)
{
  if (p && (p->stat & S_GEN)) p->stat |= S_MOD;
}

/* A unique name of its kind: the given one, or one made from the prefix; a clash is warned of. */
char *xb_name(prob *p, int kind, const char *name, const char *prefix, void *obj)
{
  const char *base = name ? name : prefix;
  char *s = xb_alloc(strlen(base) + 24);
  for (int i = name ? 0 : ++p->seq[kind]; ; i = name ? i + 1 : ++p->seq[kind]) {
    if (i) sprintf(s, name ? "%s_%d" : "%s%d", base, i); else strcpy(s, base);
    if (!dict_get(&p->names, kind, s)) break;
  }
  if (name && strcmp(s, name)) xb_err(p, 3, 1, "name '%s' is in use, '%s' is taken instead", name, s);
  dict_put(&p->names, kind, s, obj);
  return s;
}

static void clear(prob *p, int calls)
{
  for (int i = 0; i < p->vars.n; i++) {
    if (calls && p->dcb) p->dcb(p, p->ddata, p->vars.a[i], NULL);
    var_free(p->vars.a[i]);
  }
  for (int i = 0; i < p->ctrs.n; i++) ctr_free(p->ctrs.a[i]);
  for (int i = 0; i < p->idxs.n; i++) idx_free(p->idxs.a[i]);
  if (p->ownobj) ctr_free(p->ownobj);
  objs_free(p);
  xb_free(p->vars.a); xb_free(p->ctrs.a); xb_free(p->idxs.a);
  p->vars = p->ctrs = p->idxs = (vec){0};
  p->obj = p->ownobj = NULL;
  lp_drop(p);
  p->stat = p->lpstat = p->mipstat = 0;
  p->objval = 0;
  memset(p->seq, 0, sizeof p->seq);
  dict_free(&p->names);
}

/* Deletes a problem without calling back: the caller's delegates may be gone by then. */
int XPRBdelprob(prob *p)
{
  if (!p) return 1;
  clear(p, 0);
  xb_free(p->name);
  xb_free(p);
  return 0;
}

int XPRBresetprob(prob *p)
{
  if (!p) return xb_err(NULL, 1, 0, "invalid problem");
  int size = p->names.size;
  clear(p, 1);
  dict_init(&p->names, size);
  return 0;
}

const char *XPRBgetprobname(prob *p)
{
  if (!p) { xb_err(NULL, 1, 0, "invalid problem"); return NULL; }
  return p->name;
}

int XPRBsetprobname(prob *p, const char *name)
{
  if (!p || !name) return xb_err(p, 1, 0, "invalid problem or name");
  xb_free(p->name);
  p->name = xb_strdup(name);
  return 0;
}

int XPRBsetsense(prob *p, int dir)
{
  if (!p) return xb_err(NULL, 1, 0, "invalid problem");
  if (dir != 0 && dir != 1) return xb_err(p, 2, 0, "invalid sense %d", dir);
  p->sense = dir;
  xb_mod(p);
  return 0;
}

int XPRBgetsense(prob *p)
{
  if (!p) return xb_err(NULL, 1, 0, "invalid problem"), 0;
  return p->sense;
}

int XPRBsetdictionarysize(prob *p, int dico, int size)
{
  if (!p || (dico != 0 && dico != 1)) return xb_err(p, 2, 0, "invalid dictionary %d", dico);
  if (dico == 0) dict_resize(&p->names, size);
  else p->idxdict = size;
  return 0;
}

int XPRBdefcbmsg(prob *p, msgcb f, void *data)
{
  if (!p) return xb_err(NULL, 1, 0, "invalid problem");
  p->mcb = f; p->mdata = data;
  return 0;
}

int XPRBdefcberr(prob *p, errcb f, void *data)
{
  if (!p) return xb_err(NULL, 1, 0, "invalid problem");
  p->ecb = f; p->edata = data;
  return 0;
}

int XPRBdefcbdelvar(prob *p, delvarcb f, void *data)
{
  if (!p) return xb_err(NULL, 1, 0, "invalid problem");
  p->dcb = f; p->ddata = data;
  return 0;
}

int XPRBprint(prob *p, const char *msg)
{
  if (!msg || (p ? p->msglevel : g_msglevel) < 3) return -1;
  xb_out(p, 3, msg);
  return (int)strlen(msg);
}

void *XPRBgetbyname(prob *p, const char *name, int kind)
{
  if (!p || !name) { xb_err(p, 1, 0, "invalid problem or name"); return NULL; }
  return dict_get(&p->names, kind, name);
}

ctr *XPRBgetnextctr(prob *p, ctr *prev)
{
  if (!p) { xb_err(NULL, 1, 0, "invalid problem"); return NULL; }
  int i = prev ? vec_find(&p->ctrs, prev) + 1 : 0;
  return i > 0 || !prev ? (i < p->ctrs.n ? p->ctrs.a[i] : NULL) : NULL;
}

static void list(sbuf *b, const char *what, vec *v)
{
  sb_add(b, " %s (%d):", what, v->n);
  for (int i = 0; i < v->n; i++) sb_add(b, " %s[%d]", ((obj *)v->a[i])->name, i);
  sb_add(b, "\n");
}

/* Lists the problem's variables and objects, each with its reference number. */
int XPRBprintprob(prob *p)
{
  if (!p) return xb_err(NULL, 1, 0, "invalid problem");
  sbuf b = {0};
  sb_add(&b, "Problem %s (%s)\n", p->name, p->sense ? "max" : "min");
  list(&b, "variables", &p->vars);
  list(&b, "constraints", &p->ctrs);
  list(&b, "index sets", &p->idxs);
  if (p->obj) sb_add(&b, " objective: %s\n", p->obj->name ? p->obj->name : "(expression)");
  xb_out(p, 3, b.s);
  xb_free(b.s);
  return 0;
}
