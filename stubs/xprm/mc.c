/* Compiler stand-in (libxprm_mc.so): reads a source of the language subset through the runtime's
   drivers, checks it (1: parse error, 2: unknown identifier or type) and writes the stand-in's
   own BIM (3 when it cannot be written): a header, then the statements with their lines. */
#include "rt.h"

int XPRMgetversions(int whichone);

static const char *oneline(xr_buf *b, const char *s)
{
  b->n = 0;
  xb_add(b, "", 0);
  for (; s && *s; s++) xb_add(b, *s == '\n' || *s == '\r' ? " " : s, 1);
  return b->p;
}

EXP int XPRMcompmodsec(const char *options, const char *srcfile, const char *destfile, const char *userc,
                       const char *passkey, const char *privkey, const char *kfile)
{
  size_t len;
  int err, r;
  char *src = srcfile ? xs_readall(&xr_gctx, srcfile, 0, &len) : NULL, dest[4096];
  xr_buf norm = { 0 }, hdr = { 0 }, tmp = { 0 };
  xr_model *m;
  xr_stream *s;
  if (!src) return 1;
  m = xr_parse(src, 0, srcfile, &err, &norm);
  free(src);
  if (!m) { free(norm.p); return err; }
  xr_freemodel(m);
  xb_add(&norm, "", 0);
  if (destfile && *destfile) snprintf(dest, sizeof dest, "%s", destfile);
  else {   /* next to the source, with the extension .bim */
    const char *sl = strrchr(srcfile, '/'), *dot = strrchr(srcfile, '.');
    int n = dot && dot > (sl ? sl : srcfile) ? (int)(dot - srcfile) : (int)strlen(srcfile);
    snprintf(dest, sizeof dest, "%.*s.bim", n, srcfile);
  }
  int v = XPRMgetversions(1);
  xb_printf(&hdr, "XPRMBIM %d.%d.%d\n", v / 1000000, v / 1000 % 1000, v % 1000);
  xb_printf(&hdr, "src %s\n", oneline(&tmp, srcfile));
  xb_printf(&hdr, "sys source %s; ", oneline(&tmp, srcfile));
  xb_printf(&hdr, "options %s\n", oneline(&tmp, options ? options : ""));
  xb_printf(&hdr, "usr %s\n", oneline(&tmp, userc));
  xb_printf(&hdr, "sum %x\n\n", xr_hash(norm.p, norm.n));
  s = xs_open(&xr_gctx, dest, XPRM_F_WRITE | XPRM_F_BINARY);
  r = !s || xs_write(s, hdr.p, hdr.n) || xs_write(s, norm.p, norm.n);
  if (s && xs_close(s)) r = 1;
  if (r) xr_msg(&xr_gctx, 1, "Cannot write BIM file '%s'.\n", dest);
  free(norm.p);
  free(hdr.p);
  free(tmp.p);
  return r ? 3 : 0;
}
