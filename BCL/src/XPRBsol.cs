namespace BCL
{
  using System;

  /// <summary>
  /// Wraps solution in Xpress under reference.
  /// </summary>
  public class XPRBsol
  {
    /// <summary>
    /// Native solution handle; it is set to zero once reset runs, and isValid tests for that.
    /// </summary>
    private IntPtr sol_ref;
    private XPRBprob prob;

    /// <summary>
    /// Keeps the owning problem so the calls below can hold it alive while they use the native
    /// handle.
    /// </summary>
    internal XPRBsol(nint sr, XPRBprob p)
    {
        sol_ref = sr;
        prob = p;
    }

    internal void reset() { sol_ref = System.IntPtr.Zero; }

    internal nint getCRef() { return sol_ref; }

    public bool isValid()
    {
        return sol_ref != System.IntPtr.Zero;
    }

    public void setVar(XPRBvar var, double value)
    {
        DllImports.xbsetsolvar(sol_ref, var.getCRef(), value);
        // Keeps the problem reachable until the native call returns, because the solution handle
        // belongs to it.
        GC.KeepAlive(prob);
    }

    public double? getVar(XPRBvar var)
    {
        double val;
        int status = DllImports.xbgetsolvar(sol_ref, var.getCRef(), out val);
        GC.KeepAlive(prob);
        // A nonzero status or a NaN value maps to null, so a variable with no value in this
        // solution reads as null rather than a number.
        if(status != 0 || Double.IsNaN(val))
            return null;
        return val;
    }

    public void delVar(XPRBvar var)
    {
        DllImports.xbdelsolvar(sol_ref, var.getCRef());
        GC.KeepAlive(prob);
    }

    public int size
    {
        get
        {
            try
            {
                return DllImports.xbgetsolsize(sol_ref);
            }
            finally
            {
                // The finally block runs after the size has been read, so the problem stays alive
                // for the whole native call.
                GC.KeepAlive(prob);
            }
        }
    }

    /// <summary>
    /// Prints solution to stdout.
    /// </summary>
    public void print()
    {
      DllImports.xbprintsol(sol_ref);
      GC.KeepAlive(prob);
    }
  };
}
