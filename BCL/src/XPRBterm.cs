using System;

namespace BCL
{
  /// <summary> XPRBterm provides entities and operations on the entities to represent the <c>XPRBvar</c> class in the form of a term,
  /// with a <c>coef</c> coefficient and a variable, <c>var</c>, in the term.
  /// </summary>
  /// <seealso cref="XPRBvar"/>
  /// <seealso cref="XPRBexpr"/>
  public class XPRBterm
  {
    /// <summary> Variable in the term.
    /// </summary>
    public readonly XPRBvar var;

    /// <summary>
    /// Native handle copied from var when the term is built, so it does not follow later changes to
    /// the variable.
    /// </summary>
    public IntPtr varRef;
    /// <summary> Coefficient of the variable.
    /// </summary>
    public double coeff;

    /// <summary>
    /// Private constructor, so a term cannot be made without a variable from outside this class.
    /// </summary>
    private XPRBterm()
    { }

    public XPRBterm(double d, XPRBvar v)
    {
      this.var = v;
      this.varRef = v.getvarRef();
      this.coeff = d;
    }

    /// <param name="t1">term to copy</param>
    public XPRBterm(XPRBterm t1)
    {
      this.var = t1.var;
      this.varRef = t1.varRef;
      this.coeff = t1.coeff;
    }

    /// <summary>
    /// Set this term to its additive inverse. This operation changes its argument, at other times
    /// it is of no effect (a term does not know whether it is a part on an expression).
    /// </summary>
    /// <returns><c>XPRBterm</c></returns>
    public XPRBterm neg()
    {
      // Changes this term in place, so any holder of the same instance sees the negated
      // coefficient.
      coeff = -coeff;
      return this;
    }

    /// <summary>
    /// Returns a <c>XPRBexpr</c> that is the square of the term
    /// </summary>
    /// <returns><c>XPRBexpr</c></returns>
	public XPRBexpr sqr()
	{
	    // The coefficient is squared; for example 3*x gives 9*x*x. The new variables carry only
	    // the handle and no problem reference.
	    return new XPRBexpr(this.coeff * this.coeff, new XPRBvar(this.varRef), new XPRBvar(this.varRef));
	}

    /// <summary>
    /// Set the given term to its additive inverse and return it.
    /// </summary>
    /// <param name="l">term</param>
    /// <returns><c>XPRBterm</c></returns>
    public static XPRBterm neg(XPRBterm l)
    {
      return l.neg();
    }

    /// Unary negation (-) operator.
    public static XPRBterm operator-(XPRBterm rhs)
    {
      // Negates a copy, so the operand is unchanged, unlike the static neg.
      return (neg(new XPRBterm(rhs)));
    }

    public static XPRBexpr operator+(XPRBterm t1, XPRBterm t2)
    {
      return new XPRBexpr(t1).add(t2);
    }

    public static XPRBexpr operator+(XPRBterm t1, double v2)
    {
      return new XPRBexpr(t1).add(v2);
    }

    public static XPRBexpr operator+(double v1, XPRBterm t2)
    {
      return new XPRBexpr(v1).add(t2);
    }

    public static XPRBexpr operator-(XPRBterm t1, XPRBterm t2)
    {
      return new XPRBexpr(t1).add(-t2);
    }

    public static XPRBexpr operator-(XPRBterm t1, double d)
    {
      return new XPRBexpr(t1).add(-d);
    }
    public static XPRBexpr operator-(double d, XPRBterm t1)
    {
      // d - t is built as (-t) + d.
      return new XPRBexpr(-t1).add(d);
    }

    public static XPRBrelation operator<=(XPRBterm lhs, XPRBterm rhs)
    {
      return new XPRBexpr(lhs) <= new XPRBexpr(rhs);
    }

    public static XPRBrelation operator>=(XPRBterm lhs, XPRBterm rhs)
    {
      return new XPRBexpr(lhs) >= new XPRBexpr(rhs);
    }

    public static XPRBrelation operator==(XPRBterm lhs, XPRBterm rhs)
    {
      return new XPRBexpr(lhs) == new XPRBexpr(rhs);
    }

    public static XPRBrelation operator!=(XPRBterm lhs, XPRBterm rhs)
    {
      // Not-equal cannot be a constraint, so != always throws.
      throw new UnsupportedRelationTypeException("!=");
    }

    public static XPRBrelation operator>=(XPRBterm lhs, double rhs)
    {
      return new XPRBexpr(lhs) >= rhs;
    }

    public static XPRBrelation operator<=(XPRBterm lhs, double rhs)
    {
      return new XPRBexpr(lhs) <= rhs;
    }

    public static XPRBrelation operator==(XPRBterm lhs, double rhs)
    {
            return new XPRBexpr(lhs) == rhs;
    }
    public static XPRBrelation operator!=(XPRBterm lhs, double rhs)
    {
      throw new UnsupportedRelationTypeException("!=");
    }

  public static XPRBrelation operator>=(double lhs, XPRBterm rhs)
  {
    return lhs >= new XPRBexpr(rhs);
  }

  public static XPRBrelation operator<=(double lhs, XPRBterm rhs)
  {
    return lhs <= new XPRBexpr(rhs);
  }

  public static XPRBrelation operator==(double lhs, XPRBterm rhs)
  {
    return lhs == new XPRBexpr(rhs);
  }
  public static XPRBrelation operator!=(double lhs, XPRBterm rhs)
  {
    throw new UnsupportedRelationTypeException("!=");
  }

    public override string ToString()
    {
        // var is dereferenced, so a term whose var is null throws here.
        return coeff.ToString() + "*" + var.getName();
    }
  }
}
