/*
 * Callback delegate types; each receives the native problem pointer and a caller-supplied context
 * object.
 */
using System;

namespace BCL
{
    /// <summary>
    /// Passing false makes any use a compiler warning, not an error.
    /// </summary>
    [Obsolete("Deprecated since version 41, will be removed in the future.", false)]
    public delegate void XPRBDelVarCallback(IntPtr prob, Object vContext, IntPtr XBvar, IntPtr link);
    public delegate void XPRBErrorCallback(IntPtr prob, Object vContext, int arg1, int arg2, string msg);
    public delegate void XPRBMessageCallback(IntPtr prob, Object vContext, string msg);
}
