/*
 * Wraps Mosel values as .NET objects. XPRMValue.MakeValue is the factory: it splits a type code
 * into a structure part and a base-type part, then picks a wrapper for an array, set, list,
 * scalar, decision variable, linear constraint, record, problem, procedure, union or external
 * value, using an identifier variant when a name is given. The As* conversions on XPRMValue all
 * throw XPRMTypeException unless a subclass overrides them, as XPRMUnion does with AsUnion.
 * XPRMUnion reads its current content through its native handle and wraps it again through
 * MakeValue. XPRMVersion packs and unpacks a major.minor.release number.
 */
using System;
using System.Text;

namespace Mosel {
  public class XPRMUnion : XPRMValue {
    /// <summary>
    /// Native union handle; NULL means the union is uninitialised.
    /// </summary>
    internal IntPtr unionRef;

    internal XPRMUnion(XPRMObject owner, int typecode, IntPtr unionRef) : base(owner, typecode) {
      this.unionRef = unionRef; }

    override public string StructName { get { return "union"; } }
    override public XPRMVarStruct StructCode { get { return XPRMVarStruct.UNION; } }
    override public XPRMVarType TypeCode {
      // Read from the union's current content, not from the type code given at construction.
      get { return (XPRMVarType)DllImports.XPRMgetuntype(unionRef); } }

    /// <summary>
    /// Returns null when the union is uninitialised or holds nothing (type code 0), and throws when
    /// getunvalue reports -1.
    /// </summary>
    public XPRMValue Value {
      get {
	// GC.KeepAlive in the finally block keeps the model reachable until the native calls that use
	// its Reference have returned.
	try {
	  if (IsInitialised == false) {
	    return null;
	  }

	  DllImports.XPRMalltypes v;
	  int typecode = DllImports.
	    XPRMgetunvalue(this.Model.Reference, this.unionRef, out v);
	  
	  // When the returned code has a zero base-type part, the dynamic type from getuntype replaces
	  // it, but only if that type is positive.
	  if (typecode != -1 &&
	      DllImports.XPRM_TYP(typecode) == 0) {
	    int dynTypecode = DllImports.XPRMgetuntype(unionRef);
	    if (dynTypecode > 0) typecode = dynTypecode;
	  }

	  if (typecode == -1)
	    throw new XPRMException("Error while fetching union value");

	  if (typecode == 0) return null;

	  return XPRMValue.MakeValue(Owner, typecode, v);
	} finally { GC.KeepAlive(this.Model); }
      }
    }

    /// <summary>
    /// The compatible types are walked twice with a cursor starting at NULL: the first pass counts
    /// them and discards each type. That loop ends only when the cursor is NULL again, so the
    /// second pass restarts from the first type without an explicit reset.
    /// </summary>
    public int[] CompTypes {
      get {
	IntPtr prev = DllImports.NULL;
	int dummy;
	int count = 0;
	while((prev = DllImports.XPRMgetnextuncomptype(this.Model.Reference, prev,
						       (int)DllImports.XPRM_TYP(this.Type),
						       out dummy)) != DllImports.NULL) {
	  count++;
	}
	int[] result = new int[count];
	for (int i = 0; i < result.Length; i++)
	  prev = DllImports.XPRMgetnextuncomptype(this.Model.Reference, prev,
						  (int)DllImports.XPRM_TYP(this.Type), out result[i]);
	return result;
      }
    }

    override public bool IsInitialised {
      get { return this.unionRef != DllImports.NULL; }
    }

    override public XPRMUnion AsUnion() { return this; }

    /// <summary>
    /// An empty or uninitialised union prints as "?".
    /// </summary>
    override public string ToString() {
      XPRMValue val = this.Value;
      if (val == null) return "?";
      return val.ToString();
    }

  } // class XPRMUnion


  /// <summary>
  /// A named union; ToString prefixes the name, giving for example "x=?" when the union is empty.
  /// </summary>
  internal class XPRMUnionIdentifier : XPRMUnion, XPRMIdentifier {
    private string name;

    internal XPRMUnionIdentifier(XPRMObject owner, string name, int typecode, IntPtr unionref)
      : base(owner, typecode, unionref) { this.name = name; }

    public string Name { get { return name; } }
    public override string ToString() { return Name + "=" + base.ToString(); }
  } // class XPRMUnionIdentifier





  public abstract class XPRMValue : XPRMTypedObject {
    abstract public bool IsInitialised {
      get; }

    internal XPRMValue(XPRMObject owner, int type) : base(owner, type) { }

    internal static XPRMValue MakeValue(XPRMObject owner, int typecode,
					DllImports.XPRMalltypes val) {
      return  XPRMValue.MakeValue(owner, null, typecode, val);
    }

    internal static XPRMValue MakeValue(XPRMObject owner, string name, int typecode,
					DllImports.XPRMalltypes val) {
      // The structure part selects the container kind; the base-type part selects the element or
      // scalar class.
      XPRMVarStruct str = DllImports.XPRM_STR(typecode);
      XPRMVarType typ = DllImports.XPRM_TYP(typecode);

      switch (str) {
      case XPRMVarStruct.ARRAY:
	// Array wrappers receive only the base type, whereas set and list wrappers receive the full
	// type code.
	if (name == null) return new XPRMArray(owner, typ, val.array);
	return new XPRMArrayIdentifier(owner, name, typ, val.array);
      case XPRMVarStruct.SET:
	if (name == null) return new XPRMSet(owner, typecode, val.moselset);
	return new XPRMSetIdentifier(owner, name, typecode, val.moselset);
      case XPRMVarStruct.LIST:
	if (name == null) return new XPRMList(owner, typecode, val.list);
	return new XPRMListIdentifier(owner, name, typecode, val.list);
      case XPRMVarStruct.SCALAR:
      // For integer, real, string and boolean values, a named SCALAR becomes a constant class, a
      // named REF becomes an identifier class, and an unnamed value becomes the plain class.
      case XPRMVarStruct.REF:
	switch (typ) {
	case XPRMVarType.INT:
	  if (name != null) {
	    if (str == XPRMVarStruct.SCALAR)
	      return new XPRMConstantInteger(owner,name,val.integer);
	    return new XPRMIntegerIdentifier(owner,name,val.integer);
	  }
	  return new XPRMInteger(owner, val.integer);
	case XPRMVarType.REAL:
	  if (name != null) {
	    if (str == XPRMVarStruct.SCALAR)
	      return new XPRMConstantReal(owner,name,val.real);
	    return new XPRMRealIdentifier(owner,name,val.real);
	  }
	  return new XPRMReal(owner, val.real);
	case XPRMVarType.STRING:
	  if (name != null) {
	    if (str == XPRMVarStruct.SCALAR)
	      return new XPRMConstantString(owner,name,val.GetString());
	    return new XPRMStringIdentifier(owner,name,val.GetString());
	  }
	  return new XPRMString(owner, val.GetString());
	case XPRMVarType.BOOL:
	  if (name != null) {
	    if (str == XPRMVarStruct.SCALAR)
	      return new XPRMConstantBoolean(owner,name,val.Bool);
	    return new XPRMBooleanIdentifier(owner,name,val.Bool);
	  }
	  return new XPRMBoolean(owner, val.Bool);
	case XPRMVarType.MPVAR:
	  // Decision variables and constraints ignore the SCALAR/REF distinction and are owned by
	  // owner.Model.
	  if (name != null)
	    return new XPRMMPVarIdentifier(owner.Model,name,val.mpvar);
	  return new XPRMMPVar(owner.Model, val.mpvar);
	case XPRMVarType.LINCTR:
	  if (name != null)
	    return new XPRMLinCtrIdentifier(owner.Model, name, val.linctr);
	  return new XPRMLinCtr(owner.Model, val.linctr);
	// Other type numbers are looked up through their expansion; its structure part selects record,
	// problem, procedure or union.
	default:
	  DllImports.XPRMalltypes ti;
	  // A zero return means the type has an expansion, which is stored in ti.integer; otherwise
	  // the else branch below wraps the value as external.
	  if (DllImports.XPRMgettypeprop(owner.Model.Reference, (int)typ,
					 DllImports.XPRM_TPROP_EXP, out ti) == 0) {
	    if (DllImports.XPRM_STR(ti.integer) == XPRMVarStruct.REC) {
	      if (name != null)
		return new XPRMRecordIdentifier(owner.Model, name, (int)typ, val.moselref);
	      return new XPRMRecord(owner.Model, (int)typ, val.moselref);
	    }
	    if (DllImports.XPRM_STR(ti.integer) == XPRMVarStruct.PROB) {
	      if (name != null)
		return new XPRMProblemIdentifier(owner.Model, name, (int)typ, val.moselref);
	      return new XPRMProblem(owner.Model, (int)typ, val.moselref);
	    }
	    if (DllImports.XPRM_STR(ti.integer) == XPRMVarStruct.PROC) {
	      // Procedures receive the full expansion code and the name, even when the name is null.
	      return new XPRMProcedure(owner.Model, ti.integer, val.moselref, name);
	    }
	    if (DllImports.XPRM_STR(ti.integer) == XPRMVarStruct.UNION) {
	      if (name != null)
		return new XPRMUnionIdentifier(owner.Model, name, (int)typ, val.munion);
	      return new XPRMUnion(owner.Model, (int)typ, val.munion);
	    }
	    // When the expansion's structure matches none of these four kinds, MakeValue runs again
	    // with the expansion as the type code, passing the name through unchanged.
	    return XPRMValue.MakeValue(owner, name, ti.integer, val);
	  }
	  else {
	    if (name != null)
	      return new XPRMExternalIdentifier(owner.Model, name, val.moselref, (int)typ);
	    return new XPRMExternal(owner.Model, val.moselref, (int)typ);
	  }
	}
      // Any other structure part is rejected, and the message reports the numeric type code.
      default:
	throw new XPRMException("Unsupported type (" + typecode.ToString() +
				") - cannot create an XPRMValue based on this type.");
      }
    }

    internal static XPRMValue MakeValue(XPRMObject owner, XPRMVarType type, XPRMVarStruct str,
					DllImports.XPRMalltypes val) {
      // The type code is built by bitwise OR, so this relies on the type bits and the structure
      // bits not overlapping.
      return XPRMValue.MakeValue(owner, (int)type | (int)str, val);
    }

    /// <summary>
    /// Default conversion, shared by every As* method: it throws, naming both the Mosel type name
    /// and the runtime wrapper class.
    /// </summary>
    virtual public int AsInteger() {
      throw new XPRMTypeException("This XPRMValue is not an Integer (type=" +
				  TypeName + ", implemented using " +
				  GetType().FullName + ")");
    }
    virtual public double AsReal() {
      throw new XPRMTypeException("This XPRMValue is not a Real (type=" +
				  TypeName + ", implemented using " +
				  GetType().FullName + ")");
    }
    virtual public bool AsBoolean() {
      throw new XPRMTypeException("This XPRMValue is not a Boolean (type=" +
				  TypeName + ", implemented using " +
				  GetType().FullName + ")");
    }
    virtual public string AsString() {
      throw new XPRMTypeException("This XPRMValue is not a String (type=" +
				  TypeName + ", implemented using " +
				  GetType().FullName + ")");
    }
    virtual public XPRMMPVar AsMPVar() {
      throw new XPRMTypeException("This XPRMValue is not a decision variable (type=" +
				  TypeName + ", implemented using " +
				  GetType().FullName + ")");
    }
    virtual public XPRMLinCtr AsLinCtr() {
      throw new XPRMTypeException("This XPRMValue is not a linear constraint (type=" +
				  TypeName + ", implemented using " +
				  GetType().FullName + ")");
    }
    virtual public XPRMExternal AsExternal() {
      throw new XPRMTypeException("This XPRMValue is not an external type (type=" +
				  TypeName + ", implemented using " +
				  GetType().FullName + ")");
    }
    virtual public XPRMRecord AsRecord() {
      throw new XPRMTypeException("This XPRMValue is not a record type (type=" +
				  TypeName + ", implemented using " +
				  GetType().FullName + ")");
    }
    virtual public XPRMUnion AsUnion() {
      throw new XPRMTypeException("This XPRMValue is not a union type (type=" +
				  TypeName + ", implemented using " +
				  GetType().FullName + ")");
    }
    virtual public XPRMProcedure AsProcedure() {
      throw new XPRMTypeException("This XPRMValue is not a procedure type (type=" +
				  TypeName + ", implemented using " +
				  GetType().FullName + ")");
    }
    virtual public XPRMList AsList() {
      throw new XPRMTypeException("This XPRMValue is not a list type (type=" +
				  TypeName + ", implemented using " +
				  GetType().FullName + ")");
    }
    virtual public XPRMSet AsSet() {
      throw new XPRMTypeException("This XPRMValue is not a set type (type=" +
				  TypeName + ", implemented using " +
				  GetType().FullName + ")");
    }
    virtual public XPRMArray AsArray() {
      throw new XPRMTypeException("This XPRMValue is not an array type (type=" +
				  TypeName + ", implemented using " +
				  GetType().FullName + ")");
    }
    virtual public XPRMProblem AsProblem() {
      throw new XPRMTypeException("This XPRMValue is not a problem type (type=" +
				  TypeName + ", implemented using " +
				  GetType().FullName + ")");
    }
  } // end of XPRMValue declaration
} // end of namespace mosel


namespace Mosel {
  /// <summary>
  /// The properties decode Number as major*1000000 + minor*1000 + release; for example, 3012005
  /// gives 3.12.5. Minor and release round-trip only when each is below 1000.
  /// </summary>
  public class XPRMVersion {
    public int Number;
    public XPRMVersion(int number) { Number = number; }
    public XPRMVersion(int maj, int min, int rel) {
      Number = DllImports.XPRM_MKVER(maj,min,rel); }

    public int Major { get { return (Number/(1000*1000)); } }
    public int Minor { get { return ((Number % (1000*1000)) / 1000); } }
    public int Release { get { return ((Number % (1000*1000)) % 1000); } }
    override public string ToString() {
      return Major.ToString() + "." + Minor.ToString() + "." + Release.ToString();
    }
  }
} // end of namespace Mosel
