/*
 * Translates values between .NET objects and Mosel native data for record types and for integer,
 * real, boolean and string scalars. The record initializer asks the native library for the
 * record's field list at construction and builds a child initializer for each field through
 * XPRMTypeInitializer.Create, so a record is copied field by field by delegating to those
 * children. InitFrom moves data from the .NET object into the Mosel value, InitTo moves it back,
 * and InitNew creates a fresh Mosel value and fills it through InitFrom. Scalar initializers read
 * or write either the .NET value itself or its single nested field through a ValueAccessor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Mosel
{
  /// <summary>
  /// Initializer/Translator for a record type
  /// </summary>
  internal class XPRMTypeInitializer_Record : XPRMTypeInitializer {

    /// <summary>
    /// Per-field entry: the Mosel field number passed to getfieldval/setfieldval, and the
    /// initializer matching that field's type.
    /// </summary>
    private struct RecordFieldInfo {
      public int number;
      public XPRMTypeInitializer initializer;
    } ;

    /// <summary>
    /// Kept in the order getnextfield returns fields; index i is paired with the i-th entry of the
    /// accessor's FieldAccessors list.
    /// </summary>
    private RecordFieldInfo[] fields;

    public override bool IsCollection
    {
      get {
	return false;
      } }

    protected internal XPRMTypeInitializer_Record(IntPtr ctx, MoselTypeCode typecode,
						   DotNetRawFlags flags)
      : base (ctx, typecode, flags) {
      
      string fieldname;
      int fieldtype, fieldnumber;
      IntPtr fname;
      int i = 0;
      // First pass only counts the fields. Each call takes the previous return value as its
      // cursor, starting from IntPtr.Zero, and returns IntPtr.Zero after the last field; the loop
      // body is empty and the out values are discarded.
      for(fname = IntPtr.Zero;
	  (fname = DllImports.XPRMnifct_getnextfield(ctx, fname, typecode.TypeNumber,
						     out fieldname, out fieldtype,
						     out fieldnumber)
	   ) != IntPtr.Zero;
	  i++);
      
      // The array is sized from the count, then a second identical walk fills it, so both walks
      // must yield the same fields in the same order.
      fields = new RecordFieldInfo[i];
      i = 0;
      for(fname = IntPtr.Zero;
	  (fname = DllImports.XPRMnifct_getnextfield(ctx, fname, typecode.TypeNumber,
						     out fieldname, out fieldtype,
						     out fieldnumber)
	   ) != IntPtr.Zero;
	  i++) {
	fields[i].number = fieldnumber;
	// Each child initializer is built from the field's own type number, so a record field nested
	// inside a record recurses through this constructor.
	fields[i].initializer = XPRMTypeInitializer.Create(ctx,
							   new MoselTypeCode(ctx, fieldtype));
      }
    }

    /// <summary>
    /// Returns 1 on success. Throws when the number of accessors differs from the number of record
    /// fields, or when setfieldval reports failure.
    /// </summary>
    internal override int InitFrom(IntPtr ctx, ref DllImports.XPRMalltypes moselObj, object rootObj,
				   ValueAccessor dnField) {
      
      // The object holding the record's fields; each child initializer reads its own field from it
      // through its accessor.
      object me = dnField.GetValue(rootObj);
      IList fieldAccessors = dnField.FieldAccessors;
      // Example: a record with 3 fields needs exactly 3 accessors; passing 2 throws, with the
      // message reporting 3 and 2.
      if (fieldAccessors.Count != fields.Length) {
	throw new XPRMException("You must specify {0} object fields in brackets after " +
				"the object name, one for each record field (found {1})",
				fields.Length, fieldAccessors.Count);
      }
      
      // Take data from the C# object and put it into Mosel's record
      for (int i = 0; i < fields.Length; i++) {
	DllImports.XPRMalltypes mosval = new DllImports.XPRMalltypes();
	// The current field value is read first so a child can fill a Mosel object already held in it.
	// For collection fields, no setfieldval follows, so this in-place fill is the only update.
	DllImports.XPRMnifct_getfieldval(ctx, typecode.TypeNumber, moselObj.moselref,
					 fields[i].number, out mosval);
	
	fields[i].initializer.
	  InitFrom(ctx, ref mosval, me, (ValueAccessor)fieldAccessors[i]);
	
	// Update Mosel-side data with possible modifications
	if (fields[i].initializer.IsCollection == false && 
	    DllImports.XPRMnifct_setfieldval(ctx, typecode.TypeNumber, moselObj.moselref,
					     fields[i].number, ref mosval) != 0) {
	  throw new XPRMException("Failure returned by setfieldval");
	}
      }
      return 1;
    }

    internal override XPRMtypeval InitNew(IntPtr ctx, object rootObj, ValueAccessor dnField) {
      // Allocates a new Mosel record reference; a zero handle is treated as failure.
      IntPtr rec = DllImports.XPRMnifct_newref(ctx, typecode.TypeNumber, IntPtr.Zero);
      if (rec == IntPtr.Zero) {
	throw new XPRMException("Failed to create new record of type {0}", typecode.TypeNumber);
      }
      // Wraps the reference so that its valStruct can be filled in place by InitFrom.
      XPRMtypeval val = new XPRMtypeval_referenced(ctx, typecode.TypeNumber, rec);

      try {
	this.InitFrom(ctx, ref val.valStruct, rootObj, dnField);
      }
      catch (Exception) {
	val.Dispose();
	throw;
      }
      return val;
    }

    /// <summary>
    /// Mirrors InitFrom in the other direction. Because nothing is written back to Mosel, there is
    /// no setfieldval call and no IsCollection check.
    /// </summary>
    internal override void InitTo(IntPtr ctx, ref DllImports.XPRMalltypes moselObj, object rootObj,
				  ValueAccessor dnField) {
      object me = dnField.GetValue(rootObj);
      if (dnField.FieldAccessors.Count != fields.Length) {
	throw new XPRMException("You must specify {0} object fields in brackets after " +
				"the object name, one for each record field (found {1})",
				fields.Length, dnField.FieldAccessors.Count);
      }
      
      // Pull data from Mosel's record and put it into the C# object
      for (int i = 0; i < fields.Length; i++) {
	DllImports.XPRMalltypes mosval = new DllImports.XPRMalltypes();
	DllImports.XPRMnifct_getfieldval(ctx, typecode.TypeNumber, moselObj.moselref,
					 fields[i].number, out mosval);
	
	fields[i].initializer.
	  InitTo(ctx, ref mosval, me, (ValueAccessor)dnField.FieldAccessors[i]);
      }
    }
  } // XPRMTypeInitializer_Record


  /// <summary>
  /// Base class for single-value types. InitNew fills a plain XPRMtypeval directly through
  /// InitFrom, with no Mosel-side allocation.
  /// </summary>
  internal abstract class XPRMTypeInitializer_Scaler : XPRMTypeInitializer {
    public override bool IsCollection
    {
      get {
	return false;
      } }

    protected internal XPRMTypeInitializer_Scaler(IntPtr ctx, MoselTypeCode typecode,
						  DotNetRawFlags flags)
      : base (ctx, typecode, flags) {}
    
    internal override XPRMtypeval InitNew(IntPtr ctx, object rootObj, ValueAccessor dnField) {
      XPRMtypeval val = new XPRMtypeval();
      this.InitFrom(ctx, ref val.valStruct, rootObj, dnField);
      return val;
    }
    
    /// <summary>
    /// Fetches the value of the .NET object, or of its single field when one is given.
    /// </summary>
    protected internal object GetScalerValue(object rootObj, ValueAccessor dnField) {
      object rawdata = dnField.GetValue(rootObj);
      // With no nested accessors, the whole object is the value; with exactly one, the value is
      // that field of the object.
      if (dnField.FieldAccessors.Count == 0) return rawdata;
      if (dnField.FieldAccessors.Count > 1)
	throw new XPRMException("Scaler must be initialized with the content of at most" +
				" 1 .NET object field");
      return ((ValueAccessor)dnField.FieldAccessors[0]).GetValue(rawdata);
    }
    
    /// <summary>
    /// Writes into dnField on rootObj, or, when exactly one nested accessor exists, into that field
    /// of the object that dnField yields. Unlike GetScalerValue, this does not reject two or more
    /// accessors; it falls back to dnField itself.
    /// </summary>
    protected internal void SetScalerValue(object rootObj, ValueAccessor dnField, object newval) {
      ValueAccessor va = dnField;
      object obj = rootObj;
      if (dnField.FieldAccessors.Count == 1) {
	va = (ValueAccessor)dnField.FieldAccessors[0];
	obj = dnField.GetValue(rootObj);
      }
      va.SetValue(obj, newval);
    }
  } // XPRMTypeInitializer_Scaler
  

  internal class XPRMTypeInitializer_Scaler_Integer : XPRMTypeInitializer_Scaler {
    protected internal XPRMTypeInitializer_Scaler_Integer(IntPtr ctx, MoselTypeCode typecode,
							  DotNetRawFlags flags)
      : base (ctx, typecode, flags) {}
    
    internal override int InitFrom(IntPtr ctx, ref DllImports.XPRMalltypes moselObj,
				   object rootObj, ValueAccessor dnField) {
      // This unboxing cast needs the .NET value to be exactly an int; a boxed long, for example,
      // throws InvalidCastException.
      moselObj.integer = (int)this.GetScalerValue(rootObj, dnField);
      return 1;
    }
    
    internal override void InitTo(IntPtr ctx, ref DllImports.XPRMalltypes moselObj,
				  object rootObj, ValueAccessor dnField) {
      this.SetScalerValue(rootObj, dnField, moselObj.integer);
    }
  } // XPRMTypeInitializer_Scaler_Integer
  
  internal class XPRMTypeInitializer_Scaler_Real : XPRMTypeInitializer_Scaler {
    protected internal XPRMTypeInitializer_Scaler_Real(IntPtr ctx, MoselTypeCode typecode,
						       DotNetRawFlags flags)
      : base (ctx, typecode, flags) {}
    
    internal override int InitFrom(IntPtr ctx, ref DllImports.XPRMalltypes moselObj,
				   object rootObj, ValueAccessor dnField) {
      // This unboxing cast needs the value to be exactly a double; a boxed int throws rather than
      // converting.
      moselObj.real = (double)this.GetScalerValue(rootObj, dnField);
      return 1;
    }
    
    internal override void InitTo(IntPtr ctx, ref DllImports.XPRMalltypes moselObj,
				  object rootObj, ValueAccessor dnField) {
      this.SetScalerValue(rootObj, dnField, moselObj.real);
    }
  } // XPRMTypeInitializer_Scaler_Real

  internal class XPRMTypeInitializer_Scaler_Boolean : XPRMTypeInitializer_Scaler {
    
    protected internal XPRMTypeInitializer_Scaler_Boolean(IntPtr ctx, MoselTypeCode typecode,
							  DotNetRawFlags flags)
      : base (ctx, typecode, flags) {}

    internal override int InitFrom(IntPtr ctx, ref DllImports.XPRMalltypes moselObj,
				   object rootObj, ValueAccessor dnField) {
      // The Mosel boolean is stored as an integer: true becomes 1 and false becomes 0. InitTo
      // treats any nonzero value as true.
      moselObj.boolean = (bool)this.GetScalerValue(rootObj, dnField) ? 1 : 0;
      return 1;
    }
    
    internal override void InitTo(IntPtr ctx, ref DllImports.XPRMalltypes moselObj,
				  object rootObj, ValueAccessor dnField) {
      this.SetScalerValue(rootObj, dnField, moselObj.boolean != 0);
    }
  } // XPRMTypeInitializer_Scaler_Boolean

  
  internal class XPRMTypeInitializer_Scaler_String : XPRMTypeInitializer_Scaler {
    private MethodInfo ToStringMethod;
    
    protected internal XPRMTypeInitializer_Scaler_String(IntPtr ctx, MoselTypeCode typecode,
							 DotNetRawFlags flags)
      : base (ctx, typecode, flags) {
      // object.ToString is resolved once, and Invoke dispatches virtually to the runtime type's
      // override. This lets any value, not only a string, feed a Mosel string; a null value makes
      // Invoke throw.
      ToStringMethod = typeof(object).GetMethod("ToString", new Type[] {});
    }

    internal override int InitFrom(IntPtr ctx, ref DllImports.XPRMalltypes moselObj,
				   object rootObj, ValueAccessor dnField) {
      string str = (string)ToStringMethod.Invoke(
				this.GetScalerValue(rootObj, dnField), null);
      moselObj.SetString(ctx, str);
      return 1;
    }
    
    internal override void InitTo(IntPtr ctx, ref DllImports.XPRMalltypes moselObj,
				  object rootObj, ValueAccessor dnField) {
      this.SetScalerValue(rootObj, dnField, moselObj.GetString());
    }
  } // XPRMTypeInitializer_Scaler_String

} // namespace Mosel
