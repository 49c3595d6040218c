/*
 * Wraps a native Mosel problem handle as a typed value. XPRMProblemIdentifier adds a name to it. A
 * zero handle marks the value as uninitialised.
 */
using System;

namespace Mosel;
public class XPRMProblem : XPRMValue, XPRMTyped
{
  /// <summary>
  /// Builds a new components view over this problem on every access.
  /// </summary>
  public XPRMProblemComponents Components => new(this);
  nint probRef;
  internal XPRMProblem(XPRMObject owner, int type, nint reference)
    :
    base(owner, type)
  {
    this.probRef = reference;
  }
  internal nint Reference => probRef;
  public override XPRMProblem AsProblem() => this;
  public override bool IsInitialised => probRef != nint.Zero;
  public override string StructName => "problem";
  /// <summary>
  /// The handle is shown only when the value is initialised, so an uninitialised problem prints as
  /// "(problem)".
  /// </summary>
  public override string ToString() => IsInitialised
      ? String.Format("(problem{0})", probRef)
      : "(problem)";
}

internal class XPRMProblemIdentifier : XPRMProblem, XPRMIdentifier
{
  string name;

  internal XPRMProblemIdentifier(
    XPRMObject owner, string name,
    int type, nint moselref)
    :
    base(owner, type, moselref)
  { this.name = name; }

  public string Name => name;

  public override string ToString() => name + "=" + base.ToString();
}
