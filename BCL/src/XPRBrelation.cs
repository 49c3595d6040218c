using System;
using System.Runtime.InteropServices;
namespace BCL
{
  /// <summary>
  /// XPRBrelation is an expression with an associated generic relation type. When the
  /// relation is used in the constructors of a <see cref="XPRBcon"/> object, the constraint
  /// inherits the relation's relation type. In all other cases, the relation type,
  /// <c>rel</c>, is ignored.
  /// </summary>
  /// <seealso cref="XPRBexpr"/>
  /// <seealso cref="XPRBcon"/>
  public class XPRBrelation : XPRBexpr
  {
    /// <summary>
    /// Constraint relation type.
    /// </summary>
    public int qrtype;

    /// <summary>
    /// Create a generic relation of a given relation type from an expression
    /// that forms the relation's left-hand side, so that the relation reads
    /// <c>lhs rel 0</c>.
    /// </summary>
    /// <param name="l">Constraint's left-hand side</param>
    /// <param name="t">The relation type used in the relation</param>
    /// <seealso cref="XPRBcon"/>
    /// <seealso cref="XPRBexpr"/>
    public XPRBrelation(XPRBexpr l, int t) : base(l) { qrtype = t; }

    /// <summary>
    /// Create a generic relation without a relation type from an expression
    /// that forms the relation's left-hand side.
    /// </summary>
    /// <param name="l">Constraint's left-hand side</param>
    /// <seealso cref="XPRBcon"/>
    /// <seealso cref="XPRBexpr"/>
    public XPRBrelation(XPRBexpr l) 
      : base(l) { qrtype = 0; }

    /// <summary>
    /// Equivalent to creating a new <see cref="XPRBexpr"/> using the variable, then
    /// using the new expression as the left side for the relation.
    /// </summary>
    /// <param name="v">Constraint's left-hand side</param>
    public XPRBrelation(XPRBvar v) : base(v) { qrtype = 0; }

    /// <summary>
    /// Creates a relation with relation type 0 over an empty expression from the base constructor.
    /// </summary>
    public XPRBrelation() : base() { qrtype = 0; }

    /// <summary>
    /// The pointer argument is ignored and no base constructor with arguments runs, so only the
    /// relation type is set here.
    /// </summary>
    public XPRBrelation(IntPtr dummy) { qrtype = 0; }

    /// <summary>
    /// Returns the relation type held in qrtype, which is 0 unless a type was passed to the
    /// constructor.
    /// </summary>
    public int getType()
    {
        return qrtype;
    }

    /// <summary>
    /// Prints the relation in ASCII format.
    /// </summary>
    /// <returns><c>int</c></returns>
    public int print()
    {
      // KeepAlive in finally keeps this object reachable until the native print call has returned,
      // so its expression cannot be collected while in use.
      try
      {
        return DllImports.xbprintexpr(System.IntPtr.Zero,this.expr, this.qrtype, 0.0);
      }
      finally
      {
        GC.KeepAlive(this);
      }
    }

    public override string ToString()
    {
        // The native string is copied into a managed string before it is freed; reading tmp after
        // xbfree2str would touch released memory.
        nint tmp = DllImports.xbexpr2str(this.expr, this.qrtype);
        string s = Marshal.PtrToStringAnsi(tmp);
        DllImports.xbfree2str(tmp);
        GC.KeepAlive(this);
        return s;
    }

  } 
}
