using System.Runtime.CompilerServices;
using System;

namespace BCL
{
  /// <summary>
  /// XPRBquadExp class provides entities and operations on the entities to represent
  /// and build quadratic expressions.
  /// </summary>
  /// <seealso cref="XPRBexpr"/>
  [Obsolete("Please use XPRBexpr instead")]
  public class XPRBquadExp : XPRBexpr
  {
    /// <summary>
    /// Create a quadratic expression with constant value 'd'
    /// </summary>
    public XPRBquadExp(double d)
        : base(d)
    {
    }

    /// <summary>
    /// Create a quadratic expression without any provided initialization.
    /// </summary>
    public XPRBquadExp()
    {
    }

    /// <summary>
    /// Create a quadratic expression with constant value '0' and store 'i' in the
    /// expression's <see cref="XPRBexpr.ctag"/>.
    /// </summary>
    /// <param name="i">Expression is given the tag 'i'.</param>
    public XPRBquadExp(int i) : base(i)
    {
    }

    /// <summary>
    /// Create a linear expression as a product of a double and a XPRBvar.
    /// </summary>
    /// <param name="d"><c>double</c> that is prepended to the variable.</param>
    /// <param name="v"><c>XPRBvar</c> used for variable.</param>
    public XPRBquadExp(double d, XPRBvar v) : base(d, v)
    {
    }

    /// <summary>
    /// Create a linear expression as a product of a <c>double</c> and a <c>XPRBvar</c>.
    /// </summary>
    /// <param name="v"><c>XPRBvar</c> used for variable.</param>
    /// <param name="d"><c>double</c> that is prepended to the variable.</param>
    public XPRBquadExp(XPRBvar v, double d) : base(v, d)
    {
    }

    /// <summary>
    /// Create a quadratic expression that inherits the properties of the given variable.
    /// </summary>
    /// <param name="v"><c>XPRBvar</c> used for variable.</param>
    public XPRBquadExp(XPRBvar v) : base(v)
    {
    }

    /// <summary>
    /// Create a quadratic expression as a product of three terms, a double and two
    /// variables.
    /// </summary>
    /// <param name="d">The first term, a <c>double</c>.</param>
    /// <param name="v1">The second term, an XPRBvar.</param>
    /// <param name="v2">The third term, an XPRBvar.</param>
    public XPRBquadExp(double d, XPRBvar v1, XPRBvar v2) : base(d, v1, v2)
    {
    }

    /// <summary>
    /// Create a quadratic expression from a reference to an expression.
    /// </summary>
    /// <param name="l">Link to an expression.</param>
    public XPRBquadExp(nint l) : base(l)
    {
    }

    /// <summary>
    /// Create a quadratic expression from a single term.
    /// </summary>
    /// <param name="t">Term with a variable and its coefficient.</param>
    public XPRBquadExp(XPRBterm t) : base(t)
    {
    }

    /// <summary>
    /// Create a quadratic expression as a product of two variables in two terms. The first
    /// variable is the variable of t1, the second the variable of t2.
    /// </summary>
    /// <param name="t1"><c>XPRBterm</c> with one variable and its coefficient.</param>
    /// <param name="t2"><c>XPRBterm</c> with the second variable and its coefficient.</param>
    public XPRBquadExp(XPRBterm t1, XPRBterm t2) : base(t1, t2)
    {
    }

    /// <summary>
    /// Create a quadratic expression that is a clone of <see cref="XPRBexpr"/>.
    /// </summary>
    /// <param name="l"><c>XPRBexpr</c> to be cloned.</param>
    public XPRBquadExp(XPRBexpr l) : base(l)
    {
    }

    /// <summary>
    /// Create a quadratic expression as a product of two variables with coefficient d.
    /// The first variable is v1, the second is v2.
    /// </summary>
    /// <param name="v1">Variable for linear term.</param>
    /// <param name="v2">Variable for linear term.</param>
    /// <param name="d">Coefficient of the product of v1 and v2.</param>
    public XPRBquadExp(XPRBvar v1, XPRBvar v2, double d) : base(d, v1, v2)
    {
    }
  }
}
