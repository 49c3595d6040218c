/* Runtime stand-in (libxprm_rt.so): the model's values - strings, sets (elements in insertion
   order, indices from 1), arrays (dense or sparse, entries kept sorted by index tuple), lists,
   records, unions - with the runtime API and native-interface calls that read and change them. */
#include "rt.h"
#include <stdarg.h>

void xb_add(xr_buf *b, const char *s, size_t n)
{
  if (b->n + n + 1 > b->cap) {
    b->cap = (b->n + n + 1) * 2;
    b->p = realloc(b->p, b->cap);
  }
  memcpy(b->p + b->n, s, n);
  b->n += n;
  b->p[b->n] = 0;
}

void xb_printf(xr_buf *b, const char *fmt, ...)
{
  char tmp[512];
  va_list ap;
  va_start(ap, fmt);
  int n = vsnprintf(tmp, sizeof tmp, fmt, ap);
  va_end(ap);
  xb_add(b, tmp, n < (int)sizeof tmp ? (size_t)n : sizeof tmp - 1);
}

unsigned xr_hash(const char *s, size_t n)
{
  unsigned h = 2166136261u;
  for (size_t i = 0; i < n; i++) h = (h ^ (unsigned char)s[i]) * 16777619u;
  return h;
}

/* Strings are kept once each, so equal strings share one pointer. */
typedef struct xr_snode { struct xr_snode *next; char s[1]; } xr_snode;
static xr_snode *strtab[1024];

const char *xr_str(const char *s)
{
  xr_snode **pp = &strtab[xr_hash(s, strlen(s)) % 1024];
  for (xr_snode *n = *pp; n; n = n->next)
    if (!strcmp(n->s, s)) return n->s;
  xr_snode *n = malloc(sizeof *n + strlen(s));
  strcpy(n->s, s);
  n->next = *pp;
  *pp = n;
  return n->s;
}

xr_type *xr_findtype(xr_model *m, int code)
{
  for (xr_type *t = m ? m->types : NULL; t; t = t->next)
    if (t->code == XPRM_TYP(code)) return t;
  return NULL;
}

int xr_isobj(int code)
{
  int s = XPRM_STR(code), t = XPRM_TYP(code);
  return !((s == XPRM_STR_CONST || s == XPRM_STR_REF) && t >= XPRM_TYP_INT && t <= XPRM_TYP_BOOL);
}

XPRMalltypes xr_new(xr_model *m, int code)
{
  XPRMalltypes v;
  int s = XPRM_STR(code), t = XPRM_TYP(code);
  memset(&v, 0, sizeof v);
  if (s == XPRM_STR_SET) {
    xr_set *st = calloc(1, sizeof *st);
    st->type = t | XPRM_GRP_GEN | XPRM_GRP_DYN;
    v.ref = st;
  } else if (s == XPRM_STR_LIST) {
    xr_list *l = calloc(1, sizeof *l);
    l->type = t;
    v.ref = l;
  } else if (s == XPRM_STR_CONST || s == XPRM_STR_REF) {
    xr_type *ut = xr_findtype(m, t);
    if (t == XPRM_TYP_STRING) v.string = xr_str("");
    else if (t == XPRM_TYP_MPVAR) v.ref = calloc(1, sizeof(xr_var)), ((xr_var *)v.ref)->num = -1;   /* not in the problem */
    else if (t == XPRM_TYP_LINCTR) v.ref = calloc(1, sizeof(xr_lin)), ((xr_lin *)v.ref)->num = -1;
    else if (t == XPRM_TYP_ANY) v.ref = calloc(1, sizeof(xr_union));
    else if (t == XPRM_TYP_MPPROB) v.ref = calloc(1, sizeof(xr_prob));
    else if (ut) {
      xr_rec *r = calloc(1, sizeof *r + ut->nf * sizeof(XPRMalltypes));
      r->t = ut;
      for (int i = 0; i < ut->nf; i++) r->f[i] = xr_new(m, ut->f[i].type);
      v.ref = r;
    }
  }
  return v;
}

void xr_free(xr_model *m, int code, XPRMalltypes v)
{
  int s = XPRM_STR(code), t = XPRM_TYP(code);
  if (!xr_isobj(code) || !v.ref) return;
  if (s == XPRM_STR_SET) free(((xr_set *)v.ref)->e);
  else if (s == XPRM_STR_LIST) {
    for (xr_lnode *n = ((xr_list *)v.ref)->first, *nx; n; n = nx) {
      nx = n->next;
      xr_free(m, n->type, n->v);
      free(n);
    }
  } else if (s == XPRM_STR_ARR) {
    xr_arr *a = v.ref;
    for (int i = 0; i < a->n; i++) xr_free(m, XPRM_TYP(a->type), a->vals[i]);
    free(a->keys); free(a->vals); free(a->sets);
  } else if (s == XPRM_STR_MEM) free(((xr_mem *)v.ref)->blkptr);
  else if (t == XPRM_TYP_LINCTR) { free(((xr_lin *)v.ref)->v); free(((xr_lin *)v.ref)->c); }
  else if (t == XPRM_TYP_ANY) xr_free(m, ((xr_union *)v.ref)->type, ((xr_union *)v.ref)->v);
  else if (t >= XPRM_TYP_USER) {
    xr_rec *r = v.ref;
    for (int i = 0; i < r->t->nf; i++) xr_free(m, r->t->f[i].type, r->f[i]);
  }
  free(v.ref);
}

int xr_eq(int typ, XPRMalltypes a, XPRMalltypes b)
{
  switch (XPRM_TYP(typ)) {
  case XPRM_TYP_INT: case XPRM_TYP_BOOL: return a.integer == b.integer;
  case XPRM_TYP_REAL: return a.real == b.real;
  case XPRM_TYP_STRING: return a.string == b.string || (a.string && b.string && !strcmp(a.string, b.string));
  default: return a.ref == b.ref;
  }
}

/* ---------- sets ---------- */
int set_find(xr_set *s, XPRMalltypes v)
{
  for (int i = 0; i < s->n; i++)
    if (xr_eq(s->type, s->e[i], v)) return i + 1;
  return 0;
}

int set_add(xr_set *s, XPRMalltypes v)
{
  int i = set_find(s, v);
  if (i) return i;
  if (s->n == s->cap) s->e = realloc(s->e, (s->cap = s->cap * 2 + 8) * sizeof *s->e);
  if (XPRM_TYP(s->type) == XPRM_TYP_STRING) v.string = xr_str(v.string ? v.string : "");
  s->e[s->n++] = v;
  return s->n;
}

EXP int XPRMgetsetsize(void *set) { return set ? ((xr_set *)set)->n : 0; }
EXP int XPRMgetsettype(void *set) { return set ? ((xr_set *)set)->type : 0; }
EXP int XPRMgetfirstsetndx(void *set) { return 1; }
EXP int XPRMgetlastsetndx(void *set) { return XPRMgetsetsize(set); }

EXP void *XPRMgetelsetval(void *set, int ndx, XPRMalltypes *val)
{
  xr_set *s = set;
  if (!s || ndx < 1 || ndx > s->n) return NULL;
  *val = s->e[ndx - 1];
  return &s->e[ndx - 1];
}

EXP int XPRMgetelsetndx(void *model, void *set, XPRMalltypes *val)
{
  int i = set ? set_find(set, *val) : 0;
  return i ? i : -1;
}

static void *ni_getelsetval(XPRMctx ctx, void *set, int ndx, XPRMalltypes *val) { return XPRMgetelsetval(set, ndx, val); }

static int ni_addelset(XPRMctx ctx, void *set, XPRMalltypes *val, int *ndx)
{
  xr_set *s = set;
  if (!s || (!(s->type & XPRM_GRP_DYN) && !set_find(s, *val))) return 1;
  *ndx = set_add(s, *val);
  return 0;
}

static void ni_fnlset(XPRMctx ctx, void *set) { ((xr_set *)set)->type = (((xr_set *)set)->type & ~XPRM_GRP_DYN) | XPRM_GRP_FIN; }

/* ---------- arrays ---------- */
xr_arr *arr_new(int type, int dim, xr_set **sets)
{
  xr_arr *a = calloc(1, sizeof *a);
  a->type = type;
  a->dim = dim;
  a->sets = malloc(dim * sizeof *sets);
  memcpy(a->sets, sets, dim * sizeof *sets);
  return a;
}

static int XPRMcmpindices(int nbdim, int *ind1, int *ind2)
{
  for (int i = 0; i < nbdim; i++)
    if (ind1[i] != ind2[i]) return ind1[i] < ind2[i] ? -1 : 1;
  return 0;
}

/* Position of the first entry not before ind; *found tells whether it is ind itself. */
static int arr_pos(xr_arr *a, const int *ind, int *found)
{
  int lo = 0, hi = a->n;
  while (lo < hi) {
    int mid = (lo + hi) / 2;
    if (XPRMcmpindices(a->dim, a->keys + mid * a->dim, (int *)ind) < 0) lo = mid + 1;
    else hi = mid;
  }
  *found = lo < a->n && !XPRMcmpindices(a->dim, a->keys + lo * a->dim, (int *)ind);
  return lo;
}

static int arr_inbounds(xr_arr *a, const int *ind)
{
  for (int i = 0; i < a->dim; i++)
    if (ind[i] < 1 || ind[i] > a->sets[i]->n) return 0;
  return 1;
}

XPRMalltypes *arr_slot(xr_arr *a, const int *ind)
{
  int f, p = arr_pos(a, ind, &f);
  if (f) return &a->vals[p];
  if (!arr_inbounds(a, ind)) return NULL;
  if (a->n == a->cap) {
    a->cap = a->cap * 2 + 8;
    a->keys = realloc(a->keys, a->cap * a->dim * sizeof(int));
    a->vals = realloc(a->vals, a->cap * sizeof(XPRMalltypes));
  }
  memmove(a->keys + (p + 1) * a->dim, a->keys + p * a->dim, (a->n - p) * a->dim * sizeof(int));
  memmove(a->vals + p + 1, a->vals + p, (a->n - p) * sizeof(XPRMalltypes));
  memcpy(a->keys + p * a->dim, ind, a->dim * sizeof(int));
  a->vals[p] = xr_new(NULL, XPRM_TYP(a->type));
  a->n++;
  return &a->vals[p];
}

int arr_get(xr_arr *a, const int *ind, XPRMalltypes *v)
{
  int f, p = arr_pos(a, ind, &f);
  memset(v, 0, sizeof *v);
  if (f) *v = a->vals[p];
  else if (!(a->type & XPRM_GRP_DYN) && arr_inbounds(a, ind)) {
    if (xr_isobj(XPRM_TYP(a->type))) *v = *arr_slot(a, ind);
    else if (XPRM_TYP(a->type) == XPRM_TYP_STRING) v->string = xr_str("");
  } else return 1;
  return 0;
}

/* An in-range tuple that a dynamic array does not hold reads as the type's default value. */
EXP int XPRMgetarrval(void *arr, int *ind, XPRMalltypes *val)
{
  if (!arr_get(arr, ind, val)) return 0;
  if (!arr_inbounds(arr, ind)) return 1;
  if (XPRM_TYP(((xr_arr *)arr)->type) == XPRM_TYP_STRING) val->string = xr_str("");
  return 0;
}
EXP int XPRMgetarrdim(void *arr) { return ((xr_arr *)arr)->dim; }
EXP int XPRMgetarrtype(void *arr) { return ((xr_arr *)arr)->type; }
EXP void XPRMgetarrsets(void *arr, void **sets) { memcpy(sets, ((xr_arr *)arr)->sets, ((xr_arr *)arr)->dim * sizeof *sets); }

static int arr_tuples(xr_arr *a)
{
  int n = 1;
  for (int i = 0; i < a->dim; i++) n *= a->sets[i]->n;
  return n;
}

EXP int XPRMgetarrsize(void *arr)
{
  xr_arr *a = arr;
  return a->type & XPRM_GRP_DYN ? a->n : arr_tuples(a);
}

/* The entry calls walk every index tuple, in index order, whether an entry is defined or not. */
EXP int XPRMgetfirstarrentry(void *arr, int *ind)
{
  xr_arr *a = arr;
  for (int i = 0; i < a->dim; i++) ind[i] = 1;
  return arr_tuples(a) ? 0 : 1;
}

EXP int XPRMgetlastarrentry(void *arr, int *ind)
{
  xr_arr *a = arr;
  for (int i = 0; i < a->dim; i++) ind[i] = a->sets[i]->n;
  return arr_tuples(a) ? 0 : 1;
}

EXP int XPRMgetnextarrentry(void *arr, int *ind)
{
  xr_arr *a = arr;
  for (int i = a->dim - 1; i >= 0; i--) {
    if (ind[i] < a->sets[i]->n) { ind[i]++; return 0; }
    ind[i] = 1;
  }
  XPRMgetlastarrentry(a, ind);
  return 1;
}

/* The true-entry calls walk the defined entries: all of a dense array, the stored ones of a dynamic array. */
EXP int XPRMgetfirstarrtruentry(void *arr, int *ind)
{
  xr_arr *a = arr;
  if (!(a->type & XPRM_GRP_DYN)) return XPRMgetfirstarrentry(a, ind);
  if (!a->n) return 1;
  memcpy(ind, a->keys, a->dim * sizeof(int));
  return 0;
}

EXP int XPRMgetnextarrtruentry(void *arr, int *ind)
{
  xr_arr *a = arr;
  if (!(a->type & XPRM_GRP_DYN)) return XPRMgetnextarrentry(a, ind);
  int f, p = arr_pos(a, ind, &f) + f;
  if (p >= a->n) return 1;
  memcpy(ind, a->keys + p * a->dim, a->dim * sizeof(int));
  return 0;
}

static int ni_setarrval(XPRMctx ctx, void *arr, int *ind, XPRMalltypes *val)
{
  XPRMalltypes *s = arr_slot(arr, ind);
  if (!s) return 1;
  if (XPRM_TYP(((xr_arr *)arr)->type) == XPRM_TYP_STRING) s->string = xr_str(val->string ? val->string : "");
  else *s = *val;
  return 0;
}

static int ni_beginarrinit(XPRMctx ctx, void *arr) { return 0; }
static int ni_endarrinit(XPRMctx ctx, void *arr, int status) { return 0; }

/* ---------- lists, records, unions ---------- */
void lst_add(xr_list *l, int type, XPRMalltypes v)
{
  xr_lnode *n = calloc(1, sizeof *n);
  n->type = type;
  n->v = v;
  if (l->last) l->last->next = n;
  else l->first = n;
  l->last = n;
  l->n++;
}

EXP int XPRMgetlistsize(void *list) { return list ? ((xr_list *)list)->n : 0; }
EXP int XPRMgetlisttype(void *list) { return ((xr_list *)list)->type; }

EXP void *XPRMgetnextlistelt(void *list, void *prev, int *type, XPRMalltypes *val)
{
  xr_lnode *n = prev ? ((xr_lnode *)prev)->next : ((xr_list *)list)->first;
  if (n) { *type = n->type; *val = n->v; }
  return n;
}

static int ni_addellist(XPRMctx ctx, void *list, int type, XPRMalltypes *val)
{
  XPRMalltypes v = *val;
  if (XPRM_TYP(type) == XPRM_TYP_STRING) v.string = xr_str(v.string ? v.string : "");
  lst_add(list, type, v);
  return 0;
}

EXP void *XPRMgetnextfield(void *model, void *prev, int code, const char **name, int *type, int *num)
{
  xr_type *t = xr_findtype(model, code);
  xr_field *f = prev ? (xr_field *)prev + 1 : t ? t->f : NULL;
  if (!t || f >= t->f + t->nf) return NULL;
  *name = f->name;
  *type = f->type;
  *num = (int)(f - t->f);
  return f;
}

EXP void XPRMgetfieldval(void *model, int code, void *rec, int num, XPRMalltypes *val) { *val = ((xr_rec *)rec)->f[num]; }

static void *ni_getnextfield(XPRMctx ctx, void *prev, int code, const char **name, int *type, int *num)
{
  return XPRMgetnextfield(ctx->model, prev, code, name, type, num);
}

static void ni_getfieldval(XPRMctx ctx, int code, void *rec, int num, XPRMalltypes *val) { *val = ((xr_rec *)rec)->f[num]; }

static int ni_setfieldval(XPRMctx ctx, int code, void *rec, int num, XPRMalltypes *val)
{
  xr_rec *r = rec;
  if (num < 0 || num >= r->t->nf) return 1;
  r->f[num] = *val;
  if (XPRM_TYP(r->t->f[num].type) == XPRM_TYP_STRING) r->f[num].string = xr_str(val->string ? val->string : "");
  return 0;
}

EXP int XPRMgetuntype(void *un) { return un ? ((xr_union *)un)->type : 0; }

EXP int XPRMgetunvalue(void *model, void *un, XPRMalltypes *val)
{
  if (!un) return -1;
  *val = ((xr_union *)un)->v;
  return ((xr_union *)un)->type;
}

EXP void *XPRMgetnextuncomptype(void *model, void *prev, int code, int *type)
{
  static const int any[] = { XPRM_TYP_INT, XPRM_TYP_REAL, XPRM_TYP_STRING, XPRM_TYP_BOOL };
  const int *p = prev ? (const int *)prev + 1 : any;
  if (XPRM_TYP(code) != XPRM_TYP_ANY || p >= any + 4) return NULL;
  *type = *p;
  return (void *)p;
}

static void *ni_newref(XPRMctx ctx, int type, void *ref) { return xr_new(ctx->model, type).ref; }

static void ni_delref(XPRMctx ctx, int type, void *ref)
{
  XPRMalltypes v;
  v.ref = ref;
  xr_free(ctx->model, type, v);
}

/* ---------- text of values: for writeln (data 0) and data files (data 1) ---------- */
static void fmt_list(xr_model *m, xr_buf *b, int n, int code, XPRMalltypes *e, int data, const char *open, const char *close)
{
  xb_add(b, open, 1);
  for (int i = 0; i < n; i++) {
    if (i) xb_add(b, data ? " " : ",", 1);
    xr_fmt(m, b, code, e[i], data);
  }
  xb_add(b, close, 1);
}

void xr_fmt(xr_model *m, xr_buf *b, int code, XPRMalltypes v, int data)
{
  int s = XPRM_STR(code), t = XPRM_TYP(code);
  if (s == XPRM_STR_SET) {
    xr_set *st = v.ref;
    fmt_list(m, b, st->n, st->type, st->e, data, data ? "[" : "{", data ? "]" : "}");
  } else if (s == XPRM_STR_LIST) {
    xb_add(b, "[", 1);
    for (xr_lnode *n = ((xr_list *)v.ref)->first; n; n = n->next) {
      xr_fmt(m, b, n->type, n->v, data);
      if (n->next) xb_add(b, data ? " " : ",", 1);
    }
    xb_add(b, "]", 1);
  } else if (s == XPRM_STR_ARR) {
    xr_arr *a = v.ref;
    int *ind = malloc(a->dim * sizeof(int)), more = !XPRMgetfirstarrtruentry(a, ind), first = 1;
    XPRMalltypes e;
    xb_add(b, "[", 1);
    for (; more; more = !XPRMgetnextarrtruentry(a, ind), first = 0) {
      if (!first) xb_add(b, data ? " " : ",", 1);
      if (data) {
        xb_add(b, "(", 1);
        for (int i = 0; i < a->dim; i++) {
          if (i) xb_add(b, " ", 1);
          xr_fmt(m, b, a->sets[i]->type, a->sets[i]->e[ind[i] - 1], 1);
        }
        xb_add(b, ") ", 2);
      }
      arr_get(a, ind, &e);
      xr_fmt(m, b, XPRM_TYP(a->type), e, data);
    }
    xb_add(b, "]", 1);
    free(ind);
  } else if (s != XPRM_STR_CONST && s != XPRM_STR_REF) xb_add(b, "?", 1);
  else if (t == XPRM_TYP_INT) xb_printf(b, "%d", v.integer);
  else if (t == XPRM_TYP_REAL) xb_printf(b, data ? "%.15g" : "%g", v.real);
  else if (t == XPRM_TYP_BOOL) xb_printf(b, "%s", v.integer ? "true" : "false");
  else if (t == XPRM_TYP_STRING) {
    const char *q = !data ? "" : strchr(v.string, '\'') ? "\"" : "'";
    xb_printf(b, "%s", q);
    xb_add(b, v.string, strlen(v.string));
    xb_printf(b, "%s", q);
  } else if (t == XPRM_TYP_MPVAR) xb_printf(b, "%g", ((xr_var *)v.ref)->sol);
  else if (t == XPRM_TYP_LINCTR) xb_printf(b, "%g", ((xr_lin *)v.ref)->act);
  else if (t == XPRM_TYP_ANY) {
    xr_union *u = v.ref;
    if (u->type) xr_fmt(m, b, u->type, u->v, data);
    else xb_add(b, "?", 1);
  } else if (xr_findtype(m, t)) {
    xr_rec *r = v.ref;
    xb_add(b, "[", 1);
    for (int i = 0; i < r->t->nf; i++) {
      if (i) xb_add(b, data ? " " : ",", 1);
      xr_fmt(m, b, r->t->f[i].type, r->f[i], data);
    }
    xb_add(b, "]", 1);
  } else xb_add(b, "?", 1);
}

/* ---------- the native interface handed to modules ---------- */
/* Control parameter 7 (automatic finalisation of sets) is off: sets keep growing. */
static int ni_getparam(XPRMctx ctx, int parnum, XPRMalltypes *val)
{
  if (parnum != 7) return 1;
  val->boolean = 0;
  return 0;
}
static int ni_getsetsize(void *s) { return XPRMgetsetsize(s); }
static int ni_getsettype(void *s) { return XPRMgetsettype(s); }
static int ni_getfirstsetndx(void *s) { return XPRMgetfirstsetndx(s); }
static int ni_getlastsetndx(void *s) { return XPRMgetlastsetndx(s); }
static const char *ni_regstring(XPRMctx ctx, const char *s) { return xr_str(s ? s : ""); }
static void ni_dispmsg(XPRMctx ctx, const char *text) { xr_msg(ctx, 1, "%s", text); }
static void ni_setioerrmsg(XPRMctx ctx, const char *msg, int code) { snprintf(ctx->ioerr, sizeof ctx->ioerr, "%s", msg); }
static void *ni_getdbgctx(XPRMctx ctx) { return ctx && ctx->model ? ctx->model->dbgctx : NULL; }
int XPRMgettypeprop(void *model, int code, int what, XPRMalltypes *val);
static int ni_gettypeprop(XPRMctx ctx, int code, int what, XPRMalltypes *val) { return XPRMgettypeprop(ctx->model, code, what, val); }
void *xr_cbbegin(XPRMctx ctx, int type, void *adr);
int xr_cbend(XPRMctx ctx, void *cb);

const XPRMnitable xr_ni = {
  ni_getparam, ni_getsetsize, ni_getsettype, ni_getfirstsetndx, ni_getlastsetndx, ni_addelset,
  ni_getelsetval, ni_fnlset, XPRMgetarrval, ni_setarrval, XPRMgetarrsets, XPRMgetarrdim,
  XPRMgetarrtype, XPRMgetarrsize, XPRMgetfirstarrentry, XPRMgetnextarrentry, XPRMgetfirstarrtruentry,
  XPRMgetnextarrtruentry, XPRMcmpindices, ni_beginarrinit, ni_endarrinit, ni_gettypeprop, ni_regstring,
  ni_dispmsg, ni_setioerrmsg, ni_newref, ni_delref, XPRMgetlistsize, XPRMgetnextlistelt, ni_addellist,
  ni_getnextfield, ni_getfieldval, ni_setfieldval, ni_getdbgctx, xr_cbbegin, xr_cbend
};
