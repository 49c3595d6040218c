/*
 * Wraps a native expression handle so that solver expressions of constants, linear terms and
 * products of two variables can be built from C#. Instance methods such as add, addTerm, setTerm,
 * neg and mul change the native expression in place and return this for chaining. The operators
 * first copy their expression operand with the copy constructor, so operands stay unchanged and
 * each operator yields a new object. The comparison methods and operators turn two sides into one
 * difference expression paired with a relation sense. Every new object is registered with the
 * calling thread's XPRBexprContext, if one exists, so disposing that context frees the native
 * handles.
 */
using System;

namespace BCL {
  /** BCL representation of an expression
  */
  public class XPRBexpr : IDisposable
    {
	/// <summary>
	/// Native handle of the expression; it becomes IntPtr.Zero once Dispose has released it.
	/// </summary>
	public IntPtr expr;

	public XPRBexpr (double d) : this(d, IntPtr.Zero)
	{
	}
	public XPRBexpr () : this(0.0, IntPtr.Zero)
	{
	}
	public XPRBexpr (int i) : this((double)i, IntPtr.Zero)
	{
	}
	public XPRBexpr (double d, XPRBvar v) : this(d, v.getvarRef())
	{
	}
	public XPRBexpr (XPRBvar v, double d) : this(d, v.getvarRef())
	{
	}
	public XPRBexpr (XPRBvar v) : this(1.0, v.getvarRef())
	{
	}
	public XPRBexpr (XPRBterm t) : this(t.coeff, t.varRef)
	{
	}
	
	/// <summary>
	/// A zero second variable reference gives a term with one variable, and a zero first reference
	/// as well gives a pure constant, as setTerm(double) and addTerm(double) also use.
	/// </summary>
	private XPRBexpr (double coeff, IntPtr varRef) : this(coeff, varRef, IntPtr.Zero)
	{
	}
	
	public XPRBexpr (double d, XPRBvar v1, XPRBvar v2) : this(d, v1.getvarRef(), v2.getvarRef())
	{
	}
	public XPRBexpr (XPRBterm t1, XPRBterm t2) : this(t1.coeff * t2.coeff, t1.varRef, t2.varRef)
	{
	}
	public XPRBexpr (XPRBvar v1, XPRBterm t2) : this(t2.coeff, v1.getvarRef(), t2.varRef)
	{
	}
	
	/// <summary>
	/// All other value constructors end here, so each one creates exactly one native expression
	/// coeff*var1*var2 and registers it with the current thread's context.
	/// </summary>
	private XPRBexpr (double coeff, IntPtr varRef1, IntPtr varRef2)
	{
	   expr = DllImports.xbnewexpr(coeff, varRef1, varRef2);
	   XPRBexprContext.AddToCurrentContext(this);
	}
	
	/// <summary>
	/// Duplicates the native expression held by l; KeepAlive keeps l reachable until the duplicate
	/// exists, so l's finalizer cannot free l.expr while it is being read.
	/// </summary>
	public XPRBexpr (XPRBexpr l) : this(l.expr)
	{
	    GC.KeepAlive(l);
	}

	public XPRBexpr (IntPtr l)
	{
	    // The field is passed by reference so that the native call stores the new handle directly
	    // into expr.
	    DllImports.xbdupexpr(ref expr, l);
	    XPRBexprContext.AddToCurrentContext(this);
	}

	protected void Dispose(bool disposing) // This method is called by public Dispose() and destructor.
	{
	    // Exchange swaps in Zero atomically, so only one of Dispose, the finalizer or a context
	    // disposal ever passes the old handle to xbdelexpr; a second call sees Zero and does
	    // nothing.
	    IntPtr old_expr = System.Threading.Interlocked.Exchange(ref expr, IntPtr.Zero);
	    if(old_expr!=IntPtr.Zero) {
		DllImports.xbdelexpr(old_expr);
	    }
	}
	
	void IDisposable.Dispose()
	{
	    Dispose(true);
	}
	
	public void Dispose() // We implement Idisposable interface for C# using's. We should still have destructor.
	{//Will call Dispose(bool disposing) with disposing=true
	    Dispose(true);
	    // Once the handle is released, the finalizer would only find Zero, so it is skipped.
	    GC.SuppressFinalize(this); // Tell the garbage collector not to call the destructor since we have disposed already
	}
	
	~XPRBexpr() //MS name for destructor is finalizer.
	{//Will call Dispose(bool disposing) with disposing=false
	    Dispose(false);
	}
	
	public double getSol () {
	    try {
		return DllImports.xbevalexpr(expr);
	    } finally{
		// Keeps this object reachable until the native call returns; otherwise the finalizer could
		// free expr while the call still reads it.
		GC.KeepAlive(this);
	    }
	}
	
	public int print () {
	    try {
		return DllImports.xbprintexpr(IntPtr.Zero, expr, 0, 0.0);
	    } finally{
		GC.KeepAlive(this);
	    }
	}
	
	public override String ToString() {
	    String s = "";
	    // The native call returns a buffer that this wrapper must release with xbfree2str after
	    // copying it into a managed string.
	    IntPtr chrP = DllImports.xbexpr2str(expr, 0);
	    s = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(chrP);
	    DllImports.xbfree2str(chrP);
	    GC.KeepAlive(this);
	    return s;
	}
	
	/// <summary>
	/// Negates every coefficient in place; the static overload therefore also changes its argument.
	/// </summary>
	public XPRBexpr neg () {
	    DllImports.xbchsexpr(expr);
	    GC.KeepAlive(this);
	    return this; 
	}
	
	public static XPRBexpr neg (XPRBexpr l) {
	    return l.neg();
	}
	
	public XPRBexpr add(XPRBvar v){
	    DllImports.xbaddexpr_term(expr, v.getvarRef(), IntPtr.Zero, 1.0);
	    GC.KeepAlive(this);
	    return this;
	}
	
	public XPRBexpr add(XPRBterm t) {
	    DllImports.xbaddexpr_term(expr, t.varRef, IntPtr.Zero, t.coeff);
	    GC.KeepAlive(this);
	    return this;
	}
	
	public XPRBexpr add(double d) {
	    XPRBvar v = new XPRBvar();
	    XPRBterm t = new XPRBterm(d, v);
	    DllImports.xbaddexpr_term(expr, t.varRef, IntPtr.Zero, t.coeff);
	    GC.KeepAlive(this);
	    return this;
	}
	
	/// <summary>
	/// Adds all terms of l into this expression; l itself is unchanged and is kept alive until the
	/// call ends.
	/// </summary>
	public XPRBexpr add(XPRBexpr l) {
	    DllImports.xbaddexpr(expr, l.expr);
	    GC.KeepAlive(l);
	    GC.KeepAlive(this);
	    return this;
	}
	
	public static XPRBexpr add(XPRBexpr l1, XPRBvar v) {
	    return l1.add(v);
	}
	
	public static XPRBexpr add(XPRBexpr l1, XPRBterm t) {
	    return l1.add(t);
	}
	
	public static XPRBexpr add(XPRBexpr l1, XPRBexpr l2){
	    return l1.add(l2);
	}
	
	public static XPRBexpr add(XPRBexpr l1, double d2) {
	  return l1.add(d2);
	}
	
	/// <summary>
	/// Unlike addTerm, setTerm replaces the coefficient of the term rather than adding to it.
	/// </summary>
	public  XPRBexpr setTerm(XPRBvar var, double val) {
	    DllImports.xbsetexpr_term(expr, var.getvarRef(), IntPtr.Zero, val);
	    GC.KeepAlive(this);
	    return this;
	}
	
	public  XPRBexpr setTerm(double val, XPRBvar var) {
	    DllImports.xbsetexpr_term(expr, var.getvarRef(), IntPtr.Zero, val);
	    GC.KeepAlive(this);
	    return this;
	}
	
	public  XPRBexpr setTerm(double val) {//constant
	    DllImports.xbsetexpr_term(expr, IntPtr.Zero, IntPtr.Zero, val);
	    GC.KeepAlive(this);
	    return this;
	}
	
	/// <summary>
	/// Deleting is setting the coefficient to 0.0; delTerm(x) on 3x+2 leaves 2.
	/// </summary>
	public  XPRBexpr delTerm(XPRBvar var) {
	    DllImports.xbsetexpr_term(expr, var.getvarRef(), IntPtr.Zero, 0.0);
	    GC.KeepAlive(this);
	    return this;
	}
	
	public  XPRBexpr setTerm(XPRBvar var1, XPRBvar var2, double val) {
	    DllImports.xbsetexpr_term(expr, var1.getvarRef(), var2.getvarRef(),  val);
	    GC.KeepAlive(this);
	    return this;
	}
	
	public  XPRBexpr setTerm(double val, XPRBvar var1, XPRBvar var2) {
	    DllImports.xbsetexpr_term(expr, var1.getvarRef(), var2.getvarRef(),  val);
	    GC.KeepAlive(this);
	    return this;
	}
	
	public  XPRBexpr delTerm(XPRBvar var1, XPRBvar var2) {
	    DllImports.xbsetexpr_term(expr, var1.getvarRef(), var2.getvarRef(), 0.0);
	    GC.KeepAlive(this);
	    return this;
	}
	
	public  XPRBexpr addTerm(XPRBterm term) {
	    return addTerm(term.coeff, term.var);
	}
	
	public  XPRBexpr addTerm(XPRBvar var, double val) {
	    DllImports.xbaddexpr_term(expr, var.getvarRef(), IntPtr.Zero, val);
	    GC.KeepAlive(this);
	    return this;
	}
	
	public  XPRBexpr addTerm(double val, XPRBvar var) {
	    DllImports.xbaddexpr_term(expr, var.getvarRef(), IntPtr.Zero, val);
	    GC.KeepAlive(this);
	    return this;
	}
	
	public  XPRBexpr addTerm(XPRBvar var) {
	    DllImports.xbaddexpr_term(expr, var.getvarRef(), IntPtr.Zero, 1.0);
	    GC.KeepAlive(this);
	    return this;
	}
	
	/// <summary>
	/// A constant is added as a term with no variables; addTerm(4) on x+1 gives x+5.
	/// </summary>
	public  XPRBexpr addTerm(double val) {//constant
	    DllImports.xbaddexpr_term(expr, IntPtr.Zero, IntPtr.Zero, val);
	    GC.KeepAlive(this);
	    return this;
	}
	
	public  XPRBexpr addTerm(XPRBvar var1, XPRBvar var2, double val) {
	    DllImports.xbaddexpr_term(expr, var1.getvarRef(), var2.getvarRef(), val);
	    GC.KeepAlive(this);
	    return this;
	}
	
	public  XPRBexpr addTerm(double val, XPRBvar var1, XPRBvar var2) {
	    DllImports.xbaddexpr_term(expr, var1.getvarRef(), var2.getvarRef(), val);
	    GC.KeepAlive(this);
	    return this;
	}
	
	/// <summary>
	/// Scales every term in place; mul(2) on x+3 gives 2x+6.
	/// </summary>
	public  XPRBexpr mul(double d) {
	    DllImports.xbmulcexpr(expr, d);
	    GC.KeepAlive(this);
	    return this;
	}
	
	/// <summary>
	/// Multiplies e1 in place and returns it; the instance this is not used.
	/// </summary>
	public XPRBexpr mul(XPRBexpr e1, XPRBexpr e2)  {
	    return e1.mul(e2);
	}
	
	public XPRBexpr mul(XPRBexpr l, double d) {
	    return l.mul(d);
	}

	public XPRBexpr mul(double d, XPRBexpr l) {
	    return mul(l, d);
	}
	
	public XPRBexpr assign(XPRBexpr l) {
	    DllImports.xbassignexpr(expr, l.expr);
	    GC.KeepAlive(l);
	    GC.KeepAlive(this);
	    return this;
	}
	
	public static XPRBexpr operator - (XPRBexpr rhs) {
	   return XPRBexpr.neg(new XPRBexpr(rhs));
	}

	public static XPRBexpr operator - (XPRBexpr lhs, XPRBvar v)  {
	    // Subtraction of a variable is adding it with coefficient -1 to a copy of lhs.
	    return new XPRBexpr(lhs).addTerm(-1.0, v);
	}
	
	public static XPRBexpr operator - (XPRBvar lhs, XPRBexpr ex)  {
	    // -ex is already a negated copy, so adding lhs to it gives lhs - ex without changing ex.
	    return (-ex).add(lhs);
	}

	public static XPRBexpr operator - (XPRBexpr lhs, XPRBterm t) {
	    return new XPRBexpr(lhs).addTerm(-t);
	}
	
	public static XPRBexpr operator - (XPRBterm lhs, XPRBexpr e) {
	    return new XPRBexpr(lhs).add(-e);
	}
	
	public static XPRBexpr operator - (XPRBexpr l1, XPRBexpr l2) {
	    return new XPRBexpr(l1).add(-l2);
	}
	
	public static XPRBexpr operator - (XPRBexpr l1, double d) {
	    return new XPRBexpr(l1).add(-d);
	}

	/// <summary>
	/// Copy, negate, then add the constant: 5 - (x+2) becomes -x-2 and then -x+3.
	/// </summary>
	public static XPRBexpr operator - (double d, XPRBexpr l1) {
	    return new XPRBexpr(l1).neg().add(d);
	}
	
	public static XPRBexpr operator + (XPRBexpr l1, XPRBexpr l2) {
	    return new XPRBexpr(l1).add(l2);
	}
	
	public static XPRBexpr operator + (XPRBexpr l1, XPRBvar v) {
	    return new XPRBexpr(l1).add(v);
	}
	
	public static XPRBexpr operator + (XPRBvar v, XPRBexpr l1) {
	    return new XPRBexpr(l1).add(v);
	}
	
	public static XPRBexpr operator + (XPRBexpr l1, XPRBterm t) {
	    return new XPRBexpr(l1).add(t);
	}
	
	public static XPRBexpr operator + (XPRBterm t, XPRBexpr l1) {
	    return new XPRBexpr(l1).add(t);
	}
	
	public static XPRBexpr operator + (XPRBexpr l1, double d) {
	    return new XPRBexpr(l1).add(d);
	}
	
	public static XPRBexpr operator + (double d, XPRBexpr l1) {
	    return new XPRBexpr(l1).add(d);
	}
	
	public static XPRBexpr operator * (XPRBexpr l, double d) {
	    return new XPRBexpr(l).mul(d);
	}
	
	public static XPRBexpr operator * (double d, XPRBexpr l) {
	    return new XPRBexpr(l).mul(d);
	}
	
	/// <summary>
	/// Only the copy of l1 is multiplied, so this can throw the non-quadratic exception from
	/// mul(XPRBexpr) while l1 and l2 stay unchanged.
	/// </summary>
	public static XPRBexpr operator * (XPRBexpr l1, XPRBexpr l2) {
	    return new XPRBexpr(l1).mul(l2);
	}
	
	public static XPRBexpr operator * (XPRBexpr e1, XPRBterm e2) {
	    return new XPRBexpr(e1).mul(new XPRBexpr(e2));
	}
	
	public static XPRBexpr operator * (XPRBterm e1, XPRBexpr e2) {
	    return new XPRBexpr(e1).mul(new XPRBexpr(e2));
	}
	
	/// <summary>
	/// Multiplies this in place by l1; a nonzero result from the native call raises a BCLExceptions
	/// with the message "Non-quadratic expression".
	/// </summary>
	public XPRBexpr mul (XPRBexpr l1) {
	    BCLExceptions e = new BCLExceptions("Non-quadratic expression");
	    int ret = DllImports.xbmulexpr(expr, l1.expr);
	    GC.KeepAlive(this);
	    GC.KeepAlive(l1);
	    if(ret!=0) throw e;
	    return this; 
	}
	
    public XPRBexpr sqr (XPRBexpr q) {
	return mul(q,q);
    }
    public XPRBexpr sqr (XPRBvar v) {
      // Builds the product term 1.0*v*v directly, without calling the native multiply.
      return new XPRBexpr(1.0, v, v);
    }
    public XPRBexpr sqr (XPRBterm t) {
	return mul(t,t);
    }
    
    public XPRBexpr sqr () {
	return mul(this, this);
    }
    
    /// <summary>
    /// Both terms are copied into new expressions and e is multiplied in place; the result is that
    /// new expression, not this.
    /// </summary>
    public XPRBexpr mul (XPRBterm t, XPRBterm t2) {
      XPRBexpr e = new XPRBexpr(t);
      XPRBexpr e2 = new XPRBexpr(t2);
      BCLExceptions exc = new BCLExceptions("Non-quadratic expression");
      int ret = DllImports.xbmulexpr(e.expr, e2.expr);
      GC.KeepAlive(e2);
      GC.KeepAlive(e);
      GC.KeepAlive(this);
      if(ret!=0) throw exc;
      return e;
    }

  /// <summary>
  /// Every comparison pairs the difference of its two sides with a sense, both sides copied first;
  /// EqualTo(x+y, z) gives the relation x+y-z with EQ.
  /// </summary>
  public static XPRBrelation EqualTo(XPRBexpr l1, XPRBexpr l2) {
     return new XPRBrelation(new XPRBexpr(l1) - new XPRBexpr(l2), XPRBrel.EQ);
   }
	    
   public static XPRBrelation LeEq(XPRBexpr l1, XPRBexpr l2) {
       return new XPRBrelation(new XPRBexpr(l1) - new XPRBexpr(l2), XPRBrel.LEQ);
   }

   public static XPRBrelation GtEq(XPRBexpr l1, XPRBexpr l2) {
       return new XPRBrelation(new XPRBexpr(l1) - new XPRBexpr(l2), XPRBrel.GEQ);
   }

   /// <summary>
   /// The constant side is turned into a constant expression; LeEq(x, 3) gives x-3 with LEQ.
   /// </summary>
   public static XPRBrelation EqualTo(XPRBexpr l1, double dl2) {
       return new XPRBrelation(new XPRBexpr(l1) - new XPRBexpr(dl2), XPRBrel.EQ);
   } 

   public static XPRBrelation LeEq(XPRBexpr l1, double dl2) {
       return new XPRBrelation(new XPRBexpr(l1) - new XPRBexpr(dl2), XPRBrel.LEQ);
   }

   public static XPRBrelation GtEq(XPRBexpr l1, double dl2) {
       return new XPRBrelation(new XPRBexpr(l1) - new XPRBexpr(dl2), XPRBrel.GEQ);
   }
   
   public static XPRBrelation EqualTo(XPRBexpr l1, XPRBvar vl2) {
       return new XPRBrelation(new XPRBexpr(l1) - new XPRBexpr(vl2), XPRBrel.EQ);
   } 

   public static XPRBrelation LeEq(XPRBexpr l1, XPRBvar vl2) {
       return new XPRBrelation(new XPRBexpr(l1) - new XPRBexpr(vl2), XPRBrel.LEQ);
   }

   public static XPRBrelation GtEq(XPRBexpr l1, XPRBvar vl2) {
       return new XPRBrelation(new XPRBexpr(l1) - new XPRBexpr(vl2), XPRBrel.GEQ);
   }

   public static XPRBrelation EqualTo(XPRBexpr l1, XPRBterm tl2) {
       return new XPRBrelation(new XPRBexpr(l1) - new XPRBexpr(tl2), XPRBrel.EQ);
   } 

   public static XPRBrelation LeEq(XPRBexpr l1, XPRBterm tl2) {
       return new XPRBrelation(new XPRBexpr(l1) - new XPRBexpr(tl2), XPRBrel.LEQ);
   }

   public static XPRBrelation GtEq(XPRBexpr l1, XPRBterm tl2) {
       return new XPRBrelation(new XPRBexpr(l1) - new XPRBexpr(tl2), XPRBrel.GEQ);
   }

   public static XPRBrelation operator <= (XPRBexpr l1, XPRBexpr l2) {
	return LeEq(l1, l2);
   }
   public static XPRBrelation operator >= (XPRBexpr l1, XPRBexpr l2) {
       return GtEq(l1, l2);
   }
   /// <summary>
   /// The == operators build a relation instead of a Boolean, so they cannot be used to compare two
   /// expression objects.
   /// </summary>
   public static XPRBrelation operator == (XPRBexpr l1, XPRBexpr l2) {
       return EqualTo(l1, l2);
   }
   /// <summary>
   /// Every != overload throws, since no "not equal" relation sense is used here.
   /// </summary>
   public static XPRBrelation operator != (XPRBexpr l1, XPRBexpr l2) {
       throw new UnsupportedRelationTypeException ("!=");
   }
   
   public static XPRBrelation operator <= (XPRBexpr l1, double dl2) {
	return LeEq(l1, dl2);
   }
   public static XPRBrelation operator <= (double dl1, XPRBexpr l2) {
	// A constant on the left still yields left minus right: 3 <= x gives 3-x with LEQ.
	return new XPRBrelation(dl1 - l2, XPRBrel.LEQ);
   }
   public static XPRBrelation operator >= (XPRBexpr l1, double dl2) {
       return GtEq(l1, dl2);
   }
   public static XPRBrelation operator >= (double dl1, XPRBexpr l2) {
       return new XPRBrelation(dl1 - l2, XPRBrel.GEQ);
   }
   public static XPRBrelation operator == (XPRBexpr l1, double dl2) {
       return EqualTo(l1, dl2);
   }
   public static XPRBrelation operator == (double dl1, XPRBexpr l2) {
       return new XPRBrelation(dl1 - l2, XPRBrel.EQ);
   }
   public static XPRBrelation operator != (XPRBexpr l1, double dl2) {
       throw new UnsupportedRelationTypeException ("!=");
   }
   public static XPRBrelation operator != (double dl1, XPRBexpr l2) {
       throw new UnsupportedRelationTypeException ("!=");
   }
   
   public static XPRBrelation operator <= (XPRBexpr l1, XPRBvar vl2) {
	return LeEq(l1, vl2);
   }
   public static XPRBrelation operator <= (XPRBvar lhs, XPRBexpr rhs) {
	// lhs - rhs uses the XPRBvar-minus-expression operator, which leaves rhs unchanged.
	return new XPRBrelation(lhs - rhs, XPRBrel.LEQ);
   }
   public static XPRBrelation operator >= (XPRBexpr l1, XPRBvar vl2) {
       return GtEq(l1, vl2);
   }
   public static XPRBrelation operator >= (XPRBvar lhs, XPRBexpr rhs) {
       return new XPRBrelation(lhs - rhs, XPRBrel.GEQ);
   }
   public static XPRBrelation operator == (XPRBexpr l1, XPRBvar vl2) {
       return EqualTo(l1, vl2);
   }
   public static XPRBrelation operator == (XPRBvar lhs, XPRBexpr rhs) {
       return new XPRBrelation(lhs - rhs, XPRBrel.EQ);
   }
   public static XPRBrelation operator != (XPRBexpr l1, XPRBvar vl2) {
       throw new UnsupportedRelationTypeException ("!=");
   }
   public static XPRBrelation operator != (XPRBvar vl1, XPRBexpr l2) {
       throw new UnsupportedRelationTypeException ("!=");
   }
       
   public static XPRBrelation operator <= (XPRBexpr l1, XPRBterm tl2) {
	return LeEq(l1, tl2);
   }
   public static XPRBrelation operator <= (XPRBterm l1, XPRBexpr tl2) {
	return new XPRBrelation(l1 - tl2, XPRBrel.LEQ);
   }
   public static XPRBrelation operator >= (XPRBexpr l1, XPRBterm tl2) {
       return GtEq(l1, tl2);
   }
   public static XPRBrelation operator >= (XPRBterm l1, XPRBexpr tl2) {
       return new XPRBrelation(l1 - tl2, XPRBrel.GEQ);
   }
   public static XPRBrelation operator == (XPRBexpr l1, XPRBterm tl2) {
       return EqualTo(l1, tl2);
   }
   public static XPRBrelation operator == (XPRBterm lhs, XPRBexpr rhs) {
       return new XPRBrelation(lhs - rhs, XPRBrel.EQ);
   }
   public static XPRBrelation operator != (XPRBexpr l1, XPRBterm tl2) {
       throw new UnsupportedRelationTypeException ("!=");
   }
   public static XPRBrelation operator != (XPRBterm l1, XPRBexpr tl2) {
       throw new UnsupportedRelationTypeException ("!=");
   }
    }//XPRBexpr
    
}//BCL
