/* Runtime stand-in (libxprm_rt.so): parser of the small modelling-language subset (one statement a
   line; see STANDINS.md). It checks a source for the compiler (1: parse error, 2: unknown
   identifier or type) and builds the model from the statements a BIM carries. */
#include "rt.h"
#include <stdarg.h>
#include <ctype.h>

typedef struct { int k; const char *s; double num; int isint; } tok;   /* k: 'a' word, 'n' number, 's' string, punctuation */
enum { TOP, PARAM, DECL, INIT, SKIP };

typedef struct {
  xr_model *m;
  const char *src;
  int line, err, state, req, nann;
  const char **ann;
  xr_stmt *init, *last;
  tok t[256];
  int nt, p;
} P;

static int perr(P *p, int code, const char *fmt, ...)
{
  char buf[1024];
  va_list ap;
  va_start(ap, fmt);
  vsnprintf(buf, sizeof buf, fmt, ap);
  va_end(ap);
  if (!p->err) xr_msg(&xr_gctx, 1, "%s(%d): %s.\n", p->src, p->line, buf);
  if (!p->err) p->err = code;
  return 0;
}

/* ---------- lexing ---------- */
static int lex(P *p, const char *s)
{
  p->nt = p->p = 0;
  while (*s) {
    tok *t = &p->t[p->nt];
    if (isspace((unsigned char)*s)) { s++; continue; }
    if (p->nt == 255) return perr(p, 1, "line too long");
    if (isalpha((unsigned char)*s) || *s == '_') {
      const char *b = s;
      while (isalnum((unsigned char)*s) || *s == '_') s++;
      if (s - b == 3 && !strncmp(b, "end", 3) && *s == '-' && isalpha((unsigned char)s[1]))
        for (s++; isalpha((unsigned char)*s); s++);
      char w[256];
      snprintf(w, sizeof w, "%.*s", (int)(s - b), b);
      t->k = 'a';
      t->s = xr_str(w);
    } else if (isdigit((unsigned char)*s) || (*s == '.' && isdigit((unsigned char)s[1]))) {
      char *e;
      t->k = 'n';
      t->num = strtod(s, &e);
      t->isint = !memchr(s, '.', e - s) && !memchr(s, 'e', e - s) && !memchr(s, 'E', e - s);
      s = e;
    } else if (*s == '"' || *s == '\'') {
      char q = *s++, w[4096];
      int n = 0;
      for (; *s && *s != q; s++) {
        if (*s == '\\' && q == '"' && s[1]) {
          s++;
          if (n < 4095) w[n++] = *s == 'n' ? '\n' : *s == 't' ? '\t' : *s;
        } else if (n < 4095) w[n++] = *s;
      }
      if (!*s) return perr(p, 1, "unterminated string");
      s++;
      w[n] = 0;
      t->k = 's';
      t->s = xr_str(w);
    } else {
      t->k = *s;
      if (s[1] == '=' && (*s == ':' || *s == '<' || *s == '>')) t->k = *s == ':' ? 'A' : *s == '<' ? 'L' : 'G', s++;
      s++;
    }
    p->nt++;
  }
  p->t[p->nt].k = 0;
  return 1;
}

static tok *peek(P *p) { return &p->t[p->p]; }
static int isw(P *p, const char *w) { return peek(p)->k == 'a' && !strcmp(peek(p)->s, w); }
static int accept(P *p, int k) { if (peek(p)->k != k) return 0; p->p++; return 1; }
static int acceptw(P *p, const char *w) { if (!isw(p, w)) return 0; p->p++; return 1; }
static int expect(P *p, int k)
{
  if (accept(p, k)) return 1;
  return perr(p, 1, "'%c' expected", k == 'A' ? '=' : k);
}
static const char *name(P *p)
{
  if (peek(p)->k == 'a') return p->t[p->p++].s;
  perr(p, 1, "name expected");
  return NULL;
}
static int atend(P *p)
{
  if (!p->err && peek(p)->k) perr(p, 1, "unexpected text at end of statement");
  return !p->err;
}

/* ---------- identifiers and types ---------- */
xr_ident *xr_findid(xr_model *m, const char *name)
{
  for (xr_ident *i = m->ids; i; i = i->next)
    if (!strcmp(i->name, name)) return i;
  return NULL;
}

static xr_ident *newid(P *p, const char *nm, int code, int kind)
{
  xr_ident *id = calloc(1, sizeof *id), **pp = &p->m->ids;
  if (xr_findid(p->m, nm)) perr(p, 1, "'%s' is already declared", nm);
  id->name = nm;
  id->code = code;
  id->kind = kind;
  id->req = p->req;
  id->line = p->line;
  id->nann = p->nann;
  id->ann = p->ann;
  p->nann = 0;
  p->ann = NULL;
  while (*pp) pp = &(*pp)->next;
  *pp = id;
  return id;
}

static int basic(P *p, int objects)
{
  static const char *nm[] = { "integer", "real", "string", "boolean", "mpvar", "linctr" };
  for (int i = 0; i < (objects ? 6 : 4); i++)
    if (acceptw(p, nm[i])) return i + 1;
  if (peek(p)->k == 'a') perr(p, 2, "unknown type '%s'", peek(p)->s);
  else perr(p, 1, "type expected");
  return 0;
}

typedef struct { int code, dim, dyn, size; xr_ident *idx[16]; } tspec;
static int typespec(P *p, tspec *ts);

/* Fields "a, b: real; c: string" up to end-record; returns the new record type. */
static xr_type *record(P *p, const char *nm)
{
  xr_type *t = calloc(1, sizeof *t), **pp = &p->m->types;
  t->code = XPRM_TYP_USER + p->m->ntypes++;
  t->exp = XPRM_STR_REC;
  t->name = nm ? nm : xr_str("record");
  while (*pp) pp = &(*pp)->next;
  *pp = t;
  while (!p->err && !acceptw(p, "end-record")) {
    int first = t->nf;
    tspec ts = { 0 };
    if (accept(p, ';')) continue;
    do {
      const char *f = name(p);
      for (int i = 0; f && i < t->nf; i++)
        if (!strcmp(t->f[i].name, f)) perr(p, 1, "field '%s' repeated", f);
      t->f = realloc(t->f, (t->nf + 1) * sizeof *t->f);
      t->f[t->nf++].name = f;
    } while (!p->err && accept(p, ','));
    if (!p->err && expect(p, ':') && typespec(p, &ts) && ts.dim) perr(p, 1, "array fields are not supported");
    for (int i = first; i < t->nf; i++) t->f[i].type = ts.code;
  }
  return t;
}

static int typespec(P *p, tspec *ts)
{
  int dyn = acceptw(p, "dynamic");
  memset(ts, 0, sizeof *ts);
  if (acceptw(p, "array")) {
    if (!expect(p, '(')) return 0;
    do {
      const char *s = name(p);
      xr_ident *id = s ? xr_findid(p->m, s) : NULL;
      if (!s) return 0;
      if (!id || XPRM_STR(id->code) != XPRM_STR_SET) return perr(p, 2, "'%s' is not a set", s);
      if (ts->dim == 16) return perr(p, 1, "too many indices");
      ts->idx[ts->dim++] = id;
    } while (accept(p, ','));
    if (!expect(p, ')') || !acceptw(p, "of")) return p->err ? 0 : perr(p, 1, "'of' expected");
    ts->dyn = dyn;
    return (ts->code = XPRM_STR_ARR | basic(p, 1)) != XPRM_STR_ARR;
  }
  if (dyn) return perr(p, 1, "'array' expected");
  if (acceptw(p, "set") || acceptw(p, "list")) {
    int s = p->t[p->p - 1].s[0] == 's' ? XPRM_STR_SET : XPRM_STR_LIST;
    if (!acceptw(p, "of")) return perr(p, 1, "'of' expected");
    return (ts->code = s | basic(p, 0)) != s;
  }
  if (acceptw(p, "memblock")) {
    if (!expect(p, '(') || peek(p)->k != 'n') return perr(p, 1, "size expected");
    ts->size = (int)p->t[p->p++].num;
    ts->code = XPRM_STR_MEM;
    return expect(p, ')');
  }
  if (acceptw(p, "record")) return (ts->code = record(p, NULL)->code | XPRM_STR_REF), !p->err;
  if (acceptw(p, "any")) return ts->code = XPRM_TYP_ANY | XPRM_STR_REF;
  if (acceptw(p, "mpproblem")) return ts->code = XPRM_TYP_MPPROB | XPRM_STR_REF;
  if (peek(p)->k == 'a')
    for (xr_type *t = p->m->types; t; t = t->next)
      if (!strcmp(t->name, peek(p)->s) && t->name != xr_str("record")) { p->p++; return ts->code = t->code | XPRM_STR_REF; }
  return (ts->code = basic(p, 1) | XPRM_STR_REF) != XPRM_STR_REF;
}

static int literal(P *p, XPRMalltypes *v)
{
  int neg = accept(p, '-');
  tok *t = peek(p);
  if (t->k == 'n') {
    p->p++;
    if (t->isint && t->num < 2147483648.0) { v->integer = (int)t->num * (neg ? -1 : 1); return XPRM_TYP_INT; }
    v->real = neg ? -t->num : t->num;
    return XPRM_TYP_REAL;
  }
  if (!neg && t->k == 's') { p->p++; v->string = t->s; return XPRM_TYP_STRING; }
  if (!neg && (isw(p, "true") || isw(p, "false"))) { v->integer = t->s[0] == 't'; p->p++; return XPRM_TYP_BOOL; }
  return 0;
}

/* ---------- expressions ---------- */
static xr_expr *newexpr(int kind)
{
  xr_expr *e = calloc(1, sizeof *e);
  e->kind = kind;
  return e;
}

static xr_expr *ref(P *p);

static xr_expr *operand(P *p)
{
  XPRMalltypes v;
  int c = literal(p, &v);
  if (c) {
    xr_expr *e = newexpr(E_LIT);
    e->code = c;
    e->v = v;
    return e;
  }
  return ref(p);
}

/* name[(index, ...)][.field] */
static xr_expr *ref(P *p)
{
  const char *nm = name(p);
  xr_ident *id = nm ? xr_findid(p->m, nm) : NULL;
  xr_expr *e, **pp;
  if (!nm) return NULL;
  if (!id || id->kind == K_PROC) { perr(p, 2, "unknown identifier '%s'", nm); return NULL; }
  e = newexpr(E_REF);
  e->id = id;
  e->code = id->code;
  e->fld = -1;
  if (accept(p, '(')) {
    if (XPRM_STR(id->code) != XPRM_STR_ARR) { perr(p, 1, "'%s' is not an array", nm); return e; }
    for (pp = &e->a; !p->err; pp = &(*pp)->next) {
      if (!(*pp = operand(p))) return e;
      e->n++;
      if (!accept(p, ',')) break;
    }
    if (!p->err && expect(p, ')') && e->n != id->dim) perr(p, 1, "'%s' needs %d indices", nm, id->dim);
    e->code = XPRM_TYP(id->code);
  }
  if (!p->err && accept(p, '.')) {
    xr_type *t = xr_findtype(p->m, e->code);
    const char *f = name(p);
    if (!f) return e;
    if (!t || XPRM_STR(e->code) > XPRM_STR_REF) { perr(p, 1, "'%s' is not a record", nm); return e; }
    for (int i = 0; i < t->nf; i++)
      if (!strcmp(t->f[i].name, f)) { e->fld = i; e->code = t->f[i].type; }
    if (e->fld < 0) perr(p, 2, "unknown field '%s'", f);
  }
  return e;
}

/* Terms of a linear expression, each an E_MUL with its sign in v.real; appended to *pp. */
static xr_expr **linexpr(P *p, xr_expr **pp, double sign)
{
  int first = 1;
  while (!p->err) {
    double s = sign;
    if (accept(p, '-')) s = -s;
    else if (!accept(p, '+') && !first) break;
    first = 0;
    xr_expr *t = newexpr(E_MUL), **fp = &t->a;
    t->v.real = s;
    *pp = t;
    pp = &t->next;
    do {
      tok *k = peek(p);
      if (k->k == 'n') { *fp = newexpr(E_LIT); (*fp)->code = XPRM_TYP_REAL; (*fp)->v.real = k->num; p->p++; }
      else if (!(*fp = ref(p))) return pp;
      else if (XPRM_STR((*fp)->code) > XPRM_STR_REF || XPRM_TYP((*fp)->code) == XPRM_TYP_STRING || XPRM_TYP((*fp)->code) > XPRM_TYP_LINCTR) {
        perr(p, 1, "'%s' is not numeric", (*fp)->id->name);
        return pp;
      }
      fp = &(*fp)->next;
    } while (accept(p, '*'));
  }
  return pp;
}

/* ---------- statements ---------- */
static xr_stmt *newstmt(P *p, int kind)
{
  xr_stmt *s = calloc(1, sizeof *s);
  s->kind = kind;
  s->line = p->line;
  if (p->last) p->last->next = s;
  else p->m->st = s;
  p->last = s;
  p->m->nst++;
  return s;
}

static void decl(P *p)
{
  const char *nm = name(p);
  xr_ident *ids[64];
  int n = 0;
  tspec ts;
  XPRMalltypes v;
  if (!nm) return;
  if (accept(p, '=')) {
    int c = literal(p, &v);
    if (p->state == PARAM || c) {
      if (!c) { perr(p, 1, "value expected"); return; }
      xr_ident *id = newid(p, nm, c, p->state == PARAM ? K_PARAM : K_CONST);
      id->def = v;
      atend(p);
    } else if (acceptw(p, "record")) {
      for (xr_type *t = p->m->types; t; t = t->next)
        if (!strcmp(t->name, nm)) perr(p, 1, "type '%s' is already declared", nm);
      record(p, nm);
      atend(p);
    } else perr(p, 1, "value or record expected");
    return;
  }
  if (p->state == PARAM) { perr(p, 1, "'=' expected"); return; }
  do {
    if (n) nm = name(p);
    if (!nm || n == 64) return;
    ids[n++] = newid(p, nm, 0, K_VAR);
  } while (accept(p, ','));
  if (!expect(p, ':') || !typespec(p, &ts) || !atend(p)) return;
  for (int i = 0; i < n; i++) {
    ids[i]->code = ts.code;
    ids[i]->dim = ts.dim;
    ids[i]->dyn = ts.dyn;
    ids[i]->size = ts.size;
    if (ts.dim) {
      ids[i]->idx = malloc(ts.dim * sizeof *ids[i]->idx);
      memcpy(ids[i]->idx, ts.idx, ts.dim * sizeof *ids[i]->idx);
    }
  }
}

static void proc(P *p, int fn)
{
  const char *nm = name(p);
  xr_proc *pr = calloc(1, sizeof *pr), **pp;
  char sig[256] = "";
  tspec ts;
  xr_ident *id;
  if (!nm) { free(pr); return; }
  id = xr_findid(p->m, nm);
  if (id && id->kind != K_PROC) { free(pr); perr(p, 1, "'%s' is already declared", nm); return; }
  if (accept(p, '(')) {
    do {
      if (!name(p) || !expect(p, ':') || !typespec(p, &ts)) break;
      int s = XPRM_STR(ts.code), t = XPRM_TYP(ts.code);
      size_t l = strlen(sig);
      if (l < 250)
        sig[l] = s == XPRM_STR_ARR ? 'A' : s == XPRM_STR_SET ? 'E' : s == XPRM_STR_LIST ? 'L' : t >= XPRM_TYP_USER ? 'R'
               : t == XPRM_TYP_ANY ? 'u' : "?irsbvc???P"[t], sig[l + 1] = 0;
      pr->nbpar++;
    } while (accept(p, ','));
    expect(p, ')');
  }
  if (fn && !p->err && expect(p, ':') && typespec(p, &ts)) pr->type = ts.code & ~XPRM_STR_REF;
  if (!atend(p)) { free(pr); return; }
  pr->partyp = xr_str(sig);
  pr->line = p->line;
  if (!id) id = newid(p, nm, XPRM_STR_PROC | pr->type, K_PROC);
  for (pp = &id->proc; *pp; pp = &(*pp)->next);
  *pp = pr;
  p->state = SKIP;
}

static void statement(P *p)
{
  tok *t = peek(p);
  if (acceptw(p, "parameters")) { p->state = PARAM; atend(p); }
  else if (acceptw(p, "declarations") || acceptw(p, "requirements")) { p->state = DECL; p->req = t->s[0] == 'r'; atend(p); }
  else if (acceptw(p, "procedure") || acceptw(p, "function")) proc(p, t->s[0] == 'f');
  else if (acceptw(p, "uses")) {
    do {
      if (peek(p)->k != 's') { perr(p, 1, "module name expected"); return; }
      if (!xr_hasmod(peek(p)->s)) { perr(p, 2, "unknown module '%s'", peek(p)->s); return; }
      p->m->uses = realloc(p->m->uses, (p->m->nuses + 1) * sizeof *p->m->uses);
      p->m->uses[p->m->nuses++] = p->t[p->p++].s;
    } while (accept(p, ','));
    atend(p);
  } else if (acceptw(p, "initializations")) {
    int to = acceptw(p, "to");
    if (!to && !acceptw(p, "from")) { perr(p, 1, "'from' or 'to' expected"); return; }
    xr_stmt *s = newstmt(p, to ? S_INITTO : S_INITFROM);
    if (!(s->e = operand(p)) || XPRM_TYP(s->e->code) != XPRM_TYP_STRING || XPRM_STR(s->e->code) > XPRM_STR_REF) {
      if (!p->err) perr(p, 1, "file name expected");
      return;
    }
    p->init = s;
    p->state = INIT;
    atend(p);
  } else if (acceptw(p, "writeln") || acceptw(p, "write")) {
    xr_stmt *s = newstmt(p, t->s[5] ? S_WRITELN : S_WRITE);
    if (accept(p, '(')) {
      for (xr_expr **pp = &s->e; !p->err; pp = &(*pp)->next) {
        if (!(*pp = operand(p)) || !accept(p, ',')) break;
      }
      if (!p->err) expect(p, ')');
    }
    atend(p);
  } else if (acceptw(p, "exit")) {
    xr_stmt *s = newstmt(p, S_EXIT);
    if (expect(p, '(') && (s->e = operand(p)) && XPRM_TYP(s->e->code) != XPRM_TYP_INT) perr(p, 1, "integer expected");
    if (!p->err) expect(p, ')');
    atend(p);
  } else if (acceptw(p, "maximize") || acceptw(p, "minimize")) {
    xr_stmt *s = newstmt(p, t->s[1] == 'a' ? S_MAX : S_MIN);
    if (expect(p, '(') && (s->e = ref(p)) && XPRM_TYP(s->e->code) != XPRM_TYP_LINCTR) perr(p, 1, "linear expression expected");
    if (!p->err) expect(p, ')');
    atend(p);
  } else if (t->k == 'a' && p->t[p->p + 1].k != 0) {
    xr_stmt *s = newstmt(p, S_CTR);
    if (!(s->e = ref(p))) return;
    if (XPRM_TYP(s->e->code) != XPRM_TYP_LINCTR || s->e->fld >= 0) { perr(p, 1, "'%s' is not a linear constraint", s->e->id->name); return; }
    if (!expect(p, 'A')) return;
    xr_expr **pp = linexpr(p, &s->lin, 1);
    tok *r = peek(p);
    if (accept(p, 'L') || accept(p, 'G') || accept(p, '=')) {
      s->rel = r->k == '=' ? 'E' : r->k;
      linexpr(p, pp, -1);
    }
    atend(p);
  } else perr(p, 1, "syntax error");
}

/* "[A, B, ...]" in an initializations block: one item, the untyped list of the identifiers
   (built when the block runs); its members are kept as the index sets of an array are. */
static xr_ident *group(P *p, xr_ident *first)
{
  xr_ident *g = calloc(1, sizeof *g);
  g->name = xr_str("");
  g->code = XPRM_STR_LIST;
  g->kind = K_VAR;
  g->idx = malloc(64 * sizeof *g->idx);
  g->idx[g->dim++] = first;
  while (!p->err && g->dim < 64 && accept(p, ',')) {
    const char *nm = name(p);
    xr_ident *id = nm ? xr_findid(p->m, nm) : NULL;
    if (nm && (!id || id->kind == K_PROC)) perr(p, 2, "unknown identifier '%s'", nm);
    g->idx[g->dim++] = id;
  }
  if (!p->err && expect(p, ']')) return g;
  free(g->idx);
  free(g);
  return NULL;
}

static void line(P *p, const char *text)
{
  if (p->state == SKIP) {   /* bodies are not compiled */
    if ((!strncmp(text, "end-procedure", 13) && !isalnum((unsigned char)text[13])) ||
        (!strncmp(text, "end-function", 12) && !isalnum((unsigned char)text[12]))) p->state = TOP;
    return;
  }
  if (text[0] == '!' && text[1] == '@') {    /* annotation for the next declaration */
    char nm[256];
    const char *s = text + 2;
    size_t n = strcspn(s, " \t");
    snprintf(nm, sizeof nm, "%.*s", (int)n, s);
    s += n;
    s += strspn(s, " \t");
    p->ann = realloc(p->ann, (p->nann + 1) * 2 * sizeof *p->ann);
    p->ann[2 * p->nann] = xr_str(nm);
    p->ann[2 * p->nann++ + 1] = xr_str(s);
    return;
  }
  if (!lex(p, text)) return;
  if (!p->m->name) {
    if (!acceptw(p, "model")) { perr(p, 1, "'model' expected"); return; }
    tok *t = peek(p);
    if (t->k != 's' && t->k != 'a') { perr(p, 1, "model name expected"); return; }
    p->m->name = t->s;
    p->p++;
    atend(p);
  } else if (acceptw(p, "version")) {
    int a = 0, b = 0, c = 0;
    sscanf(strstr(text, "version") + 7, "%d.%d.%d", &a, &b, &c);
    p->m->version = a * 1000000 + b * 1000 + c;
  } else if (p->state == PARAM && acceptw(p, "end-parameters")) { p->state = TOP; atend(p); }
  else if (p->state == DECL && (acceptw(p, "end-declarations") || acceptw(p, "end-requirements"))) { p->state = TOP; p->req = 0; atend(p); }
  else if (p->state == PARAM || p->state == DECL) decl(p);
  else if (p->state == INIT) {
    if (acceptw(p, "end-initializations")) { p->state = TOP; atend(p); return; }
    while (!p->err && peek(p)->k) {
      int grp = accept(p, '[');
      const char *nm = name(p), *lb;
      xr_ident *id = nm ? xr_findid(p->m, nm) : NULL;
      if (!nm) return;
      if (!id || id->kind == K_PROC) { perr(p, 2, "unknown identifier '%s'", nm); return; }
      if (grp && !(id = group(p, id))) return;
      lb = nm;
      if (acceptw(p, "as")) {
        if (peek(p)->k != 's') { perr(p, 1, "label expected"); return; }
        lb = p->t[p->p++].s;
      }
      xr_stmt *s = p->init;
      s->ids = realloc(s->ids, (s->n + 1) * sizeof *s->ids);
      s->labels = realloc(s->labels, (s->n + 1) * sizeof *s->labels);
      s->ids[s->n] = id;
      s->labels[s->n++] = lb;
    }
  } else if (acceptw(p, "end-model")) { atend(p); p->state = -1; }
  else statement(p);
}

/* Strips a comment ("!..." outside strings; "!@" annotations stay) and surrounding blanks. */
static void strip(char *s)
{
  char q = 0, *e;
  if (s[strspn(s, " \t")] == '!' && s[strspn(s, " \t") + 1] == '@') memmove(s, s + strspn(s, " \t"), strlen(s + strspn(s, " \t")) + 1);
  else
    for (char *c = s; *c; c++) {
      if (q) { if (*c == q) q = 0; else if (*c == '\\' && c[1]) c++; }
      else if (*c == '"' || *c == '\'') q = *c;
      else if (*c == '!') { *c = 0; break; }
    }
  for (e = s + strlen(s); e > s && isspace((unsigned char)e[-1]); e--);
  *e = 0;
  memmove(s, s + strspn(s, " \t"), strlen(s + strspn(s, " \t")) + 1);
}

/* How many more "record" than "end-record" words a statement has. */
static int recdepth(P *p, const char *s)
{
  int d = 0;
  if (lex(p, s))
    for (int i = 0; i < p->nt; i++)
      if (p->t[i].k == 'a') d += !strcmp(p->t[i].s, "record") - !strcmp(p->t[i].s, "end-record");
  return d;
}

xr_model *xr_parse(const char *text, int bim, const char *srcname, int *err, xr_buf *norm)
{
  P p;
  xr_buf join = { 0 };
  int jline = 0;
  memset(&p, 0, sizeof p);
  p.m = calloc(1, sizeof *p.m);
  p.m->ctx.model = p.m;
  p.src = srcname;
  for (int ln = 1; *text && p.state >= 0 && !p.err; ln++) {
    size_t n = strcspn(text, "\n");
    char *s = malloc(n + 1);
    memcpy(s, text, n);
    s[n] = 0;
    text += n + (text[n] == '\n');
    if (bim) {
      char *tab = strchr(s, '\t');
      ln = (int)strtol(s, NULL, 10);
      memmove(s, tab ? tab + 1 : s + strlen(s), strlen(tab ? tab + 1 : s + strlen(s)) + 1);
    } else strip(s);
    p.line = ln;
    if (*s && !bim && p.state != SKIP && s[0] != '!') {   /* a record over several lines is one statement */
      if (join.n) xb_add(&join, "; ", 2);
      else jline = ln;
      xb_add(&join, s, strlen(s));
      free(s);
      if (recdepth(&p, join.p) > 0 && !p.err) continue;
      s = join.p;
      memset(&join, 0, sizeof join);
      p.line = ln = jline;
    }
    if (*s && !p.err) {
      int top = p.state == TOP && *s != '!';
      if (norm) xb_printf(norm, "%d\t", ln), xb_add(norm, s, strlen(s)), xb_add(norm, "\n", 1);
      line(&p, s);
      if (top && p.nann) {   /* annotations before a statement outside the blocks are the model's own */
        p.m->ann = realloc(p.m->ann, (p.m->nann + p.nann) * 2 * sizeof *p.m->ann);
        memcpy(p.m->ann + 2 * p.m->nann, p.ann, p.nann * 2 * sizeof *p.ann);
        p.m->nann += p.nann;
        p.nann = 0;
      }
    }
    free(s);
  }
  if (!p.err && (join.n || p.state >= 0)) {
    p.line++;
    perr(&p, 1, !p.m->name ? "'model' expected" : p.state == TOP ? "'end-model' expected" : "block not closed before the end");
  }
  free(join.p);
  free(p.ann);
  *err = p.err;
  if (p.err) { xr_freemodel(p.m); return NULL; }
  return p.m;
}

static void freeexpr(xr_expr *e)
{
  while (e) {
    xr_expr *n = e->next;
    freeexpr(e->a);
    free(e);
    e = n;
  }
}

void xr_freemodel(xr_model *m)
{
  xr_freevals(m);
  for (xr_stmt *s = m->st; s; s = s->next)
    for (int i = 0; i < s->n; i++)
      if (!*s->ids[i]->name) free(s->ids[i]->idx), free(s->ids[i]);
  while (m->ids) {
    xr_ident *i = m->ids;
    m->ids = i->next;
    while (i->proc) { xr_proc *pr = i->proc; i->proc = pr->next; free(pr); }
    free(i->idx);
    free(i->ann);
    free(i);
  }
  while (m->types) { xr_type *t = m->types; m->types = t->next; free(t->f); free(t); }
  while (m->st) {
    xr_stmt *s = m->st;
    m->st = s->next;
    freeexpr(s->e);
    freeexpr(s->lin);
    free(s->ids);
    free(s->labels);
    free(s);
  }
  free(m->uses);
  free(m->ann);
  free(m);
}
