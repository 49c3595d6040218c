/* Runtime stand-in (libxprm_rt.so): the modules (DSOs) of the registry - the runtime's own and
   those that programs register (such as mmdotnet by the .NET helper) - with their properties,
   procedures, constants, types and parameters; the modules path. Registered modules are
   static: none is loaded from a file, so none is unloaded. */
#define _GNU_SOURCE
#include "rt.h"
#include <dlfcn.h>

int xr_modrefs(const char *name);
static char dsopath[4096];

EXP void *XPRMfinddso(const char *name)
{
  const XPRMmoddesc *d = NULL;
  while (name && (d = xr_nextmod(d)) && strcmp(d->name, name));
  return (void *)d;
}

EXP void *XPRMpreloaddso(const char *name)
{
  void *d = XPRMfinddso(name);
  if (!d) xr_msg(&xr_gctx, 1, "Module '%s' not found.\n", name ? name : "");
  return d;
}

EXP void *XPRMgetnextdso(void *dso) { return (void *)xr_nextmod(dso); }

/* 0 name, 1 number (-1: unknown), 2 version, 3 certificate, 6 references (models using it),
   8 path (of the library that holds it), 10 priority. */
EXP int XPRMgetdsoprop(void *dso, int what, XPRMalltypes *v)
{
  const XPRMmoddesc *d = dso;
  Dl_info info;
  switch (what) {
  case 0: v->string = d->name; break;
  case 1: v->integer = -1; break;
  case 2: v->integer = d->version; break;
  case 3: v->string = ""; break;
  case 6: v->integer = xr_modrefs(d->name); break;
  case 8: v->string = xr_str(dladdr(d, &info) && info.dli_fname ? info.dli_fname : ""); break;
  case 10: v->integer = 0; break;
  default: return 1;
  }
  return 0;
}

static const XPRMdsoitem *nextitem(const XPRMmoddesc *d, const XPRMdsoitem *it, int kind)
{
  it = it ? it + 1 : d->items;
  while (it && it < d->items + d->nbitems && it->kind != kind) it++;
  return it && it < d->items + d->nbitems ? it : NULL;
}

EXP void *XPRMgetnextdsoproc(void *dso, void *ref, const char **name, const char **partyp, int *nbpar, int *type)
{
  const XPRMdsoitem *it = nextitem(dso, ref, 'p');
  if (it) *name = it->name, *partyp = it->text, *nbpar = (int)strlen(it->text), *type = it->type;
  return (void *)it;
}

EXP void *XPRMgetnextdsoconst(void *dso, void *ref, const char **name, int *type, XPRMalltypes *val)
{
  const XPRMdsoitem *it = nextitem(dso, ref, 'c');
  if (it) *name = it->name, *type = it->type, *val = it->val;
  return (void *)it;
}

EXP void *XPRMgetnextdsotype(void *dso, void *ref, const char **name, unsigned int *props)
{
  const XPRMdsoitem *it = nextitem(dso, ref, 't');
  if (it) *name = it->name, *props = it->type;
  return (void *)it;
}

EXP void *XPRMgetnextdsoparam(void *dso, void *ref, const char **name, const char **desc, int *type)
{
  const XPRMdsoitem *it = nextitem(dso, ref, 'r');
  if (it) *name = it->name, *desc = it->text ? it->text : "", *type = it->type;
  return (void *)it;
}

/* The value of a module parameter in a model. */
EXP int XPRMgetdsoparam(void *model, void *dso, const char *name, int *type, XPRMalltypes *val)
{
  const XPRMmoddesc *d = dso;
  const XPRMdsoitem *it = NULL;
  while ((it = nextitem(d, it, 'r')) && strcmp(it->name, name));
  if (!it || !model) return 1;
  *type = it->type;
  *val = it->val;
  return d->getparam ? d->getparam(&((xr_model *)model)->ctx, name, val) : 0;
}

EXP void XPRMautounloaddso(int yesno) { }   /* static modules: nothing to unload */
EXP void XPRMflushdso(void) { }

EXP void XPRMsetdsopath(const char *path) { snprintf(dsopath, sizeof dsopath, "%s", path ? path : ""); }

EXP int XPRMgetdsopath(char *path, int len)
{
  if ((int)strlen(dsopath) >= len) return 1;
  strcpy(path, dsopath);
  return 0;
}
