/* Stand-in for the modelling-language runtime's native interface header: what a module (such as
   Mosel/native) builds against to register itself, its I/O drivers, and to reach the
   runtime's values through the function table handed back at registration. */
#ifndef XPRM_NI_H
#define XPRM_NI_H
#include <stddef.h>

/* Type codes: basic type (12 bits) | structure | group flags */
#define XPRM_TYP_NOT 0
#define XPRM_TYP_INT 1
#define XPRM_TYP_REAL 2
#define XPRM_TYP_STRING 3
#define XPRM_TYP_BOOL 4
#define XPRM_TYP_MPVAR 5
#define XPRM_TYP_LINCTR 6
#define XPRM_TYP_ANY 9        /* the union of the basic types */
#define XPRM_TYP_MPPROB 10    /* mpproblem */
#define XPRM_TYP_USER 16      /* first code of the model's own types (records) */
#define XPRM_STR_CONST 0x0000
#define XPRM_STR_REF 0x1000
#define XPRM_STR_ARR 0x2000
#define XPRM_STR_SET 0x3000
#define XPRM_STR_LIST 0x4000
#define XPRM_STR_PROC 0x5000
#define XPRM_STR_UNION 0x6000
#define XPRM_STR_MEM 0x7000
#define XPRM_STR_REC 0xA000
#define XPRM_STR_PROB 0xB000
#define XPRM_GRP_DYN 0x20000
#define XPRM_GRP_GEN 0x40000
#define XPRM_GRP_FIN 0x80000
#define XPRM_TYP(c) ((c) & 0xfff)
#define XPRM_STR(c) ((c) & 0x1f000)

/* Type properties */
#define XPRM_TPROP_NAME 0
#define XPRM_TPROP_FEAT 1
#define XPRM_TPROP_EXP 2
#define XPRM_TPROP_NBELT 5

/* File open modes */
#define XPRM_F_BINARY 0x01
#define XPRM_F_WRITE 0x02
#define XPRM_F_APPEND 0x04
#define XPRM_F_ERROR 0x08
#define XPRM_F_LINBUF 0x10
#define XPRM_F_INIT 0x20      /* opened for an initializations block; a driver that clears it does
                                 the block itself through initfrom/initto */
#define XPRM_F_SILENT 0x40

typedef union {
  int integer;
  double real;
  const char *string;
  int boolean;
  void *ref;
  size_t size;
} XPRMalltypes;

typedef struct xr_ctx *XPRMctx;

/* An I/O driver: "name:rest" file names go to it. */
typedef struct {
  const char *name, *info;
  void *(*open)(XPRMctx ctx, int *mode, const char *fname, int *enc);
  int (*close)(XPRMctx ctx, void *stream, int mode);
  int (*read)(XPRMctx ctx, void *stream, char *buf, unsigned int size);   /* bytes, 0 at end, <0 error */
  int (*write)(XPRMctx ctx, void *stream, char *buf, unsigned int size);  /* <0 error */
  int (*initfrom)(XPRMctx ctx, void *stream, int nbrec, const char **labels, int *types, void **adrs, int *nbread);
  int (*initto)(XPRMctx ctx, void *stream, int nbrec, const char **labels, int *types, void **adrs);
} XPRMiodrv;

/* What else a module declares: a procedure ('p': text = parameter types, type = return type), a
   constant ('c': type, val), a type ('t': type = its property flags) or a parameter ('r': text =
   description, type, val = default). */
typedef struct { int kind; const char *name, *text; int type; XPRMalltypes val; } XPRMdsoitem;

typedef struct {
  const char *name;
  int version;
  int nbdrv;
  const XPRMiodrv *drivers;
  int nbitems;                    /* optional from here on */
  const XPRMdsoitem *items;
  int (*getparam)(XPRMctx ctx, const char *name, XPRMalltypes *val);   /* a parameter's value in a model */
} XPRMmoddesc;

/* The runtime's functions a module calls (its native interface). Objects are the runtime's own
   set, array, list and record references. */
typedef struct {
  int (*getparam)(XPRMctx ctx, int parnum, XPRMalltypes *val);
  int (*getsetsize)(void *set);
  int (*getsettype)(void *set);
  int (*getfirstsetndx)(void *set);
  int (*getlastsetndx)(void *set);
  int (*addelset)(XPRMctx ctx, void *set, XPRMalltypes *val, int *ndx);
  void *(*getelsetval)(XPRMctx ctx, void *set, int ndx, XPRMalltypes *val);
  void (*fnlset)(XPRMctx ctx, void *set);
  int (*getarrval)(void *arr, int *ind, XPRMalltypes *val);
  int (*setarrval)(XPRMctx ctx, void *arr, int *ind, XPRMalltypes *val);
  void (*getarrsets)(void *arr, void **sets);
  int (*getarrdim)(void *arr);
  int (*getarrtype)(void *arr);
  int (*getarrsize)(void *arr);
  int (*getfirstarrentry)(void *arr, int *ind);
  int (*getnextarrentry)(void *arr, int *ind);
  int (*getfirstarrtruentry)(void *arr, int *ind);
  int (*getnextarrtruentry)(void *arr, int *ind);
  int (*cmpindices)(int nbdim, int *ind1, int *ind2);
  int (*beginarrinit)(XPRMctx ctx, void *arr);
  int (*endarrinit)(XPRMctx ctx, void *arr, int status);
  int (*gettypeprop)(XPRMctx ctx, int code, int what, XPRMalltypes *val);
  const char *(*regstring)(XPRMctx ctx, const char *s);
  void (*dispmsg)(XPRMctx ctx, const char *text);
  void (*setioerrmsg)(XPRMctx ctx, const char *msg, int code);
  void *(*newref)(XPRMctx ctx, int type, void *ref);
  void (*delref)(XPRMctx ctx, int type, void *ref);
  int (*getlistsize)(void *list);
  void *(*getnextlistelt)(void *list, void *prev, int *type, XPRMalltypes *val);
  int (*addellist)(XPRMctx ctx, void *list, int type, XPRMalltypes *val);
  void *(*getnextfield)(XPRMctx ctx, void *prev, int code, const char **name, int *type, int *num);
  void (*getfieldval)(XPRMctx ctx, int code, void *rec, int num, XPRMalltypes *val);
  int (*setfieldval)(XPRMctx ctx, int code, void *rec, int num, XPRMalltypes *val);
  void *(*getdbgctx)(XPRMctx ctx);   /* debugger context of the model running in ctx, or NULL */
  /* Values sent by a caller for one initializations item: begin, XPRMcb_send*, end (returns the
     number of values read, <0 on error). */
  void *(*cbbegin)(XPRMctx ctx, int type, void *adr);
  int (*cbend)(XPRMctx ctx, void *cb);
} XPRMnitable;

/* Registers (or replaces) a module and its drivers; returns the native interface, NULL on failure. */
const XPRMnitable *XPRMregmod(const XPRMmoddesc *desc);

#endif
