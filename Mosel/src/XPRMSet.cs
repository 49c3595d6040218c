using System;

namespace Mosel
{
	/// <summary>
	/// A Mosel set. Sets in Mosel are similar to lists except that sets are
	/// indexed by primitive types rather than simple numerical indexing.
	/// Sets are used for arrays (already existing sets) can be fully or
	/// partly assigned - initialization is also possible.
	/// </summary>
	public class XPRMSet : XPRMValue
	{
		/// <summary>
		/// The Mosel reference of the set.
		/// </summary>
		internal IntPtr setref;

		/// <summary>
		/// Mosel type used to describe the domain of the set - may be
		/// overridden in case the set is untyped.
		/// </summary>
		int dfltType;

		/// <summary>
		/// Helper class to deal with all the possible index data types
		/// for this set.
		/// </summary>
		IndexAccessor indexAccessor;

		/// <summary>
		/// Importing of an already existing Mosel set.
		/// </summary>
		/// <param name="owner">The owning object.</param>
		/// <param name="type">Mosel type of the set index type.</param>
		/// <param name="setref">The Mosel reference for the set.</param>
		internal XPRMSet(XPRMObject owner, int type, IntPtr setref) : base(owner, type)
		{
			// A null reference marks an uninitialised set; IsInitialised, IsEmpty and ToString
			// rely on this.
			this.setref=setref;
			this.dfltType=type;
			// The accessor is picked once from the declared type, so GetIndex overloads that do
			// not match it throw instead of searching the set.
			switch (DllImports.XPRM_TYP(type)) { 
				case XPRMVarType.INT: indexAccessor=new IntSetIndexAccessor(this);break;
				case XPRMVarType.REAL: indexAccessor=new RealSetIndexAccessor(this);break;
				case XPRMVarType.STRING: indexAccessor=new StringSetIndexAccessor(this);break;
				case XPRMVarType.BOOL: indexAccessor=new BoolSetIndexAccessor(this);break;
				// Any type other than int, real, string or bool is treated as an external
				// reference type.
				default: indexAccessor=new ReferenceSetIndexAccessor(this);break;
			}
		}

		/// <summary>
		/// Equality test between two set objects.
		/// </summary>
		/// <param name="other">The value to compare with.</param> 
		public override bool Equals(Object other)
		{
			XPRMSet o2=other as XPRMSet;
			// Two wrappers over the same native set are equal even when they are distinct .NET
			// objects.
			if (o2!=null && o2.setref==setref) return true;
			return base.Equals(other);
		}

		/// <summary>
		/// Returns the hash code for this set (identical to
		/// the hash code for the Mosel Set reference).
		/// </summary>
		public override int GetHashCode()
		{
			// Hashes on the native reference so that it agrees with Equals; all uninitialised sets
			// share one hash.
			return setref.GetHashCode();
		}

		/// <summary>
		/// Access the XPRMSet interface. As we already are a
		/// set (XPRMSet extends XPRMValue) this returns
		/// <code> this </code>..
		/// </summary>
		public override XPRMSet AsSet()
		{
			return this;
		}

		/// <summary>
		/// The Mosel type code for the Mosel set - note that the values
		/// are not the same per se as for the enumerated type.
		/// </summary>
		public override int Type
		{
			get 
			{
				try
				{
					// The live set type is read back from the native set and tagged as a set code; an
					// uninitialised set falls back to the type given at construction.
					if (IsInitialised) return (int)DllImports.XPRM_TYP(DllImports.XPRMgetsettype(setref)) | (int)XPRMVarStruct.SET;
					else return dfltType;
				}
				finally
				{
					// Keeps the model alive until the native call has returned, so finalisation
					// cannot free the set while it is still in use.
					GC.KeepAlive(Model);
				}
			}
		}

		/// <summary>
		/// True if the set is initialised, false if not. Uninitialised
		/// sets are returned when XPRMArray.Get is called and the array
		/// element is not (yet) initialised.
		/// </summary>
		public override bool IsInitialised
		{
			get {return setref!=DllImports.NULL;}
		}

		/// <summary>
		/// True if the set is a range.
		/// </summary>
		public bool IsRange
		{
			// A set counts as a range when GRP_GEN is clear; an uninitialised set is never a range.
			get {return IsInitialised && ((DllImports.XPRMgetsettype(setref) & (int)XPRMStorageState.GRP_GEN)==0);}
		}

		/// <summary>
		/// True if the set is dynamic.
		/// </summary>
		public bool IsDynamic
		{
			get {return IsInitialised && ((DllImports.XPRMgetsettype(setref) & (int)XPRMStorageState.GRP_DYN)!=0);}
		}

		/// <summary>
		/// True if the set has a fixed domain.
		/// </summary>
		public bool IsFixed
		{
			get {return IsInitialised && ((DllImports.XPRMgetsettype(setref) & DllImports.XPRM_MSK_FIN)!=0);}
		}

		/// <summary>
		/// The current set size.
		/// </summary>
		public int Size
		{
			get 
			{
				try
				{
					// This is not guarded by IsInitialised; callers that may hold an uninitialised
					// set should use IsEmpty instead.
					return DllImports.XPRMgetsetsize(setref);
				}
				finally
				{
					GC.KeepAlive(Model);
				}
			}
		}

		/// <summary>
		/// True if the set is empty (size=0).
		/// </summary>
		public bool IsEmpty
		{
			// Short-circuits so Size is never called on a null reference.
			get {return !IsInitialised || Size==0;}
		}

		/// <summary>
		/// The first set index. In case it's a simple zero-based set
		/// this one will return zero.
		/// </summary>
		public int FirstIndex
		{
			get 
			{
				try
				{
					return DllImports.XPRMgetfirstsetndx(setref);
				}
				finally
				{
					GC.KeepAlive(Model);
				}
			}
		}

		/// <summary>
		/// The last set index. In case of a zero-based set with 
		/// <code> n </code> elements this one will return <code> n-1 </code>.
		/// </summary>
		public int LastIndex
		{
			get 
			{
				try
				{
					return DllImports.XPRMgetlastsetndx(setref);
				}
				finally
				{
					GC.KeepAlive(Model);
				}
			}
		}

		/// <summary>
		/// Get the (internal) set index for a given value. As we cannot
		/// represent all values as .NET type serveral overloads are required :-(
		/// </summary>
		/// <param name="v">The value to serach for. May be a string or any numerical type.</param>
		/// <returns>The internal Mosel set index that corresponds to the value.</returns>
		/// <exception cref="XPRMException">Thrown if the value doesn't match any of
		/// the existing set elements.</exception>
		public int GetIndex(XPRMValue v)
		{
			return indexAccessor.GetIndex(v);
		}

		/// <summary>
		/// See <see cref="GetIndex(XPRMValue)"/>
		/// </summary>
		public int GetIndex(int i)
		{
			return indexAccessor.GetIndex(i);
		}

		/// <summary>
		/// See <see cref="GetIndex(XPRMValue)"/>
		/// </summary>
		public int GetIndex(double d)
		{
			return indexAccessor.GetIndex(d);
		}

		/// <summary>
		/// See <see cref="GetIndex(XPRMValue)"/>
		/// </summary>
		public int GetIndex(bool b)
		{
			return indexAccessor.GetIndex(b);
		}

		/// <summary>
		/// See <see cref="GetIndex(XPRMValue)"/>
		/// </summary>
		public int GetIndex(string s)
		{
			return indexAccessor.GetIndex(s);
		}

		/// <summary>
		/// Find a value for a given set index.
		/// </summary>
		/// <param name="index">The index to find - this is always
		/// an internal Mosel set index and not a high-level language
		/// object.</param> 
		/// <returns>The element that has this index assigned.</returns>
		/// <exception cref="XPRMException">If the set element is not found.</exception>
		public virtual XPRMValue Get(int index)
		{
			DllImports.XPRMalltypes val;
			// A null result means the index is not in the set; this throws instead of returning
			// null.
			if (DllImports.XPRMgetelsetval(setref,index,out val)==DllImports.NULL)
				throw new XPRMException("Index "+index+" not found in set.");
			// Kept after the native call so the value read from the model stays valid until it has
			// been copied.
			GC.KeepAlive(Model);
			// Elements are wrapped as references of the set's base type, taken from the live Type.
			return XPRMValue.MakeValue(Model,DllImports.XPRM_TYP(Type),XPRMVarStruct.REF,val);
		}

		/// <summary>
		/// See <see cref="Get(int)"/>.
		/// </summary>
		public virtual int GetAsInteger(int index)
		{
			return Get(index).AsInteger();
		}

		/// <summary>
		/// See <see cref="Get(int)"/>.
		/// </summary>
		public virtual double GetAsReal(int index)
		{
			return Get(index).AsReal();
		}

		/// <summary>
		/// See <see cref="Get(int)"/>.
		/// </summary>
		public virtual bool GetAsBoolean(int index)
		{
			return Get(index).AsBoolean();
		}

		/// <summary>
		/// See <see cref="Get(int)"/>.
		/// </summary>
		public virtual string GetAsString(int index)
		{
			return Get(index).AsString();
		}

		/// <summary>
		/// Retrieves the values of the set's elements in the same
		/// order as the first index ordering of the set.
		/// </summary>
		public XPRMValue[] GetValues()
		{
			// The array is sized from Size, which assumes the indices from FirstIndex to LastIndex
			// are contiguous; for a set of 3 elements with indices 1..3, n runs 0..2.
			XPRMValue[] vals=new XPRMValue[Size];
			int n=0;
			for (int i=FirstIndex, high=LastIndex; i<=high; i++) vals[n++]=Get(i);
			return vals;
		}

		/// <summary>
		/// See <see cref="GetValues" />
		/// </summary>
		public int[] GetValuesAsIntegers()
		{
			XPRMValue[] vals=GetValues();
			int[] ints=new int[vals.Length];
			for (int i=0; i<vals.Length; i++) ints[i]=vals[i].AsInteger();
			return ints;
		}

		/// <summary>
		/// See <see cref="GetValues" />
		/// </summary>
		public double[] GetValuesAsReals()
		{
			XPRMValue[] vals=GetValues();
			double[] reals=new double[vals.Length];
			for (int i=0; i<vals.Length; i++) reals[i]=vals[i].AsReal();
			return reals;
		}

		/// <summary>
		/// See <see cref="GetValues" />
		/// </summary>
		public string[] GetValuesAsStrings()
		{
			XPRMValue[] vals=GetValues();
			string[] strs=new string[vals.Length];
			for (int i=0; i<vals.Length; i++) strs[i]=vals[i].AsString();
			return strs;
		}

		/// <summary>
		/// A textual representation of the set.
		/// </summary>
		public override string ToString()
		{
			if (!IsInitialised) return "{(uninitialized)}";
			if (IsEmpty) return "{}";
			// A range is shown by its bounds only, e.g. {1..10}, and its elements are not listed.
			if (IsRange) return "{"+FirstIndex+".."+LastIndex+"}";
			string res="{";
			for (int i=FirstIndex,high=LastIndex; i<=high; i++)
			{
				// Get(i) is called for each element, giving one native lookup per element; string
				// concatenation makes this quadratic for large sets.
				res+=Get(i);
				if (i<high) res+=",";
			}
			return res+"}";
		}

		/// <summary>
		/// The index accessor interface provides methods for retrieving set indices
		/// given an assocaited index value.
		/// </summary>
		private abstract class IndexAccessor
		{
			/// <summary>
			/// Callback interface for initiliasing .NET values.
			/// </summary>
			protected internal delegate void ValSetter(ref DllImports.XPRMalltypes val);
			
			/// <summary>
			/// Initialisation.
			/// </summary>
			/// <param name="s">The set object to handle.</param>
			internal IndexAccessor(XPRMSet s)
			{
				setObj=s;
			}
			
			/// <summary>
			/// Get the index for a .NET value.
			/// </summary>
			/// <param name="v">The value to serach for.</param>
			/// <returns>The associated internal index if found.</returns>
			/// <exception cref="XPRMException">Thrown if the value doesn't match any of
			/// the set elements.</exception> 
			internal abstract int GetIndex(XPRMValue v);
			
			/// <summary>
			/// The set object that we're serving.
			/// </summary>
			protected XPRMSet setObj;
			
			/// <summary>
			/// Generic method that searches the set index of a .NET value.
			/// </summary>
			/// <param name="setter">A delegate method that takes care of 
			/// initialising a raw Mosel value from a .NET value.</param>
			/// <returns>The associated internal index if found.</returns>
			/// <exception cref="XPRMException">Thrown if the value doesn't match any of
			/// the set elements.</exception> 
			protected internal int GetIndex(ValSetter setter)
			{
				try
				{
					// A fresh zeroed union is used so fields the setter does not write hold no
					// stale data.
					DllImports.XPRMalltypes key=new DllImports.XPRMalltypes();
					setter(ref key);
					// The model reference is passed as well as the set, because element lookup
					// needs the model context.
					int ndx=DllImports.XPRMgetelsetndx(setObj.Model.Reference,setObj.setref,ref key);
					// A negative index means the value is not an element of the set.
					if (ndx<0)
						throw new XPRMException("Value not found in the set");
					return ndx;
				}
				finally
				{
					GC.KeepAlive(setObj.Model);
				}
			}

			/// <summary>
			/// Default method in here - to be overridden by the derived classes.
			/// </summary>
			///<exception cref="XPRMException">Thrown if the set is not a boolean set.</exception>
			internal virtual int GetIndex(bool b)
			{
				throw new XPRMException("Not a set of booleans");
			}

			/// <summary>
			/// Default method in here - to be overridden by the derived classes.
			/// </summary>
			///<exception cref="XPRMException">Thrown if the set is not an integer set.</exception>
			internal virtual int GetIndex(int i)
			{
				throw new XPRMException("Not a set of integers");
			}

			/// <summary>
			/// Default method in here - to be overridden by the derived classes.
			/// </summary>
			///<exception cref="XPRMException">Thrown if the set is not a real set.</exception>
			internal virtual int GetIndex(double d)
			{
				throw new XPRMException("Not a set of reals");
			}

			/// <summary>
			/// Default method in here - to be overridden by the derived classes.
			/// </summary>
			///<exception cref="XPRMException">Thrown if the set is not a string set.</exception>
			internal virtual int GetIndex(string s)
			{
				throw new XPRMException("Not a set of strings");
			}
		}

		/// <summary>
		/// Index accessor for sets of boolean elements.
		/// </summary>
		private class BoolSetIndexAccessor : IndexAccessor 
		{
			
			internal BoolSetIndexAccessor(XPRMSet s) : base(s) {}
			
			internal override int GetIndex(XPRMValue v)
			{
				return GetIndex(v.AsBoolean());
			}

			internal override int GetIndex(bool b)
			{
				// Boxes the bool into the union field that the native lookup reads for boolean
				// sets.
				return GetIndex(delegate(ref DllImports.XPRMalltypes val) {val.Bool=b;});
			}
		}

		/// <summary>
		/// Index accessor for sets of integer elements.
		/// </summary>
		private class IntSetIndexAccessor : IndexAccessor
		{
			internal IntSetIndexAccessor(XPRMSet s) : base(s) {}

			internal override int GetIndex(XPRMValue v)
			{
				return GetIndex(v.AsInteger());
			}

			internal override int GetIndex(int i)
			{
				return GetIndex(delegate(ref DllImports.XPRMalltypes val) {val.integer=i;});
			}
		}
		
		/// <summary>
		/// Index accessor for sets of real elements.
		/// </summary>
		private class RealSetIndexAccessor : IndexAccessor
		{
			internal RealSetIndexAccessor(XPRMSet s) : base(s) {}

			internal override int GetIndex(XPRMValue v)
			{
				return GetIndex(v.AsReal());
			}

			internal override int GetIndex(double r)
			{
				return GetIndex(delegate(ref DllImports.XPRMalltypes val) {val.real=r;});
			}
		}

		/// <summary>
		/// Index accessor for sets of external elements.
		/// </summary>
		private class ReferenceSetIndexAccessor : IndexAccessor
		{
			internal ReferenceSetIndexAccessor(XPRMSet s) : base(s) {}

			internal override int GetIndex(XPRMValue v)
			{
				// The cast throws if v is not an external value, so reference sets accept only
				// XPRMExternal values.
				return GetIndex(delegate(ref DllImports.XPRMalltypes val) {val.moselref=((XPRMExternal)v).Reference;});
			}
		}

		/// <summary>
		/// Index accessor for sets of string elements.
		/// </summary>
		private class StringSetIndexAccessor : IndexAccessor
		{
			internal StringSetIndexAccessor(XPRMSet s) : base(s) {}

			internal override int GetIndex(string s)
			{
				unsafe
				{
					// The UTF-8 buffer is pinned only inside this block, and the pointer captured
					// by the delegate is used synchronously within it. It must not escape.
					fixed (byte* stru=AsUtf8.toUtf8(s))
					{
						IntPtr strp=new IntPtr(stru);
						return GetIndex(delegate(ref DllImports.XPRMalltypes val) {val.moselstring=strp;});
					}
				}
			}
		
			internal override int GetIndex(XPRMValue v)
			{
				// Converts any value to its string form, so non-string values are looked up by
				// their text.
				return GetIndex(v.AsString());
			}
		}
	}
}
