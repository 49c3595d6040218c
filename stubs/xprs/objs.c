/* Part of the replacement for the native modelling layer "xprs": SOS (type 1 and 2 with reference
 * values), cuts, solutions (XPRBsol), MIP starts, and the solution files in the replacement's own
 * plain formats: a text table (.sol), a binary file (.sol, read back by XPRBreadbinsol), a text
 * file (.slx, read back by XPRBreadslxsol) and a printable report (.prt). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>
#include "xb.h"

#define BAD(h, what, ret) do { if (!(h)) { xb_err(NULL, 1, 0, "invalid %s", what); return ret; } } while (0)

static void drop(vec *v, void *x, expr *e)
{
  int i = vec_find(v, x);
  if (i >= 0) vec_del(v, i);
  expr_clear(e);
  xb_free(x);
}

/* The linear terms of f added to e; constants and quadratic terms are left out. */
static void lin(expr *e, const expr *f)
{
  for (int i = 0; i < f->n; i++) if (f->t[i].v && !f->t[i].w) expr_set(e, f->t[i].v, NULL, f->t[i].c, 1);
}

/* Writes "name: type {v:ref, ...}" or, for a solution, "v = value" lines. */
static int print_pairs(prob *p, const char *head, const expr *e, const char *sep)
{
  sbuf b = {0};
  sb_add(&b, "%s", head);
  for (int i = 0; i < e->n; i++) {
    sb_add(&b, i && *sep == ':' ? ", %s%s" : "%s%s", e->t[i].v->name, sep);
    sb_num(&b, xb_fmt(p), e->t[i].c);
    if (*sep != ':') sb_add(&b, "\n");
  }
  if (*sep == ':') sb_add(&b, "}\n");
  xb_out(p, 3, b.s ? b.s : "");
  xb_free(b.s);
  return 0;
}

/* ---- SOS: type XPRB_S1 (0) or XPRB_S2 (1), ordered by the reference values ---- */
sos *XPRBnewsos(prob *p, const char *name, int type)
{
  BAD(p, "problem", NULL);
  if (type != 0 && type != 1) { xb_err(p, 2, 0, "invalid SOS type %d", type); return NULL; }
  sos *s = xb_alloc(sizeof *s);
  s->p = p; s->type = type;
  s->name = xb_name(p, K_SOS, name, "S", s);
  vec_push(&p->soss, s);
  xb_mod(p);
  return s;
}

int XPRBdelsos(sos *s)
{
  BAD(s, "SOS", 1);
  prob *p = s->p;
  dict_del(&p->names, K_SOS, s->name);
  xb_free(s->name);
  drop(&p->soss, s, &s->e);
  xb_mod(p);
  return 0;
}

void XPRBsetsos(sos *s, expr *e)
{
  BAD(s && e, "SOS or expression", );
  expr_clear(&s->e);
  lin(&s->e, e);
  xb_mod(s->p);
}

void XPRBappsos(sos *s, expr *e)
{
  BAD(s && e, "SOS or expression", );
  lin(&s->e, e);
  xb_mod(s->p);
}

int XPRBaddsosel(sos *s, var *v, double ref)
{
  BAD(s && v, "SOS or variable", 1);
  pair_set(&s->e, v, ref);
  xb_mod(s->p);
  return 0;
}

int XPRBdelsosel(sos *s, var *v)
{
  BAD(s && v, "SOS or variable", 1);
  int n = s->e.n;
  expr_set(&s->e, v, NULL, 0, 0);
  xb_mod(s->p);
  return n == s->e.n;
}

int XPRBsetsosdir(sos *s, int type, double x)
{
  BAD(s, "SOS", 1);
  return xb_setdir(s->p, &s->prio, &s->dir, &s->dirval, type, x);
}

int XPRBgetsostype(sos *s) { BAD(s, "SOS", -1); return s->type; }
const char *XPRBgetsosname(sos *s) { BAD(s, "SOS", NULL); return s->name; }

int XPRBprintsos(sos *s)
{
  BAD(s, "SOS", 1);
  char head[300];
  snprintf(head, sizeof head, "%s: S%d {", s->name, s->type + 1);
  return print_pairs(s->p, head, &s->e, ":");
}

/* ---- cuts: linear relations e REL 0 that XPRBaddcuts makes rows of the next solve ---- */
cut *XPRBnewcut(prob *p, int type, int id)
{
  BAD(p, "problem", NULL);
  if (type < R_L || type > R_E) { xb_err(p, 2, 0, "invalid cut type %d", type); return NULL; }
  cut *c = xb_alloc(sizeof *c);
  c->p = p; c->type = type; c->id = id;
  vec_push(&p->cuts, c);
  return c;
}

int XPRBdelcut(cut *c)
{
  BAD(c, "cut", -1);
  prob *p = c->p;
  drop(&p->cuts, c, &c->e);
  return p->cuts.n;
}

static int cutexpr(cut *c, expr *e, int set)
{
  BAD(c && e, "cut or expression", 1);
  if (expr_degree(e) > 1) return xb_err(c->p, 2, 0, "a cut takes no quadratic terms");
  if (set) expr_clear(&c->e);
  for (int i = 0; i < e->n; i++) expr_set(&c->e, e->t[i].v, NULL, e->t[i].c, 1);
  return 0;
}

void XPRBsetcut(cut *c, expr *e, int type)
{
  BAD(c, "cut", );
  if (type < R_L || type > R_E) { xb_err(c->p, 2, 0, "invalid cut type %d", type); return; }
  if (!cutexpr(c, e, 1)) c->type = type;
}

void XPRBappcut(cut *c, expr *e) { cutexpr(c, e, 0); }

static int cutterm(cut *c, var *v, double x, int add)
{
  BAD(c, "cut", 1);
  expr_set(&c->e, v, NULL, x, add);
  return 0;
}

int XPRBsetcutterm(cut *c, var *v, double x) { return cutterm(c, v, x, 0); }
int XPRBaddcutterm(cut *c, var *v, double x) { return cutterm(c, v, x, 1); }
int XPRBdelcutterm(cut *c, var *v) { return cutterm(c, v, 0, 0); }
double XPRBgetcutrhs(cut *c) { BAD(c, "cut", 0); return -expr_const(&c->e); }
int XPRBgetcuttype(cut *c) { BAD(c, "cut", -1); return c->type; }
int XPRBgetcutid(cut *c) { BAD(c, "cut", -1); return c->id; }
int XPRBsetcutid(cut *c, int id) { BAD(c, "cut", 1); c->id = id; return 0; }

int XPRBsetcuttype(cut *c, int type)
{
  BAD(c, "cut", 1);
  if (type < R_L || type > R_E) return xb_err(c->p, 2, 0, "invalid cut type %d", type);
  c->type = type;
  return 0;
}

int XPRBprintcut(cut *c)
{
  BAD(c, "cut", 1);
  sbuf b = {0};
  sb_add(&b, "CUT%d: ", c->id);
  expr_str(&b, xb_fmt(c->p), &c->e, c->type, 0);
  sb_add(&b, "\n");
  xb_out(c->p, 3, b.s);
  xb_free(b.s);
  return 0;
}

/* The cuts become rows of the next solve; with the cut mode's bit 1 (global pool) of every
 * later solve too, until they are deleted. */
int XPRBaddcuts(prob *p, cut **c, int n)
{
  BAD(p && (c || n <= 0), "problem or cuts", 1);
  for (int i = 0; i < n; i++)
    if (!c[i] || c[i]->p != p) return xb_err(p, 2, 0, "cut %d is not a cut of problem %s", i, p->name);
  for (int i = 0; i < n; i++) c[i]->added = 1;
  xb_mod(p);
  return 0;
}

/* Mode 1: cuts to the global pool, 2: to the local pool (the next solve only), 3: both. */
int XPRBsetcutmode(prob *p, int mode)
{
  BAD(p, "problem", 1);
  if (mode < 0 || mode > 3) return xb_err(p, 2, 0, "invalid cut mode %d", mode);
  p->cutmode = mode;
  return 0;
}

/* ---- solutions and MIP starts ---- */
static sol *newsol(prob *p, vec *in)
{
  sol *s = xb_alloc(sizeof *s);
  s->p = p;
  vec_push(in, s);
  return s;
}

sol *XPRBnewsol(prob *p) { BAD(p, "problem", NULL); return newsol(p, &p->sols); }
int XPRBdelsol(sol *s) { BAD(s, "solution", 1); drop(&s->p->sols, s, &s->e); return 0; }

int XPRBsetsolvar(sol *s, var *v, double x)
{
  BAD(s && v, "solution or variable", 1);
  if (v->p != s->p) return xb_err(s->p, 2, 0, "variable %s is not in problem %s", v->name, s->p->name);
  pair_set(&s->e, v, x);
  return 0;
}

int XPRBdelsolvar(sol *s, var *v)
{
  BAD(s && v, "solution or variable", 1);
  int n = s->e.n;
  expr_set(&s->e, v, NULL, 0, 0);
  return n == s->e.n;
}

/* A variable without a value in the solution reads as NaN, and 1 is returned. */
int XPRBgetsolvar(sol *s, var *v, double *x)
{
  *x = NAN;
  BAD(s && v, "solution or variable", 1);
  for (int i = 0; i < s->e.n; i++) if (s->e.t[i].v == v) { *x = s->e.t[i].c; return 0; }
  return 1;
}

int XPRBgetsolsize(sol *s) { BAD(s, "solution", -1); return s->e.n; }
int XPRBprintsol(sol *s) { BAD(s, "solution", 1); return print_pairs(s->p, "", &s->e, " = "); }

/* The solution is a MIP start of the next MIP solve: its values are fixed, the rest completed. */
int XPRBaddmipsol(prob *p, sol *s, const char *name)
{
  BAD(p && s, "problem or solution", 1);
  if (s->p != p) return xb_err(p, 2, 0, "the solution is not one of problem %s", p->name);
  expr_copy(&newsol(p, &p->starts)->e, &s->e);
  return 0;
}

/* A MIP start by the column numbers of the loaded matrix (there are no auxiliary columns). */
int XPRBloadmipsol(prob *p, double *x, int ncol, int ifopt)
{
  BAD(p && (x || ncol <= 0), "problem or values", 1);
  if (!(p->stat & S_GEN)) return xb_err(p, 7, 0, "the matrix of %s is not loaded", p->name);
  sol *s = newsol(p, &p->starts);
  for (int i = 0; i < p->vars.n; i++) {
    var *v = p->vars.a[i];
    if (v->col >= 0 && v->col < ncol) pair_set(&s->e, v, x[v->col]);
  }
  return 0;
}

void objs_free(prob *p)
{
  while (p->soss.n) { sos *s = p->soss.a[0]; xb_free(s->name); drop(&p->soss, s, &s->e); }
  while (p->cuts.n) { cut *c = p->cuts.a[0]; drop(&p->cuts, c, &c->e); }
  while (p->sols.n) { sol *s = p->sols.a[0]; drop(&p->sols, s, &s->e); }
  while (p->starts.n) { sol *s = p->starts.a[0]; drop(&p->starts, s, &s->e); }
  xb_free(p->soss.a); xb_free(p->cuts.a); xb_free(p->sols.a); xb_free(p->starts.a); xb_free(p->bas);
  p->soss = p->cuts = p->sols = p->starts = (vec){0};
  p->bas = NULL;
}

/* ---- solution files ---- */
static FILE *open_sol(prob *p, const char *name, const char *ext, const char *mode)
{
  if (!p) { xb_err(NULL, 1, 0, "invalid problem"); return NULL; }
  if (*mode == 'w' && !(p->stat & S_SOL)) { xb_err(p, 7, 0, "problem %s has no solution", p->name); return NULL; }
  char *f = fname(p, name, ext);
  FILE *o = fopen(f, mode);
  if (!o) xb_err(p, 8, 0, "cannot open %s", f);
  xb_free(f);
  return o;
}

/* Text table: a line per column "C name value reduced-cost", per row "R name activity slack dual". */
int XPRBwritesol(prob *p, const char *name, const char *flags)
{
  FILE *o = open_sol(p, name, ".sol", "w");
  if (!o) return 1;
  for (int i = 0; i < p->vars.n; i++) {
    var *v = p->vars.a[i];
    fprintf(o, "C %s %.17g %.17g\n", v->name, v->sol, v->rc);
  }
  for (int i = 0; i < p->ctrs.n; i++) {
    ctr *c = p->ctrs.a[i];
    if (c->type != R_N) fprintf(o, "R %s %.17g %.17g %.17g\n", c->name, expr_eval(&c->e, 0), ctr_rhs(c) - expr_eval(&c->e, 0), c->dual);
  }
  return fclose(o) != 0;
}

/* The report in the problem's real-number format. */
int XPRBwriteprtsol(prob *p, const char *name, const char *flags)
{
  FILE *o = open_sol(p, name, ".prt", "w");
  if (!o) return 1;
  sbuf b = {0};
  sb_add(&b, "Problem %s\nObjective value: ", p->name);
  sb_num(&b, p->realfmt, p->objval);
  sb_add(&b, "\nColumns: name value reduced-cost\n");
  for (int i = 0; i < p->vars.n; i++) {
    var *v = p->vars.a[i];
    sb_add(&b, "  %s ", v->name); sb_num(&b, p->realfmt, v->sol); sb_add(&b, " "); sb_num(&b, p->realfmt, v->rc); sb_add(&b, "\n");
  }
  sb_add(&b, "Rows: name activity dual\n");
  for (int i = 0; i < p->ctrs.n; i++) {
    ctr *c = p->ctrs.a[i];
    sb_add(&b, "  %s ", c->name); sb_num(&b, p->realfmt, expr_eval(&c->e, 0)); sb_add(&b, " "); sb_num(&b, p->realfmt, c->dual); sb_add(&b, "\n");
  }
  fputs(b.s, o);
  xb_free(b.s);
  return fclose(o) != 0;
}

/* Binary: "XBSOL1\n", the number of columns, then per column the name's length, name, value. */
int XPRBwritebinsol(prob *p, const char *name, const char *flags)
{
  FILE *o = open_sol(p, name, ".sol", "wb");
  if (!o) return 1;
  int n = p->vars.n;
  fwrite("XBSOL1\n", 1, 7, o);
  fwrite(&n, sizeof n, 1, o);
  for (int i = 0; i < n; i++) {
    var *v = p->vars.a[i];
    int k = (int)strlen(v->name);
    fwrite(&k, sizeof k, 1, o); fwrite(v->name, 1, k, o); fwrite(&v->sol, sizeof v->sol, 1, o);
  }
  return fclose(o) != 0;
}

/* Text: "NAME problem", then a line "C name value" per column. */
int XPRBwriteslxsol(prob *p, const char *name, const char *flags)
{
  FILE *o = open_sol(p, name, ".slx", "w");
  if (!o) return 1;
  fprintf(o, "NAME %s\n", p->name);
  for (int i = 0; i < p->vars.n; i++) fprintf(o, "C %s %.17g\n", ((var *)p->vars.a[i])->name, ((var *)p->vars.a[i])->sol);
  return fclose(o) != 0;
}

/* A value read for the named column; the read solution becomes the problem's solution. */
static int setval(prob *p, const char *name, double x)
{
  var *v = dict_get(&p->names, K_VAR, name);
  if (!v) return xb_err(p, 9, 0, "unknown column %s in the solution file", name);
  v->sol = x;
  return 0;
}

static int done(prob *p, FILE *f, int bad)
{
  fclose(f);
  if (bad) { unsolve(p); return 1; }
  p->objval = p->obj ? expr_eval(&p->obj->e, 1) : 0;
  p->stat |= S_SOL;
  return 0;
}

int XPRBreadbinsol(prob *p, const char *name, const char *flags)
{
  FILE *f = open_sol(p, name, ".sol", "rb");
  if (!f) return 1;
  char magic[7], buf[4096];
  int n = 0, k, bad = fread(magic, 1, 7, f) != 7 || memcmp(magic, "XBSOL1\n", 7) || fread(&n, sizeof n, 1, f) != 1;
  if (bad) xb_err(p, 9, 0, "not a binary solution file");
  unsolve(p);
  for (int i = 0; !bad && i < n; i++) {
    double x;
    bad = fread(&k, sizeof k, 1, f) != 1 || k < 0 || k >= (int)sizeof buf || fread(buf, 1, k, f) != (size_t)k || fread(&x, sizeof x, 1, f) != 1;
    if (bad) xb_err(p, 9, 0, "the binary solution file is cut short");
    else buf[k] = 0, bad = setval(p, buf, x);
  }
  return done(p, f, bad);
}

int XPRBreadslxsol(prob *p, const char *name, const char *flags)
{
  FILE *f = open_sol(p, name, ".slx", "r");
  if (!f) return 1;
  char line[4096];
  int bad = !fgets(line, sizeof line, f) || strncmp(line, "NAME", 4);
  if (bad) xb_err(p, 9, 0, "not a solution file");
  unsolve(p);
  while (!bad && fgets(line, sizeof line, f)) {
    char *sp = strrchr(line, ' ');
    if (strncmp(line, "C ", 2) || !sp || sp == line + 1) { bad = xb_err(p, 9, 0, "bad line in the solution file: %s", line); break; }
    *sp = 0;
    bad = setval(p, line + 2, strtod(sp + 1, NULL));
  }
  return done(p, f, bad);
}
