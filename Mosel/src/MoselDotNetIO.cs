using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Numerics;

using Mosel;

namespace Mosel
{
	/// <summary>
	/// A holder for a raw Mosel value.
	/// </summary>
	class XPRMtypeval : IDisposable
	{
		/// <summary>
		/// The raw Mosel value
		/// </summary>
		public DllImports.XPRMalltypes valStruct;

		public XPRMtypeval() {}

		~XPRMtypeval()
		{
			// The finaliser runs the same Dispose, so a derived holder releases its native
			// reference even if Dispose is never called explicitly.
			Dispose();
		}

		/// <summary>
		/// Release the resources held by this value.
		/// </summary>
		public virtual void Dispose() {}
	}

	/// <summary>
	/// A holder for a raw Mosel value that is a reference; the reference
	/// is deleted when the holder is disposed of.
	/// </summary>
	class XPRMtypeval_referenced : XPRMtypeval
	{
		public int type;
		public nint ctx;
		public nint reference;

		public XPRMtypeval_referenced(nint ctx, int type, nint reference)
		{
			this.ctx=ctx;
			this.type=type;
			this.reference=reference;
			// The union carries the same reference that Dispose will release; after disposal the
			// union must not be used.
			valStruct.moselref=reference;
		}

		public override void Dispose()
		{
			// The field is cleared before delref is called, so running Dispose twice, or from both
			// the finaliser and the caller, releases the reference only once.
			if (reference!=IntPtr.Zero)
			{
				nint oldref=reference;
				reference=IntPtr.Zero;
				DllImports.XPRMnifct_delref(ctx,type,oldref);
			}
		}
	}

	/// <summary>
	/// A Mosel type code, along with the type code that it expands to
	/// in case of a user type.
	/// </summary>
	class MoselTypeCode
	{
		/// <summary>
		/// Type property holding the name of the type
		/// </summary>
		private const int TPROP_NAME=DllImports.XPRM_TPROP_NAME;
		/// <summary>
		/// Type property holding the type code the type expands to
		/// </summary>
		private const int TPROP_EXPANDED=DllImports.XPRM_TPROP_EXP;
		/// <summary>
		/// Type code that stands for a generic record
		/// </summary>
		private const int RECORD_TYPECODE=(int)XPRMVarStruct.REC;

		private int typecode;
		private int expanded_typecode;
		private string typename;

		internal MoselTypeCode(nint ctx, XPRMVarType vartype) : this(ctx,(int)vartype) {}

		internal MoselTypeCode(nint ctx, int typecode)
		{
			this.typecode=typecode;
			this.expanded_typecode=typecode;
			this.typename="";
			// Only scalar and reference types are looked up for expansion; structured codes are
			// used as given.
			XPRMVarStruct str=DllImports.XPRM_STR(expanded_typecode);
			if (str==XPRMVarStruct.NO || str==XPRMVarStruct.REF)
			{
				DllImports.XPRMalltypes expanded;
				int basetype=(int)DllImports.XPRM_TYP(expanded_typecode);
				//Not one of the core types: look up the type it expands to
				if ((basetype<XPRMType.INTEGER || basetype>XPRMType.LINCTR) && DllImports.XPRMnifct_gettypeprop(ctx,typecode,TPROP_EXPANDED,out expanded)==0 && expanded.integer!=expanded_typecode)
				{
					// A generic record stops the expansion, because the record code itself is what
					// the initializers switch on.
					if (expanded.integer==RECORD_TYPECODE)
					{
						this.expanded_typecode=expanded.integer;
						this.typename="record";
					}
					else
					{
						// Expands recursively until it reaches a core type, a record or a type
						// that does not expand. The original code is kept in typecode for error
						// messages.
						this.expanded_typecode=new MoselTypeCode(ctx,expanded.integer).ExpandedTypeNumber;
						this.typename=GetTypeName(ctx,typecode);
					}
				}
			}
		}

		/// <summary>
		/// True if values of this type are passed to the initializers as a XPRMalltypes union
		/// </summary>
		internal bool PassedToInitAsXPRMalltypes
		{
			get
			{
				XPRMVarStruct str=StructCode;
				// Scalars and references are passed by value in the union; everything else is
				// passed as a bare pointer to the native object.
				return str==XPRMVarStruct.NO || str==XPRMVarStruct.REF;
			}
		}

		/// <summary>
		/// The structure type of the expanded type
		/// </summary>
		internal XPRMVarStruct StructCode
		{
			get
			{
				return DllImports.XPRM_STR(expanded_typecode);
			}
		}

		/// <summary>
		/// The primitive type of the expanded type
		/// </summary>
		internal XPRMVarType VarTypeCode
		{
			get
			{
				return DllImports.XPRM_TYP(expanded_typecode);
			}
		}

		/// <summary>
		/// The expanded type code
		/// </summary>
		internal int ExpandedTypeNumber
		{
			get
			{
				return expanded_typecode;
			}
		}

		/// <summary>
		/// The original type code
		/// </summary>
		internal int TypeNumber
		{
			get
			{
				return typecode;
			}
		}

		/// <summary>
		/// Retrieve the name of a Mosel type, or an empty string if it is not known.
		/// </summary>
		/// <param name="ctx">The context pointer</param>
		/// <param name="type">The Mosel type code</param>
		protected internal static string GetTypeName(nint ctx, int type)
		{
			DllImports.XPRMalltypes name;
			if (DllImports.XPRMnifct_gettypeprop(ctx,type,TPROP_NAME,out name)==0)
				return name.GetString();
			// An empty string means the name is unknown; ToString then leaves out the name part.
			return "";
		}

		public override string ToString()
		{
			string res=String.Format("code={0} (typ={1},struct={2}",TypeNumber,VarTypeCode,StructCode);
			if (typename.Length>0) res+=",name="+typename;
			res+=")";
			return res;
		}
	}

	/// <summary>
	/// An initializer for a Mosel object with a specific type.
	/// Once constructed, the generic methods of this class are
	/// used to convert between the .NET data and the Mosel data.
	/// 
	/// This class and its derivatives are used by 'dotnetraw',
	/// the Mosel dotnetraw I/O strategy.
	/// </summary>
	abstract class XPRMTypeInitializer
	{
		/// <summary>
		/// Type information for the Mosel object that we will be initializing
		/// </summary>
		protected MoselTypeCode typecode;
		
		/// <summary>
		/// Flags that were passed along with the DotNetRaw settings
		/// </summary>
		protected DotNetRawFlags flags;
		
		/// <summary>
		/// Returns true if this is a list or array
		/// </summary>
		public abstract bool IsCollection
		{
			get;
		}

		/// <summary>
		/// Virtual method to be overridden by specific initializers, used to initialise
		/// .NET data from a corresponding Mosel object.
		/// </summary>
		/// <param name="ctx">The context pointer</param>
		/// <param name="moselObj">The Mosel object, as a XPRMalltypes union.
		/// For some types the union may not store all the field preceding the
		/// referenced ones - you should only assume safety for the presence of
		/// the fields that are relevant for your type.</param>
		/// <param name="rootObj">The root .NET object of a call to XPRMModel.InitializeDotNetObject.
		/// May be null.  If not null, will usually refer to the .NET object of the main record
		/// of the initialized Mosel file.</param>
		/// <param name="dnField">An opaque data structure used to keep track of the currently
		/// initialised field.  This pointer is meant to be passed along to XPRMRecordInitializer.InitFrom
		/// and InitTo, if applicable.  In other cases, pass it along unmodified unless otherwise
		/// documented for the method being called.  This pointer is used internally and disposed of
		/// after the root method call ends.</param>
		/// <returns>A combination of bit-flags that are or'ed together, indicating some behaviour to be
		/// taken by the Mosel runtime.  See DRI_RETRY_* for an explanation of what each flag means and
		/// when it is useful.</returns>
		internal abstract int InitFrom(nint ctx, ref DllImports.XPRMalltypes moselObj, object rootObj, ValueAccessor dnField);

		/// <summary>
		/// Virtual method to be overridden by specific initializers, used to create
		/// a new .NET object of the type of a corresponding Mosel object.
		/// </summary>
		/// <param name="ctx">The context pointer</param>
		/// <param name="rootObj">The root .NET object of a call to XPRMModel.InitializeDotNetObject.
		/// May be null.  If not null, will usually refer to the .NET object of the main record
		/// of the initialized Mosel file.  Unused by XPRMRecordInitializer.</param>
		/// <param name="dnField">An opaque data structure used to keep track of the currently
		/// initialised field.  This pointer is meant to be passed along to any recursive calls.</param>
		/// <returns>A .NET object for the initialized Mosel object</returns>
		internal abstract XPRMtypeval InitNew(nint ctx, object rootObj, ValueAccessor dnField);
		
		/// <summary>
		/// Virtual method to be overridden by specific initializers, used to write
		/// Mosel data for a corresponding .NET object.
		/// </summary>
		/// <param name="ctx">The context pointer</param>
		/// <param name="moselObj">The Mosel object, as a XPRMalltypes union.
		/// For some types the union may not store all the field preceding the
		/// referenced ones - you should only assume safety for the presence of
		/// the fields that are relevant for your type.</param>
		/// <param name="rootObj">The root .NET object of a call to XPRMModel.InitializeDotNetObject.
		/// May be null.  If not null, will usually refer to the .NET object of the main record
		/// of the initialized Mosel file.  Unused by XPRMRecordInitializer.</param>
		/// <param name="dnField">An opaque data structure used to keep track of the currently
		/// initialised field.  This pointer is meant to be passed along to any recursive calls.</param>
		internal abstract void InitTo(nint ctx, ref DllImports.XPRMalltypes moselObj, object rootObj, ValueAccessor dnField);

		/// <summary>
		/// The record in slot i of a .NET array, a new one when the slot is empty. A struct is a
		/// copy, so the caller stores it back once its fields are written.
		/// </summary>
		protected static object RecordAt(Array dnArray, int i)
		{
			return dnArray.GetValue(i) ?? Activator.CreateInstance(dnArray.GetType().GetElementType());
		}
		
		/// <summary>
		/// Initialize base information of this initializer.
		/// </summary>
		/// <param name="ctx">The context pointer</param>
		/// <param name="typecode">The Mosel type to handle with the created object</param>
		/// <param name="flags">Flags that were passed along with the DotNetRaw settings</param>
		protected internal XPRMTypeInitializer(nint ctx, MoselTypeCode typecode, DotNetRawFlags flags)
		{
			this.typecode=typecode;
			this.flags=flags;	
		}
		
		//======Initialize methods - provided as convenience methods, most just pack their argument values in calls to more generic methods

		/// <summary>
		/// Calls InitFrom given a raw Mosel value.
		/// </summary>
		/// <param name="ctx">The context pointer</param>
		/// <param name="pMoselObj">Pointer to the memory location where the Mosel object we're initialising from is stored</param>
		/// <param name="moselObjType">The typecode of the Mosel type that we're initialising from</param>
		/// <param name="rootObj">The root .NET object of a call to XPRMModel.InitializeDotNetObject.
		/// May be null.  If not null, will usually refer to the .NET object of the main record
		/// of the initialized Mosel file.</param>
		/// <param name="dnField">An opaque data structure used to keep track of the currently
		/// initialised field.  This pointer is meant to be passed along to XPRMRecordInitializer.InitFrom
		/// and InitTo, if applicable.  In other cases, pass it along unmodified unless otherwise
		/// documented for the method being called.  This pointer is used internally and disposed of
		/// after the root method call ends.</param>
		/// <param name="flags">Flags that were passed along with the DotNetRaw settings</param>
		/// <returns>A combination of bit-flags that are or'ed together, indicating some behaviour to be
		/// taken by the Mosel runtime.  See DRI_RETRY_* for an explanation of what each flag means and
		/// when it is useful.</returns>
		internal static int InitFrom(nint ctx, nint pMoselObj, int moselObjType, Object rootObj, ValueAccessor dnField, DotNetRawFlags flags)
		{
			return InitFrom(ctx, pMoselObj, new MoselTypeCode(ctx,moselObjType),rootObj,dnField,flags);
		}

		/// <summary>
		/// Calls InitFrom given a raw Mosel value.
		/// </summary>
		/// <param name="ctx">The context pointer</param>
		/// <param name="pMoselObj">Pointer to the memory location where the Mosel object we're initialising from is stored</param>
		/// <param name="moselObjType">The typecode of the Mosel type that we're initialising from</param>
		/// <param name="rootObj">The root .NET object of a call to XPRMModel.InitializeDotNetObject.
		/// May be null.  If not null, will usually refer to the .NET object of the main record
		/// of the initialized Mosel file.</param>
		/// <param name="dnField">An opaque data structure used to keep track of the currently
		/// initialised field.  This pointer is meant to be passed along to XPRMRecordInitializer.InitFrom
		/// and InitTo, if applicable.  In other cases, pass it along unmodified unless otherwise
		/// documented for the method being called.  This pointer is used internally and disposed of
		/// after the root method call ends.</param>
		/// <param name="flags">Flags that were passed along with the DotNetRaw settings</param>
		/// <returns>A combination of bit-flags that are or'ed together, indicating some behaviour to be
		/// taken by the Mosel runtime.  See DRI_RETRY_* for an explanation of what each flag means and
		/// when it is useful.</returns>
		internal static int InitFrom(nint ctx, nint pMoselObj, MoselTypeCode moselObjType, Object rootObj, ValueAccessor dnField,DotNetRawFlags flags)
		{
			DllImports.XPRMalltypes moselObj;
			
			if (moselObjType.PassedToInitAsXPRMalltypes)
			{
				// The union is copied out of native memory, so any change made by the initializer
				// lives only in this copy until it is written back.
				Mem.Read(pMoselObj,out moselObj);
			}
			else
			{
				moselObj=new DllImports.XPRMalltypes();
				// For structured types the pointer itself is the object reference, wrapped in the
				// union.
				moselObj.moselref=pMoselObj;
			}
			
			int ret;
			try
			{
				ret=Create(ctx,moselObjType,flags).InitFrom(ctx, ref moselObj, rootObj, dnField);
			}
			finally
			{
				// The write-back is in finally so that partial updates reach native memory even
				// when the initializer throws. Pointer-passed objects are changed in place and
				// need no copy.
				if (moselObjType.PassedToInitAsXPRMalltypes)
				{
					Mem.Write(moselObj, pMoselObj);
				}
			}
			return ret;
		}
		
		/// <summary>
		/// Calls InitTo given a raw Mosel value.
		/// </summary>
		/// <param name="ctx">The context pointer</param>
		/// <param name="pMoselObj">Pointer to the memory location where the Mosel object we're initialising from is stored</param>
		/// <param name="moselObjType">The typecode of the Mosel type that we're initialising from</param>
		/// <param name="rootObj">The root .NET object of a call to XPRMModel.InitializeDotNetObject.
		/// May be null.  If not null, will usually refer to the .NET object of the main record
		/// of the initialized Mosel file.</param>
		/// <param name="dnField">An opaque data structure used to keep track of the currently
		/// initialised field.  This pointer is meant to be passed along to XPRMRecordInitializer.InitFrom
		/// and InitTo, if applicable.  In other cases, pass it along unmodified unless otherwise
		/// documented for the method being called.  This pointer is used internally and disposed of
		/// after the root method call ends.</param>
		/// <param name="flags">Flags that were passed along with the DotNetRaw settings</param>
		internal static void InitTo(nint ctx, nint pMoselObj, int moselObjType, Object rootObj, ValueAccessor dnField,DotNetRawFlags flags)
		{
			InitTo(ctx, pMoselObj, new MoselTypeCode(ctx,moselObjType),rootObj,dnField,flags);
		}

		/// <summary>
		/// Calls InitTo given a raw Mosel value.
		/// </summary>
		/// <param name="ctx">The context pointer</param>
		/// <param name="pMoselObj">Pointer to the memory location where the Mosel object we're initialising from is stored</param>
		/// <param name="moselObjType">The typecode of the Mosel type that we're initialising from</param>
		/// <param name="rootObj">The root .NET object of a call to XPRMModel.InitializeDotNetObject.
		/// May be null.  If not null, will usually refer to the .NET object of the main record
		/// of the initialized Mosel file.</param>
		/// <param name="dnField">An opaque data structure used to keep track of the currently
		/// initialised field.  This pointer is meant to be passed along to XPRMRecordInitializer.InitFrom
		/// and InitTo, if applicable.  In other cases, pass it along unmodified unless otherwise
		/// documented for the method being called.  This pointer is used internally and disposed of
		/// after the root method call ends.</param>
		/// <param name="flags">Flags that were passed along with the DotNetRaw settings</param>
		internal static void InitTo(nint ctx, nint pMoselObj, MoselTypeCode moselObjType, Object rootObj, ValueAccessor dnField, DotNetRawFlags flags)
		{
			DllImports.XPRMalltypes moselObj;
			if (moselObjType.PassedToInitAsXPRMalltypes)
			{
				Mem.Read(pMoselObj,out moselObj);
			}
			else
			{
				moselObj=new DllImports.XPRMalltypes();
				moselObj.moselref=pMoselObj;
			}


			// Unlike InitFrom, there is no write-back here, because InitTo writes to the Mosel
			// object through the references it holds.
			Create(ctx,moselObjType,flags).InitTo(ctx, ref moselObj, rootObj, dnField);
		}
		
		/// <summary>
		/// As Create(ctx,typecode,0)
		/// </summary>
		/// <seealso cref="Create(nint, MoselTypeCode, DotNetRawFlags)" />
		internal static XPRMTypeInitializer Create(nint ctx, MoselTypeCode typecode)
		{
			return Create(ctx,typecode,default(DotNetRawFlags));
		}
		
		//======Create Method
		/// <summary>
		/// Create an appropriate XPRMTypeInitializer given a Mosel type code
		/// </summary>
		/// <param name="ctx">The context pointer</param>
		/// <param name="type">The typecode of the Mosel type that we're creating an initializer for</param>
		/// <param name="flags">Flags that were passed along with the DotNetRaw settings</param>
		/// <returns>An initializer that will deal with values of the type indicated in the typecode</returns>
		internal static XPRMTypeInitializer Create(nint ctx, MoselTypeCode type, DotNetRawFlags flags)
		{
			// The dispatch uses the expanded structure, so user types that alias a core type take
			// the core type's initializer.
			switch (type.StructCode)
			{
				case XPRMVarStruct.REC:
					//Simple record type
					return new XPRMTypeInitializer_Record(ctx, type,flags);
				case XPRMVarStruct.LIST:
					//Valid non-problem list type
					//Note that 'unknowntype' has the XPRM_LIST struct type with the XPRM_UNKNOWN base type
					if (type.VarTypeCode==XPRMVarType.None)
						return new XPRMTypeInitializer_UnknownListType(ctx,type,flags);
					else
						return new XPRMTypeInitializer_List(ctx, type,flags);
				case XPRMVarStruct.SET:
					return new XPRMTypeInitializer_Set(ctx, type,flags);
				case XPRMVarStruct.ARRAY:
					return new XPRMTypeInitializer_Array(ctx, type,flags);
				case XPRMVarStruct.PROB:
					//Problem type - suppose not possible (can't dump and init problems)
					throw new XPRMException("dotnetraw I/O driver cannot be used to initialize a problem object");
				case XPRMVarStruct.PROC:
				case XPRMVarStruct.MEM:
					//Procedure as rvalue - probably not possible
					//(however, procedures are possible arguments for the return value of a function - pass NULL as .NET object and don't return anything)
					//Memory block can appear in raw rvalues, but don't know how to translate it into .NET
					throw new XPRMException("dotnetraw I/O driver cannot be used to initialize a procedure, function or memory block");
				case XPRMVarStruct.CONST:
				case XPRMVarStruct.REF:
					switch (type.VarTypeCode)
					{
						case XPRMVarType.INT:
							//Integer - constant or reference
							return new XPRMTypeInitializer_Scaler_Integer(ctx,type,flags);
						case XPRMVarType.REAL:
							//Real - constant or reference
							return new XPRMTypeInitializer_Scaler_Real(ctx,type,flags);
						case XPRMVarType.STRING:
							//String - constant or reference
							return new XPRMTypeInitializer_Scaler_String(ctx,type,flags);
						case XPRMVarType.BOOL:
							//Boolean - constant or reference
							return new XPRMTypeInitializer_Scaler_Boolean(ctx,type,flags);
						
						case XPRMVarType.MPVAR:
						case XPRMVarType.LINCTR:
							//Variable / Constraint - definitely not possible
							throw new XPRMException("dotnetraw I/O driver cannot initialize constraints or decision variables");
					// Reached for any scalar or reference code outside int, real, string and bool
					// that is not a decision variable or constraint.
					default:
						//User type, not in Mosel, or new/unsupported Mosel core type.
						throw new XPRMException("dotnetraw I/O driver cannot be used to initialise external type {0}", type);
				}
				default:
					//Null, symb, funct, mpvar, linctr, omse....
					throw new XPRMException("dotnetraw I/O driver cannot be used to initialise type {0}",type);
			}
		}
	}
	
	/// <summary>
	/// Structure that contains all the information needed to correctly initialise a .NET array
	/// given a Mosel array and a bunch of .NET settings.
	/// </summary>
	class XPRMArrayInfo
	{
		/// <summary>
		/// Mosel array reference
		/// </summary>
		internal nint ArrayRef;
		/// <summary>
		/// Type code of the Mosel array
		/// </summary>
		internal MoselTypeCode ArrayType;
		/// <summary>
		/// Type code of an element of this Mosel array
		/// </summary>
		internal MoselTypeCode ElemTypeCode;
		/// <summary>
		/// The initializer that should be used to initialize array elements
		/// </summary>
		internal XPRMTypeInitializer ArrayElemInitializer;
		/// <summary>
		/// The Mosel sets that are this array's indexsets.
		/// </summary>
		internal XPRMSetInfo[] IndexSets;

		/// <summary>
		/// Retrieve array type information given his array reference.
		/// </summary>
		/// <param name="ctx">The context pointer</param>
		/// <param name="arrayRef">The Mosel array reference</param>
		internal XPRMArrayInfo(nint ctx, nint arrayRef) : this(ctx,arrayRef,null,null) {}

		/// <summary>
		/// Retrieve array type information given his array reference.
		/// </summary>
		/// <param name="ctx">The context pointer</param>
		/// <param name="arrayRef">The Mosel array reference</param>
		/// <param name="arrayType">The array type code if already known, or null</param>
		/// <param name="arrayElemInit">An initializer for the array elems if already known, or null</param>
		internal XPRMArrayInfo(nint ctx, nint arrayRef, MoselTypeCode arrayType, XPRMTypeInitializer arrayElemInit)
		{
			this.ArrayRef=arrayRef;
			if (arrayType!=null)
			{
				this.ArrayType=arrayType;
			}
			else
			{
				this.ArrayType=new MoselTypeCode(ctx,DllImports.XPRMnifct_getarrtype(arrayRef));
			}
			
			// The element type is taken from the array's primitive type alone, dropping its
			// structure bits.
			this.ElemTypeCode=new MoselTypeCode(ctx,this.ArrayType.VarTypeCode);
			if (arrayElemInit!=null)
			{
				this.ArrayElemInitializer=arrayElemInit;
			}
			else
			{
				// The initializer is built once per array and reused for every element; callers
				// that already hold one pass it in to avoid rebuilding it.
				this.ArrayElemInitializer=XPRMTypeInitializer.Create(ctx,this.ElemTypeCode);
			}
			
			int arrayDim=DllImports.XPRMnifct_getarrdim(this.ArrayRef);
			nint[] rawindexsetrefs=new nint[arrayDim];
			// The native call fills a buffer sized from the dimension count, so the count must be
			// read first.
			DllImports.XPRMnifct_getarrsets(this.ArrayRef,rawindexsetrefs);
			this.IndexSets=new XPRMSetInfo[arrayDim];
			for (int i=0; i<arrayDim; i++)
			{
				this.IndexSets[i]=new XPRMSetInfo(ctx,rawindexsetrefs[i]);
			}
		}
		
		/// <summary>
		/// The array dimensions (note that, in theory, dense and sparse arrays do have a different number of set indices)
		/// </summary>
		internal int ArrayDimensions
		{
			get
			{
				return IndexSets.Length;
			}
		}
		
		/// <summary>
		/// True if the array elements are of a structured type (record, array, set or list)
		/// or of a type other than integer, boolean, string or real.
		/// </summary>
		internal bool InitializeElementsDirectly
		{
			get
			{
				//RECORD, ARRAY, SET or LIST - these are the struct types that tell us the array is holding multi-array data
				if ( (ElemTypeCode.StructCode!=XPRMVarStruct.NO) && (ElemTypeCode.StructCode!=XPRMVarStruct.REF) )
					return true;
				//Other than the basic types, e.g. UNKNOWN or TEXTFILE
				return !(ElemTypeCode.VarTypeCode==XPRMVarType.INT || ElemTypeCode.VarTypeCode == XPRMVarType.BOOL || ElemTypeCode.VarTypeCode == XPRMVarType.STRING || ElemTypeCode.VarTypeCode == XPRMVarType.REAL);
			}
		}
	}
	
	/// <summary>
	/// Structure that contains all the information needed to correctly initialise and
	/// check .NET objects of a given Mosel set:
	///   Mosel set objects
	///   The set reference
	///   type information for the Mosel set
	///   An XPRMTypeInitializer matching the element type of the Mosel set.
	/// </summary>
	class XPRMSetInfo
	{
		/// <summary>
		/// Mosel set reference
		/// </summary>
		internal nint SetRef;
		/// <summary>
		/// Type code of the Mosel set
		/// </summary>
		internal MoselTypeCode SetType;
		/// <summary>
		/// The initializer that should be used to create/check the elements of the set
		/// </summary>
		internal XPRMTypeInitializer SetElemInitializer;
		
		internal XPRMSetInfo(nint ctx, nint setRef)
		{
			this.SetRef=setRef;
			this.SetType=new MoselTypeCode(ctx,DllImports.XPRMnifct_getsettype(setRef));
			// Elements are initialised through the set's primitive type with no structure bits,
			// the same as for array elements.
			this.SetElemInitializer=XPRMTypeInitializer.Create(ctx,new MoselTypeCode(ctx,this.SetType.VarTypeCode));
		}

		internal XPRMSetInfo(nint setRef, MoselTypeCode setType, XPRMTypeInitializer setElemInitializer)
		{
			this.SetRef=setRef;
			this.SetType=setType;
			this.SetElemInitializer=setElemInitializer;
		}
	}
}
