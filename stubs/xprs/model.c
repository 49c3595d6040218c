/* Part of the replacement for the native modelling layer "xprs": expressions (linear and
 * quadratic terms), variables, constraints, the objective and index sets, with their printing. */
#include <stdlib.h>
#include <string.h>
#include "xb.h"

#define BAD(h, what, ret) do { if (!(h)) { xb_err(NULL, 1, 0, "invalid %s", what); return ret; } } while (0)

/* ---- expressions ---- */
static long varseq;

static int find(const expr *e, var *v, var *w)
{
  for (int i = 0; i < e->n; i++) if (e->t[i].v == v && e->t[i].w == w) return i;
  return -1;
}

/* Adds c to (add) or sets to c the coefficient of v*w; a zero coefficient removes the term.
 * A quadratic term keeps its two variables in creation order, a linear one has w NULL. */
void expr_set(expr *e, var *v, var *w, double c, int add)
{
  if (!v) v = w, w = NULL;
  if (w && w->seq < v->seq) { var *x = v; v = w; w = x; }
  int i = find(e, v, w);
  if (i >= 0) c += add ? e->t[i].c : 0;
  if (i >= 0 && c != 0) e->t[i].c = c;
  else if (i >= 0) memmove(e->t + i, e->t + i + 1, (--e->n - i) * sizeof *e->t);
  else if (c != 0) {
    if (e->n == e->cap) e->t = xb_realloc(e->t, (e->cap = e->cap ? 2 * e->cap : 4) * sizeof *e->t);
    e->t[e->n++] = (term){v, w, c};
  }
}

/* Sets the value of v in a list of (variable, value) pairs, where a zero value stays. */
void pair_set(expr *e, var *v, double c)
{
  int i = find(e, v, NULL);
  if (i < 0 && e->n == e->cap) e->t = xb_realloc(e->t, (e->cap = e->cap ? 2 * e->cap : 4) * sizeof *e->t);
  if (i < 0) e->t[i = e->n++] = (term){v, NULL, 0};
  e->t[i].c = c;
}

void expr_clear(expr *e)
{
  xb_free(e->t);
  *e = (expr){0};
}

void expr_copy(expr *to, const expr *from)
{
  if (to == from) return;
  expr_clear(to);
  for (int i = 0; from && i < from->n; i++) expr_set(to, from->t[i].v, from->t[i].w, from->t[i].c, 1);
}

double expr_eval(const expr *e, int withconst)
{
  double s = 0;
  for (int i = 0; i < e->n; i++)
    if (e->t[i].v || withconst)
      s += e->t[i].c * (e->t[i].v ? e->t[i].v->sol : 1) * (e->t[i].w ? e->t[i].w->sol : 1);
  return s;
}

double expr_const(const expr *e)
{
  int i = find(e, NULL, NULL);
  return i < 0 ? 0 : e->t[i].c;
}

int expr_degree(const expr *e)
{
  int d = 0;
  for (int i = 0; i < e->n; i++) if (!!e->t[i].v + !!e->t[i].w > d) d = !!e->t[i].v + !!e->t[i].w;
  return d;
}

static void coef(sbuf *b, const char *fmt, double c, int first)
{
  sb_add(b, first ? (c < 0 ? "-" : "") : (c < 0 ? " - " : " + "));
  sb_num(b, fmt, c < 0 ? -c : c);
}

/* Writes the terms of e; a relation type appends "REL rhs - constant", type N the constant,
 * type -1 nothing. */
void expr_str(sbuf *b, const char *fmt, const expr *e, int type, double rhs)
{
  static const char *rel[] = {"", " <= ", " >= ", " = "};
  int first = 1;
  for (int i = 0; i < e->n; i++) {
    if (!e->t[i].v) continue;
    coef(b, fmt, e->t[i].c, first);
    sb_add(b, e->t[i].w ? "*%s*%s" : "*%s", e->t[i].v->name, e->t[i].w ? e->t[i].w->name : "");
    first = 0;
  }
  double c = expr_const(e);
  if (type >= R_L && type <= R_E) {
    if (first) sb_num(b, fmt, 0);
    sb_add(b, "%s", rel[type]);
    sb_num(b, fmt, rhs - c);
  } else if ((type == R_N && c != 0) || first) coef(b, fmt, type == R_N ? c : 0, first);
}

expr *XPRBnewexpr(double c, var *v, var *w)
{
  expr *e = xb_alloc(sizeof *e);
  expr_set(e, v, w, c, 1);
  return e;
}

expr *XPRBdupexpr(expr **to, expr *from)
{
  *to = xb_alloc(sizeof **to);
  expr_copy(*to, from);
  return *to;
}

void XPRBdelexpr(expr *e)
{
  if (!e) return;
  expr_clear(e);
  xb_free(e);
}

expr *XPRBaddexpr_term(expr *e, var *v, var *w, double c)
{
  BAD(e, "expression", NULL);
  expr_set(e, v, w, c, 1);
  return e;
}

expr *XPRBsetexpr_term(expr *e, var *v, var *w, double c)
{
  BAD(e, "expression", NULL);
  expr_set(e, v, w, c, 0);
  return e;
}

expr *XPRBmulcexpr(expr *e, double d)
{
  BAD(e, "expression", NULL);
  if (d == 0) expr_clear(e);
  for (int i = 0; i < e->n; i++) e->t[i].c *= d;
  return e;
}

expr *XPRBchsexpr(expr *e) { return XPRBmulcexpr(e, -1); }

expr *XPRBaddexpr(expr *e, expr *f)
{
  BAD(e && f, "expression", NULL);
  if (e == f) return XPRBmulcexpr(e, 2);
  for (int i = 0; i < f->n; i++) expr_set(e, f->t[i].v, f->t[i].w, f->t[i].c, 1);
  return e;
}

/* e = e * f when the product is at most quadratic; otherwise e stays and 1 is returned. */
int XPRBmulexpr(expr *e, expr *f)
{
  BAD(e && f, "expression", 1);
  expr r = {0};
  for (int i = 0; i < e->n; i++)
    for (int j = 0; j < f->n; j++) {
      term a = e->t[i], b = f->t[j];
      if (!!a.v + !!a.w + !!b.v + !!b.w > 2) { expr_clear(&r); return 1; }
      expr_set(&r, a.v ? a.v : b.v, a.v ? (a.w ? a.w : b.v) : b.w, a.c * b.c, 1);
    }
  expr_clear(e);
  *e = r;
  return 0;
}

expr *XPRBassignexpr(expr *to, expr *from)
{
  BAD(to && from, "expression", NULL);
  expr_copy(to, from);
  return to;
}

double XPRBevalexpr(expr *e)
{
  BAD(e, "expression", 0);
  return expr_eval(e, 1);
}

char *XPRBexpr2str(expr *e, int type)
{
  BAD(e, "expression", NULL);
  sbuf b = {0};
  expr_str(&b, "%g", e, type, 0);
  return b.s;
}

void XPRBfree2str(void *s) { xb_free(s); }

/* Prints "e REL rhs" to the problem's messages; without a problem, to those of e's variables. */
int XPRBprintexpr(prob *p, expr *e, int type, double rhs)
{
  BAD(e, "expression", 1);
  for (int i = 0; !p && i < e->n; i++) if (e->t[i].v) p = e->t[i].v->p;
  sbuf b = {0};
  expr_str(&b, xb_fmt(p), e, type, rhs);
  sb_add(&b, "\n");
  xb_out(p, 3, b.s);
  xb_free(b.s);
  return 0;
}

/* ---- variables ---- */
var *XPRBnewvar(prob *p, int type, const char *name, double lb, double ub)
{
  BAD(p, "problem", NULL);
  if (type < T_PL || type > T_SI) { xb_err(p, 2, 0, "invalid variable type %d", type); return NULL; }
  var *v = xb_alloc(sizeof *v);
  v->p = p; v->seq = ++varseq; v->type = type; v->col = -1;
  v->lb = type == T_BV && lb < 0 ? 0 : lb;
  v->ub = type == T_BV && ub > 1 ? 1 : ub;
  v->name = xb_name(p, K_VAR, name, "V", v);
  vec_push(&p->vars, v);
  xb_mod(p);
  return v;
}

void var_free(var *v)
{
  xb_free(v->name);
  xb_free(v);
}

int XPRBsetvartype(var *v, int type)
{
  BAD(v, "variable", 1);
  if (type < T_PL || type > T_SI) return xb_err(v->p, 2, 0, "invalid variable type %d", type);
  v->type = type;
  if (type == T_BV) { if (v->lb < 0) v->lb = 0; if (v->ub > 1) v->ub = 1; }
  xb_mod(v->p);
  return 0;
}

int XPRBsetlb(var *v, double x) { BAD(v, "variable", 1); v->lb = x; xb_mod(v->p); return 0; }
int XPRBsetub(var *v, double x) { BAD(v, "variable", 1); v->ub = x; xb_mod(v->p); return 0; }
int XPRBsetlim(var *v, double x) { BAD(v, "variable", 1); v->lim = x; xb_mod(v->p); return 0; }
int XPRBfixvar(var *v, double x) { BAD(v, "variable", 1); v->lb = v->ub = x; xb_mod(v->p); return 0; }

/* Directives of a variable or SOS: a priority (XPRB_PR) or a branching direction (XPRB_UP, DN,
   PU, PD). */
int xb_setdir(prob *p, int *prio, int *dir, double *dirval, int type, double x)
{
  if (type < 1 || type > 5) return xb_err(p, 2, 0, "invalid directive %d", type);
  if (type == 1) *prio = (int)x; else *dir = type, *dirval = x;
  xb_mod(p);
  return 0;
}

int XPRBsetvardir(var *v, int type, double x)
{
  BAD(v, "variable", 1);
  return xb_setdir(v->p, &v->prio, &v->dir, &v->dirval, type, x);
}

int XPRBcleardir(prob *p)
{
  BAD(p, "problem", 1);
  for (int i = 0; i < p->vars.n; i++) ((var *)p->vars.a[i])->prio = ((var *)p->vars.a[i])->dir = 0;
  xb_mod(p);
  return 0;
}

const char *XPRBgetvarname(var *v) { BAD(v, "variable", NULL); return v->name; }
int XPRBgetcolnum(var *v) { BAD(v, "variable", -1); return v->col; }
int XPRBgetvartype(var *v) { BAD(v, "variable", -1); return v->type; }
double XPRBgetsol(var *v) { BAD(v, "variable", 0); return v->sol; }
double XPRBgetrcost(var *v) { BAD(v, "variable", 0); return v->rc; }

int XPRBgetbounds(var *v, double *lb, double *ub)
{
  BAD(v, "variable", 1);
  *lb = v->lb; *ub = v->ub;
  return 0;
}

int XPRBgetlim(var *v, double *lim)
{
  BAD(v, "variable", 1);
  *lim = v->lim;
  return 0;
}

double XPRBgetvarrng(var *v, int what)
{
  BAD(v, "variable", 0);
  if (what < 0 || what > 5) return xb_err(v->p, 2, 0, "invalid range type %d", what), 0;
  return v->rng[what];
}

int XPRBprintvar(var *v)
{
  static const char *tn[] = {"PL", "BV", "UI", "PI", "SC", "SI"};
  BAD(v, "variable", 1);
  const char *f = xb_fmt(v->p);
  sbuf b = {0};
  sb_add(&b, "%s: %s [", v->name, tn[v->type]);
  sb_num(&b, f, v->lb); sb_add(&b, ", "); sb_num(&b, f, v->ub); sb_add(&b, "]");
  if (v->type >= T_PI) { sb_add(&b, " lim "); sb_num(&b, f, v->lim); }
  if (v->p->stat & S_SOL) { sb_add(&b, " = "); sb_num(&b, f, v->sol); }
  sb_add(&b, "\n");
  xb_out(v->p, 3, b.s);
  xb_free(b.s);
  return 0;
}

/* ---- constraints and objective ---- */
ctr *XPRBnewctr(prob *p, const char *name, int type)
{
  BAD(p, "problem", NULL);
  if (type < R_N || type > R_R) { xb_err(p, 2, 0, "invalid constraint type %d", type); return NULL; }
  ctr *c = xb_alloc(sizeof *c);
  c->p = p; c->type = type; c->row = c->row2 = -1;
  c->name = xb_name(p, K_CTR, name, "R", c);
  vec_push(&p->ctrs, c);
  xb_mod(p);
  return c;
}

void ctr_free(ctr *c)
{
  expr_clear(&c->e);
  xb_free(c->name);
  xb_free(c);
}

int XPRBdelctr(ctr *c)
{
  BAD(c, "constraint", -1);
  prob *p = c->p;
  vec_del(&p->ctrs, vec_find(&p->ctrs, c));
  dict_del(&p->names, K_CTR, c->name);
  if (p->obj == c) p->obj = NULL;
  ctr_free(c);
  xb_mod(p);
  return p->ctrs.n;
}

void XPRBsetctr(ctr *c, expr *e, int type)
{
  BAD(c && e, "constraint or expression", );
  if (type < R_N || type > R_E) { xb_err(c->p, 2, 0, "invalid relation type %d", type); return; }
  expr_copy(&c->e, e);
  c->type = type;
  xb_mod(c->p);
}

void XPRBappctr(ctr *c, expr *e)
{
  BAD(c && e, "constraint or expression", );
  for (int i = 0; i < e->n; i++) expr_set(&c->e, e->t[i].v, e->t[i].w, e->t[i].c, 1);
  xb_mod(c->p);
}

static int term_op(ctr *c, var *v, var *w, double x, int add)
{
  BAD(c, "constraint", 1);
  expr_set(&c->e, v, w, x, add);
  xb_mod(c->p);
  return 0;
}

int XPRBaddterm(ctr *c, var *v, double x) { return term_op(c, v, NULL, x, 1); }
int XPRBaddqterm(ctr *c, var *v, var *w, double x) { return term_op(c, v, w, x, 1); }
int XPRBsetterm(ctr *c, var *v, double x) { return term_op(c, v, NULL, x, 0); }
int XPRBdelterm(ctr *c, var *v) { return term_op(c, v, NULL, 0, 0); }

double XPRBgetqcoeff(ctr *c, var *v, var *w)
{
  BAD(c, "constraint", 0);
  if (!v) v = w, w = NULL;
  if (w && w->seq < v->seq) { var *x = v; v = w; w = x; }
  int i = find(&c->e, v, w);
  return i < 0 ? 0 : c->e.t[i].c;
}

double XPRBgetcoeff(ctr *c, var *v) { return XPRBgetqcoeff(c, v, NULL); }

static void *nextterm(ctr *c, void *memo, var **v, var **w, double *x, int quad)
{
  *v = NULL; *x = 0;
  if (w) *w = NULL;
  BAD(c, "constraint", NULL);
  for (int i = (int)(intptr_t)memo; i < c->e.n; i++)
    if (c->e.t[i].v && !c->e.t[i].w == !quad) {
      *v = c->e.t[i].v; *x = c->e.t[i].c;
      if (w) *w = c->e.t[i].w;
      return (void *)(intptr_t)(i + 1);
    }
  return NULL;
}

void *XPRBgetnextterm(ctr *c, void *memo, var **v, double *x) { return nextterm(c, memo, v, NULL, x, 0); }
void *XPRBgetnextqterm(ctr *c, void *memo, var **v, var **w, double *x) { return nextterm(c, memo, v, w, x, 1); }

double ctr_rhs(const ctr *c)
{
  return c->type == R_R ? c->hi : 0 - expr_const(&c->e);
}

double XPRBgetrhs(ctr *c) { BAD(c, "constraint", 0); return ctr_rhs(c); }
int XPRBgetctrtype(ctr *c) { BAD(c, "constraint", -1); return c->type; }
const char *XPRBgetctrname(ctr *c) { BAD(c, "constraint", NULL); return c->name; }
int XPRBgetrownum(ctr *c) { BAD(c, "constraint", -1); return c->row; }
double XPRBgetdual(ctr *c) { BAD(c, "constraint", 0); return c->dual; }
double XPRBgetact(ctr *c) { BAD(c, "constraint", 0); return expr_eval(&c->e, 0); }
double XPRBgetslack(ctr *c) { BAD(c, "constraint", 0); return ctr_rhs(c) - expr_eval(&c->e, 0); }

int XPRBgetctrsize(ctr *c)
{
  BAD(c, "constraint", -1);
  int n = 0;
  for (int i = 0; i < c->e.n; i++) n += c->e.t[i].v != NULL;
  return n;
}

double XPRBgetctrrng(ctr *c, int what)
{
  BAD(c, "constraint", 0);
  if (what < 0 || what > 3) return xb_err(c->p, 2, 0, "invalid range type %d for a constraint", what), 0;
  return c->rng[what];
}

int XPRBgetrange(ctr *c, double *lo, double *hi)
{
  BAD(c, "constraint", 1);
  double r = ctr_rhs(c);
  *lo = c->type == R_R ? c->lo : c->type == R_G || c->type == R_E ? r : -XB_INF;
  *hi = c->type == R_R ? c->hi : c->type == R_L || c->type == R_E ? r : XB_INF;
  return 0;
}

int XPRBsetrange(ctr *c, double lo, double hi)
{
  BAD(c, "constraint", 1);
  if (lo > hi) return xb_err(c->p, 2, 0, "invalid range [%g, %g]", lo, hi);
  c->lo = lo; c->hi = hi; c->type = R_R;
  xb_mod(c->p);
  return 0;
}

/* Leaving a range makes the bound that fits the new type the RHS; entering one starts it at the RHS. */
int XPRBsetctrtype(ctr *c, int type)
{
  BAD(c, "constraint", 1);
  if (type < R_N || type > R_R) return xb_err(c->p, 2, 0, "invalid constraint type %d", type);
  if (c->type == R_R && type != R_R) expr_set(&c->e, NULL, NULL, -(type == R_G ? c->lo : c->hi), 0);
  if (c->type != R_R && type == R_R) c->lo = c->hi = ctr_rhs(c);
  c->type = type;
  xb_mod(c->p);
  return 0;
}

int XPRBsetmodcut(ctr *c, int f) { BAD(c, "constraint", 1); c->modcut = f; xb_mod(c->p); return 0; }
int XPRBgetmodcut(ctr *c) { BAD(c, "constraint", -1); return c->modcut; }
int XPRBsetdelayed(ctr *c, int f) { BAD(c, "constraint", 1); c->delayed = f; xb_mod(c->p); return 0; }
int XPRBgetdelayed(ctr *c) { BAD(c, "constraint", -1); return c->delayed; }
int XPRBsetincvars(ctr *c, int f) { BAD(c, "constraint", 1); c->incvars = f; xb_mod(c->p); return 0; }
int XPRBgetincvars(ctr *c) { BAD(c, "constraint", -1); return c->incvars; }

/* dir 1: the constraint holds when v is 1; -1: when v is 0; 0: no indicator. */
int XPRBsetindicator(ctr *c, int dir, var *v)
{
  BAD(c, "constraint", 1);
  if (dir < -1 || dir > 1 || (dir && !v && !c->indvar))
    return xb_err(c->p, 2, 0, "invalid indicator %d for constraint %s", dir, c->name);
  if (v && v->type != T_BV) return xb_err(c->p, 2, 0, "indicator variable %s is not binary", v->name);
  c->ind = dir;
  c->indvar = dir ? (v ? v : c->indvar) : NULL;
  xb_mod(c->p);
  return 0;
}

int XPRBgetindicator(ctr *c) { BAD(c, "constraint", 0); return c->ind; }
var *XPRBgetindvar(ctr *c) { BAD(c, "constraint", NULL); return c->indvar; }

int XPRBprintctr(ctr *c)
{
  BAD(c, "constraint", 1);
  const char *f = xb_fmt(c->p);
  sbuf b = {0};
  sb_add(&b, "%s: ", c->name);
  if (c->type == R_R) { sb_num(&b, f, c->lo); sb_add(&b, " <= "); }
  expr_str(&b, f, &c->e, c->type == R_R ? -1 : c->type, 0);
  if (c->type == R_R) { sb_add(&b, " <= "); sb_num(&b, f, c->hi); }
  if (c->ind) sb_add(&b, " if %s = %d", c->indvar->name, c->ind > 0);
  sb_add(&b, "\n");
  xb_out(c->p, 3, b.s);
  xb_free(b.s);
  return 0;
}

int XPRBsetobj(prob *p, ctr *c)
{
  BAD(p && c, "problem or constraint", 1);
  if (c->p != p) return xb_err(p, 2, 0, "constraint %s is not in problem %s", c->name, p->name);
  p->obj = c;
  xb_mod(p);
  return 0;
}

/* An objective given as an expression is held in a constraint of the problem's own. */
int XPRBsetobjexpr(prob *p, expr *e)
{
  BAD(p && e, "problem or expression", 1);
  if (!p->ownobj) {
    p->ownobj = xb_alloc(sizeof *p->ownobj);
    p->ownobj->p = p; p->ownobj->row = p->ownobj->row2 = -1;
  }
  expr_copy(&p->ownobj->e, e);
  p->obj = p->ownobj;
  xb_mod(p);
  return 0;
}

/* ---- index sets ---- */
idxset *XPRBnewidxset(prob *p, const char *name, int maxsize)
{
  BAD(p, "problem", NULL);
  idxset *x = xb_alloc(sizeof *x);
  x->p = p;
  x->name = xb_name(p, K_IDX, name, "I", x);
  dict_init(&x->d, maxsize > p->idxdict ? maxsize : p->idxdict);
  vec_push(&p->idxs, x);
  return x;
}

void idx_free(idxset *x)
{
  for (int i = 0; i < x->el.n; i++) xb_free(x->el.a[i]);
  xb_free(x->el.a);
  dict_free(&x->d);
  xb_free(x->name);
  xb_free(x);
}

/* Adds an element (an existing one keeps its place) and returns its index. */
int XPRBaddidxel(idxset *x, const char *name)
{
  BAD(x && name, "index set or element", -1);
  intptr_t i = (intptr_t)dict_get(&x->d, 0, name);
  if (i) return (int)i - 1;
  vec_push(&x->el, xb_strdup(name));
  dict_put(&x->d, 0, name, (void *)(intptr_t)x->el.n);
  return x->el.n - 1;
}

int XPRBgetidxel(idxset *x, const char *name)
{
  BAD(x && name, "index set or element", -1);
  return (int)(intptr_t)dict_get(&x->d, 0, name) - 1;
}

const char *XPRBgetidxelname(idxset *x, int i)
{
  BAD(x, "index set", NULL);
  if (i < 0 || i >= x->el.n) { xb_err(x->p, 2, 0, "index %d out of set %s", i, x->name); return NULL; }
  return x->el.a[i];
}

const char *XPRBgetidxsetname(idxset *x) { BAD(x, "index set", NULL); return x->name; }
int XPRBgetidxsetsize(idxset *x) { BAD(x, "index set", -1); return x->el.n; }

int XPRBprintidxset(idxset *x)
{
  BAD(x, "index set", 1);
  sbuf b = {0};
  sb_add(&b, "%s: {", x->name);
  for (int i = 0; i < x->el.n; i++) sb_add(&b, i ? ", %s" : "%s", (char *)x->el.a[i]);
  sb_add(&b, "}\n");
  xb_out(x->p, 3, b.s);
  xb_free(b.s);
  return 0;
}
