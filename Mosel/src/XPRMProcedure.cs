using System;

namespace Mosel;

/// <summary>
///  Object representing a Mosel procedure.
/// </summary>
public class XPRMProcedure : XPRMValue, XPRMIdentifier
{
  internal readonly XPRMModule dso;
  internal readonly nint procRef;
  internal readonly nint nextProcRef;
  internal readonly string partyp;
  internal readonly string returnTypeName;
  internal readonly int nbpar;
  internal readonly int returnType;
  internal readonly string name;

  class XPRMProcedureInfo
  {
    internal int nbpar;
    internal string partyp;
    internal int type;
    internal string typename;
    internal nint procRef = IntPtr.Zero;
    internal nint nextProcRef = IntPtr.Zero;

    internal XPRMProcedureInfo(XPRMModule dso,
                               int type, int nbpar, string partyp)
    {
      this.nbpar = nbpar;
      // An external return type whose partyp starts with "name:" splits into the type name and the
      // remaining parameter letters; the colon must not be the first character.
      if (DllImports.XPRM_TYP(type) == XPRMVarType.EXTN &&
          partyp != null && partyp.IndexOf(":") > 0)
      {
        // Type name embedded in partyp
        int pos = partyp.IndexOf(":");
        this.type = XPRMType.EXTN;
        this.typename = partyp.Substring(0, pos);
        this.partyp = partyp.Substring(pos + 1);
      }
      else
      {
        // Unknown; maybe a dynamically linked function
        this.type = type;
        this.partyp = partyp;
        this.typename = null;
      }
    }

    internal XPRMProcedureInfo(XPRMModel model, nint procRef)
    {
      this.procRef = procRef;
      // A null reference leaves partyp, nbpar and type at their defaults and nextProcRef at zero,
      // so Next returns null.
      if (this.procRef != DllImports.NULL)
      {
        DllImports.XPRMgetprocinfo(procRef, out partyp, out nbpar, out type);
        nextProcRef = DllImports.XPRMgetnextproc(procRef);
      }
      // Keeps the model alive until the native calls on procRef have finished.
      GC.KeepAlive(model);
    }
  }

  XPRMProcedure(XPRMObject owner, int valueType,
                XPRMProcedureInfo info, string name)
    : base(owner, valueType)
  {
    this.returnType = info.type;
    this.returnTypeName = info.typename;
    this.procRef = info.procRef;
    this.nbpar = info.nbpar;
    this.partyp = info.partyp;
    this.nextProcRef = info.nextProcRef;
    this.name = name;
  }

  internal XPRMProcedure(XPRMModel model, int valueType,
                         nint reference, string name)
    : this(model, valueType, new XPRMProcedureInfo(model, reference), name)
  { this.dso = null; }

  /// <summary>
  /// The dynamically linked form has no native reference; dso being set is what marks it
  /// initialised.
  /// </summary>
  internal XPRMProcedure(XPRMModule mod, int returnType,
                         string name, int nbpar, string partyp)
    : this(mod, XPRMType.USR, new(mod, returnType, nbpar, partyp), name)
    // procRef left undefined here
  {  // dynamically linked procedure
    this.dso = mod;
  }

  /// <summary>
  ///  Check if the procedure object has been initialised.
  /// </summary>
  public override bool IsInitialised =>
    procRef != DllImports.NULL || dso != null;

  /// <summary>
  ///  Convert an object reference to a procedure reference.
  ///  Generates an exception if not convertible.
  /// </summary>
  /// <returns> The procedure object.</returns>
  public override XPRMProcedure AsProcedure() => this;

  /// <summary>
  ///  The number of parameters of this procedure.
  /// </summary>
  public int NbParameters => nbpar;

  /// <summary>
  ///  A string made of the letters 'ilrtahjs' for the parameter
  ///  types of this procedure.
  /// </summary>
  public string ParameterTypes => partyp;

  /// <summary>
  ///  The (code of) the return type of this procedure.
  /// </summary>
  public int ReturnType => returnType;

  /// <summary>
  ///  The type name associated with the return type of this procedure.
  /// </summary>
  public string ReturnTypeName
  {
    get
    {
      if (returnTypeName != null)
        return returnTypeName;
      return new XPRMType(Model, ReturnType).ToString();
    }
  }  // .ReturnTypeName

  /// <summary>
  ///  The name of this procedure.
  /// </summary>
  public string Name
  {
    get
    {
      // Unnamed procedures fall back to their kind, decided by whether the return type is NBY.
      if (name != null)
        return name;
      if (DllImports.XPRM_TYP(ReturnType) == XPRMVarType.NBY)
        return "procedure";
      else
        return "function";
    }
  }  // .Name

  /// <summary>
  ///  The location of this procedure within its model.
  /// </summary>
  /// <returns> The location, or <c>null</c> if not found.</returns>
  public XPRMLocation FindLocation()
  {
    // Only model procedures with a native reference can be located; dynamically linked ones return
    // null.
    if (dso == null && Model != null && procRef != DllImports.NULL)
    {
      int pos = DllImports.XPRMdbg_findproclndx(Model.Reference, procRef);
      // Keeps the model alive through the native call that uses its reference.
      GC.KeepAlive(Model);
      if (pos == -1)
        throw new XPRMException("XPRMdbg_findproclndx returned error code");
      else
        return new XPRMLocation(Model, pos);
    }
    return null;
  }  // .FindLocation()

  /// <summary>
  ///  Describe a procedure as a string.
  /// </summary>
  /// <returns> The string description.</returns>
  public override string ToString()
  {
    string s;
    if (IsInitialised)
    {
      s = (DllImports.XPRM_TYP(ReturnType) == XPRMVarType.NBY ? "procedure" : "function") +
          "(" + NbParameters + " parameters with types:" + ParameterTypes + ")";
      if (DllImports.XPRM_TYP(ReturnType) != XPRMVarType.NBY)
        s += " returns " + ReturnTypeName;
    }
    else
      s = "uninitialized";
    if (name != null)
      return name + "=" + s;
    return s;
  }  // .ToString()

  /// <summary>
  ///  Find the next procedure object in the user context.
  /// </summary>
  /// <returns> The next procedure object.</returns>
  public XPRMProcedure Next()
  {
    // Dynamically linked procedures have no native successor, so iteration stops at them.
    if (dso == null && Model != null && nextProcRef != DllImports.NULL)
      return new(Model, Type, nextProcRef, Name);
    else
      return null;
  }
}  // .class XPRMProcedure
