using System;

namespace Mosel;

///  Object based on a Mosel reference (scalars, some special arrays, set).
public abstract class XPRMReference : XPRMValue
{
  internal XPRMReference(XPRMObject owner, int type)
    : base(owner, type)
  { }

  public sealed override XPRMVarStruct StructCode => XPRMVarStruct.REF;
  public sealed override string StructName => "reference";

  public XPRMValue Value => this;
}

/// <summary>
///  Integer value.
/// </summary>
internal class XPRMInteger : XPRMReference
{
  int val;

  internal XPRMInteger(XPRMObject owner, int v)
    : base(owner, XPRMType.INTEGER)
  { val = v; }

  public override bool Equals(Object other)
  {
    XPRMInteger o;

    o = other as XPRMInteger;
    if (o != null && o.val == val)
      return true;
    // On an unequal value, this defers to the base comparison rather than returning false at once.
    return base.Equals(other);
  }

  public override int GetHashCode() => val.GetHashCode();

  public override bool IsInitialised => true;

  public override int AsInteger() => val;

  public override string ToString() => Convert.ToString(val);
}

/// <summary>
///  Named integer value.
/// </summary>
internal class XPRMIntegerIdentifier : XPRMInteger, XPRMIdentifier
{
  string name;

  internal XPRMIntegerIdentifier(XPRMObject owner, string name, int v)
    :
    base(owner, v)
  { this.name = name; }

  public string Name => name;

  public override string ToString() => name + "=" + base.ToString();
}

/// <summary>
///  Real value.
/// </summary>
internal class XPRMReal : XPRMReference
{
  double val;

  internal XPRMReal(XPRMObject owner, double v)
    : base(owner, XPRMType.REAL)
  { val = v; }

  public override bool Equals(Object other)
  {
    XPRMReal o = other as XPRMReal;
    if (o != null && o.val == val)
      return true;
    return base.Equals(other);
  }

  public override int GetHashCode() => val.GetHashCode();

  public override bool IsInitialised => true;

  public override double AsReal() => val;

  public override string ToString() => Convert.ToString(val);
}

/// <summary>
///  Named real value.
/// </summary>
internal class XPRMRealIdentifier : XPRMReal, XPRMIdentifier
{
  string name;

  internal XPRMRealIdentifier(XPRMObject owner, string name, double v)
    :
    base(owner, v)
  { this.name = name; }

  public string Name => name;

  public override string ToString() => name + "=" + base.ToString();
}

/// <summary>
///  Boolean value.
/// </summary>
internal class XPRMBoolean : XPRMReference
{
  bool val;

  internal XPRMBoolean(XPRMObject owner, bool v)
    : base(owner, XPRMType.BOOLEAN)
  { val = v; }

  public override bool Equals(Object other)
  {
    XPRMBoolean o = other as XPRMBoolean;
    if (o != null && o.val == val)
      return true;
    return base.Equals(other);
  }

  public override int GetHashCode() => val.GetHashCode();

  public override bool IsInitialised => true;

  public override bool AsBoolean() => val;

  public override string ToString() => Convert.ToString(val);
}

/// <summary>
///  Named boolean value.
/// </summary>
internal class XPRMBooleanIdentifier : XPRMBoolean, XPRMIdentifier
{
  string name;

  internal XPRMBooleanIdentifier(XPRMObject owner, string name, bool v)
    :
    base(owner, v)
  { this.name = name; }

  public string Name => name;

  public override string ToString() => name + "=" + base.ToString();
}

/// <summary>
///  String value.
/// </summary>
internal class XPRMString : XPRMReference
{
  string val;

  internal XPRMString(XPRMObject owner, string v)
    : base(owner, XPRMType.STRING)
  { val = v; }

  public override bool Equals(Object other)
  {
    XPRMString o = other as XPRMString;
    // Throws when this value is null but the other has the same type.
    if (o != null && o.val.Equals(val))
      return true;
    return base.Equals(other);
  }

  public override int GetHashCode() => val.GetHashCode();

  public override bool IsInitialised => true;

  public override string AsString() => val;

  public override string ToString() => val;
}

/// <summary>
///  Named string value.
/// </summary>
internal class XPRMStringIdentifier : XPRMString, XPRMIdentifier
{
  string name;

  internal XPRMStringIdentifier(XPRMObject owner, string name, string v)
    :
    base(owner, v)
  { this.name = name; }

  public string Name => name;

  public override string ToString() => name + "=" + base.ToString();
}

/// <summary>
///  MPVAR (decision and continuous variables).
///  An object that represents data of type mpvar.
/// </summary>
public class XPRMMPVar : XPRMReference
{
  /// <summary>
  /// Zero marks an unset variable, and the accessors below then return zero without calling native
  /// code.
  /// </summary>
  nint valref;

  internal XPRMMPVar(XPRMObject owner, nint valref)
    : base(owner, XPRMType.MPVAR)
  { this.valref = valref; }

  public override bool Equals(Object other)
  {
    XPRMMPVar o = other as XPRMMPVar;
    if (o != null && o.valref == valref)
      return true;
    return base.Equals(other);
  }

  public override int GetHashCode() => valref.GetHashCode();

  public override bool IsInitialised => valref != nint.Zero;

  /// <summary>
  ///  Convert an object reference to an MPVAR reference.
  /// </summary>
  /// <returns> The object.</returns>
  public override XPRMMPVar AsMPVar() => this;

  /// <summary>
  ///  Get the current solution value of this MPVAR.
  /// </summary>
  public override double AsReal() => Solution;

  /// <summary>
  ///  Get the current solution value of this MPVAR.
  /// </summary>
  public double Solution
  {
    get
    {
      // The finally block keeps the model alive until the native call returns, even if it throws.
      try
      {
        return valref != DllImports.NULL
          ? DllImports.XPRMgetvsol(Model.Reference, valref)
          : 0.0;
      }
      finally
      {
        GC.KeepAlive(Model);
      }
    }
  }

  /// <summary>
  ///  Get the reduced cost of this MPVAR in an LP (after solution).
  /// </summary>
  public double ReducedCost
  {
    get
    {
      try
      {
        return valref != DllImports.NULL
          ? DllImports.XPRMgetrcost(Model.Reference, valref)
          : 0.0;
      }
      finally
      {
        GC.KeepAlive(Model);
      }
    }
  }

  /// <summary>
  ///  The sequence number of this MPVAR.
  /// </summary>
  public int Number
  {
    get
    {
      try
      {
        return valref != DllImports.NULL
          ? DllImports.XPRMgetvarnum(Model.Reference, valref)
          : 0;
      }
      finally
      {
        GC.KeepAlive(Model);
      }
    }
  }

  /// <summary>
  ///  Convert this MPVAR to a string, including the solution and
  ///  reduced cost values where relevant.
  /// </summary>
  public override string ToString() =>
      String.Format("{0} (rcost={1}, #{2})", Solution, ReducedCost, Number);
}

/// <summary>
///  Named MPVAR.
/// </summary>
internal class XPRMMPVarIdentifier : XPRMMPVar, XPRMIdentifier
{
  string name;

  internal XPRMMPVarIdentifier(XPRMObject owner, string name, nint v)
    :
    base(owner, v)
  { this.name = name; }

  public string Name => name;

  public override string ToString() => name + "=" + base.ToString();
}

/// <summary>
///  An object that represents data of type linctr.
/// </summary>
public class XPRMLinCtr : XPRMReference
{
  /// <summary>
  /// Unlike the variable accessors, these call native code even when the reference is zero.
  /// </summary>
  nint ctrref;

  internal XPRMLinCtr(XPRMObject owner, nint val)
    : base(owner, XPRMType.LINCTR)
  { this.ctrref = val; }

  public override bool Equals(Object other)
  {
    XPRMLinCtr o = other as XPRMLinCtr;
    if (o != null && o.ctrref == ctrref)
      return true;
    return base.Equals(other);
  }

  public override int GetHashCode() => ctrref.GetHashCode();

  /// <summary>
  ///  Check if a linctr value has been initialised.
  /// </summary>
  public override bool IsInitialised => ctrref != nint.Zero;

  /// <summary>
  ///  Get the activity value of a linctr (LP only).
  /// </summary>
  /// <returns> The activity value.</returns>
  public double Activity
  {
    get
    {
      try
      {
        return DllImports.XPRMgetact(Model.Reference, ctrref);
      }
      finally
      {
        GC.KeepAlive(Model);
      }
    }
  }

  /// <summary>
  ///  Get the current solution value of a linctr.
  /// </summary>
  /// <returns> The solution value.</returns>
  public double Solution
  {
    get
    {
      try
      {
        return DllImports.XPRMgetcsol(Model.Reference, ctrref);
      }
      finally
      {
        GC.KeepAlive(Model);
      }
    }
  }

  /// <summary>
  ///  Get the dual value of a linctr (LP only).
  /// </summary>
  /// <returns> The dual value.</returns>
  public double Dual
  {
    get
    {
      try
      {
        return DllImports.XPRMgetdual(Model.Reference, ctrref);
      }
      finally
      {
        GC.KeepAlive(Model);
      }
    }
  }

  /// <summary>
  ///  Get the slack value of a linctr (LP only).
  /// </summary>
  /// <returns> The slack value.</returns>
  public double Slack
  {
    get
    {
      try
      {
        return DllImports.XPRMgetslack(Model.Reference, ctrref);
      }
      finally
      {
        GC.KeepAlive(Model);
      }
    }
  }

  /// <summary>
  ///  Get the number of a linctr.
  /// </summary>
  public int Number
  {
    get
    {
      try
      {
        return DllImports.XPRMgetctrnum(Model.Reference, ctrref);
      }
      finally
      {
        GC.KeepAlive(Model);
      }
    }
  }

  /// <summary>
  ///  Convert an object reference to a linctr reference.
  ///  Produces an exception if not convertible.
  /// </summary>
  /// <returns> The object.</returns>
  public override XPRMLinCtr AsLinCtr() => this;

  /// <summary>
  ///  Convert a linctr to a string, including activity, dual, and
  ///  slack value where relevant.
  /// </summary>
  public override string ToString() =>
    String.Format("{0} (dual={1}, slack={2}, soln={3}, #{4})",
                  new object[] { Activity, Dual, Slack, Solution, Number });
}

/// <summary>
///  Named linear constraint.
/// </summary>
internal class XPRMLinCtrIdentifier : XPRMLinCtr, XPRMIdentifier
{
  string name;

  internal XPRMLinCtrIdentifier(XPRMObject owner, string name, nint v)
    : base(owner, v)
  { this.name = name; }

  public string Name => name;

  public override string ToString() => name + "=" + base.ToString();
}

/// <summary>
///  External value.
/// </summary>
public class XPRMExternal : XPRMReference
{
  nint valref;
  int extnType;

  /// <summary>
  ///  Create an external value.
  /// </summary>
  /// <param name="owner">The set of user objects for this value.</param>
  /// <param name="moselref"> The (Mosel) location of the value.</param>
  /// <param name="type"> The type code of the value.</param>
  internal XPRMExternal(XPRMObject owner, nint moselref, int type)
    : base(owner, XPRMType.EXTN)
  {
    valref = moselref;
    extnType = type;
  }  // .XPRMExternal(moselref,type)

  public override bool Equals(Object other)
  {
    XPRMExternal o = other as XPRMExternal;

    // Two externals are equal only when both the reference and the external type code match.
    if (o != null && o.valref == valref && this.extnType == o.extnType)
      return true;
    return base.Equals(other);
  }  // .Equals()

  public override int GetHashCode() => valref.GetHashCode();

  /// <summary>
  ///  Check if an external value has been initialised (based on the
  ///  reference value).
  /// </summary>
  /// <returns> <c>True</c> if the value is initialised.</returns>
  public override bool IsInitialised => valref != nint.Zero;

  /// <summary>
  ///  The name code of the underlying value type.
  /// </summary>
  public override XPRMVarType TypeCode =>
    (XPRMVarType)extnType;

  /// <summary>
  ///  Convert an object reference to an external reference.
  ///  Produces an exception if not convertible.
  /// </summary>
  /// <returns> The object.</returns>
  public override XPRMExternal AsExternal() => this;

  /// <summary>
  ///  Convert the value as a string.
  /// </summary>
  public override string ToString()
  {
    // The first call, given a null buffer, returns the length needed; the second fills a buffer
    // one byte longer for the terminator.
    int req = DllImports.XPRMdsotyptostr(Model.Reference,
                                         (int)DllImports.XPRM_TYP(extnType),
                                         valref, null, 0);
    byte[] bstrb = new byte[req + 1];
    DllImports.XPRMdsotyptostr(Model.Reference,
                               (int)DllImports.XPRM_TYP(extnType),
                               valref, bstrb, req + 1);
    GC.KeepAlive(Model);
    return AsUtf8.fromUtf8(bstrb);
  }  // .ToString

  internal nint Reference => valref;
}

/// <summary>
///  Named external value.
/// </summary>
internal class XPRMExternalIdentifier : XPRMExternal, XPRMIdentifier
{
  string name;

  internal XPRMExternalIdentifier(XPRMObject owner, string name,
                                  nint moselref, int type)
    :
    base(owner, moselref, type)
  { this.name = name; }

  public string Name => name;

  public override string ToString() => name + "=" + base.ToString();
}
