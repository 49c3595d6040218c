using System.Runtime.InteropServices;
using System;

namespace BCL
{
  /// <summary>
  /// Wraps a variable in Xpress under reference.
  /// </summary>
  public class XPRBvar 
  {
    /// <summary>
    /// Zero means no native variable; isValid tests for that.
    /// </summary>
    private IntPtr varRef;
    /// <summary>
    /// Stays null for the constructors without a problem; KeepAlive(null) does nothing.
    /// </summary>
    private XPRBprob prob;

    public XPRBvar()
    {
      varRef = System.IntPtr.Zero;
    }

    public XPRBvar(IntPtr v)
    {
      varRef = v;
    }

    public XPRBvar(IntPtr v, XPRBprob p)
    {
      varRef = v;
      prob = p;
    }

    /// <summary>
    /// Gets a reference to the underlying Xpress <c>XPRBvar</c> object.
    /// </summary>
    /// <returns>Reference to the underlying <c>XPRBvar</c> object</returns>
    public nint getCRef()
    {
      return varRef;
    }

    public bool isValid()
    {
        return varRef != System.IntPtr.Zero;
    }

    /// <summary>Dumps variable info on screen on stdoutput.</summary>
    /// <returns><c>int</c> &ge; 0 on completion</returns>
    public int print()
    {
      try
      {
        return DllImports.xbprintvar(varRef);
      }
      catch
      {
        // Any exception from the native print is swallowed and reported as status 1.
        return 1;
      }
      finally
      {
        System.GC.KeepAlive(prob);
      }
    }

    /// <summary>Gets a reference to the underlying Xpress <c>XPRBvar</c> 
    /// object.</summary><returns><c>IntPtr</c> reference to the
    /// underlying Xpress <c>XPRBvar</c> object</returns>
    public IntPtr getvarRef() { return varRef; }

    /// <summary>
    /// Sets a type of the variable.
    /// </summary>
    /// <param name="type">Type of variable. SeeXPRB_UI for options.</param>
    /// <returns><c>int</c> &ge; 0 on completion</returns>
    public int setType(int type)
    {
        try
        {
            return DllImports.xbsetvartype(varRef, type);
        }
        finally
        {
            GC.KeepAlive(prob);
        }
    }

    /// <summary>
    /// Sets or modifies the upper bound of the variable.
    /// </summary>
    /// <param name="val">Value of the upper bound. Use <c>XPRB_PINFTY</c> to set no upper bound.</param>
    /// <returns><c>int</c> &ge; 0 on completion.</returns>
    public int setUB(double val) 
    {
        try
        {
            return DllImports.xbsetub(varRef, val);
        }
        finally
        {
            System.GC.KeepAlive(prob);
        }
    }

    /// <summary>
    /// Sets or modifies the lower bound of the variable.
    /// </summary>
    /// <param name="val">Value of the lower bound. Use <c>XPRB_MINFTY</c> to set no lower bound.</param>
    /// <returns><c>int</c> &ge; 0 on completion.</returns>
    public int setLB(double val) 
    {
        try
        {
            return DllImports.xbsetlb(varRef, val);
        }
        finally
        {
            System.GC.KeepAlive(prob);
        }
    }

    /// <summary>
    /// Sets the integer or partial integer limit of the variable.
    /// </summary>
    /// <param name="val">Value of the limit. The limit determines the arch of a partial integer variable or the number of integer digits of a SEMIINT variable.</param>
    /// <returns><c>int</c> &ge; 0 on completion.</returns>
    public int setLim(double val)
    {
        try
        {
            return DllImports.xbsetlim(varRef, val);
        }
        finally
        {
            System.GC.KeepAlive(prob);
        }
    }

    /// <summary>
    /// Forced the variable to take the supplied value.
    /// </summary>
    /// <param name="val">Value to fix the variable to.</param>
    /// <returns><c>int</c> &ge; 0 on completion.</returns>
    public int fix(double val) 
    {
        try
        {
            return DllImports.xbfixvar(varRef, val);
        }
        finally
        {
            System.GC.KeepAlive(prob);
        }
    }

    /// <summary>
    /// Set the branching direction of the variable.
    /// </summary>
    /// <param name="type">The branching direction.</param>
    /// <param name="val">The current value of the variable.</param>
    /// <returns><c>int</c> &ge; 0 on completion.</returns>
    public int setDir(int type, double val)
    {
        try
        {
            return DllImports.xbsetvardir(varRef, type, val);
        }
        finally
        {
            System.GC.KeepAlive(prob);
        }
    }

    /// <summary>
    /// Set the branching direction of the variable.
    /// </summary>
    /// <param name="type">The branching direction.</param>
    /// <returns><c>int</c> &ge; 0 on completion.</returns>
    public int setDir(int type)
    {   
        try
        {
            return DllImports.xbsetvardir(varRef, type, 0.0);
        }
        finally
        {
            System.GC.KeepAlive(prob);
        }
    }

    /// <summary>
    /// Returns the name of the variable.
    /// </summary>
    /// <returns><c>string</c> with the variable's name.</returns>
    public string getName()
    {
      try
      {  
        return Marshal.PtrToStringAnsi(DllImports.xbgetvarname(varRef));
      }
      finally
      {
        System.GC.KeepAlive(prob);
      }
    }

    /// <summary>
    /// Returns the column number of the variable.
    /// </summary>
    /// <returns><c>int</c> with the column number of the variable.</returns>
    public int getColNum()
    {
      try
      {
        return DllImports.xbgetcolnum(varRef);
      }
      finally
      {
        System.GC.KeepAlive(prob);
      }
    }

    /// <summary>
    /// Gets type of the variable.
    /// </summary>
    /// <returns><c>int</c> - Type of variable. Look to XPRB_UI for evaluation.</returns>
    public int getType()
    {
      try
      {
        return DllImports.xbgetvartype(varRef);
      }
      finally
      {
        System.GC.KeepAlive(prob);
      }
    }

    /// <summary>Gets the value of the <c>UB</c> property of the variable.</summary>
    /// <returns><c>double</c> - upper bound of variable.
    ///                          Returns <c>XPRB_PINFTY</c> if there is no upper bound.
    /// </returns>
    /// <seealso cref="getLB"/>
    public double getUB()
    {
      double upper,lower;
      // The native call fills both bounds; getUB and getLB each return one of them and ignore the
      // status.
      DllImports.xbgetbounds(varRef, out lower, out upper);
      GC.KeepAlive(prob);
      return upper;
    }

    /// <summary>Gets the value of the <c>LB</c> property of the variable.</summary>
    /// <returns><c>double</c> - lower bound of variable.
    ///                          Returns <c>XPRB_MINFTY</c> if there is no lower bound.
    /// </returns>
    /// <seealso cref="getUB"/>
    public double getLB()
    {
      double upper,lower;
      DllImports.xbgetbounds(varRef, out lower, out upper);
      GC.KeepAlive(prob);
      return lower;
    }

    /// <summary>
    /// Gets the limit of the variable (if there is one).
    /// </summary>
    /// <param name="val">Arg1 stores the value of the limit. The limit determines the arch of a partial integer variable or the number of integer digits of a SEMIINT variable.</param>
    /// <returns><c>int</c> status of the call.</returns>
    public int getLim(out double val)
    {
      try
      {
        return DllImports.xbgetlim(varRef, out val);
      }
      finally
      {  
        System.GC.KeepAlive(prob);
      }
  }

    /// <summary>
    /// Gets the limit of the variable (if there is one).
    /// </summary>
    /// <returns><c>double</c> with the value of the limit.</returns>
    public double getLim()
    {
        double limit;
        // The status is dropped, so on failure the value written by the native call is returned as
        // it stands.
        DllImports.xbgetlim(varRef, out limit);
        GC.KeepAlive(prob);
        return limit;
    }

    /// <summary>Returns the current solution value of the variable.</summary>
    /// <returns><c>double</c> - most recent solution.</returns>
    public double getSol()
    {
      try
      {
        return DllImports.xbgetsol(varRef);
      }
      finally
      {
        System.GC.KeepAlive(prob);
      }
    }

    /// <summary>Returns the reduced cost of the variable from the last
    /// successful optimization run.</summary>
    /// <returns><c>double</c> - reduced cost.</returns>
    public double getRCost()
    {
      try
      {
        return DllImports.xbgetrcost(varRef);
      }
      finally
      {
        System.GC.KeepAlive(prob);
      }
    }

    /// <summary>Returns lower and upper bounds for the objective or right-hand side
    /// range or the variable ranges.</summary>
    /// <param name="rngtype"><c>XPRB_RNG_*</c></param>
    /// <returns><c>double</c> - requested bound.</returns>
    public double getRNG(int rngtype)
    {
      try
      {
        return DllImports.xbgetvarrng(varRef, rngtype);
      }
      finally
      {
        System.GC.KeepAlive(prob);
      }
    }

    /// <summary>Creates a term from a double and a variable as a coefficient
    /// and multiplicand in the term.</summary>
    /// <returns><c>XPRBterm</c> - the converted term</returns>
    public static XPRBterm operator*(double d, XPRBvar v)
    {
      return (new XPRBterm(d, v));
    }

    /// <summary>Creates a term from a variable as a multiplicand and a coefficient double
    /// in the term.</summary>
    /// <returns><c>XPRBterm</c> - the converted term</returns>
    public static XPRBterm operator*(XPRBvar v, double d)
    {
      return (new XPRBterm(d, v));
    }

    public static XPRBrelation operator==(XPRBvar l1, double num)
    {
        // The constant goes into the left side: x == 5 becomes x - 5 == 0.
        return (l1 - num) == 0.0;
    }

    /// <exception cref="UnsupportedRelationTypeException"></exception>
    public static XPRBrelation operator!=(XPRBvar l1, double num)
    {
      // Every != overload throws, because no relation type exists for it.
      throw new UnsupportedRelationTypeException("!=");
    }

    public static XPRBrelation operator<=(XPRBvar l1, double num)
    {
      return (l1 - num) <= 0.0;
    }

    public static XPRBrelation operator>=(XPRBvar l1, double num)
    {
      return (l1 - num) >= 0.0;
    }

    /// <summary>Creates an expression from two variable as multiplicands in a product.</summary>
    /// <returns><c>XPRBexpr</c></returns>
    public static XPRBexpr operator*(XPRBvar v1, XPRBvar v2)
    {
      // v1*v2 is a quadratic expression with coefficient 1.0; v*v gives x squared.
      return (new XPRBexpr(1.0, v1, v2));
    }

    /// <summary>Creates an expression from a variable as a multiplicand and a term.</summary>
    /// <returns><c>XPRBexpr</c></returns>
    public static XPRBexpr operator*(XPRBterm t1, XPRBvar v2)
    {
      return new XPRBexpr(v2, t1);
    }

    public static XPRBexpr operator*(XPRBvar v1, XPRBterm t2)
    {
      return new XPRBexpr(v1, t2);
    }

    /// <summary>Overloading multiplication operator for variable -> expression multiplication</summary>
    public static XPRBexpr operator*(XPRBexpr l, XPRBvar v)
    {
        // The expression is copied before mul, so l itself is not changed.
        return new XPRBexpr(l).mul(new XPRBexpr(v));
    }

    /// <summary>Overloading multiplication operator for expression -> variable multiplication</summary>
    public static XPRBexpr operator*(XPRBvar v, XPRBexpr l)
    {
        return new XPRBexpr(l).mul(new XPRBexpr(v));
    }

    /// <summary>Creates an expression containing two variables as terms. Each term has
    /// a coefficient of 1.0.</summary>
    /// <returns><c>XPRBexpr</c></returns>
    public static XPRBexpr operator+(XPRBvar v1, XPRBvar v2)
    {
      return new XPRBexpr(v1).add(v2);
    }

    /// <returns><c>XPRBexpr</c></returns>
    public static XPRBexpr operator-(XPRBvar v1, XPRBvar v2)
    {
      // The second variable is negated in its own fresh expression before it is added, so neither
      // variable is changed.
      return (new XPRBexpr(v1).add((new XPRBexpr(v2)).neg()));
    }

    public static XPRBexpr operator+(XPRBvar v1, double d2)
    {
      return (new XPRBexpr(v1).add(new XPRBexpr(d2)));
    }

    public static XPRBexpr operator-(XPRBvar v1, double d2)
    {
      return (new XPRBexpr(v1).add((new XPRBexpr(d2)).neg()));
    }

    public static XPRBexpr operator+(double d2, XPRBvar v1)
    {
      // The variable comes first whichever side the constant is on; addition does not depend on
      // order.
      return (new XPRBexpr(v1).add(new XPRBexpr(d2)));
    }

    public static XPRBexpr operator-(double d2, XPRBvar v1)
    {
      // d - v is built as d plus the negated variable.
      return (new XPRBexpr(d2).add((new XPRBexpr(v1)).neg()));
    }

    public static XPRBrelation operator==(double l1, XPRBvar vl2)
    {
      return (new XPRBexpr(l1) == vl2);
    }

    /// <exception cref="UnsupportedRelationTypeException"></exception>
    public static XPRBrelation operator!=(double l1, XPRBvar tl2)
    {
      throw new UnsupportedRelationTypeException("!=");
    }

    public static XPRBrelation operator<=(double t1, XPRBvar v2)
    {
      return (new XPRBexpr(t1) <= new XPRBexpr(v2));
    }

    public static XPRBrelation operator>=(double t1, XPRBvar v2)
    {
      return (new XPRBexpr(t1) >= new XPRBexpr(v2));
    }

    /// <summary>Creates an expression with two terms. The first term is a variable term
    /// and has a coefficient of 1.0 and the other term is a normal term
    /// with a non-1.0 coefficient.</summary>
    public static XPRBexpr operator+(XPRBvar v1, XPRBterm t)
    {
      return new XPRBexpr(v1).add(t);
    }

    public static XPRBexpr operator-(XPRBvar v1, XPRBterm t)
    {
      return new XPRBexpr(v1).add(-t);
    }

    public static XPRBexpr operator+(XPRBterm t, XPRBvar v1)
    {
      return new XPRBexpr(v1).add(t);
    }

    public static XPRBexpr operator-(XPRBterm t, XPRBvar v1)
    {
      // t - v is built as -v + t.
      return new XPRBexpr(v1).neg().add(t);
    }

    /// <summary>Unary negation (-) operator.</summary>
    public static XPRBterm operator-(XPRBvar v)
    {
      return (new XPRBterm(-1.0, v));
    }

    public static XPRBrelation operator<=(XPRBvar l1, XPRBvar vl2)
    {
      return (new XPRBexpr(l1) <= vl2);
    }

    public static XPRBrelation operator>=(XPRBvar l1, XPRBvar vl2)
    {
      return (new XPRBexpr(l1) >= vl2);
    }

    public static XPRBrelation operator==(XPRBvar l1, XPRBvar vl2)
    {
      return (new XPRBexpr(l1) == vl2);
    }

    /// <exception cref="UnsupportedRelationTypeException"></exception>
    public static XPRBrelation operator!=(XPRBvar l1, XPRBvar vl2)
    {
      throw new UnsupportedRelationTypeException("!=");
    }

    public static XPRBrelation operator<=(XPRBvar l1, XPRBterm tl2)
    {
      return (new XPRBexpr(l1) <= (new XPRBexpr(tl2)));
    }

    public static XPRBrelation operator>=(XPRBvar l1, XPRBterm tl2)
    {
      return (new XPRBexpr(l1) >= (new XPRBexpr(tl2)));
    }

    public static XPRBrelation operator==(XPRBvar l1, XPRBterm tl2)
    {
      return (new XPRBexpr(l1) == (new XPRBexpr(tl2)));
    }

    /// <exception cref="UnsupportedRelationTypeException"></exception>
    public static XPRBrelation operator!=(XPRBvar l1, XPRBterm tl2)
    {
      throw new UnsupportedRelationTypeException("!=");
    }

    public static XPRBrelation operator<=(XPRBterm t1, XPRBvar v2)
    {
      return (new XPRBexpr(t1) <= new XPRBexpr(v2));
    }

    public static XPRBrelation operator>=(XPRBterm t1, XPRBvar v2)
    {
      return (new XPRBexpr(t1) >= new XPRBexpr(v2));
    }

    public static XPRBrelation operator==(XPRBterm t1, XPRBvar v2)
    {
      return (new XPRBexpr(t1) == (new XPRBexpr(v2)));
    }

    /// <exception cref="UnsupportedRelationTypeException"></exception>
    public static XPRBrelation operator!=(XPRBterm t1, XPRBvar v2)
    {
      throw new UnsupportedRelationTypeException("!=");
    }


    public static XPRBrelation EqualTo(XPRBvar l1, XPRBvar vl2)
    {
      return new XPRBrelation(new XPRBexpr(l1) - new XPRBexpr(vl2), XPRBrel.EQ);
    }

    public static XPRBrelation LeEq(XPRBvar l1, XPRBvar vl2)
    {
      return (new XPRBrelation(new XPRBexpr(l1) - new XPRBexpr(vl2), XPRBrel.LEQ));
    }

    public static XPRBrelation GtEq(XPRBvar l1, XPRBvar vl2)
    {
      return (new XPRBrelation(new XPRBexpr(l1) - new XPRBexpr(vl2), XPRBrel.GEQ));
    }

    public static XPRBrelation EqualTo(XPRBvar l1, XPRBterm tl2)
    {
      return new XPRBrelation(new XPRBexpr(l1) - new XPRBexpr(tl2), XPRBrel.EQ);
    }

    public static XPRBrelation LeEq(XPRBvar l1, XPRBterm tl2)
    {
      return (new XPRBrelation(new XPRBexpr(l1) - new XPRBexpr(tl2), XPRBrel.LEQ));
    }

    public static XPRBrelation GtEq(XPRBvar l1, XPRBterm tl2)
    {
      return (new XPRBrelation(new XPRBexpr(l1) - new XPRBexpr(tl2), XPRBrel.GEQ));
    }

    public static XPRBrelation EqualTo(XPRBterm t1, XPRBvar v2)
    {
      return new XPRBrelation(new XPRBexpr(t1) - new XPRBexpr(v2), XPRBrel.EQ);
    }

    public static XPRBrelation LeEq(XPRBterm t1, XPRBvar v2)
    {
      return (new XPRBrelation(new XPRBexpr(t1) - new XPRBexpr(v2), XPRBrel.LEQ));
    }

    public static XPRBrelation GtEq(XPRBterm t1, XPRBvar v2)
    {
      return (new XPRBrelation(new XPRBexpr(t1) - new XPRBexpr(v2), XPRBrel.GEQ));
    }

    /// <summary>
    /// Returns a <c>XPRBexpr</c> that is the square of the Variable
    /// </summary>
    /// <returns><c>XPRBexpr</c></returns>
    public XPRBexpr sqr()
    {
        // The same variable is used twice, giving a quadratic term with coefficient 1.0.
        return new XPRBexpr(1.0, this, this);
    }
  }
}
