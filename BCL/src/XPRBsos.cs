using System;

namespace BCL
{
  /// <summary>
  /// Wraps SOS1/SOS2 (Special Ordered Sets of type 1 or 2) under reference.
  /// </summary>
  public class XPRBsos
  {
    /// <summary>
    /// C language reference to the XPRBsos object.
    /// </summary>
    public IntPtr sosRef;
    /// <summary>
    /// Owning problem, kept alive across native calls; the obsolete constructors leave it null.
    /// </summary>
    XPRBprob prob;

    public XPRBsos(XPRBprob p)
    {
        sosRef = System.IntPtr.Zero;
        prob = p;
    }

    public XPRBsos(IntPtr s, XPRBprob p)
    {
        sosRef = s;
        prob = p;
    }

    /// <summary>
    /// The expression is assigned straight away, so the native SOS takes its elements from l.
    /// </summary>
    public XPRBsos(IntPtr s, XPRBexpr l, XPRBprob p)
    {
        sosRef = s ;
        prob = p;
        assign(l);
    }

    [Obsolete("always create XPRBsos with reference to XPRBprob")]
    public XPRBsos()
    {
      sosRef = System.IntPtr.Zero;
    }

    [Obsolete("always create XPRBsos with reference to XPRBprob")]
    public XPRBsos(IntPtr s)
    {
      sosRef = s;
    }

    [Obsolete("always create XPRBsos with reference to XPRBprob")]
    public XPRBsos(IntPtr s, XPRBexpr l)
    {
      sosRef = s;
      assign(l);
    }

    /// <summary>
    /// Make copy of the supplied expression <c>l</c>, with all terms 
    /// with numerically zero coefficients removed.
    /// </summary>
    /// <param name="l"><c>XPRBexpr</c>to base the SOS on.</param>
    public void assign(XPRBexpr l)
    {
        DllImports.xbsetsos(sosRef, l.expr);
        // Both the expression and the problem are kept reachable until xbsetsos has returned.
        GC.KeepAlive(l);
        GC.KeepAlive(prob);
    }

    public IntPtr getCRef()
    {
      return sosRef;
    }

    public bool isValid()
    {
        return sosRef != System.IntPtr.Zero;
    }

    /// <summary>
    /// Resets the <c>XPRBsos</c> object. This does not delete the object from memory,
    /// clear it of information, or remove the SOS from the <c>XPRBprob</c>!
    /// </summary>
    public void reset()
    {
      // Only the managed handle is cleared; the native SOS stays in the problem, and isValid
      // returns false from then on.
      sosRef = System.IntPtr.Zero;
    }

    /// <summary>
    /// Dumps sos info on screen on stdoutput
    /// </summary>
    ///
    /// <returns><c>int</c></returns>
    public int print()
    {
      try
      {
        return DllImports.xbprintsos(sosRef);
      }
      catch
      {
        // Any exception from the native call is swallowed and reported as status 1.
        return 1;
      }
      finally
      {
        GC.KeepAlive(prob);
      }
    }

    /// <summary>
    /// Gets the name of the <c>XPRBsos</c>.
    /// </summary>
    ///
    /// <returns><c>string</c></returns>
    public string getName()
    {
      try
      {
        // PtrToStringAnsi copies the native name; the returned pointer is not freed here.
        return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(DllImports.xbgetsosname(sosRef));
      }
      finally
      {
        GC.KeepAlive(prob);
      }
    }

    /// <summary>
    /// Gives the SOS name, so printing an SOS shows its name rather than its type.
    /// </summary>
    public override string ToString() {
      return getName();
    }

    /// <summary>
    /// Gets the type of the <c>XPRBsos</c>. This returns the type not the direction
    /// with a 1 or 2 indicating the type of the <c>XPRBsos</c>.
    /// </summary>
    ///
    /// <returns><c>int</c></returns>
    public int getType()
    {
      try
      {
        return DllImports.xbgetsostype(sosRef);
      }
      finally
      {
        GC.KeepAlive(prob);
      }
    }

    /// <summary>
    /// Sets direction and type of <c>XPRBsos</c>.
    /// </summary>
    /// <param name="type">Arg 1 is type of SOS.</param>
    /// <param name="val">Arg 2 is direction of SOS.</param>
    ///
    /// <returns><c>int</c></returns>
    public int setDir(int type, double val)
    {
      try
      {
        return DllImports.xbsetsosdir(sosRef, type, val);
      }
      finally
      {
        GC.KeepAlive(prob);
      }
    }

    /// <summary>
    /// Sets direction of <c>XPRBsos</c>.
    /// </summary>
    /// <param name="type">Arg 1 is direction of SOS.</param>
    ///
    /// <returns><c>int</c></returns>
    public int setDir(int type)
    {
      try
      {
        // Passes 0.0 as the value when only a direction is given.
        return DllImports.xbsetsosdir(sosRef, type, 0.0);
      }
      finally
      {
        GC.KeepAlive(prob);
      }
    }

    /// <summary>
    /// Uses a <c>XPRBvar</c> as an index for <c>XPRBsos</c>.
    /// </summary>
    /// <param name="var">Arg 1 is variable to index <c>XPRBsos</c>.</param>
    /// <param name="val">Arg 2 is weight of variable, <c>var</c>, to index <c>XPRBsos</c> by.</param>
    ///
    /// <returns><c>int</c></returns>
    public int addElement(XPRBvar var, double val)
    {
      try
      {
        // Both addElement overloads forward the same arguments; only the parameter order differs.
        return DllImports.xbaddsosel(sosRef, var.getvarRef(), val);
      }
      finally
      {
        GC.KeepAlive(prob);
      }
    }

    /// <summary>
    /// Uses a <c>XPRBvar</c> as an index for <c>XPRBsos</c>.
    /// </summary>
    /// <param name="val">Arg 1 is weight of variable, <c>var</c>, to index <c>XPRBsos</c> by.</param>
    /// <param name="var">Arg 2 is variable to index <c>XPRBsos</c>.</param>
    ///
    /// <returns><c>int</c></returns>
    public int addElement(double val, XPRBvar var)
    {
      try
      {
        return DllImports.xbaddsosel(sosRef, var.getvarRef(), val);
      }
      finally
      {
        GC.KeepAlive(prob);
      }
    }

    /// <summary>
    /// Removes <c>XPRBvar</c> from the <c>XPRBsos</c>.
    /// </summary>
    /// <param name="var">Arg 1 is variable to remove from <c>XPRBsos</c>.</param>
    ///
    /// <returns><c>int</c></returns>
    public int delElement(XPRBvar var)
    {
      try
      {
        return DllImports.xbdelsosel(sosRef, var.getvarRef());
      }
      finally
      {
        GC.KeepAlive(prob);
      }
    }

    /// <summary>
    /// Add an expression to the current SOS
    /// </summary>
    /// <param name="l">Arg 1 is expression to add to <c>XPRBsos</c>. Only linear parts of the expression are used.</param>
    public void add(XPRBexpr l)
    {
      try
      {
        // The expression handle is passed to the native append; the expression object itself is
        // not kept alive here.
        DllImports.xbappsos(sosRef, l.expr);
      }
      finally
      {
        GC.KeepAlive(prob);
      }
    }

    /// <summary>
    /// Add an expression to the current SOS and return the SOS
    /// </summary>
    /// <param name="lhs">SOS that is retuned</param>
    /// <param name="rhs">expression that is added to the SOS</param>
    /// <returns>C# modified <c>XPRBsos</c>.</returns>
    public static XPRBsos operator +(XPRBsos lhs, XPRBexpr rhs)
    {
        // Changes lhs in place and returns the same object, so the + operator also changes the
        // left operand.
        lhs.add(rhs);
        return lhs;
    }

    /// <summary>
    /// Add an expression to the current SOS and return the SOS
    /// </summary>
    /// <param name="rhs">SOS that is retuned</param>
    /// <param name="lhs">expression that is added to the SOS.</param>
    /// <returns>C# modified <c>XPRBsos</c>.</returns>
    [Obsolete("Adding SOS to Expression is not supported, will add exression to SOS instead")]
    public static XPRBsos operator +(XPRBexpr rhs, XPRBsos lhs)
    {
        // The operands are swapped: the expression is appended to the SOS, and that SOS is
        // returned.
        lhs.add(rhs);
        return lhs;
    }
  }
}
