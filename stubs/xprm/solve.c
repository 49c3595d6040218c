/* Runtime stand-in (libxprm_rt.so): maximize/minimize of a linear objective. */
#include "rt.h"

int xr_solve(xr_model *m, xr_lin *obj, int sense)
{
  xr_msg(&m->ctx, 1, "This build of the runtime stand-in has no solver.\n");
  return RT_ERROR;
}
