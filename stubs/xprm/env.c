/* Runtime stand-in (libxprm_rt.so): start and end of the environment, licensing and versions.
   No licence is ever granted: XPRMinit answers a licence error, XPRMlicense refuses; all the rest
   works without one. */
#include "rt.h"

#define LICERR 11
static const char licmsg[] = "No licence: this runtime stand-in grants none.";

int xr_running(void);

EXP int XPRMinit(void) { return LICERR; }

EXP int XPRMgetlicerrmsg(char *msgbuf, int len)
{
  if (msgbuf && len > 0) snprintf(msgbuf, len, "%s", licmsg);
  return LICERR;
}

EXP int XPRMlicense(int *oemnum, const char *msg) { return LICERR; }

EXP int XPRMbeginlicensing(int *is_oem)
{
  *is_oem = 0;
  return 0;
}

EXP int XPRMendlicensing(void) { return 0; }

EXP int XPRMfinish(void)
{
  int XPRMremovetmpdir(void);
  if (xr_running()) return 1;
  xr_finish_streams();
  XPRMremovetmpdir();
  return 0;
}

/* 0: runtime, 1: BIM format, 2: native interface; packed as major*1000000+minor*1000+release */
EXP int XPRMgetversions(int whichone)
{
  static const int v[] = { 1002000, 1000000, 1001000 };
  return whichone >= 0 && whichone <= 2 ? v[whichone] : 0;
}
