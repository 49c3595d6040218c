using System;

namespace Mosel
{	
	/// <summary>
	/// A common abstract base class for all objects that provide
	/// Mosel type information.
	/// This typically includes user types, native types, types for
	/// arguments of External Functions and Procedures.
	/// </summary>
	public abstract class XPRMTypedObject : XPRMObjectBase, XPRMTyped
	{
		private int type;

		internal XPRMTypedObject(XPRMObject owner, int type) : base(owner)
		{
			this.type=type;
		}

		/// <summary>
		/// The Mosel type of the object.
		/// </summary>
		public virtual int Type
		{
			get
			{
				return type;
			}
		}

		/// <summary>
		/// The primitive type of the object.
		/// </summary>
		public virtual XPRMVarType TypeCode
		{
			get
			{
				return DllImports.XPRM_TYP(type);
			}
		}

		/// <summary>
		/// The name of the primitive type of the object.
		/// </summary>
		public virtual String TypeName
		{
			// Both names are resolved through the model, so the result depends on the owning
			// model's type tables.
			get {return XPRMModel.GetTypeName(Model,TypeCode,StructCode);}
		}

		/// <summary>
		/// The structure type of the object.
		/// </summary>
		public virtual XPRMVarStruct StructCode
		{
			get
			{
				return DllImports.XPRM_STR(type);
			}
		}

		/// <summary>
		/// The name of the structure type of the object.
		/// </summary>
		public virtual String StructName
		{
			get
			{
				return XPRMModel.GetStructName(Model,TypeCode,StructCode);
			}
		}

		/// <summary>
		/// A textual representation of the type.
		/// </summary>
		public override String ToString()
		{
			if (StructCode==XPRMVarStruct.NO) return TypeName;
			// Structured types are shown as a pair, e.g. "(integer array)".
			return String.Format("({0} {1})",TypeName,StructName);
		}
	}

	/// <summary>
	/// A Mosel type as returned for argument and return values of external
	/// functions, for instance.
	/// </summary>
	public class XPRMType : XPRMTypedObject
	{
		internal XPRMType(XPRMModel model, XPRMVarType type, XPRMVarStruct str) : this(model,(int)type|(int)str) {}
	
		internal XPRMType(XPRMModel model, int code) : base(model, code) {}

		/// <summary>Type codes of the values that the scalar wrappers and procedures hold.</summary>
		internal const int INTEGER = (int)XPRMVarType.INT;
		internal const int REAL = (int)XPRMVarType.REAL;
		internal const int BOOLEAN = (int)XPRMVarType.BOOL;
		internal const int STRING = (int)XPRMVarType.STRING;
		internal const int MPVAR = (int)XPRMVarType.MPVAR;
		internal const int LINCTR = (int)XPRMVarType.LINCTR;
		internal const int EXTN = (int)XPRMVarType.EXTN;
		/// <summary>A user procedure or function.</summary>
		internal const int USR = (int)XPRMVarStruct.PROC;

		[Obsolete("Use TypeCode property instead", false)]
		public int getTypeCode()
		{
			return (int)TypeCode;
		}

		[Obsolete("Use TypeName property instead", false)]
		public String getTypeName()
		{
			return TypeName;
		}
		
		[Obsolete("Use StructCode property instead", false)]
		public int getStructCode()
		{
			return (int)StructCode;
		}
		
		[Obsolete("Use StructName property instead", false)]
		public String getStructName()
		{
			return StructName;
		}
	}

	/// <summary>
	/// A Mosel user type.
	/// </summary>
	public class XPRMUserType : XPRMDicoIdent, XPRMTyped
	{
		/// <summary>
		/// Holds the type code that this user type expands to; TypeCode, StructCode and IsProblem
		/// all read this value, not the base type.
		/// </summary>
		internal int expn;

		internal XPRMUserType(XPRMModel model, String name, int type, int expn) : base(model, name, type)
		{
			this.expn=expn;	
		}

		/// <summary>
		/// The fields of this type (for record types only).
		/// </summary>
		public XPRMRecordFields Fields
		{
			// Returns null unless the type expands to a record, so callers must check it before
			// use.
			get {return (DllImports.XPRM_STR(expn)==XPRMVarStruct.REC ? new XPRMRecordFields(Model,Type) : null);}
		}

		/// <summary>
		/// Is this a problem type?
		/// </summary>
		public bool IsProblem
		{
			get {return DllImports.XPRM_STR(expn)==XPRMVarStruct.PROB;}
		}

		/// <summary>
		/// Retrieves the list of components of a problem type.
		/// </summary>
		/// <seealso cref="Mosel.XPRMProblemComponents" />
		public XPRMProblemComponents Components
		{
			// Unlike IsProblem, this does not check the structure, so it builds a component list
			// even for non-problem types.
			get {return new XPRMProblemComponents(Model,(int)TypeCode);}
		}

		/// <summary>
		/// Returns this type if it is a record type, otherwise a new XPRMType
		/// for the type it expands to.
		/// </summary>
		public XPRMTyped Expand()
		{
			// Record types stay as themselves because their fields belong to this named type;
			// other types are replaced by a plain type for their expansion.
			return(DllImports.XPRM_STR(expn)==XPRMVarStruct.REC ? this : Model.MakeType(DllImports.XPRM_TYP(expn),DllImports.XPRM_STR(expn)));
		}

		/// <summary>
		/// Primitive type of the variables declared as being of this type.
		/// </summary>
		public override XPRMVarType TypeCode
		{
			get {return DllImports.XPRM_TYP(expn);}
		}

		public override string TypeName
		{
			get {return Name;}
		}

		/// <summary>
		/// Structure of the variables declared as being of this type.
		/// </summary>
		public override XPRMVarStruct StructCode
		{
			get {return DllImports.XPRM_STR(expn);}
		}

		public override string StructName
		{
			get {return Model.GetStructName(StructCode);}
		}
	}
	
	/// <summary>
	/// A Mosel native type.
	/// </summary>
	public class XPRMNativeType : XPRMTypedIdentifier
	{
		private int props;

    /// <summary>
    /// Bit flags as stored in props; each Has* property tests one of these bits.
    /// </summary>
    internal const int MTP_CREAT= 0x00000001; // Creation function ->create
    internal const int MTP_DELET= 0x00000002; // Deletion function ->delete
    internal const int MTP_TOSTR= 0x00000004; // ->tostring function
    internal const int MTP_FRSTR= 0x00000008; // ->fromstring function
    internal const int MTP_PRTBL= 0x00000010; // ->printable function
    internal const int MTP_RFCNT= 0x00000020; // ->keepref/->freeref function
    internal const int MTP_COPY = 0x00000040; // ->copy function
    internal const int MTP_APPND= 0x00000080; // Value can be added to list ->append
    internal const int MTP_ORSET= 0x00000100; // Reset in another run ->reset
    internal const int MTP_PROB = 0x00000200; // Instance of problem type ->instance
    
    
		internal XPRMNativeType(XPRMModel model, String name, int typecode, int flag) : base(model, name, typecode) 
		{
			this.props=flag;
		}

		internal XPRMNativeType(XPRMModule module, String name, int typecode, int flag) : base(module, name, typecode) 
		{
			this.props=flag;
		}

		public override String TypeName
		{
			get 
			{
				// Only the anyrange types have the Type undefined
				return Type!=-1 ? XPRMModel.GetTypeName(Model,TypeCode,StructCode) : Name;
			}
		}

		/// <summary>
		/// The type protperty flags.
		/// </summary>
		public int Flag
		{
			get {return props;}
		}

		/// <summary>
		/// Access to <see cref="MTP_CREAT"/> flag.
		/// </summary>
		public bool HasCreate
		{
			get {return (Flag & MTP_CREAT)!=0;}
		}

		/// <summary>
		/// Access to <see cref="MTP_DELET"/> flag.
		/// </summary>
		public bool HasDelete
		{
			get {return (Flag & MTP_DELET)!=0;}
		}

		/// <summary>
		/// Access to <see cref="MTP_APPND"/> flag.
		/// </summary>
		public bool HasAppend
		{
			get {return (Flag & MTP_APPND)!=0;}
		}

		/// <summary>
		/// Access to <see cref="MTP_COPY"/> flag.
		/// </summary>
		public bool HasCopy
		{
			get {return (Flag & MTP_COPY)!=0;}
		}

		/// <summary>
		/// Access to <see cref="MTP_RFCNT"/> flag.
		/// </summary>
		public bool HasRefCount
		{
			get {return (Flag & MTP_RFCNT)!=0;}
		}

		/// <summary>
		/// Access to <see cref="MTP_ORSET"/> flag.
		/// </summary>
		public bool HasResetOnly
		{
			get {return (Flag & MTP_ORSET)!=0;}
		}

		/// <summary>
		/// Access to <see cref="MTP_TOSTR"/> flag.
		/// </summary>
		public bool HasToString
		{
			get {return (Flag & MTP_TOSTR)!=0;}
		}
		
		/// <summary>
		/// Access to <see cref="MTP_FRSTR"/> flag.
		/// </summary>
		public bool HasFromString
		{
			get {return (Flag & MTP_FRSTR)!=0;}
		}
		
		/// <summary>
		/// Access to <see cref="MTP_PRTBL"/> flag.
		/// </summary>
		public bool HasPRTBL
		{
			get {return (Flag & MTP_PRTBL)!=0;}
		}

		/// <summary>
		/// Access to <see cref="MTP_PROB"/> flag.
		/// </summary>
		public bool IsProblem
		{
			get {return (Flag & MTP_PROB)!=0;}
		}
		
		/// <summary>
		/// Textual representation of the type. Will return simply the
		/// type name.
		/// </summary>
		public override string ToString()
		{
			return Name;
		}
	}
}
