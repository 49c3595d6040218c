/* Part of the replacement for the native modelling layer "xprs": loads a problem's matrix into
 * lp_solve, solves LPs and MIPs there (partial integers by splitting at their limit, indicator
 * constraints as big-M rows over the variable bounds, SOS, added cuts, a loaded basis, MIP
 * starts), takes back solution values, duals, reduced costs and ranges, saves bases, finds an
 * IIS by a deletion filter over re-solves, and writes LP and MPS files and directives. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>
#include <lpsolve/lp_lib.h>
#include "xb.h"

enum { LP_OPT = 1, LP_INF = 2, LP_UNF = 4, LP_UNB = 5, LP_UNS = 7 };
enum { MIP_LPNOT = 1, MIP_LPOPT = 2, MIP_NOSOL = 3, MIP_SOL = 4, MIP_INF = 5, MIP_OPT = 6, MIP_UNB = 7 };

static double toinf(double x) { return x >= XB_INF ? 1e30 : x <= -XB_INF ? -1e30 : x; }
static double frominf(double x) { return x >= 1e30 ? XB_INF : x <= -1e30 ? -XB_INF : x; }
static int cmpname(const void *a, const void *b) { return strcmp((*(var **)a)->name, (*(var **)b)->name); }

void lp_drop(prob *p)
{
  if (p->lp) delete_lp(p->lp);
  p->lp = NULL;
  p->qp = 0;
  p->stat &= ~(S_GEN | S_DIR | S_MOD);
}

/* Lower bound a variable has in the solver: a relaxed semi-continuous one may be 0. */
static double low(var *v, int mip)
{
  return !mip && (v->type == T_SC || v->type == T_SI) && v->lb > 0 ? 0 : v->lb;
}

/* Adds the linear terms of e plus k*y as one row; returns 0 when a term is quadratic. */
static int row(lprec *lp, ctr *c, var *y, double k, int type, double rhs, const char *suffix)
{
  int n = 0, *col = malloc((c->e.n + 1) * sizeof *col);
  double *val = malloc((c->e.n + 1) * sizeof *val);
  for (int i = 0; i < c->e.n; i++) {
    if (!c->e.t[i].v) continue;
    if (c->e.t[i].w) { free(col); free(val); return 0; }
    col[n] = c->e.t[i].v->col + 1; val[n++] = c->e.t[i].c;
  }
  int j = 0;
  while (y && j < n && col[j] != y->col + 1) j++;
  if (y && j < n) val[j] += k;
  else if (y) col[n] = y->col + 1, val[n++] = k;
  add_constraintex(lp, n, val, col, type, toinf(rhs));
  int r = get_Nrows(lp);
  if (c->row < 0) c->row = r - 1; else c->row2 = r - 1;
  char name[300];
  snprintf(name, sizeof name, "%s%s", c->name, suffix);
  set_row_name(lp, r, name);
  free(col); free(val);
  return 1;
}

/* The rows of an indicator constraint: each finite side is relaxed by the largest amount its
 * terms can exceed it within the variable bounds, unless the indicator variable switches it on. */
static int indrows(prob *p, lprec *lp, ctr *c, int mip)
{
  double mn = 0, mx = 0, r = ctr_rhs(c);
  for (int i = 0; i < c->e.n; i++) {
    term t = c->e.t[i];
    if (!t.v) continue;
    double l = low(t.v, mip), u = t.v->ub;
    if (l <= -XB_INF || u >= XB_INF || t.w)
      return xb_err(p, 5, 0, "indicator constraint %s needs bounded linear terms", c->name), 0;
    mn += t.c * (t.c > 0 ? l : u); mx += t.c * (t.c > 0 ? u : l);
  }
  double up = c->type == R_R ? c->hi : c->type == R_L || c->type == R_E ? r : XB_INF;
  double lo = c->type == R_R ? c->lo : c->type == R_G || c->type == R_E ? r : -XB_INF;
  int on = c->ind > 0;
  if (up < XB_INF) {
    double m = mx - up > 0 ? mx - up : 0;
    row(lp, c, c->indvar, on ? m : -m, LE, on ? up + m : up, "");
  }
  if (lo > -XB_INF) {
    double m = lo - mn > 0 ? lo - mn : 0;
    row(lp, c, c->indvar, on ? -m : m, GE, on ? lo - m : lo, up < XB_INF ? "_2" : "");
  }
  return 1;
}

/* S_DIR when a variable has a directive. */
static int dirs(prob *p)
{
  for (int i = 0; i < p->vars.n; i++) if (((var *)p->vars.a[i])->prio || ((var *)p->vars.a[i])->dir) return S_DIR;
  return 0;
}

/* Builds the solver's model: all variables as columns (in the column order), every constraint
 * but type N as rows. mip 0 relaxes all discreteness; mask picks for each partial integer
 * variable its integer part (bit 0) or its continuous part (bit 1). Bounds that cross (which
 * lp_solve can't take) are flagged in cross: such a model is infeasible. */
static lprec *build(prob *p, int mip, unsigned mask, const char *alg, int *cross)
{
  int n = p->vars.n, k = 0;
  var **v = malloc((n + 1) * sizeof *v);
  memcpy(v, p->vars.a, n * sizeof *v);
  if (p->colorder) qsort(v, n, sizeof *v, cmpname);
  lprec *lp = make_lp(0, n);
  set_verbose(lp, 1);
  for (int i = 0; i < n; i++) {
    var *x = v[p->colorder < 0 ? n - 1 - i : i];
    double lb = low(x, mip), ub = x->ub;
    int t = mip ? x->type : T_PL;
    if (t == T_PI) {
      if (mask >> k++ & 1) { if (x->lim > lb) lb = x->lim; t = T_PL; }
      else { if (x->lim < ub) ub = x->lim; t = T_UI; }
    }
    if ((t == T_SC || t == T_SI) && x->lim > lb) lb = x->lim;
    x->col = i;
    if (lb > ub) *cross = 1, lb = ub;
    set_col_name(lp, i + 1, x->name);
    set_bounds(lp, i + 1, toinf(lb), toinf(ub));
    set_int(lp, i + 1, t == T_BV || t == T_UI || t == T_SI);
    set_semicont(lp, i + 1, t == T_SC || t == T_SI);
    if (mip && (x->dir == 2 || x->dir == 3)) set_var_branch(lp, i + 1, x->dir == 2 ? BRANCH_CEILING : BRANCH_FLOOR);
  }
  if (mip && dirs(p)) {
    double *w = malloc((n + 1) * sizeof *w);
    for (int i = 0; i < n; i++) w[v[i]->col] = v[i]->prio ? v[i]->prio : 1e6 + i;
    set_var_weights(lp, w);
    free(w);
  }
  free(v);
  set_add_rowmode(lp, TRUE);
  for (int i = 0; i < p->ctrs.n; i++) {
    ctr *c = p->ctrs.a[i];
    c->row = c->row2 = -1;
    if (c->type == R_N) continue;
    int ok = c->ind ? indrows(p, lp, c, mip)
      : c->type == R_R ? row(lp, c, NULL, 0, c->lo > -XB_INF ? GE : LE, c->lo > -XB_INF ? c->lo : c->hi, "")
      : row(lp, c, NULL, 0, c->type == R_L ? LE : c->type == R_G ? GE : EQ, ctr_rhs(c), "");
    if (!ok && !c->ind) xb_err(p, 6, 0, "quadratic constraint %s is not supported by the solver", c->name);
    if (!ok) { delete_lp(lp); return NULL; }
    if (c->type == R_R && !c->ind && c->hi < XB_INF && c->lo > -XB_INF) set_rh_range(lp, c->row + 1, c->hi - c->lo);
  }
  set_add_rowmode(lp, FALSE);
  for (int i = 0; mip && i < p->soss.n; i++) {
    sos *s = p->soss.a[i];
    int *col = malloc((s->e.n + 1) * sizeof *col);
    double *ref = malloc((s->e.n + 1) * sizeof *ref);
    for (int j = 0; j < s->e.n; j++) col[j] = s->e.t[j].v->col + 1, ref[j] = s->e.t[j].c;
    if (s->e.n) add_SOS(lp, s->name, s->type + 1, s->prio, s->e.n, col, ref);
    free(col); free(ref);
  }
  if (p->obj) {         /* the linear part; qp_solve takes a quadratic one to CLP */
    double *o = calloc(n + 1, sizeof *o);
    for (int i = 0; i < p->obj->e.n; i++) if (p->obj->e.t[i].v && !p->obj->e.t[i].w) o[p->obj->e.t[i].v->col + 1] += p->obj->e.t[i].c;
    set_obj_fn(lp, o);
    set_rh(lp, 0, expr_const(&p->obj->e));
    if (p->obj->name) set_row_name(lp, 0, p->obj->name);
    free(o);
  }
  set_sense(lp, p->sense == 1);
  if (alg && strchr(alg, 'p')) set_simplextype(lp, SIMPLEX_PRIMAL_PRIMAL);
  if (alg && strchr(alg, 'd')) set_simplextype(lp, SIMPLEX_DUAL_PRIMAL);
  if (!mip) set_presolve(lp, PRESOLVE_SENSDUALS, get_presolveloops(lp));
  return lp;
}

/* Takes the solution (and, for an LP, duals, reduced costs and ranges) back from the solver. */
static void fetch(prob *p, lprec *lp, int duals)
{
  double *x, *d, *df, *dt, *of, *ot;
  int m = get_Nrows(lp);
  get_ptr_variables(lp, &x);
  if (duals) get_ptr_sensitivity_rhs(lp, &d, &df, &dt), get_ptr_sensitivity_obj(lp, &of, &ot);
  for (int i = 0; i < p->vars.n; i++) {
    var *v = p->vars.a[i];
    if (v->col < 0 || v->col >= get_Ncolumns(lp)) continue;
    v->sol = x[v->col];
    if (!duals) continue;
    int j = m + v->col;
    v->rc = d[j];
    double r[6] = {frominf(dt[j]), frominf(df[j]), d[j], -d[j], frominf(ot[v->col]), frominf(of[v->col])};
    memcpy(v->rng, r, sizeof r);
  }
  for (int i = 0; duals && i < p->ctrs.n; i++) {
    ctr *c = p->ctrs.a[i];
    if (c->row < 0) continue;
    c->dual = d[c->row];
    double r[4] = {frominf(dt[c->row]), frominf(df[c->row]), d[c->row], -d[c->row]};
    memcpy(c->rng, r, sizeof r);
  }
  p->objval = p->obj ? expr_eval(&p->obj->e, 1) : 0;
  p->stat |= S_SOL;
}

static int qobj(prob *p) { return p->obj && expr_degree(&p->obj->e) > 1; }

/* The added cuts as rows. */
static void cutrows(prob *p, lprec *lp)
{
  for (int i = 0; i < p->cuts.n; i++) {
    cut *c = p->cuts.a[i];
    char name[24];
    snprintf(name, sizeof name, "cut%d", i + 1);
    ctr t = {.p = p, .name = name, .e = c->e, .row = -1};
    if (c->added) row(lp, &t, NULL, 0, c->type == R_L ? LE : c->type == R_G ? GE : EQ, -expr_const(&c->e), "");
  }
}

/* Solves with the added cuts, from a loaded basis that fits, by CLP for a quadratic objective;
 * lp_solve's result, where an "optimal" infinite value (as it answers without rows) is unbounded. */
static int solved(prob *p, lprec *lp, int cross)
{
  cutrows(p, lp);
  if (p->bas && p->bas[0] == 1 + get_Nrows(lp) + get_Ncolumns(lp)) set_basis(lp, p->bas + 1, TRUE);
  int r = cross ? INFEASIBLE : p->qp ? qp_solve(p, lp) : solve(lp);
  double *x;
  if (r == OPTIMAL && !p->qp && get_ptr_variables(lp, &x))
    for (int i = 0; i < get_Ncolumns(lp); i++) if (fabs(x[i]) >= 1e30) return UNBOUNDED;
  return r;
}

static int lpstat(int r)
{
  return r == OPTIMAL || r == PRESOLVED ? LP_OPT : r == INFEASIBLE ? LP_INF : r == UNBOUNDED ? LP_UNB
    : r == SUBOPTIMAL ? LP_UNF : LP_UNS;
}

/* Forgets the problem's solution. */
void unsolve(prob *p)
{
  p->stat &= ~S_SOL;
  p->objval = 0;
  for (int i = 0; i < p->vars.n; i++) {
    var *v = p->vars.a[i];
    v->sol = v->rc = 0;
    memset(v->rng, 0, sizeof v->rng);
  }
  for (int i = 0; i < p->ctrs.n; i++) {
    ctr *c = p->ctrs.a[i];
    c->dual = 0;
    memset(c->rng, 0, sizeof c->rng);
  }
}

/* Solves the LP relaxation and, for a MIP with discrete variables, the MIP over every split of
 * its partial integer variables, first with each MIP start fixed, keeping the best solution (a
 * later one only when it is strictly better). */
static int run1(prob *p, int mip, const char *alg)
{
  int disc = p->soss.n > 0, npi = 0;
  lp_drop(p);
  unsolve(p);
  p->lpstat = p->mipstat = 0;
  for (int i = 0; i < p->vars.n; i++) {
    var *v = p->vars.a[i];
    disc |= v->type != T_PL;
    npi += v->type == T_PI;
  }
  if (npi > 16) return xb_err(p, 6, 0, "too many partial integer variables");
  if ((p->qp = qobj(p)) && mip && disc) return xb_err(p, 6, 0, "a quadratic objective with MIP entities is not supported by the solver");
  int cross = 0;
  lprec *lp = build(p, 0, 0, alg, &cross), *best = NULL;
  if (!lp) return 1;
  p->lpstat = lpstat(solved(p, lp, cross));
  if (!mip || !disc || p->lpstat == LP_INF) {
    p->mipstat = !mip ? (p->lpstat == LP_OPT ? MIP_LPOPT : MIP_LPNOT)
      : p->lpstat == LP_OPT ? MIP_OPT : p->lpstat == LP_INF ? MIP_INF : p->lpstat == LP_UNB ? MIP_UNB : MIP_NOSOL;
    if (p->lpstat == LP_OPT && !p->qp) fetch(p, lp, 1);
    p->lp = lp;
    p->stat |= S_GEN;
    return 0;
  }
  delete_lp(lp);
  int st = MIP_INF, unb = 0, ns = p->starts.n;
  for (unsigned k = 0; k < (ns + 1u) << npi; k++) {
    unsigned mask = k & ((1u << npi) - 1);
    sol *s = (int)(k >> npi) < ns ? p->starts.a[k >> npi] : NULL;
    cross = 0;
    if (!(lp = build(p, 1, mask, alg, &cross))) { if (best) delete_lp(best); return 1; }
    for (int i = 0; s && i < s->e.n; i++) set_bounds(lp, s->e.t[i].v->col + 1, s->e.t[i].c, s->e.t[i].c);
    int r = solved(p, lp, cross);
    unb |= !s && r == UNBOUNDED;
    int found = r == OPTIMAL || r == PRESOLVED || r == SUBOPTIMAL;
    double o = found ? get_working_objective(lp) : 0, b = best ? get_working_objective(best) : 0, eps = 1e-9 * (1 + fabs(b));
    if (found && (!best || (p->sense == 1 ? o > b + eps : o < b - eps))) {
      if (best) delete_lp(best);
      best = lp;
      st = r == SUBOPTIMAL ? MIP_SOL : MIP_OPT;
    } else if (!best && k + 1 == (ns + 1u) << npi) best = lp;
    else delete_lp(lp);
    if (!found && r != INFEASIBLE && st == MIP_INF) st = MIP_NOSOL;
  }
  p->mipstat = unb ? MIP_UNB : st;
  if (p->mipstat == MIP_OPT || p->mipstat == MIP_SOL) fetch(p, best, 0);
  p->lp = best;
  p->stat |= S_GEN | dirs(p);
  return 0;
}

/* A solve uses up the loaded basis, the MIP starts (of a MIP solve) and the cuts added for it alone. */
static int run(prob *p, int mip, const char *alg)
{
  if (!p) return xb_err(NULL, 1, 0, "invalid problem");
  int r = run1(p, mip, alg);
  xb_free(p->bas);
  p->bas = NULL;
  for (int i = 0; !(p->cutmode & 1) && i < p->cuts.n; i++) ((cut *)p->cuts.a[i])->added = 0;
  while (mip && p->starts.n) { sol *s = p->starts.a[0]; vec_del(&p->starts, 0); expr_clear(&s->e); xb_free(s); }
  return r;
}

int XPRBlpoptimize(prob *p, const char *alg) { return run(p, 0, alg); }
int XPRBmipoptimize(prob *p, const char *alg) { return run(p, 1, alg); }
int XPRBsolve(prob *p, const char *alg) { return run(p, alg && strchr(alg, 'g'), alg); }

int XPRBminim(prob *p, const char *alg)
{
  if (p) p->sense = 0;
  return XPRBsolve(p, alg);
}

int XPRBmaxim(prob *p, const char *alg)
{
  if (p) p->sense = 1;
  return XPRBsolve(p, alg);
}

int XPRBgetprobstat(prob *p) { return p ? p->stat : (xb_err(NULL, 1, 0, "invalid problem"), 0); }
int XPRBgetlpstat(prob *p) { return p ? p->lpstat : (xb_err(NULL, 1, 0, "invalid problem"), 0); }
int XPRBgetmipstat(prob *p) { return p ? p->mipstat : (xb_err(NULL, 1, 0, "invalid problem"), 0); }
double XPRBgetobjval(prob *p) { return p ? p->objval : (xb_err(NULL, 1, 0, "invalid problem"), 0); }

/* Fixes every discrete variable at its (rounded) solution value; a semi-continuous one becomes
 * continuous, so that the fixing holds in a later LP as well. */
int XPRBfixmipentities(prob *p, int ifround)
{
  if (!p) return xb_err(NULL, 1, 0, "invalid problem");
  if (!(p->stat & S_SOL)) return xb_err(p, 7, 0, "no solution to fix the MIP entities of %s", p->name);
  for (int i = 0; i < p->vars.n; i++) {
    var *v = p->vars.a[i];
    if (v->type == T_PL || (v->type == T_PI && v->sol > v->lim)) continue;
    v->lb = v->ub = ifround && v->type != T_SC ? round(v->sol) : v->sol;
    if (v->type == T_SC || v->type == T_SI) v->type = T_PL;
  }
  xb_mod(p);
  return 0;
}

/* XPRB_XPRS_SOL (1) or SOLMIP (3) takes the solution back again, XPRB_XPRS_PROB (2) drops the
 * loaded matrix so that the next solve loads it anew. */
int XPRBsync(prob *p, int type)
{
  if (!p) return xb_err(NULL, 1, 0, "invalid problem");
  if (type == 2) lp_drop(p);
  else if (type == 1 || type == 3) { if (p->lp && !p->qp && (p->stat & S_SOL)) fetch(p, p->lp, 0); }
  else return xb_err(p, 2, 0, "invalid synchronisation type %d", type);
  return 0;
}

/* A file name: the given one, or the problem's name with the extension. */
char *fname(prob *p, const char *name, const char *ext)
{
  const char *b = name && *name ? name : p->name, *slash = strrchr(b, '/');
  char *s = xb_alloc(strlen(b) + strlen(ext) + 1);
  strcpy(s, b);
  if (!strchr(slash ? slash : b, '.')) strcat(s, ext);
  return s;
}

/* Loads the matrix into the solver and prints it to the file <problem name>.mat. */
int XPRBloadmat(prob *p)
{
  if (!p) return xb_err(NULL, 1, 0, "invalid problem");
  int sol = p->stat & S_SOL;
  if (qobj(p)) return xb_err(p, 6, 0, "a quadratic objective can't be loaded into the solver");
  lp_drop(p);
  int cross = 0;
  if (!(p->lp = build(p, 1, 0, NULL, &cross))) return 1;
  p->stat |= S_GEN | sol | dirs(p);
  char *f = xb_alloc(strlen(p->name) + 5);
  sprintf(f, "%s.mat", p->name);
  int ok = write_lp(p->lp, f);
  if (!ok) xb_err(p, 8, 0, "cannot write %s", f);
  xb_free(f);
  return !ok;
}

/* Writes the problem in LP (format 1) or MPS (format 2) to the file. */
int XPRBexportprob(prob *p, int format, const char *name)
{
  if (!p) return xb_err(NULL, 1, 0, "invalid problem");
  if (format != 1 && format != 2) return xb_err(p, 2, 0, "invalid file format %d", format);
  for (int i = 0; i < p->vars.n; i++)
    if (((var *)p->vars.a[i])->type == T_PI) { xb_err(p, 6, 1, "partial integers are written as integers up to their limit"); break; }
  if (qobj(p)) return xb_err(p, 6, 0, "a quadratic objective can't be written by the solver");
  int cross = 0;
  lprec *lp = build(p, 1, 0, NULL, &cross);
  if (!lp) return 1;
  char *f = fname(p, name, format == 1 ? ".lp" : ".mps");
  int ok = format == 1 ? write_lp(lp, f) : write_freemps(lp, f);
  if (!ok) xb_err(p, 8, 0, "cannot write %s", f);
  xb_free(f);
  delete_lp(lp);
  return !ok;
}

/* Writes the directives, a line each: PR name priority, UP name, DN name, PU / PD name value. */
int XPRBwritedir(prob *p, const char *name)
{
  static const char *dn[] = {"", "PR", "UP", "DN", "PU", "PD"};
  if (!p) return xb_err(NULL, 1, 0, "invalid problem");
  char *f = fname(p, name, ".lst");
  FILE *o = fopen(f, "w");
  if (!o) { xb_err(p, 8, 0, "cannot write %s", f); xb_free(f); return 1; }
  xb_free(f);
  for (int i = 0; i < p->vars.n; i++) {
    var *v = p->vars.a[i];
    if (v->prio) fprintf(o, "PR %s %d\n", v->name, v->prio);
    if (v->dir) fprintf(o, "%s %s", dn[v->dir], v->name);
    if (v->dir > 3) { fprintf(o, " "); fprintf(o, p->realfmt, v->dirval); }
    if (v->dir) fprintf(o, "\n");
  }
  fclose(o);
  return 0;
}

/* ---- bases: the sizes and lp_solve's statuses of the rows and columns ---- */
typedef struct { prob *p; int n; int b[]; } basis;

void **XPRBsavebasis(prob *p)
{
  if (!p) { xb_err(NULL, 1, 0, "invalid problem"); return NULL; }
  int n = p->lp && !p->qp ? 1 + get_Nrows(p->lp) + get_Ncolumns(p->lp) : 0;
  basis *b = n ? xb_alloc(sizeof *b + n * sizeof *b->b) : NULL;
  if (!b || !get_basis(p->lp, b->b, TRUE)) { xb_free(b); xb_err(p, 7, 0, "problem %s has no basis", p->name); return NULL; }
  b->p = p; b->n = n;
  return (void **)b;
}

/* The next solve of the basis's problem starts from it, if its rows and columns still fit. */
int XPRBloadbasis(void **h)
{
  basis *b = (basis *)h;
  if (!b) return xb_err(NULL, 1, 0, "invalid basis");
  xb_free(b->p->bas);
  b->p->bas = xb_alloc((b->n + 1) * sizeof *b->b);
  b->p->bas[0] = b->n;
  memcpy(b->p->bas + 1, b->b, b->n * sizeof *b->b);
  return 0;
}

void XPRBdelbasis(void **h) { xb_free(h); }

/* ---- the optimizer problem: the place of the problem's solver model, handed to callbacks ---- */
void *XPRBgetXPRSprob(prob *p)
{
  if (!p) { xb_err(NULL, 1, 0, "invalid problem"); return NULL; }
  return &p->lp;
}

int XPRBbegincb(prob *p, void *op)
{
  if (!p || op != (void *)&p->lp) return xb_err(p, 2, 0, "not the optimizer problem of this problem");
  p->incb = 1;
  return 0;
}

int XPRBendcb(prob *p)
{
  if (!p || !p->incb) return xb_err(p, 2, 0, "no callback was begun");
  p->incb = 0;
  return 0;
}

/* ---- IIS of the LP relaxation: a deletion filter over the rows, then the column bounds ---- */
static lprec *feas_lp(prob *p, int *cross)
{
  lprec *lp = build(p, 0, 0, NULL, cross);
  if (!lp) return NULL;
  double *o = calloc(get_Ncolumns(lp) + 1, sizeof *o);
  set_obj_fn(lp, o);
  free(o);
  set_presolve(lp, PRESOLVE_NONE, 0);
  return lp;
}

static int infeas(lprec *lp) { return solve(lp) == INFEASIBLE; }

int XPRBgetnumiis(prob *p)
{
  if (!p) return xb_err(NULL, 1, 0, "invalid problem"), 0;
  int cross = 0;
  lprec *lp = feas_lp(p, &cross);
  int n = lp && (cross || infeas(lp));
  if (lp) delete_lp(lp);
  return n;
}

/* Relaxes a row (both its sides) or a bound; restores it if the rest becomes feasible. */
static int needed(lprec *lp, int row, int col, int upper)
{
  double lo = row ? get_rh_lower(lp, row) : get_lowbo(lp, col), up = row ? get_rh_upper(lp, row) : get_upbo(lp, col);
  if (row) set_rh_lower(lp, row, -1e30), set_rh_upper(lp, row, 1e30);
  else if (upper) set_upbo(lp, col, 1e30);
  else set_lowbo(lp, col, -1e30);
  if (infeas(lp)) return 0;
  if (row) set_rh_upper(lp, row, up), set_rh_lower(lp, row, lo);
  else set_bounds(lp, col, lo, up);
  return 1;
}

int XPRBgetmiiis(prob *p, void ***pv, int *nv, void ***pc, int *nc, void ***ps, int *ns, int num)
{
  *pv = *pc = *ps = NULL;
  *nv = *nc = *ns = 0;
  if (!p) return xb_err(NULL, 1, 0, "invalid problem");
  int cross = 0;
  lprec *lp = feas_lp(p, &cross);
  if (!lp) return 1;
  if (num != 1 || !(cross || infeas(lp))) { delete_lp(lp); return xb_err(p, 9, 1, "problem %s has no IIS number %d", p->name, num); }
  vec vs = {0}, cs = {0};
  for (int i = 0; i < p->vars.n; i++) {
    var *v = p->vars.a[i];
    if (cross && low(v, 0) > v->ub) { vec_push(&vs, v); break; }
  }
  for (int i = 0; !cross && i < p->ctrs.n; i++) {
    ctr *c = p->ctrs.a[i];
    int in = c->row >= 0 && needed(lp, c->row + 1, 0, 0);
    if (c->row2 >= 0) in |= needed(lp, c->row2 + 1, 0, 0);
    if (in) vec_push(&cs, c);
  }
  for (int i = 0; !cross && i < p->vars.n; i++) {
    var *v = p->vars.a[i];
    int in = get_lowbo(lp, v->col + 1) > -1e30 && needed(lp, 0, v->col + 1, 0);
    if ((get_upbo(lp, v->col + 1) < 1e30 && needed(lp, 0, v->col + 1, 1)) || in) vec_push(&vs, v);
  }
  delete_lp(lp);
  *pv = vs.a; *nv = vs.n;
  *pc = cs.a; *nc = cs.n;
  return 0;
}
