/* Internal header of the runtime stand-in (libxprm_rt.so): values, models, streams, data text. */
#ifndef XPRM_RT_H
#define XPRM_RT_H
#include "xprm_ni.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define EXP __attribute__((visibility("default")))

/* Run results (as the C# XPRMRunResult) */
enum { RT_OK = 0, RT_ERROR = 11, RT_EXIT = 12, RT_IOERR = 13, RT_BREAK = 14, RT_STOP = 128 };

typedef struct xr_model xr_model;

/* ---------- values (values.c) ---------- */
typedef struct { char *p; size_t n, cap; } xr_buf;
void xb_add(xr_buf *b, const char *s, size_t n);
void xb_printf(xr_buf *b, const char *fmt, ...);

typedef struct xr_set { int type; int n, cap; XPRMalltypes *e; } xr_set;  /* type: elt typ | GRP flags */
typedef struct xr_lnode { struct xr_lnode *next; int type; XPRMalltypes v; } xr_lnode;
typedef struct xr_list { int type; int n; xr_lnode *first, *last; } xr_list;
typedef struct xr_arr { int type; int dim; xr_set **sets; int n, cap; int *keys; XPRMalltypes *vals; } xr_arr;
typedef struct xr_union { int type; XPRMalltypes v; } xr_union;
typedef struct xr_field { const char *name; int type; } xr_field;
typedef struct xr_type { int code, exp; const char *name; int nf; xr_field *f; struct xr_type *next; } xr_type;
typedef struct xr_rec { xr_type *t; XPRMalltypes f[1]; } xr_rec;
typedef struct xr_mem { void *blkptr; unsigned int size; } xr_mem;
typedef struct xr_var { int num; double sol, rcost; } xr_var;
typedef struct xr_lin { int n; xr_var **v; double *c; double cst; int rel, num; double act, dual; } xr_lin;
typedef struct xr_prob { int status, lpstat, iter, sense; double obj; xr_lin *objctr; } xr_prob;  /* status 0: not solved */

const char *xr_str(const char *s);
int xr_isobj(int code);                 /* value is a reference to an object */
XPRMalltypes xr_new(xr_model *m, int code);
void xr_free(xr_model *m, int code, XPRMalltypes v);
int xr_eq(int typ, XPRMalltypes a, XPRMalltypes b);
int set_find(xr_set *s, XPRMalltypes v);
int set_add(xr_set *s, XPRMalltypes v);
xr_arr *arr_new(int type, int dim, xr_set **sets);
int arr_get(xr_arr *a, const int *ind, XPRMalltypes *v);
XPRMalltypes *arr_slot(xr_arr *a, const int *ind);
int XPRMgetfirstarrentry(void *arr, int *ind);
int XPRMgetnextarrentry(void *arr, int *ind);
void lst_add(xr_list *l, int type, XPRMalltypes v);
xr_type *xr_findtype(xr_model *m, int code);
void xr_fmt(xr_model *m, xr_buf *b, int code, XPRMalltypes v, int data);
unsigned xr_hash(const char *s, size_t n);

/* ---------- streams and drivers (streams.c) ---------- */
typedef struct xr_ctx { xr_model *model; char ioerr[512]; } xr_ctx;
typedef struct xr_stream { const XPRMiodrv *drv; void *h; int mode; xr_ctx *ctx; } xr_stream;
extern xr_ctx xr_gctx;
extern const XPRMnitable xr_ni;
xr_stream *xs_open(xr_ctx *ctx, const char *name, int mode);
int xs_read(xr_stream *s, char *buf, int size);
int xs_write(xr_stream *s, const char *buf, size_t size);
int xs_close(xr_stream *s);
char *xs_readall(xr_ctx *ctx, const char *name, int mode, size_t *len);
void xr_msg(xr_ctx *ctx, int err, const char *fmt, ...);
int xr_out(xr_ctx *ctx, int err, const char *buf, size_t n);
int xr_pathcheck(const char *str, char *path, int rlen, int acc);
void xr_finish_streams(void);
int xr_hasmod(const char *name);
const XPRMmoddesc *xr_nextmod(const XPRMmoddesc *prev);
extern const XPRMmoddesc xr_lpsmod;   /* the runtime's own solver module (solve.c) */

/* ---------- models (lang.c, run.c) ---------- */
typedef struct xr_proc { int type, nbpar; const char *partyp; int line; struct xr_proc *next; } xr_proc;
typedef struct xr_ident {
  const char *name;
  int code, kind;                /* kind: K_PARAM, K_CONST, K_VAR, K_PROC */
  XPRMalltypes val, def;         /* value; default of a parameter or constant */
  int dim, dyn, size, req, line;
  struct xr_ident **idx;         /* index sets of an array */
  xr_proc *proc;
  int nann; const char **ann;    /* annotations: name, value pairs */
  struct xr_ident *next;
} xr_ident;
enum { K_PARAM, K_CONST, K_VAR, K_PROC };

typedef struct xr_expr {         /* literal, reference (ident[(indices)][.field]) or product */
  int kind;                      /* E_LIT, E_REF, E_MUL */
  int code; XPRMalltypes v;      /* literal */
  xr_ident *id; int n; struct xr_expr *a; int fld;
  struct xr_expr *next;
} xr_expr;
enum { E_LIT, E_REF, E_MUL };

typedef struct xr_stmt {
  int kind, line;                /* S_INITFROM, S_INITTO, S_CTR, S_MAX, S_MIN, S_WRITE, S_WRITELN, S_EXIT */
  xr_expr *e, *lin;              /* arguments / target; linear terms */
  int rel;                       /* 0 none, 'L' <=, 'G' >=, 'E' = */
  const char *file;
  int n; xr_ident **ids; const char **labels;
  struct xr_stmt *next;
} xr_stmt;
enum { S_INITFROM, S_INITTO, S_CTR, S_MAX, S_MIN, S_WRITE, S_WRITELN, S_EXIT };

struct xr_model {
  xr_ctx ctx;
  const char *name, *syscom, *usrcom, *srcname;
  int version, id, ntypes, nst, nuses;
  size_t size; time_t date;
  xr_ident *ids; xr_type *types; xr_stmt *st;
  const char **uses;
  xr_stream *ds[3];              /* default streams: input, output, error */
  int running, stop, status, exitcode;
  void *dbgctx;
  xr_prob main, *sel;            /* the main problem; the problem selected for solution queries */
  int nann; const char **ann;    /* the model's own annotations: name, value pairs */
  int nlndx, *lndx, cur;         /* line indices 1..nlndx: their source lines; the current one */
  char *brk;                     /* breakpoints by line index */
  struct xr_model *next;
};

xr_model *xr_parse(const char *text, int bim, const char *srcname, int *err, xr_buf *norm);
void xr_freemodel(xr_model *m);
xr_ident *xr_findid(xr_model *m, const char *name);
void xr_initvals(xr_model *m);
void xr_freevals(xr_model *m);
int xr_solve(xr_model *m, xr_lin *obj, int sense);

/* ---------- data text (data.c) ---------- */
typedef struct { int kind; XPRMalltypes v; } xr_tok;   /* kind: 'i','r','s','w' (word) or a control char */
typedef struct { xr_tok *t; int n, cap, pos; } xr_toks;
void xt_push(xr_toks *ts, int kind, XPRMalltypes v);
int xr_tokenize(const char *s, xr_toks *ts);
int xr_byunion(int code);
int xr_readinit(xr_model *m, xr_toks *ts, int code, XPRMalltypes *slot);
int xr_initfromtext(xr_model *m, const char *text, int n, xr_ident **ids, const char **labels);
void xr_inittotext(xr_model *m, xr_buf *b, int n, xr_ident **ids, const char **labels);

#endif
