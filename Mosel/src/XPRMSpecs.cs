using System;
using System.Collections;
using System.Reflection;

namespace Mosel;
/// <summary>
///  Abstract class for <c>XPRMValueAccessor</c>s.
/// </summary>
internal abstract class ValueAccessor
{
  /// <summary>
  /// Accessors form a chain along a dotted path, and only the last link in the chain holds the
  /// field accessors.
  /// </summary>
  protected internal ValueAccessor next;
  protected internal IList fields;

  abstract internal object GetValue(object obj);

  abstract internal void SetValue(object obj, object val);

  protected internal ValueAccessor()
  {
    next = null;
    fields = new ArrayList();
  }

  internal IList FieldAccessors
  {
    get
    {
      return (next != null)
        ? next.FieldAccessors
        : fields;
    }
  }  // .FieldAccessors

  internal static ValueAccessor Create(object obj, string specifier)
  {
    string[] path, fields;
    ParseSpecifier(specifier, out path, out fields);
    return Create(obj.GetType(), path, 0, fields);
  }

  /// <summary>
  /// Splits "a.b(c,d(e))" into the path [a,b] and the fields [c, d(e)]; fields are split only at
  /// commas at nesting depth 1.
  /// </summary>
  protected static void ParseSpecifier(string spc, out string[] path,
                                       out string[] fields)
  {
    string mainspc = spc;
    // With no parenthesis, the fields part defaults to an empty list.
    string fieldspc = "()";
    int pos = mainspc.IndexOf('(');
    if (pos > -1)
    {
      fieldspc = mainspc.Substring(pos);
      mainspc = mainspc.Substring(0, pos);
    }

    path = mainspc.Split('.');

    ArrayList sublst = new ArrayList();
    int parensdepth = 0;
    // Starts after the opening parenthesis, so the first field begins at index 1.
    int lastPos = 1;
    int fieldPos = 0;
    for (; fieldPos < fieldspc.Length; fieldPos++)
    {
      char cpos = fieldspc[fieldPos];

      if (cpos == '(')
      {
        parensdepth++;
      }
      else if (cpos == ')')
      {
        parensdepth--;
      }
      if ((cpos == ')' && parensdepth == 0)
          || (cpos == ',' && parensdepth == 1))
      {
        string subelem = fieldspc.Substring(lastPos, fieldPos - lastPos).Trim();
        if (subelem.Length > 0)
        {
          sublst.Add(subelem);
        }
        lastPos = fieldPos + 1;
      }
    }

    // Fails on unbalanced parentheses or on text after the closing one, for example "(a)b".
    if (parensdepth != 0 || lastPos != fieldspc.Length)
    {
      throw new XPRMException("Unable to parse field specifiers '{0}'",
                              fieldspc);
    }
    fields = (string[])sublst.ToArray(typeof(string));
  }  // .ParseSpecifier()

  internal static ValueAccessor Create(Type type, string[] path, int pathPos, string[] fieldSpecifiers)
  {
    string fieldName;
    // An empty path, or an empty name, means the object itself.
    if (path.Length == 0)
      fieldName = "";
    else
      fieldName = path[pathPos].Trim();
    ValueAccessor elem;
    Type fieldType;

    if (fieldName.Length == 0)
    {
      elem = new ValueAccessor_This();
      fieldType = type;
    }
    else
    {
      // A public field is looked up first, with a property as the fallback.
      FieldInfo fld = type.GetField(fieldName);
      if (fld != null)
      {
        elem = new ValueAccessor_Field(fld);
        fieldType = fld.FieldType;
      }
      else
      {
        PropertyInfo prop = type.GetProperty(fieldName);
        if (prop != null)
        {
          elem = new ValueAccessor_Property(prop);
          fieldType = prop.PropertyType;
        }
        else
          throw new XPRMException("Field or property '{0}' not found within type '{1}'",
                                  new object[] { fieldName, type.Name });
      }
    }

    if (pathPos + 1 < path.Length)
    {
      // Parse further
      elem.next = Create(fieldType, path, pathPos + 1, fieldSpecifiers);
    }
    else
    {
      // For all fields that specify getting a sub-field, we call
      // this method to get a list of the specifiers.  If we fail
      // with an exception, it's possible we're looking for the
      // fields of the packed array. If the array obtained by
      // evaluating 'path' is an array, we need to retrieve the
      // type of the array's elements and try again.

      try
      {
        elem.fields = CreateFieldSpecifiers(fieldType, fieldSpecifiers);
      }
      catch (XPRMException e)
      {
        // Arrays retry with their element type; other enumerables defer resolution to each
        // element's runtime type.
        if (fieldType.IsArray)
        {
          elem.fields = CreateFieldSpecifiers(fieldType.GetElementType(),
                                              fieldSpecifiers);
        }
        else if (typeof(IEnumerable).IsAssignableFrom(fieldType))
        {
          elem.fields = CreateLateBoundFieldSpecifiers(fieldSpecifiers);
        }
        else
        {
          throw e;
        }
      }
    }
    return elem;
  }  // .Create()

  protected static IList CreateFieldSpecifiers(Type type, string[] fieldSpecifiers)
  {
    IList fields = new ArrayList();
    foreach (string spec in fieldSpecifiers)
    {
      string[] subspath; string[] subfields;
      ParseSpecifier(spec, out subspath, out subfields);
      fields.Add(Create(type, subspath, 0, subfields));
    }
    return fields;
  }

  protected static IList CreateLateBoundFieldSpecifiers(string[] fieldSpecifiers)
  {
    IList fields = new ArrayList();
    foreach (string spec in fieldSpecifiers)
    {
      string[] subspath; string[] subfields;
      ParseSpecifier(spec, out subspath, out subfields);
      fields.Add(new ValueAccessor_LateBound(subspath, subfields));
    }
    return fields;
  }

}

/// <summary>
/// Resolves its path against each object's runtime type and caches one accessor per type.
/// </summary>
internal class ValueAccessor_LateBound : ValueAccessor
{
  string[] path;
  string[] fieldSpecifiers;
  Hashtable bufferedAccessors;

  protected internal ValueAccessor_LateBound(string[] path, string[] fieldSpecifiers)
  {
    this.path = path;
    this.fieldSpecifiers = fieldSpecifiers;
    bufferedAccessors = new Hashtable();
    this.next = null;
    for (int i = 0; i < fieldSpecifiers.Length; i++)
    {
      string[] subpath;
      string[] elems;
      ParseSpecifier(fieldSpecifiers[i], out subpath, out elems);
      // These child accessors are not used by GetValue or SetValue, which build fresh ones through
      // Create.
      fields.Add(new ValueAccessor_LateBound(subpath, elems));
    }
  }

  internal override object GetValue(object obj)
  {
    Type type = obj.GetType();
    ValueAccessor acc = (ValueAccessor)bufferedAccessors[type];
    if (acc == null)
    {
      acc = Create(type, this.path, 0, fieldSpecifiers);
      bufferedAccessors[type] = acc;
    }
    return acc.GetValue(obj);
  }  // .GetValue()

  internal override void SetValue(object obj, object val)
  {
    Type type = obj.GetType();
    ValueAccessor acc = (ValueAccessor)bufferedAccessors[type];
    if (acc == null)
    {
      acc = Create(type, this.path, 0, fieldSpecifiers);
      bufferedAccessors[type] = acc;
    }
    acc.SetValue(obj, val);
  }  // .SetValue()
}

/// <summary>
///  ValueAccessor for a .Net field.
/// </summary>
internal class ValueAccessor_Field : ValueAccessor
{
  FieldInfo fld;

  protected internal ValueAccessor_Field(FieldInfo fld)
  {
    this.fld = fld;
  }

  /// <summary>
  ///  Gets the value of the chained accessor if any.
  /// </summary>
  /// <param name="obj"> The object to list the fields on.</param>
  /// <returns> The .Net object containing the retrieved value.</returns>
  internal override object GetValue(object obj)
  {
    if (obj == null)
      throw new NullReferenceException();
    obj = fld.GetValue(obj);
    return (next == null) ? obj : next.GetValue(obj);
  }

  internal override void SetValue(object obj, object val)
  {
    if (obj == null)
      throw new NullReferenceException();
    if (next != null)
    {
      // Setting through a chain writes into the object this field returns, so a value-type field
      // gets the write on a boxed copy.
      next.SetValue(fld.GetValue(obj), val);
    }
    else
    {
      fld.SetValue(obj, val);
    }
  }  // .SetValue(obj,val)

}  // .class ValueAccessor_Field


/// <summary>
///  ValueAccessor for a .Net property.
/// </summary>
internal class ValueAccessor_Property : ValueAccessor
{
  PropertyInfo prop;

  protected internal ValueAccessor_Property(PropertyInfo prop)
  {
    this.prop = prop;
  }

  /// <summary>
  ///  Gets the value of the chained accessor if any.
  /// </summary>
  /// <param name="obj"> The object to list the fields on.</param>
  /// <returns> The .Net object containing the retrieved value.</returns>
  internal override object GetValue(object obj)
  {
    if (obj == null)
      throw new NullReferenceException();
    obj = prop.GetValue(obj, null);
    return (next == null) ? obj : next.GetValue(obj);
  }

  internal override void SetValue(object obj, object val)
  {
    if (obj == null)
      throw new NullReferenceException();
    if (next != null)
    {
      next.SetValue(prop.GetValue(obj, null), val);
    }
    else
    {
      prop.SetValue(obj, val, null);
    }
  }  // .SetValue(obj,val)


}  // .class ValueAccessor_Property

/// <summary>
///  ValueAccessor representing the 'this' operator.
/// </summary>
internal class ValueAccessor_This : ValueAccessor
{
  internal ValueAccessor_This()
  { }  // .XPRMValueAccessor_This()

  /// <summary>
  ///  Gets the value of the chained accessor if any.
  /// </summary>
  /// <param name="obj"> The object to apply 'this' on.</param>
  /// <returns> The .Net object containing the retrieved value.</returns>
  internal override object GetValue(object obj)
  {
    return obj;
  }  // .GetValue(object)

  /// <summary>
  /// A 'this' accessor can only forward a write; on its own it has nothing to assign.
  /// </summary>
  internal override void SetValue(object obj, object val)
  {
    if (next != null)
    {
      next.SetValue(obj, val);
    }
    else
    {
      throw new XPRMException("Cannot set value of this object");
    }
  }  // .SetValue(object,val)

}  // .class ValueAccessor_This

/// <summary>
///  ValueAccessor generating a sequential count.
/// </summary>
internal class ValueAccessor_Counter : ValueAccessor
{
  /// <summary>
  /// Counts from 1 on each read and is never reset.
  /// </summary>
  int count;

  internal ValueAccessor_Counter()
  {
    count = 0;
  }

  /// <summary>
  ///  Increments and gets the sequential counter.
  /// </summary>
  /// <param name="obj"> Not used.</param>
  /// <returns> The .Net object containing the retrieved value.</returns>
  internal override object GetValue(object obj)
  {
    return ++count;
  }  // .GetValue(object)

  internal override void SetValue(object obj, object val)
  {
  }

}  // .class ValueAccessor_Counter

/// <summary>
///  A <c>ValueAccessor</c> that walks through an array, expecting the
///  array index to be set externally.
/// </summary>
internal class ValueAccessor_ArrayElement : ValueAccessor
{
  /// <summary>
  /// The caller must set ArrayIndex before each access.
  /// </summary>
  internal int ArrayIndex;

  internal ValueAccessor_ArrayElement()
  {
    ArrayIndex = 0;
  }  // .ValueAccessor_ArrayElement()

  /// <summary>
  ///  Gets the value of the chained accessor if any.
  /// </summary>
  /// <param name="obj"> Presumably a .Net array, but generally anything with the
  ///        implied <c>GetValue</c> method.</param>
  /// <returns> The .Net object containing the retrieved value.</returns>
  internal override object GetValue(object obj)
  {
    object res = ((Array)obj).GetValue(ArrayIndex);
    if (next != null)
    {
      return next.GetValue(res);
    }
    return res;
  }  // .GetValue(object)

  /// <summary>
  ///  Sets the value of the referenced object.
  /// </summary>
  /// <param name="obj">The object to set a value on. Must be a .Net array.</param>
  /// <param name="val">The value to set.</param>
  internal override void SetValue(object obj, object val)
  {
    ((Array)obj).SetValue(val, ArrayIndex);
  }  // .SetValue(object,val)
}  // .class ValueAccessor_ArrayElement

/// <summary>
///  Abstraction of a collection of possibly identified requirement
///  objects (modules/files).
/// </summary>
public class XPRMRequirements : XPRMNamedObjectsList
{
  public XPRMRequirements(XPRMModel model)
    : base(model)
  { }

  internal override void PopulateList(IList lst)
  {
    IntPtr req = IntPtr.Zero;
    string name;
    int type;
    IntPtr reference;
    while ((req = DllImports.XPRMgetnextreq(Model.Reference, req, out name,
                                          out type, out reference)) != IntPtr.Zero)
    {
      // Each requirement is stored as the model's identifier found by name.
      lst.Add(Model.FindIdentifier(name));
    }
    GC.KeepAlive(Model);
  }  // .PopulateList()
}  // .class XPRMRequirements
