/* Runtime stand-in (libxprm_rt.so): loading the stand-in's own BIM, running a model (parameters,
   writeln/write, initializations, constraints, exit, stop, reset) under the caller's debugger,
   and the model's identifiers, procedures, types, properties, annotations, dependencies and
   requirements. */
#include "rt.h"
#include <strings.h>

#define BIMVERSION 1000000
static xr_model *models;
static int lastid;

int xr_running(void)
{
  for (xr_model *m = models; m; m = m->next)
    if (m->running) return 1;
  return 0;
}

/* ---------- values of the identifiers ---------- */
void xr_initvals(xr_model *m)
{
  for (xr_ident *id = m->ids; id; id = id->next) {
    int s = XPRM_STR(id->code);
    if (id->kind == K_PARAM || id->kind == K_CONST) id->val = id->def;
    else if (id->kind == K_PROC) id->val.ref = id->proc;
    else if (s == XPRM_STR_ARR) {
      xr_set *sets[16];
      for (int i = 0; i < id->dim; i++) sets[i] = id->idx[i]->val.ref;
      id->val.ref = arr_new(XPRM_TYP(id->code) | (id->dyn ? XPRM_GRP_DYN | XPRM_GRP_GEN : 0), id->dim, sets);
    } else if (s == XPRM_STR_MEM) {
      xr_mem *b = malloc(sizeof *b);
      b->blkptr = calloc(id->size ? id->size : 1, 1);
      b->size = id->size;
      id->val.ref = b;
    } else id->val = xr_new(m, id->code);
  }
}

void xr_freevals(xr_model *m)
{
  for (xr_ident *id = m->ids; id; id = id->next)
    if (id->kind == K_VAR) {
      xr_free(m, id->code, id->val);
      id->val.ref = NULL;
    }
}

/* ---------- loading ---------- */
static int cmpint(const void *a, const void *b) { return *(const int *)a - *(const int *)b; }

/* Line indices 1..nlndx: the source lines of the statements and procedures, in line order. */
static void lineindices(xr_model *m)
{
  int n = 0;
  m->lndx = malloc((m->nst + 1) * sizeof(int));
  for (xr_stmt *st = m->st; st; st = st->next) m->lndx[n++] = st->line;
  for (xr_ident *id = m->ids; id; id = id->next)
    for (xr_proc *pr = id->kind == K_PROC ? id->proc : NULL; pr; pr = pr->next) {
      m->lndx = realloc(m->lndx, (n + 1) * sizeof(int));
      m->lndx[n++] = pr->line;
    }
  qsort(m->lndx, n, sizeof(int), cmpint);
  for (int i = 0; i < n; i++)
    if (!m->nlndx || m->lndx[m->nlndx - 1] != m->lndx[i]) m->lndx[m->nlndx++] = m->lndx[i];
  m->brk = calloc(m->nlndx + 1, 1);
}

static int lineindex(xr_model *m, int line)
{
  for (int i = 0; i < m->nlndx; i++)
    if (m->lndx[i] == line) return i + 1;
  return -1;
}

EXP void *XPRMloadmodsec(const char *bname, const char *intname, const char *options, const char *passfile, const char *privkey, const char *keys)
{
  size_t len;
  char *b = bname ? xs_readall(&xr_gctx, bname, XPRM_F_BINARY, &len) : NULL, *body, *p;
  const char *f[3] = { "", "", "" };
  int err, maj = 0, min = 0, rel = 0;
  xr_model *m = NULL;
  unsigned sum = 0;
  if (!b) return NULL;
  body = strstr(b, "\n\n");
  if (strncmp(b, "XPRMBIM ", 8) || !body || sscanf(b + 8, "%d.%d.%d", &maj, &min, &rel) != 3 || maj * 1000000 > BIMVERSION) {
    xr_msg(&xr_gctx, 1, "'%s' is not a BIM file of this runtime.\n", bname);
    free(b);
    return NULL;
  }
  *body = 0;
  body += 2;
  for (p = strchr(b, '\n'); p; p = strchr(p, '\n')) {   /* header: "key value" lines */
    *p++ = 0;
    if (!strncmp(p, "src ", 4)) f[0] = p + 4;
    else if (!strncmp(p, "sys ", 4)) f[1] = p + 4;
    else if (!strncmp(p, "usr ", 4)) f[2] = p + 4;
    else if (!strncmp(p, "sum ", 4)) sum = (unsigned)strtoul(p + 4, NULL, 16);
  }
  if (sum != xr_hash(body, len - (body - b))) xr_msg(&xr_gctx, 1, "'%s' is a damaged BIM file.\n", bname);
  else if ((m = xr_parse(body, 1, xr_str(f[0]), &err, NULL))) {
    m->srcname = xr_str(f[0]);
    m->syscom = xr_str(f[1]);
    m->usrcom = xr_str(f[2]);
    m->id = ++lastid;
    m->size = len;
    m->date = time(NULL);
    m->sel = &m->main;
    lineindices(m);
    xr_initvals(m);
    m->next = models;
    models = m;
  }
  free(b);
  return m;
}

EXP int XPRMunloadmod(void *model)
{
  xr_model *m = model, **pp;
  if (!m || m->running) return 1;
  for (pp = &models; *pp && *pp != m; pp = &(*pp)->next);
  if (*pp) *pp = m->next;
  for (int i = 0; i < 3; i++)
    if (m->ds[i]) xs_close(m->ds[i]);
  free(m->lndx);
  free(m->brk);
  xr_freemodel(m);
  return 0;
}

/* ---------- running ---------- */
static int ev(xr_model *m, xr_expr *e, XPRMalltypes *v)
{
  int code = e->code;
  if (e->kind == E_LIT) { *v = e->v; return code; }
  *v = e->id->val;
  if (e->n) {
    xr_arr *a = v->ref;
    int ind[16], i = 0;
    for (xr_expr *x = e->a; x; x = x->next, i++) {
      XPRMalltypes iv;
      int c = ev(m, x, &iv);
      if (c < 0) return -1;
      if (XPRM_TYP(a->sets[i]->type) == XPRM_TYP_REAL && XPRM_TYP(c) == XPRM_TYP_INT) iv.real = iv.integer;
      if (!(ind[i] = set_find(a->sets[i], iv))) {
        xr_msg(&m->ctx, 1, "Index %d of '%s' is not in its set.\n", i + 1, e->id->name);
        return -1;
      }
    }
    if (arr_get(a, ind, v)) {
      xr_msg(&m->ctx, 1, "Entry of '%s' does not exist.\n", e->id->name);
      return -1;
    }
  }
  if (e->fld >= 0) *v = ((xr_rec *)v->ref)->f[e->fld];
  return code;
}

static double num(int code, XPRMalltypes v) { return XPRM_TYP(code) == XPRM_TYP_REAL ? v.real : v.integer; }

static int ctr(xr_model *m, xr_stmt *st)
{
  XPRMalltypes v;
  xr_lin *l;
  if (ev(m, st->e, &v) < 0) return RT_ERROR;
  l = v.ref;
  l->n = 0;
  l->cst = 0;
  l->rel = st->rel;
  for (xr_expr *t = st->lin; t; t = t->next) {
    double c = t->v.real;
    xr_var *var = NULL;
    for (xr_expr *f = t->a; f; f = f->next) {
      int code = ev(m, f, &v);
      if (code < 0) return RT_ERROR;
      if (XPRM_TYP(code) == XPRM_TYP_LINCTR) {
        xr_msg(&m->ctx, 1, "Line %d: constraints cannot be terms of a constraint.\n", st->line);
        return RT_ERROR;
      }
      if (XPRM_TYP(code) != XPRM_TYP_MPVAR) c *= num(code, v);
      else if (var) {
        xr_msg(&m->ctx, 1, "Line %d: the expression is not linear.\n", st->line);
        return RT_ERROR;
      } else var = v.ref;
    }
    int i = 0;
    while (var && i < l->n && l->v[i] != var) i++;
    if (!var) l->cst += c;
    else if (i < l->n) l->c[i] += c;
    else {
      l->v = realloc(l->v, (l->n + 1) * sizeof *l->v);
      l->c = realloc(l->c, (l->n + 1) * sizeof *l->c);
      l->v[l->n] = var;
      l->c[l->n++] = c;
    }
  }
  if (m->main.status) m->main.status |= l == m->main.objctr ? 32 : 16;   /* changed since the solve */
  return RT_OK;
}

/* The list an item "[A, B]" stands for while its block runs: the identifiers' own objects. */
static void group(xr_ident *g, int make)
{
  xr_list *l = g->val.ref;
  for (xr_lnode *n = l ? l->first : NULL, *nx; n; n = nx) nx = n->next, free(n);
  free(l);
  g->val.ref = make ? calloc(1, sizeof *l) : NULL;
  for (int k = 0; make && k < g->dim; k++) lst_add(g->val.ref, g->idx[k]->code, g->idx[k]->val);
}

/* An initializations block: through the driver's own initfrom/initto when its open took the
   block over (cleared XPRM_F_INIT), otherwise as text through the stream. */
static int init(xr_model *m, xr_stmt *st)
{
  XPRMalltypes f;
  int to = st->kind == S_INITTO, r = RT_OK;
  xr_stream *s;
  if (ev(m, st->e, &f) < 0) return RT_ERROR;
  if (!(s = xs_open(&m->ctx, f.string, XPRM_F_INIT | (to ? XPRM_F_WRITE : 0)))) return RT_IOERR;
  for (int i = 0; i < st->n; i++)
    if (!*st->ids[i]->name) group(st->ids[i], 1);
  if (!(s->mode & XPRM_F_INIT)) {
    int *types = malloc(st->n * sizeof(int)), *nbread = calloc(st->n, sizeof(int));
    void **adrs = malloc(st->n * sizeof(void *));
    for (int i = 0; i < st->n; i++) {
      types[i] = st->ids[i]->code;
      adrs[i] = xr_byunion(types[i]) ? (void *)&st->ids[i]->val : st->ids[i]->val.ref;
    }
    if (to ? !s->drv->initto : !s->drv->initfrom) r = RT_IOERR;
    else if (to ? s->drv->initto(&m->ctx, s->h, st->n, st->labels, types, adrs)
                : s->drv->initfrom(&m->ctx, s->h, st->n, st->labels, types, adrs, nbread)) r = RT_IOERR;
    free(types);
    free(nbread);
    free(adrs);
  } else if (to) {
    xr_buf b = { 0 };
    xr_inittotext(m, &b, st->n, st->ids, st->labels);
    if (xs_write(s, b.p, b.n)) r = RT_IOERR;
    free(b.p);
  } else {
    xr_buf b = { 0 };
    char tmp[4096];
    int n;
    xb_add(&b, "", 0);
    while ((n = xs_read(s, tmp, sizeof tmp)) > 0) xb_add(&b, tmp, n);
    if (n < 0 || xr_initfromtext(m, b.p, st->n, st->ids, st->labels)) r = n < 0 ? RT_IOERR : RT_ERROR;
    free(b.p);
  }
  if (xs_close(s) && r == RT_OK) r = RT_IOERR;
  for (int i = 0; i < st->n; i++)
    if (!*st->ids[i]->name) group(st->ids[i], 0);
  if (r != RT_OK) xr_msg(&m->ctx, 1, "Line %d: initializations %s '%s' failed.\n", st->line, to ? "to" : "from", f.string);
  return r;
}

static int exec(xr_model *m, xr_stmt *st)
{
  XPRMalltypes v;
  int code;
  switch (st->kind) {
  case S_WRITE: case S_WRITELN: {
    xr_buf b = { 0 };
    int r = RT_OK;
    xb_add(&b, "", 0);
    for (xr_expr *e = st->e; e && r == RT_OK; e = e->next)
      if ((code = ev(m, e, &v)) < 0) r = RT_ERROR;
      else xr_fmt(m, &b, code, v, 0);
    if (st->kind == S_WRITELN) xb_add(&b, "\n", 1);
    if (r == RT_OK && xr_out(&m->ctx, 0, b.p, b.n)) r = RT_IOERR;
    free(b.p);
    return r;
  }
  case S_EXIT:
    if (ev(m, st->e, &v) < 0) return RT_ERROR;
    m->exitcode = v.integer;
    return RT_EXIT;
  case S_INITFROM: case S_INITTO: return init(m, st);
  case S_CTR: return ctr(m, st);
  default:
    if (ev(m, st->e, &v) < 0) return RT_ERROR;
    return xr_solve(m, v.ref, st->kind == S_MAX ? -1 : 1);
  }
}

/* Run parameters "name=value,..." with values plain, 'quoted' or "quoted with \ escapes". */
static int setparams(xr_model *m, const char *s)
{
  char nm[256], val[4096];
  while (s && *(s += strspn(s, " \t,"))) {
    size_t n = strcspn(s, "=,");
    int k = 0, ok = 1;
    char *e;
    if (s[n] != '=') { xr_msg(&m->ctx, 1, "Malformed run parameters '%s'.\n", s); return 1; }
    while (n && (s[n - 1] == ' ' || s[n - 1] == '\t')) n--;
    snprintf(nm, sizeof nm, "%.*s", (int)n, s);
    s = strchr(s, '=') + 1;
    s += strspn(s, " \t");
    if (*s == '\'' || *s == '"') {
      char q = *s++;
      for (; *s && *s != q; s++) {
        if (q == '"' && *s == '\\' && s[1]) s++;
        if (k < 4095) val[k++] = *s;
      }
      if (!*s++) { xr_msg(&m->ctx, 1, "Unterminated value of run parameter '%s'.\n", nm); return 1; }
    } else {
      while (*s && *s != ',') if (k < 4095) val[k++] = *s++;
      while (k && (val[k - 1] == ' ' || val[k - 1] == '\t')) k--;
    }
    val[k] = 0;
    xr_ident *id = xr_findid(m, nm);
    if (!id || id->kind != K_PARAM) continue;
    switch (XPRM_TYP(id->code)) {
    case XPRM_TYP_INT: id->val.integer = (int)strtol(val, &e, 10); ok = *val && !*e; break;
    case XPRM_TYP_REAL: id->val.real = strtod(val, &e); ok = *val && !*e; break;
    case XPRM_TYP_BOOL:
      ok = !strcasecmp(val, "true") || !strcasecmp(val, "false") || !strcmp(val, "1") || !strcmp(val, "0");
      id->val.integer = !strcasecmp(val, "true") || !strcmp(val, "1");
      break;
    default: id->val.string = xr_str(val);
    }
    if (!ok) { xr_msg(&m->ctx, 1, "Invalid value '%s' for run parameter '%s'.\n", val, nm); return 1; }
  }
  return 0;
}

EXP int XPRMdbg_runmod(void *model, int *returned, const char *parlist, int (*cb)(void *, int, int), void *dbgctx)
{
  xr_model *m = model;
  *returned = 0;
  if (!m || m->running) return RT_ERROR;
  m->dbgctx = dbgctx;
  m->exitcode = 0;
  m->stop = 0;
  xr_freevals(m);
  xr_initvals(m);
  memset(&m->main, 0, sizeof m->main);
  m->sel = &m->main;
  m->status = setparams(m, parlist) ? RT_ERROR : RT_OK;
  m->running = 1;
  int step = 0, runto = 0;
  for (xr_stmt *st = m->st; st && m->status == RT_OK; st = st->next) {
    m->cur = lineindex(m, st->line);
    /* the debugger's answer: -3 stop, -2 or -1 break at the next statement, 0 continue, >0 run to that index */
    if (cb && (m->brk[m->cur] || step || m->cur == runto)) {
      int a = cb(dbgctx, RT_BREAK, m->cur);
      if (a == -3) { m->status = RT_STOP; break; }
      step = a == -1 || a == -2;
      runto = a > 0 ? a : 0;
    }
    m->status = exec(m, st);
    if (m->stop && m->status == RT_OK) m->status = RT_STOP;
  }
  m->running = 0;
  m->cur = 0;
  *returned = m->exitcode;
  return m->status;
}

EXP int XPRMisrunmod(void *model) { return model && ((xr_model *)model)->running; }
EXP void XPRMstoprunmod(void *model) { if (model && ((xr_model *)model)->running) ((xr_model *)model)->stop = 1; }

EXP void XPRMresetmod(void *model)
{
  xr_model *m = model;
  if (!m || m->running) return;
  xr_freevals(m);
  xr_initvals(m);
  memset(&m->main, 0, sizeof m->main);
  m->sel = &m->main;
  m->status = m->exitcode = 0;
}

/* ---------- debugger ---------- */
EXP int XPRMdbg_getnblndx(void *model) { return ((xr_model *)model)->nlndx + 1; }

EXP int XPRMdbg_setbrkp(void *model, int lindex)
{
  xr_model *m = model;
  if (lindex < 1 || lindex > m->nlndx) return 1;
  m->brk[lindex] = 1;
  return 0;
}

EXP int XPRMdbg_clearbrkp(void *model, int lindex)
{
  xr_model *m = model;
  if (lindex == -1) memset(m->brk, 0, m->nlndx + 1);
  else if (lindex < 1 || lindex > m->nlndx) return 1;
  else m->brk[lindex] = 0;
  return 0;
}

/* Only the main level exists (procedure bodies are not run): its current line index. */
EXP int XPRMdbg_setstacklev(void *model, int level)
{
  xr_model *m = model;
  return level == 0 && m->running ? m->cur : -1;
}

EXP int XPRMdbg_getlocation(void *model, int lindex, int *line, const char **filename)
{
  xr_model *m = model;
  if (lindex < 1 || lindex > m->nlndx) return 1;
  *line = m->lndx[lindex - 1];
  *filename = m->srcname;
  return 0;
}

EXP int XPRMdbg_findproclndx(void *model, void *proc) { return proc ? lineindex(model, ((xr_proc *)proc)->line) : -1; }

/* ---------- annotations, dependencies, requirements ---------- */
EXP const char *XPRMgetnextanident(void *model, void **ref)
{
  xr_ident *id = *ref ? ((xr_ident *)*ref)->next : ((xr_model *)model)->ids;
  while (id && !id->nann) id = id->next;
  *ref = id;
  return id ? id->name : NULL;
}

/* Name, value pairs of the identifier's annotations (the model's own for NULL) whose names start
   with prefix; returns the number of strings, of which at most maxann are stored. */
EXP int XPRMgetannotations(void *model, const char *ident, const char *prefix, const char **ann, int maxann)
{
  xr_model *m = model;
  xr_ident *id = ident ? xr_findid(m, ident) : NULL;
  int n = ident ? (id ? id->nann : 0) : m->nann, k = 0;
  const char **a = ident ? (id ? id->ann : NULL) : m->ann;
  for (int i = 0; i < n; i++)
    if (!prefix || !strncmp(a[2 * i], prefix, strlen(prefix))) {
      if (ann && k + 1 < maxann) ann[k] = a[2 * i], ann[k + 1] = a[2 * i + 1];
      k += 2;
    }
  return k;
}

/* The modules of "uses" (no packages in the subset), with the version of the registered module. */
EXP void *XPRMgetnextdep(void *model, void *p, const char **name, int *version, int *what)
{
  xr_model *m = model;
  const char **u = p ? (const char **)p + 1 : m->uses;
  const XPRMmoddesc *d = NULL;
  if (!m->nuses || u >= m->uses + m->nuses) return NULL;
  while ((d = xr_nextmod(d)) && strcmp(d->name, *u));
  *name = *u;
  *version = d ? d->version : 0;
  *what = 0;
  return u;
}

EXP void *XPRMgetnextreq(void *model, void *ref, const char **name, int *type, void **data)
{
  xr_ident *id = ref ? ((xr_ident *)ref)->next : ((xr_model *)model)->ids;
  while (id && !id->req) id = id->next;
  if (!id) return NULL;
  *name = id->name;
  *type = id->code;
  *data = id->val.ref;
  return id;
}

/* Loaded models that use the module. */
int xr_modrefs(const char *name)
{
  int n = 0;
  for (xr_model *m = models; m; m = m->next)
    for (int i = 0; i < m->nuses; i++) n += !strcmp(m->uses[i], name);
  return n;
}

/* ---------- identifiers, procedures, types, properties ---------- */
EXP int XPRMfindident(void *model, const char *name, XPRMalltypes *val)
{
  xr_ident *id = model && name ? xr_findid(model, name) : NULL;
  if (!id) return 0;
  *val = id->val;
  return id->code;
}

static const char *nextid(xr_model *m, void **ref, int params)
{
  xr_ident *id = *ref ? ((xr_ident *)*ref)->next : m->ids;
  while (id && params && id->kind != K_PARAM) id = id->next;
  *ref = id;
  return id ? id->name : NULL;
}

EXP const char *XPRMgetnextident(void *model, void **ref) { return nextid(model, ref, 0); }
EXP const char *XPRMgetnextparam(void *model, void **ref) { return nextid(model, ref, 1); }

EXP int XPRMgetprocinfo(void *proc, const char **partyp, int *nbpar, int *type)
{
  xr_proc *p = proc;
  *partyp = p->partyp;
  *nbpar = p->nbpar;
  *type = p->type;
  return 0;
}

EXP void *XPRMgetnextproc(void *proc) { return ((xr_proc *)proc)->next; }

EXP int XPRMgetmodprop(void *model, int what, XPRMalltypes *v)
{
  xr_model *m = model;
  if (!m) return 1;
  switch (what) {
  case 0: v->string = m->name; break;
  case 1: v->integer = m->id; break;
  case 2: v->integer = m->version; break;
  case 3: v->string = m->syscom; break;
  case 4: v->string = m->usrcom; break;
  case 5: v->size = m->size; break;
  case 7: v->size = (size_t)m->date; break;
  default: return 1;
  }
  return 0;
}

EXP int XPRMgettypeprop(void *model, int code, int what, XPRMalltypes *v)
{
  static const char *names[] = { "void", "integer", "real", "string", "boolean", "mpvar", "linctr" };
  int t = XPRM_TYP(code);
  xr_type *ut = xr_findtype(model, t);
  int exp = t <= XPRM_TYP_LINCTR ? t : t == XPRM_TYP_ANY ? XPRM_STR_UNION : t == XPRM_TYP_MPPROB ? XPRM_STR_PROB : ut ? ut->exp : -1;
  if (exp < 0) return 1;
  switch (what) {
  case XPRM_TPROP_NAME: v->string = t <= XPRM_TYP_LINCTR ? names[t] : t == XPRM_TYP_ANY ? "any" : t == XPRM_TYP_MPPROB ? "mpproblem" : ut->name; break;
  case XPRM_TPROP_FEAT: v->integer = t <= XPRM_TYP_LINCTR ? 0 : t == XPRM_TYP_MPPROB ? 0x203 : t == XPRM_TYP_ANY ? 0x47 : 0x43; break;
  case XPRM_TPROP_EXP: v->integer = exp; break;
  case XPRM_TPROP_NBELT: v->integer = ut ? ut->nf : 0; break;
  default: return 1;
  }
  return 0;
}

EXP int XPRMfindtypecode(void *model, const char *name)
{
  XPRMalltypes v;
  xr_model *m = model;
  for (int t = 1; t <= XPRM_TYP_USER + (m ? m->ntypes : 0); t++)
    if (!XPRMgettypeprop(m, t, XPRM_TPROP_NAME, &v) && !strcmp(v.string, name) && strcmp(name, "record")) return t;
  return -1;
}
