using System;

namespace BCL
{
  /// <summary> XPRBqterm provides entities and operations on the entities to represent the variables and coefficients of a quadratic 
  /// term.
  /// </summary>
  /// <seealso cref="XPRBvar"/>
  /// <seealso cref="XPRBexpr"/>
  public class XPRBqterm 
  {
    /// <summary> Coefficient of the product of <c>var1</c> and <c>var2</c>.
    /// </summary>
    public readonly double coeff;

    /// <summary> Left-side variable in the product.
    /// </summary>
    public readonly XPRBvar var1;
    /// <summary> Right-side variable in the product.
    /// </summary>
    public readonly XPRBvar var2;

    /// <summary> Create a quadratic term as a product of two variables (var1 and var2) with a coefficient (coeff).
    /// </summary>
    /// <param name="coeff">Coefficient of the product.</param>
    /// <param name="var1">Left-side variable.</param>
    /// <param name="var2">Right-side variable.</param>
    public XPRBqterm(double coeff, XPRBvar var1, XPRBvar var2)
    {
      this.coeff = coeff;
      this.var1 = var1;
      this.var2 = var2;
    }

    /// <returns><c>string</c>Representation in form of coeff*var1*var2.</returns>
    public override string ToString()
    {
        // Both variables must be non-null for the name lookups.
        return String.Format("{0}*{1}*{2}", coeff, var1.getName(), var2.getName());
    }
  }
}
