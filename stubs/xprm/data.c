/* Runtime stand-in (libxprm_rt.so): the text form of data for initializations blocks -
   "label: value" with values as "[ (index ...) value ... ]" - read from data files or from the
   values a caller sends with XPRMcb_send*, and written for initializations to. */
#include "rt.h"
#include <ctype.h>

void xt_push(xr_toks *ts, int kind, XPRMalltypes v)
{
  if (ts->n == ts->cap) ts->t = realloc(ts->t, (ts->cap = ts->cap * 2 + 64) * sizeof *ts->t);
  ts->t[ts->n].kind = kind;
  ts->t[ts->n++].v = v;
}

int xr_tokenize(const char *s, xr_toks *ts)
{
  XPRMalltypes v;
  char w[4096];
  while (*s) {
    if (isspace((unsigned char)*s) || *s == ',') s++;
    else if (*s == '!') s += strcspn(s, "\n");
    else if (strchr("[]():*", *s)) { v.integer = 0; xt_push(ts, *s++, v); }
    else if (*s == '"' || *s == '\'') {
      char q = *s++;
      int n = 0;
      for (; *s && *s != q; s++) {
        if (*s == '\\' && q == '"' && s[1]) s++;
        if (n < 4095) w[n++] = *s;
      }
      if (!*s) return -1;
      s++;
      w[n] = 0;
      v.string = xr_str(w);
      xt_push(ts, 's', v);
    } else if (isdigit((unsigned char)*s) || ((*s == '-' || *s == '+' || *s == '.') && (isdigit((unsigned char)s[1]) || s[1] == '.'))) {
      char *e;
      double d = strtod(s, &e);
      int isint = !memchr(s, '.', e - s) && !memchr(s, 'e', e - s) && !memchr(s, 'E', e - s) && d > -2147483649.0 && d < 2147483648.0;
      if (isint) v.integer = (int)d;
      else v.real = d;
      xt_push(ts, isint ? 'i' : 'r', v);
      s = e;
    } else {
      int n = 0;
      while (*s && !isspace((unsigned char)*s) && !strchr("[]():*,!'\"", *s)) {
        if (n < 4095) w[n++] = *s;
        s++;
      }
      w[n] = 0;
      v.string = xr_str(w);
      xt_push(ts, 'w', v);
    }
  }
  return 0;
}

static xr_tok *next(xr_toks *ts)
{
  static xr_tok end = { 0 };
  return ts->pos < ts->n ? &ts->t[ts->pos++] : &end;
}

static int accept(xr_toks *ts, int k)
{
  if (ts->pos >= ts->n || ts->t[ts->pos].kind != k) return 0;
  ts->pos++;
  return 1;
}

/* One basic value (or a union's value, typed by the token). */
static int scalar(xr_toks *ts, int typ, XPRMalltypes *v, int *vtyp)
{
  xr_tok *t = next(ts);
  int k = t->kind;
  int b = k == 'w' && (t->v.string == xr_str("true") || t->v.string == xr_str("false"));
  if (typ == XPRM_TYP_ANY) typ = k == 'i' ? XPRM_TYP_INT : k == 'r' ? XPRM_TYP_REAL : b ? XPRM_TYP_BOOL : XPRM_TYP_STRING;
  *vtyp = typ;
  if (typ == XPRM_TYP_INT && k == 'i') v->integer = t->v.integer;
  else if (typ == XPRM_TYP_REAL && (k == 'i' || k == 'r')) v->real = k == 'i' ? t->v.integer : t->v.real;
  else if (typ == XPRM_TYP_STRING && (k == 's' || k == 'w')) v->string = t->v.string;
  else if (typ == XPRM_TYP_BOOL && (b || k == 'i')) v->integer = b ? t->v.string[0] == 't' : t->v.integer != 0;
  else return -1;
  return 1;
}

int xr_byunion(int code)
{
  int s = XPRM_STR(code), t = XPRM_TYP(code);
  return (s == XPRM_STR_CONST || s == XPRM_STR_REF) && t >= XPRM_TYP_INT && t <= XPRM_TYP_LINCTR;
}

/* Reads the value of one item into slot (the value itself, or the object it refers to);
   returns the number of values read, -1 on error. */
int xr_readinit(xr_model *m, xr_toks *ts, int code, XPRMalltypes *slot)
{
  int s = XPRM_STR(code), t = XPRM_TYP(code), n = 0, vt;
  XPRMalltypes v;
  xr_type *ut = xr_findtype(m, t);
  if (s == XPRM_STR_SET || s == XPRM_STR_LIST) {
    if (!accept(ts, '[')) return -1;
    while (!accept(ts, ']')) {
      if (scalar(ts, t, &v, &vt) < 0) return -1;
      if (s == XPRM_STR_LIST) lst_add(slot->ref, t, v);
      else if (((xr_set *)slot->ref)->type & XPRM_GRP_DYN) set_add(slot->ref, v);
      else if (!set_find(slot->ref, v)) return -1;
      n++;
    }
  } else if (s == XPRM_STR_ARR) {
    xr_arr *a = slot->ref;
    int ind[16], pos = 0;
    if (!accept(ts, '[')) return -1;
    while (!accept(ts, ']')) {
      if (accept(ts, '(')) {
        for (int i = 0; i < a->dim; i++) {
          xr_set *st = a->sets[i];
          if (scalar(ts, XPRM_TYP(st->type), &v, &vt) < 0) return -1;
          ind[i] = (st->type & XPRM_GRP_DYN) ? set_add(st, v) : set_find(st, v);
          if (!ind[i]) return -1;
        }
        if (!accept(ts, ')')) return -1;
      } else if (a->type & XPRM_GRP_DYN || (pos++ ? XPRMgetnextarrentry(a, ind) : XPRMgetfirstarrentry(a, ind))) return -1;
      if (accept(ts, '*')) continue;
      XPRMalltypes *e = arr_slot(a, ind);
      if (!e || XPRM_TYP(a->type) > XPRM_TYP_BOOL || scalar(ts, XPRM_TYP(a->type), e, &vt) < 0) return -1;
      n++;
    }
  } else if (t == XPRM_TYP_ANY) {
    xr_union *u = slot->ref;
    if (scalar(ts, t, &v, &vt) < 0) return -1;
    xr_free(m, u->type, u->v);
    u->type = vt;
    u->v = v;
    n = 1;
  } else if (ut) {
    xr_rec *r = slot->ref;
    if (!accept(ts, '[')) return -1;
    for (int i = 0; i < ut->nf; i++) {
      XPRMalltypes *f = &r->f[i], tmp;
      if (accept(ts, '*')) continue;
      if (!xr_byunion(ut->f[i].type)) tmp.ref = f->ref, f = &tmp;
      if (xr_readinit(m, ts, ut->f[i].type, f) < 0) return -1;
      n++;
    }
    if (!accept(ts, ']')) return -1;
  } else if (t >= XPRM_TYP_INT && t <= XPRM_TYP_BOOL) {
    if (scalar(ts, t, slot, &vt) < 0) return -1;
    n = 1;
  } else return -1;
  return n;
}

int xr_initfromtext(xr_model *m, const char *text, int n, xr_ident **ids, const char **labels)
{
  xr_toks ts = { 0 };
  int bad = xr_tokenize(text, &ts) ? -1 : 0;
  if (bad) xr_msg(&m->ctx, 1, "Error in data: unterminated string.\n");
  for (int i = 0; i < n && !bad; i++) {
    int depth = 0, at = -1;
    for (int k = 0; k < ts.n && at < 0; k++) {
      int c = ts.t[k].kind;
      depth += (c == '[') - (c == ']');
      if (!depth && (c == 'w' || c == 's') && k + 1 < ts.n && ts.t[k + 1].kind == ':' && !strcmp(ts.t[k].v.string, labels[i])) at = k + 2;
    }
    if (at < 0) { xr_msg(&m->ctx, 1, "Error in data: label '%s' not found.\n", labels[i]); bad = -1; break; }
    ts.pos = at;
    XPRMalltypes *slot = &ids[i]->val, tmp;
    if (!xr_byunion(ids[i]->code)) tmp.ref = slot->ref, slot = &tmp;
    if (xr_readinit(m, &ts, ids[i]->code, slot) < 0) { xr_msg(&m->ctx, 1, "Error in data: cannot read '%s'.\n", labels[i]); bad = -1; }
  }
  free(ts.t);
  return bad;
}

void xr_inittotext(xr_model *m, xr_buf *b, int n, xr_ident **ids, const char **labels)
{
  for (int i = 0; i < n; i++) {
    xb_printf(b, "%s: ", labels[i]);
    xr_fmt(m, b, ids[i]->code, ids[i]->val, 1);
    xb_add(b, "\n", 1);
  }
}

/* ---------- values sent by a caller during an initializations-from item ---------- */
typedef struct { xr_toks ts; int type; void *adr; } xr_cbinit;

void *xr_cbbegin(XPRMctx ctx, int type, void *adr)
{
  xr_cbinit *c = calloc(1, sizeof *c);
  c->type = type;
  c->adr = adr;
  return c;
}

int xr_cbend(XPRMctx ctx, void *cb)
{
  xr_cbinit *c = cb;
  XPRMalltypes tmp, *slot = c->adr;
  int r;
  if (!xr_byunion(c->type)) tmp.ref = c->adr, slot = &tmp;
  r = c->ts.n ? xr_readinit(ctx->model, &c->ts, c->type, slot) : 0;
  if (r >= 0 && c->ts.pos < c->ts.n) r = -1;
  free(c->ts.t);
  free(c);
  return r;
}

EXP int XPRMcb_sendint(void *cb, int i, int flush)
{
  XPRMalltypes v;
  if (!cb) return -1;
  v.integer = i;
  xt_push(&((xr_cbinit *)cb)->ts, 'i', v);
  return 0;
}

EXP int XPRMcb_sendreal(void *cb, double d, int flush)
{
  XPRMalltypes v;
  if (!cb) return -1;
  v.real = d;
  xt_push(&((xr_cbinit *)cb)->ts, 'r', v);
  return 0;
}

EXP int XPRMcb_sendstring(void *cb, const char *text, int len, int flush)
{
  XPRMalltypes v;
  char *s;
  if (!cb || !text) return -1;
  if (len < 0) len = (int)strlen(text);
  s = malloc(len + 1);
  memcpy(s, text, len);
  s[len] = 0;
  v.string = xr_str(s);
  free(s);
  xt_push(&((xr_cbinit *)cb)->ts, 's', v);
  return 0;
}

EXP int XPRMcb_sendctrl(void *cb, char ctrl, int flush)
{
  XPRMalltypes v;
  if (!cb || (ctrl > 4 && ctrl != 127)) return -1;
  v.integer = 0;
  if (ctrl != 127) xt_push(&((xr_cbinit *)cb)->ts, "*[]()"[(int)ctrl], v);
  return 0;
}
