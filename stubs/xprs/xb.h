/* Shared declarations of the small working replacement for the native modelling layer "xprs"
 * (xprs.c: library, memory, messages, errors, problems, names; model.c: expressions, variables,
 * constraints, index sets; objs.c: SOS, cuts, solutions, solution files; solve.c: solving through
 * lp_solve, results, export, bases, IIS; qp.c: a quadratic objective solved through CLP). */
#include <stddef.h>
#include <stdint.h>
#pragma GCC visibility push(hidden)     /* only the entry points are exported */

#define XB_INF 1e20
enum { T_PL, T_BV, T_UI, T_PI, T_SC, T_SI };            /* variable types, as BCLconstant */
enum { R_N, R_L, R_G, R_E, R_R };                       /* relation types XPRB_N .. XPRB_R */
enum { K_VAR = 1, K_CTR = 3, K_SOS = 4, K_IDX = 5 };    /* kinds of named objects */
enum { S_GEN = 1, S_DIR = 2, S_MOD = 4, S_SOL = 8 };    /* problem status bits */

typedef struct prob prob;
typedef struct var var;
typedef void (*msgcb)(prob *, void *, const char *);
typedef void (*errcb)(prob *, void *, int, int, const char *);
typedef void (*delvarcb)(prob *, void *, var *, void *);

typedef struct { int n, cap; void **a; } vec;
typedef struct hent { struct hent *next; int kind; char *key; void *obj; } hent;
typedef struct { int size, n; hent **b; } dict;
typedef struct { char *s; size_t n, cap; } sbuf;

/* Every named object starts with its problem and its name. */
typedef struct { prob *p; char *name; } obj;

/* A term c*v*w: v NULL is the constant, w NULL a linear term, both set a quadratic term. */
typedef struct { var *v, *w; double c; } term;
typedef struct { int n, cap; term *t; } expr;

struct var {
  prob *p; char *name; long seq;
  int type, col, prio, dir;
  double lb, ub, lim, dirval, sol, rc, rng[6];
};
typedef struct ctr {
  prob *p; char *name; expr e;          /* relation: e REL 0, so the RHS is -constant */
  int type, row, row2, modcut, delayed, incvars, ind;
  var *indvar;
  double lo, hi, dual, rng[6];          /* lo/hi: bounds of a range constraint's terms */
} ctr;
typedef struct idxset { prob *p; char *name; vec el; dict d; } idxset;
typedef struct sos { prob *p; char *name; expr e; int type, prio, dir; double dirval; } sos; /* e: v with its reference value */
typedef struct cut { prob *p; expr e; int type, id, added; } cut;   /* added: a row of the next solve */
typedef struct sol { prob *p; expr e; } sol;                        /* e: v with its value */

struct prob {
  char *name; dict names;
  vec vars, ctrs, idxs, soss, cuts, sols, starts;   /* starts: MIP starts of the next MIP solve */
  ctr *obj, *ownobj;
  int sense, msglevel, colorder, idxdict, stat, lpstat, mipstat, seq[6], cutmode, incb, qp;
  int *bas;                                 /* a loaded basis: its size, then lp_solve's statuses */
  char realfmt[32];
  double objval;
  msgcb mcb; void *mdata; errcb ecb; void *edata; delvarcb dcb; void *ddata;
  void *lp;                                 /* the lp_solve model of the last matrix load */
};

/* xprs.c */
void *xb_alloc(size_t n);
void *xb_realloc(void *p, size_t n);
void xb_free(void *p);
char *xb_strdup(const char *s);
void vec_push(vec *v, void *x);
int vec_find(vec *v, void *x);
void vec_del(vec *v, int i);
void dict_init(dict *d, int size);
void dict_free(dict *d);
void *dict_get(dict *d, int kind, const char *key);
void dict_put(dict *d, int kind, const char *key, void *obj);
void dict_del(dict *d, int kind, const char *key);
void sb_add(sbuf *b, const char *fmt, ...);
void sb_num(sbuf *b, const char *fmt, double x);
const char *xb_fmt(prob *p);
int xb_err(prob *p, int num, int war, const char *fmt, ...);
void xb_out(prob *p, int level, const char *s);
char *xb_name(prob *p, int kind, const char *name, const char *prefix, void *obj);
void xb_mod(prob *p);
int xb_setdir(prob *p, int *prio, int *dir, double *dirval, int type, double x);

/* model.c */
void expr_clear(expr *e);
void expr_copy(expr *to, const expr *from);
void expr_set(expr *e, var *v, var *w, double c, int add);
void pair_set(expr *e, var *v, double c);
double expr_eval(const expr *e, int withconst);
double expr_const(const expr *e);
int expr_degree(const expr *e);
void expr_str(sbuf *b, const char *fmt, const expr *e, int type, double rhs);
void ctr_free(ctr *c);
void var_free(var *v);
void idx_free(idxset *x);
double ctr_rhs(const ctr *c);

/* objs.c */
void objs_free(prob *p);

/* solve.c */
void lp_drop(prob *p);
void unsolve(prob *p);
char *fname(prob *p, const char *name, const char *ext);

/* qp.c */
int qp_solve(prob *p, void *lp);
#pragma GCC visibility pop
