/* Runtime stand-in (libxprm_rt.so): the problem of a model - its linear constraints and
   objective handed to lp_solve by maximize/minimize and by export (LP or MPS through the
   drivers) - its status and solution values, problem selection, and the runtime's own solver
   module "mmlpsolve". */
#include "rt.h"
#include <lpsolve/lp_lib.h>

enum { PB_SOL = 1, PB_OPT = 2, PB_UNF = 4, PB_INF = 6, PB_UNB = 8, PB_OTH = 10 };

typedef struct { int n; void **o; char **name; } xr_objs;

static void walk(xr_model *m, xr_objs *r, int typ, int code, XPRMalltypes v, xr_buf *b)
{
  size_t n = b->n;
  int s = XPRM_STR(code);
  xr_type *t = xr_findtype(m, code);
  if (XPRM_TYP(code) == typ && (s == XPRM_STR_ARR || s == XPRM_STR_REF)) {
    xr_arr *a = s == XPRM_STR_ARR ? v.ref : NULL;
    for (int i = 0; i < (a ? a->n : 1); i++, b->n = n) {
      for (int k = 0; a && k < a->dim; k++) {
        xb_add(b, k ? "," : "(", 1);
        xr_fmt(m, b, a->sets[k]->type, a->sets[k]->e[a->keys[i * a->dim + k] - 1], 0);
      }
      if (a) xb_add(b, ")", 1);
      r->o = realloc(r->o, (r->n + 1) * sizeof *r->o);
      r->name = realloc(r->name, (r->n + 1) * sizeof *r->name);
      r->o[r->n] = a ? a->vals[i].ref : v.ref;
      r->name[r->n++] = strdup(b->p);
    }
  } else if (t && s == XPRM_STR_REF && v.ref)
    for (int i = 0; i < t->nf; i++, b->n = n) {
      xb_printf(b, ".%s", t->f[i].name);
      walk(m, r, typ, t->f[i].type, ((xr_rec *)v.ref)->f[i], b);
    }
}

/* Every mpvar (typ XPRM_TYP_MPVAR) or linctr of the model - also in arrays and records - with its
   name, in declaration order. */
static void objs(xr_model *m, int typ, xr_objs *r)
{
  xr_buf b = { 0 };
  memset(r, 0, sizeof *r);
  for (xr_ident *id = m->ids; id; id = id->next)
    if (id->kind == K_VAR) {
      b.n = 0;
      xb_add(&b, id->name, strlen(id->name));
      walk(m, r, typ, id->code, id->val, &b);
    }
  free(b.p);
}

static void freeobjs(xr_objs *r)
{
  for (int i = 0; i < r->n; i++) free(r->name[i]);
  free(r->o);
  free(r->name);
}

/* The problem: constraints are the linctrs with a relation; columns the mpvars they or the
   objective use. Numbers the rows and columns (-1 when not in the problem). */
static lprec *build(xr_model *m, xr_lin *obj, int sense, xr_objs *v, xr_objs *c)
{
  int nv = 0, nc = 0;
  lprec *lp;
  objs(m, XPRM_TYP_MPVAR, v);
  objs(m, XPRM_TYP_LINCTR, c);
  for (int i = 0; i < v->n; i++) ((xr_var *)v->o[i])->num = -1;
  for (int i = 0; i <= c->n; i++) {
    xr_lin *l = i < c->n ? c->o[i] : obj;
    if (l && (l->rel || l == obj))
      for (int k = 0; k < l->n; k++) l->v[k]->num = 0;
  }
  for (int i = 0; i < v->n; i++)
    if (!((xr_var *)v->o[i])->num) ((xr_var *)v->o[i])->num = nv++;
  if (!(lp = make_lp(0, nv))) return NULL;
  set_verbose(lp, NEUTRAL);
  set_lp_name(lp, (char *)m->name);
  for (int i = 0; i < v->n; i++)
    if (((xr_var *)v->o[i])->num >= 0) set_col_name(lp, ((xr_var *)v->o[i])->num + 1, v->name[i]);
  set_add_rowmode(lp, TRUE);
  for (int i = 0; i < c->n; i++) {
    xr_lin *l = c->o[i];
    int *col = malloc((l->n + 1) * sizeof(int));
    l->num = l->rel ? nc++ : -1;
    for (int k = 0; k < l->n; k++) col[k] = l->v[k]->num + 1;
    if (l->rel) add_constraintex(lp, l->n, l->c, col, l->rel == 'L' ? LE : l->rel == 'G' ? GE : EQ, -l->cst);
    if (l->rel) set_row_name(lp, nc, c->name[i]);
    free(col);
  }
  set_add_rowmode(lp, FALSE);
  if (obj) {
    int *col = malloc((obj->n + 1) * sizeof(int));
    for (int k = 0; k < obj->n; k++) col[k] = obj->v[k]->num + 1;
    set_obj_fnex(lp, obj->n, obj->c, col);
    set_rh(lp, 0, obj->cst);
    free(col);
    for (int i = 0; i < c->n; i++)
      if (c->o[i] == obj && !obj->rel) set_row_name(lp, 0, c->name[i]);
  }
  if (sense < 0) set_maxim(lp);
  return lp;
}

int xr_solve(xr_model *m, xr_lin *obj, int sense)
{
  xr_objs v, c;
  lprec *lp = build(m, obj, sense, &v, &c);
  REAL *x = NULL, *d = NULL, *df, *dt;
  int r = lp ? solve(lp) : NOMEMORY, nrows = lp ? get_Nrows(lp) : 0;
  xr_prob *p = &m->main;
  p->lpstat = r;
  p->status = r == OPTIMAL ? PB_OPT | PB_SOL : r == SUBOPTIMAL ? PB_UNF | PB_SOL : r == INFEASIBLE ? PB_INF : r == UNBOUNDED ? PB_UNB : PB_OTH;
  p->iter = lp ? (int)get_total_iter(lp) : 0;
  p->objctr = obj;
  p->sense = sense;
  p->obj = (p->status & PB_SOL) ? get_objective(lp) : 0;
  if (p->status & PB_SOL) {
    get_ptr_variables(lp, &x);
    get_ptr_sensitivity_rhs(lp, &d, &df, &dt);
  }
  for (int i = 0; i < v.n; i++) {
    xr_var *var = v.o[i];
    var->sol = x && var->num >= 0 ? x[var->num] : 0;
    var->rcost = d && var->num >= 0 ? d[nrows + var->num] : 0;
  }
  for (int i = 0; i < c.n; i++) {
    xr_lin *l = c.o[i];
    l->act = 0;
    for (int k = 0; k < l->n; k++) l->act += l->c[k] * l->v[k]->sol;
    l->dual = d && l->num >= 0 ? d[l->num] : 0;
  }
  if (lp) delete_lp(lp);
  freeobjs(&v);
  freeobjs(&c);
  if (!lp) xr_msg(&m->ctx, 1, "Out of memory while solving.\n");
  return lp ? RT_OK : RT_ERROR;
}

/* ---------- status and solution values ---------- */
EXP int XPRMgetprobstat(void *model) { int s = ((xr_model *)model)->sel->status; return s ? s : PB_UNF; }
EXP double XPRMgetobjval(void *model) { return ((xr_model *)model)->sel->obj; }
EXP double XPRMgetvsol(void *model, void *var) { return ((xr_var *)var)->sol; }
EXP double XPRMgetrcost(void *model, void *var) { return ((xr_var *)var)->rcost; }
EXP int XPRMgetvarnum(void *model, void *var) { return ((xr_var *)var)->num; }
EXP double XPRMgetact(void *model, void *ctr) { return ((xr_lin *)ctr)->act; }
EXP double XPRMgetcsol(void *model, void *ctr) { return ((xr_lin *)ctr)->act + ((xr_lin *)ctr)->cst; }
EXP double XPRMgetslack(void *model, void *ctr) { return -((xr_lin *)ctr)->cst - ((xr_lin *)ctr)->act; }
EXP double XPRMgetdual(void *model, void *ctr) { return ((xr_lin *)ctr)->dual; }
EXP int XPRMgetctrnum(void *model, void *ctr) { return ((xr_lin *)ctr)->num; }

/* Code 0 with no problem: the main problem; otherwise an mpproblem of the model. */
EXP int XPRMselectprob(void *model, int code, void *pb)
{
  xr_model *m = model;
  if (!code && !pb) m->sel = &m->main;
  else if (XPRM_TYP(code) == XPRM_TYP_MPPROB && pb) m->sel = pb;
  else return 1;
  return 0;
}

/* The components of a problem type: the stand-in's mpproblem is made of the base problem alone (0). */
EXP void *XPRMgetnextpbcomp(void *model, void *ref, int code, int *type)
{
  static const int base = 0;
  if (ref || XPRM_TYP(code) != XPRM_TYP_MPPROB) return NULL;
  *type = base;
  return (void *)&base;
}

/* ---------- export ---------- */
typedef struct { xr_model *m; xr_stream *s; int err; } xr_exp;

static int expwrite(void *h, char *buf)
{
  xr_exp *e = h;
  if (e->s ? xs_write(e->s, buf, strlen(buf)) : xr_out(&e->m->ctx, 0, buf, strlen(buf))) e->err = 1;
  return !e->err;
}

/* Options "m": MPS, otherwise LP; obj: the objective, 1 (keep) for the one last solved. To the
   model's output stream for an empty file name. 11: no problem, 13: I/O error. */
EXP int XPRMexportprob(void *model, const char *options, const char *fname, void *obj)
{
  xr_model *m = model;
  xr_lin *o = obj == (void *)1 ? m->main.objctr : obj;
  xr_objs v, c;
  xr_exp e = { m, NULL, 0 };
  lprec *lp = build(m, o, o == m->main.objctr ? m->main.sense : 1, &v, &c);
  int r = !lp || (!get_Nrows(lp) && !o) ? 11 : 0;
  if (!r && fname && *fname && !(e.s = xs_open(&m->ctx, fname, XPRM_F_WRITE))) r = 13;
  if (!r && !(options && strchr(options, 'm') ? MPS_writefileex(lp, MPSFIXED, &e, expwrite) : write_lpex(lp, &e, expwrite))) e.err = 1;
  if (e.s && xs_close(e.s)) e.err = 1;
  if (lp) delete_lp(lp);
  freeobjs(&v);
  freeobjs(&c);
  return r ? r : e.err ? 13 : 0;
}

/* ---------- the runtime's own solver module ---------- */
static int lpsparam(XPRMctx ctx, const char *name, XPRMalltypes *val)
{
  xr_prob *p = ctx->model->sel;
  if (!strcmp(name, "lps_status")) val->integer = p->status ? p->lpstat : NOTRUN;
  else if (!strcmp(name, "lps_iter")) val->integer = p->iter;
  else return 1;
  return 0;
}

static const XPRMdsoitem lpsitems[] = {
  { 'p', "maximize", "c", 0 },
  { 'p', "minimize", "c", 0 },
  { 'c', "LPS_OPTIMAL", NULL, XPRM_TYP_INT, { .integer = OPTIMAL } },
  { 'c', "LPS_INFEASIBLE", NULL, XPRM_TYP_INT, { .integer = INFEASIBLE } },
  { 'c', "LPS_UNBOUNDED", NULL, XPRM_TYP_INT, { .integer = UNBOUNDED } },
  { 't', "mpproblem", NULL, 0x203 },
  { 'r', "lps_status", "lp_solve's result of the last solve", XPRM_TYP_INT | 0x1000, { .integer = NOTRUN } },   /* 0x1000: readable */
  { 'r', "lps_iter", "simplex iterations of the last solve", XPRM_TYP_INT | 0x1000 },
};
const XPRMmoddesc xr_lpsmod = { "mmlpsolve", MAJORVERSION * 1000000 + MINORVERSION * 1000 + RELEASE, 0, NULL, sizeof lpsitems / sizeof *lpsitems, lpsitems, lpsparam };
