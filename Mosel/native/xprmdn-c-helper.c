/* xprmdn-c-helper: this library's own C helper between the modelling-language runtime and the
   .NET side. It registers the module "mmdotnet" with the drivers "dotnet" and "dotnetraw", which
   call the .NET function pointers handed over by mmdotnet_iodrvs_set_*; keeps the callback data
   of .NET init callbacks; converts text between the runtime's UTF-8 and .NET's UTF-16; and
   forwards the native-interface calls of the .NET side (XPRMnifct_*) to the runtime. */
#include "xprm_ni.h"
#include <stdlib.h>
#include <string.h>

typedef void *(*open_fn)(XPRMctx ctx, int *mode, const char *fname, int *enc);
typedef int (*close_fn)(XPRMctx ctx, void *stream, int mode);
typedef int (*sync_fn)(XPRMctx ctx, void *stream, char *buf, unsigned int size);
typedef int (*initfrom_fn)(XPRMctx ctx, void *stream, int nbrec, const char **labels, int *types, void **adrs, int *nbread);
typedef int (*initto_fn)(XPRMctx ctx, void *stream, int nbrec, const char **labels, int *types, void **adrs);
typedef int (*cbinit_fn)(void *cbinit, void *ref, const char *label, int type, void *obj);

static open_fn dn_open, dnraw_open;
static close_fn dn_close;
static sync_fn dn_read, dn_write;
static initfrom_fn dn_initfrom;
static initto_fn dn_initto;
static const XPRMnitable *mm;

int mmdotnet_iodrvs_set_generic_function_pointers(close_fn close, sync_fn read, sync_fn write, initfrom_fn initfrom, initto_fn initto)
{
  dn_close = close;
  dn_read = read;
  dn_write = write;
  dn_initfrom = initfrom;
  dn_initto = initto;
  return 0;
}

int mmdotnet_iodrvs_set_open_function_pointers(open_fn dotnet_open, open_fn dotnetraw_open)
{
  dn_open = dotnet_open;
  dnraw_open = dotnetraw_open;
  return 0;
}

/* The stream of a "dotnet:" file is its callback data; with an init callback the driver does the
   initializations block itself, calling the callback once per item. */
typedef struct s_cbdata { cbinit_fn cbinit; } s_cbdata;

void *s_cbdata_create_init(cbinit_fn cbinit)
{
  s_cbdata *d = malloc(sizeof *d);
  if (d) d->cbinit = cbinit;
  return d;
}

void s_cbdata_free(s_cbdata *cbdata) { free(cbdata); }

/* Scalars travel as a pointer to their value; sets, arrays, lists, records as the object itself. */
static int byunion(int type)
{
  int s = XPRM_STR(type), t = XPRM_TYP(type);
  return (s == XPRM_STR_CONST || s == XPRM_STR_REF) && t >= XPRM_TYP_INT && t <= XPRM_TYP_LINCTR;
}

static void *dotnet_open(XPRMctx ctx, int *mode, const char *fname, int *enc) { return dn_open ? dn_open(ctx, mode, fname, enc) : NULL; }
static void *dotnetraw_open(XPRMctx ctx, int *mode, const char *fname, int *enc) { return dnraw_open ? dnraw_open(ctx, mode, fname, enc) : NULL; }
static int dotnet_close(XPRMctx ctx, void *stream, int mode) { return dn_close(ctx, stream, mode); }
static int dotnet_read(XPRMctx ctx, void *stream, char *buf, unsigned int size) { return dn_read(ctx, stream, buf, size); }
static int dotnet_write(XPRMctx ctx, void *stream, char *buf, unsigned int size) { return dn_write(ctx, stream, buf, size); }
static int dotnetraw_initfrom(XPRMctx ctx, void *stream, int nbrec, const char **labels, int *types, void **adrs, int *nbread)
{
  return dn_initfrom(ctx, stream, nbrec, labels, types, adrs, nbread);
}
static int dotnetraw_initto(XPRMctx ctx, void *stream, int nbrec, const char **labels, int *types, void **adrs)
{
  return dn_initto(ctx, stream, nbrec, labels, types, adrs);
}

static int dotnet_initfrom(XPRMctx ctx, void *stream, int nbrec, const char **labels, int *types, void **adrs, int *nbread)
{
  s_cbdata *d = stream;
  if (!d->cbinit) return dn_initfrom(ctx, stream, nbrec, labels, types, adrs, nbread);
  for (int i = 0; i < nbrec; i++) {
    void *cb = mm->cbbegin(ctx, types[i], adrs[i]);
    int r = d->cbinit(cb, ctx, labels[i], types[i], adrs[i]);
    nbread[i] = mm->cbend(ctx, cb);
    if (r < 0 || nbread[i] < 0) {   /* 1: the callback goes on to the next record */
      mm->dispmsg(ctx, "dotnet: the values sent for an item could not be read.\n");
      return 1;
    }
  }
  return 0;
}

static int dotnet_initto(XPRMctx ctx, void *stream, int nbrec, const char **labels, int *types, void **adrs)
{
  s_cbdata *d = stream;
  if (!d->cbinit) return dn_initto(ctx, stream, nbrec, labels, types, adrs);
  for (int i = 0; i < nbrec; i++) {
    XPRMalltypes v, *obj = adrs[i];
    if (!byunion(types[i])) v.ref = adrs[i], obj = &v;
    if (d->cbinit(NULL, ctx, labels[i], types[i], obj) < 0) return 1;
  }
  return 0;
}

static const XPRMiodrv drivers[] = {
  { "dotnet", "bound .NET TextReader, TextWriter, Stream or initializations delegate",
    dotnet_open, dotnet_close, dotnet_read, dotnet_write, dotnet_initfrom, dotnet_initto },
  { "dotnetraw", "initializations from and to bound .NET objects",
    dotnetraw_open, dotnet_close, NULL, NULL, dotnetraw_initfrom, dotnetraw_initto },
};
static const XPRMmoddesc module = { "mmdotnet", 1000000, 2, drivers };

int mmdotnet_register(void)
{
  mm = XPRMregmod(&module);
  return mm ? 0 : 1;
}

void *mmdotnet_get_mosel_debug_context(XPRMctx ctx) { return mm ? mm->getdbgctx(ctx) : NULL; }

/* ---------- UTF-8 (runtime) <-> UTF-16 (.NET) with the stream callback ---------- */
#define XNLS_UTF16 (-4)
#define XNLS_WRITE 2
#define XNLS_NOBOM 4
typedef int (*stream_cb)(void *vctx, void *buf, int size);
typedef struct {
  stream_cb cb;
  int flags, bom;
  unsigned char pend[4];      /* write: start of a UTF-8 sequence cut by the buffer end */
  int npend;
  unsigned short u16[512];    /* read: UTF-16 units from the callback not yet converted */
  int nu, pu, eof;
  unsigned char out[4];       /* read: UTF-8 bytes of a character that did not fit */
  int nout, pout;
} xnls;

void *dnXNLSopenconv32(int enc, int flags, stream_cb cb)
{
  xnls *c;
  if (enc != XNLS_UTF16 || !cb || !(c = calloc(1, sizeof *c))) return NULL;
  c->cb = cb;
  c->flags = flags;
  c->bom = !(flags & XNLS_NOBOM);
  return c;
}

static int put16(xnls *c, void *vctx, unsigned short *buf, int *n, unsigned cp)
{
  if (*n > 508 && c->cb(vctx, buf, *n * 2) == 0) return 0;
  if (*n > 508) *n = 0;
  if (cp >= 0x10000) {
    buf[(*n)++] = 0xD800 + ((cp - 0x10000) >> 10);
    buf[(*n)++] = 0xDC00 + ((cp - 0x10000) & 0x3FF);
  } else buf[(*n)++] = cp;
  return 1;
}

/* Length of the UTF-8 sequence a lead byte starts, 0 for a byte that cannot start one. */
static int u8len(unsigned char b) { return b < 0x80 ? 1 : b < 0xC2 ? 0 : b < 0xE0 ? 2 : b < 0xF0 ? 3 : b < 0xF5 ? 4 : 0; }

static int decode(const unsigned char *s, int len, unsigned *cp)
{
  unsigned v = s[0] & (0xFF >> (len + 1));
  for (int i = 1; i < len; i++) {
    if ((s[i] & 0xC0) != 0x80) return 0;
    v = (v << 6) | (s[i] & 0x3F);
  }
  if (len > 1 && (v < (len == 2 ? 0x80u : len == 3 ? 0x800u : 0x10000u) || v > 0x10FFFF || (v >= 0xD800 && v < 0xE000))) return 0;
  *cp = len == 1 ? s[0] : v;
  return 1;
}

/* UTF-8 bytes in, UTF-16 to the callback; a sequence cut at the end waits for the next call.
   Returns size, 0 when the callback fails. */
int dnXNLSconvwrite32(void *vctx, void *stream, char *buf, int size)
{
  xnls *c = stream;
  unsigned short u[512];
  int n = 0;
  unsigned cp;
  if (c->bom) c->bom = 0, u[n++] = 0xFEFF;
  for (int i = 0; i < size; i++) {
    unsigned char b = buf[i];
    c->pend[c->npend++] = b;
    int len = u8len(c->pend[0]);
    if (len && c->npend < len && (c->npend == 1 || (b & 0xC0) == 0x80)) continue;
    if (!len || !decode(c->pend, c->npend, &cp)) {   /* invalid: U+FFFD, and the byte that broke it starts again */
      int again = c->npend > 1 && len;
      c->npend = 0;
      if (!put16(c, vctx, u, &n, 0xFFFD)) return 0;
      if (again) i--;
      continue;
    }
    c->npend = 0;
    if (!put16(c, vctx, u, &n, cp)) return 0;
  }
  if (n && c->cb(vctx, u, n * 2) == 0) return 0;
  return size > 0 ? size : 1;
}

/* UTF-16 from the callback in, UTF-8 bytes out; 0 at the end, -1 when the callback fails. */
int dnXNLSconvread32(void *vctx, void *stream, char *buf, int size)
{
  xnls *c = stream;
  int n = 0;
  while (n < size) {
    if (c->pout < c->nout) { buf[n++] = c->out[c->pout++]; continue; }
    if (c->pu >= c->nu) {
      if (c->eof || n) break;
      int r = c->cb(vctx, c->u16, sizeof c->u16);
      if (r < 0) return -1;
      c->nu = r / 2;
      c->pu = 0;
      if (!c->nu) { c->eof = 1; break; }
    }
    unsigned cp = c->u16[c->pu++];
    if (cp >= 0xD800 && cp < 0xDC00) {          /* high surrogate: its pair may be in the next block */
      if (c->pu >= c->nu) {
        int r = c->cb(vctx, c->u16 + 1, sizeof c->u16 - 2);
        if (r < 0) return -1;
        c->u16[0] = cp;
        c->nu = 1 + r / 2;
        c->pu = 1;
      }
      if (c->pu < c->nu && c->u16[c->pu] >= 0xDC00 && c->u16[c->pu] < 0xE000)
        cp = 0x10000 + ((cp - 0xD800) << 10) + (c->u16[c->pu++] - 0xDC00);
      else cp = 0xFFFD;
    } else if (cp >= 0xDC00 && cp < 0xE000) cp = 0xFFFD;
    if (c->bom) {
      c->bom = 0;
      if (cp == 0xFEFF) continue;
    }
    c->nout = cp < 0x80 ? 1 : cp < 0x800 ? 2 : cp < 0x10000 ? 3 : 4;
    c->pout = 0;
    if (c->nout == 1) c->out[0] = cp;
    else {
      for (int i = c->nout - 1; i > 0; i--, cp >>= 6) c->out[i] = 0x80 | (cp & 0x3F);
      c->out[0] = (0xF00 >> c->nout) | cp;
    }
  }
  return n;
}

/* Ends the conversion: a UTF-8 sequence left cut becomes U+FFFD. */
int dnXNLScloseconv32(void *vctx, void *stream)
{
  xnls *c = stream;
  int r = 0;
  if (c && c->npend && (c->flags & XNLS_WRITE)) {
    unsigned short u = 0xFFFD;
    r = c->cb(vctx, &u, 2) ? 0 : -1;
  }
  free(c);
  return r;
}

/* ---------- native interface of the .NET side, forwarded to the runtime ---------- */
int XPRMnifct_getparam(XPRMctx ctx, int parnum, XPRMalltypes *val) { return mm->getparam(ctx, parnum, val); }
int XPRMnifct_getsetsize(void *set) { return mm->getsetsize(set); }
int XPRMnifct_getsettype(void *set) { return mm->getsettype(set); }
int XPRMnifct_getfirstsetndx(void *set) { return mm->getfirstsetndx(set); }
int XPRMnifct_getlastsetndx(void *set) { return mm->getlastsetndx(set); }
int XPRMnifct_addelset(XPRMctx ctx, void *set, XPRMalltypes *vals, int *ndx) { return mm->addelset(ctx, set, vals, ndx); }
int XPRMnifct_getarrval(void *tab, int *indices, XPRMalltypes *adr) { return mm->getarrval(tab, indices, adr); }
void XPRMnifct_getarrsets(void *tab, void **sets) { mm->getarrsets(tab, sets); }
int XPRMnifct_getarrdim(void *tab) { return mm->getarrdim(tab); }
int XPRMnifct_getarrtype(void *tab) { return mm->getarrtype(tab); }
int XPRMnifct_getarrsize(void *tab) { return mm->getarrsize(tab); }
int XPRMnifct_getfirstarrentry(void *tab, int *indices) { return mm->getfirstarrentry(tab, indices); }
int XPRMnifct_getfirstarrtruentry(void *tab, int *indices) { return mm->getfirstarrtruentry(tab, indices); }
int XPRMnifct_getnextarrentry(void *tab, int *indices) { return mm->getnextarrentry(tab, indices); }
int XPRMnifct_getnextarrtruentry(void *tab, int *indices) { return mm->getnextarrtruentry(tab, indices); }
int XPRMnifct_cmpindices(int nbdim, int *ind1, int *ind2) { return mm->cmpindices(nbdim, ind1, ind2); }
int XPRMnifct_setarrval(XPRMctx ctx, void *tab, int *indices, XPRMalltypes *val) { return mm->setarrval(ctx, tab, indices, val); }
int XPRMnifct_gettypeprop(XPRMctx ctx, int code, int what, XPRMalltypes *result) { return mm->gettypeprop(ctx, code, what, result); }
const char *XPRMnifct_regstring(XPRMctx ctx, const char *s) { return mm->regstring(ctx, s); }
void XPRMnifct_dispmsg(XPRMctx ctx, const char *format) { mm->dispmsg(ctx, format); }
void *XPRMnifct_getelsetval(XPRMctx ctx, void *set, int ndx, XPRMalltypes *val) { return mm->getelsetval(ctx, set, ndx, val); }
void *XPRMnifct_newref(XPRMctx ctx, int type, void *ref) { return mm->newref(ctx, type, ref); }
void XPRMnifct_delref(XPRMctx ctx, int type, void *ref) { mm->delref(ctx, type, ref); }
int XPRMnifct_getlistsize(void *list) { return mm->getlistsize(list); }
void *XPRMnifct_getnextlistelt(void *list, void *prev, int *type, XPRMalltypes *elt) { return mm->getnextlistelt(list, prev, type, elt); }
int XPRMnifct_addellist(XPRMctx ctx, void *list, int type, XPRMalltypes *elt) { return mm->addellist(ctx, list, type, elt); }
void *XPRMnifct_getnextfield(XPRMctx ctx, void *prev, int code, const char **name, int *type, int *number) { return mm->getnextfield(ctx, prev, code, name, type, number); }
void XPRMnifct_getfieldval(XPRMctx ctx, int code, void *rec, int num, XPRMalltypes *val) { mm->getfieldval(ctx, code, rec, num, val); }
int XPRMnifct_setfieldval(XPRMctx ctx, int code, void *rec, int num, XPRMalltypes *val) { return mm->setfieldval(ctx, code, rec, num, val); }
void XPRMnifct_fnlset(XPRMctx ctx, void *set) { mm->fnlset(ctx, set); }
int XPRMnifct_beginarrinit(XPRMctx ctx, void *tab) { return mm->beginarrinit(ctx, tab); }
int XPRMnifct_endarrinit(XPRMctx ctx, void *tab, int status) { return mm->endarrinit(ctx, tab, status); }
void XPRMnifct_setioerrmsg(XPRMctx ctx, const char *errmsg, int errcode) { mm->setioerrmsg(ctx, errmsg, errcode); }
