/*
 * Wraps a native Mosel record handle and reads its fields through the native library. Fields lists
 * the record type's fields by walking XPRMgetnextfield from a zero cursor until it returns zero,
 * and builds an XPRMRecordField with the name, position and type of each. GetValue passes a
 * field's position to XPRMgetfieldval and wraps the raw result using that field's type. ToString
 * joins the field values in that walk order.
 */
using System;
using System.Collections;

namespace Mosel;
public class XPRMRecord : XPRMValue, XPRMTyped
{
  nint recRef;
  internal XPRMRecord(XPRMObject owner, int type, nint reference)
    : base(owner, type)
  {
    this.recRef = reference;
  }

  public override XPRMRecord AsRecord() => this;

  public override bool IsInitialised => recRef != nint.Zero;

  /// <summary>
  /// Rebuilt from the record's type code on every access, so each ToString call walks the native
  /// field list again.
  /// </summary>
  public XPRMRecordFields Fields => new(Model, (int)TypeCode);

  public XPRMValue GetValue(XPRMRecordField field)
  {
    DllImports.XPRMalltypes val;
    DllImports.XPRMgetfieldval(Model.Reference, Type, recRef, field.Number, out val);
    // Keeps the model alive until the native call that uses its raw reference has returned.
    GC.KeepAlive(Model);
    return XPRMValue.MakeValue(this, field.Type, val);
  }

  public int GetValueAsInteger(XPRMRecordField field) => GetValue(field).AsInteger();

  public double GetValueAsReal(XPRMRecordField field) => GetValue(field).AsReal();

  public string GetValueAsString(XPRMRecordField field) =>  GetValue(field).AsString();

  public bool GetValueAsBoolean(XPRMRecordField field) => GetValue(field).AsBoolean();

  public override XPRMVarStruct StructCode => XPRMVarStruct.REC;
  public override string StructName => "record";

  public override string ToString()
  {
    if (IsInitialised)
    {
      string res = "{";
      bool first = true;
      foreach (XPRMRecordField field in Fields)
      {
        // Values are joined by commas with no spaces, so fields holding 1 and "a" print as
        // "{1,a}". An uninitialised record prints as "{}", the same as a record with no fields.
        if (!first) res += ",";
        first = false;
        res += GetValue(field).ToString();
      }
      res += "}";
      return res;
    }
    else
      return "{}";
  }  // .ToString()
}

internal class XPRMRecordIdentifier : XPRMRecord, XPRMIdentifier
{
  string name;

  internal XPRMRecordIdentifier(XPRMObject owner, string name,
                                int type, nint moselref)
    :
    base(owner, type, moselref)
  { this.name = name; }

  public string Name => name;

  public override string ToString() => name + "=" + base.ToString();
}

public class XPRMRecordFields : XPRMNamedObjectsList
{
  int type;

  internal XPRMRecordFields(XPRMModel model, int type)
    : base(model)
  { this.type = type; }

  internal override void PopulateList(IList lst)
  {
    // A zero cursor starts the walk at the first field, and each returned handle becomes the
    // cursor for the next call.
    IntPtr field = IntPtr.Zero;
    string name;
    int pos, type;
    while ((field = DllImports.XPRMgetnextfield(Model.Reference, field,
                                                this.type, out name,
                                                out type, out pos)) != IntPtr.Zero)
    {
      lst.Add(new XPRMRecordField(Model, name, pos, type));
    }
    GC.KeepAlive(Model);
  }  // .PopulateList()

  /// <summary>
  /// These indexers hide the base ones so that they return typed fields; setting through either one
  /// throws, because the list is read-only.
  /// </summary>
  public virtual new XPRMRecordField this[int i]
  {
    get { return (XPRMRecordField)base[i]; }
    set { throw new NotSupportedException("Collection is read-only"); }
  }

  public new virtual XPRMRecordField this[string i]
  {
    get { return (XPRMRecordField)base[i]; }
    set { throw new NotSupportedException("Collection is read-only"); }
  }
}

public class XPRMRecordField : XPRMTypedIdentifier
{
  int number;

  internal XPRMRecordField(XPRMObject owner, string name,
                           int number, int type)
    :
    base(owner, name, type)
  { this.number = number; }

  /// <summary>
  /// The position reported by the native field walk, which GetValue passes back to XPRMgetfieldval.
  /// </summary>
  public int Number => number;
}
