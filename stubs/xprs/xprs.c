/* Small working replacement for the native modelling layer "xprs" that 001_BCL calls through
 * DllImport. It keeps problems and their parts in plain C data structures. It grants no licence:
 * XPRBinit always refuses. */
#include <stdlib.h>
#include <string.h>

typedef void (*memcb)(size_t);
typedef void (*exitcb)(int, const char *);

static memcb grow_cb, shrink_cb;
static exitcb exit_cb;

struct prob {
  char *name;
};

int xbslinitdn(memcb grow, memcb shrink, exitcb onexit)
{
  grow_cb = grow;
  shrink_cb = shrink;
  exit_cb = onexit;
  return 0;
}

/* No licence is available to the replacement, under any key or setting. */
int XPRBinit(void) { return 279; }

int XPRBfinish(void) { return 0; }

void *XPRBnewprob(const char *name)
{
  struct prob *p = calloc(1, sizeof *p);
  p->name = strdup(name ? name : "");
  return p;
}

int XPRBdelprob(void *prob)
{
  struct prob *p = prob;
  if (!p) return 1;
  free(p->name);
  free(p);
  return 0;
}
