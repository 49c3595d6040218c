/* Part of the replacement for the native modelling layer "xprs": a quadratic objective, solved
 * by CLP (Debian coinor-libclp-dev) over the rows and bounds that solve.c built for lp_solve. */
#include <stdlib.h>
#include <float.h>
#include <lpsolve/lp_lib.h>
#include <coin/Clp_C_Interface.h>
#include "xb.h"

static double inf(double x) { return x >= 1e30 ? DBL_MAX : x <= -1e30 ? -DBL_MAX : x; }

/* Minimises s * objective (s -1 for a maximisation) with CLP, which takes the quadratic part as
 * 1/2 x'Qx from one half of Q by columns; takes back values, reduced costs and duals. Returns
 * lp_solve's code for the result. */
int qp_solve(prob *p, void *model)
{
  lprec *lp = model;
  int m = get_Nrows(lp), n = get_Ncolumns(lp), nz = 0, k = 0, nq = p->obj->e.n + 1, na = get_nonzeros(lp) + 1;
  double s = p->sense == 1 ? -1 : 1, *cv = malloc((m + 1) * sizeof *cv), *val = malloc(na * sizeof *val);
  double *qe = malloc(nq * sizeof *qe), *lo = malloc(n * sizeof *lo), *up = malloc(n * sizeof *up);
  double *obj = malloc(n * sizeof *obj), *rl = malloc((m + 1) * sizeof *rl), *ru = malloc((m + 1) * sizeof *ru);
  int *cr = malloc((m + 1) * sizeof *cr), *st = malloc((n + 1) * sizeof *st), *qs = malloc((n + 1) * sizeof *qs);
  int *ix = malloc(na * sizeof *ix), *qc = malloc(nq * sizeof *qc);
  for (int j = 1; j <= n; j++) {
    st[j - 1] = nz;
    for (int i = 0, c = get_columnex(lp, j, cv, cr); i < c; i++)
      if (cr[i]) ix[nz] = cr[i] - 1, val[nz++] = cv[i];
    obj[j - 1] = s * get_mat(lp, 0, j);
    lo[j - 1] = inf(get_lowbo(lp, j)); up[j - 1] = inf(get_upbo(lp, j));
  }
  st[n] = nz;
  for (int i = 1; i <= m; i++) rl[i - 1] = inf(get_rh_lower(lp, i)), ru[i - 1] = inf(get_rh_upper(lp, i));
  for (int j = 0; j < n; j++) {         /* column j: the terms whose lower column is j */
    qs[j] = k;
    for (int i = 0; i < p->obj->e.n; i++) {
      term t = p->obj->e.t[i];
      int a = t.w && t.v->col < t.w->col ? t.v->col : t.w ? t.w->col : -1, b = t.w ? t.v->col + t.w->col - a : -1;
      if (a == j) qc[k] = b, qe[k++] = s * t.c * (a == b ? 2 : 1);
    }
  }
  qs[n] = k;
  Clp_Simplex *c = Clp_newModel();
  Clp_setLogLevel(c, 0);
  Clp_loadProblem(c, n, m, st, ix, val, lo, up, obj, rl, ru);
  Clp_loadQuadraticObjective(c, n, qs, qc, qe);
  Clp_primal(c, 0);
  int r = Clp_status(c);
  if (r == 0) {
    double *x = Clp_primalColumnSolution(c), *d = Clp_dualRowSolution(c), *rc = Clp_dualColumnSolution(c);
    for (int i = 0; i < p->vars.n; i++) {
      var *v = p->vars.a[i];
      v->sol = x[v->col]; v->rc = s * rc[v->col];
    }
    for (int i = 0; i < p->ctrs.n; i++) {
      ctr *q = p->ctrs.a[i];
      if (q->row >= 0) q->dual = s * d[q->row];
    }
    p->objval = expr_eval(&p->obj->e, 1);
    p->stat |= S_SOL;
  }
  Clp_deleteModel(c);
  free(cv); free(val); free(qe); free(lo); free(up); free(obj); free(rl); free(ru); free(cr); free(st); free(qs); free(ix); free(qc);
  return r == 0 ? OPTIMAL : r == 1 ? INFEASIBLE : r == 2 ? UNBOUNDED : r == 3 ? SUBOPTIMAL : NUMFAILURE;
}
