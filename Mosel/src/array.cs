namespace Mosel
{
    using System;
    using System.Collections;

    /**
       Base class for all arrays in Mosel programs.
     */
    public partial class XPRMArray: XPRMValue
    {
        /// <summary>
        /// Wraps the array <c>arrref</c>; its type (with the dynamic flags) and its number of
        /// dimensions come from the array itself.
        /// </summary>
        internal XPRMArray(XPRMObject owner, XPRMVarType type, IntPtr arrref)
            : base(owner, (arrref == DllImports.NULL ? (int)type : DllImports.XPRMgetarrtype(arrref)) | (int)XPRMVarStruct.ARRAY)
        {
            arrRef = arrref;
            dim = arrref == DllImports.NULL ? 0 : DllImports.XPRMgetarrdim(arrref);
        }

        public override bool Equals(object other)
        {
            XPRMArray o = other as XPRMArray;
            if (o != null && o.arrRef==arrRef)
                return true;
            else
                return base.Equals(other);
        }
        public override int GetHashCode()
        {
            return arrRef.GetHashCode();
        }
        public override  XPRMArray AsArray()
        {
            return this;
        }

        /// <summary>Determine whether array has been initialised.</summary>
        public override bool IsInitialised { get { return arrRef!=DllImports.NULL; } }

        /// <summary>Determine whether array is dynamic.</summary>
        public bool IsDynamic { get { return (Type & DllImports.XPRM_MSK_GRP)!=0; } }

        /// <summary>Determine number of entries in array.</summary>
        public int Size
        {
            get 
            {
                try {
                    return DllImports.XPRMgetarrsize(arrRef);
                } finally {
                    // Keeps the owning model reachable until the native call returns, so
                    // finalization cannot release the native array while arrRef is still in use.
                    GC.KeepAlive(Model);
                }
            }
        }

        /// <summary>Determine number of dimensions in array.</summary>
        public int Dim { get { return dim; } }

        /// <summary>Determine whether array empty.</summary>
        public bool IsEmpty { get { return !IsInitialised || 0 == Size; } }

        /**
           Determine the index sets of an array. The sets can then
           be queried on their number and content.
         */
        public XPRMSet[] IndexSets
        {
            get {
                XPRMSet[] sets=new XPRMSet[dim];
                IntPtr[] refs=new IntPtr[dim];
                // The native call fills one set reference per dimension, so refs must be sized to
                // dim before the call.
                DllImports.XPRMgetarrsets(arrRef, refs);
                for (int i=0; i<refs.Length; i++)
                    sets[i]=new XPRMSet(this,
                        (int)XPRMVarStruct.SET |
                        (int)DllImports.XPRM_TYP(DllImports.XPRMgetsettype(refs[i])),
                        refs[i]);
                // Keeps the model alive past the native calls above, including the set type
                // queries in the loop.
                GC.KeepAlive(Model);
                return sets;
            }
        }


        /**
           Return the index values of the first entry in an array. Array
           indices in Mosel index tuples are numbered from 1.
        */
        public int[] FirstIndex
        {
            get {
                int[] result=new int[dim];
                // The native call writes the index tuple into result, which must therefore have
                // exactly dim slots.
                DllImports.XPRMgetfirstarrentry(arrRef, result);
                GC.KeepAlive(Model);
                return result;
            }
        }

        /**
           Return the index values of the first entry in an array. Array
           indices in Mosel index tuples are numbered from 1. The result
           does not include the undefined entries (where array elements
           have been defined on larger ranges than indices have).
        */
        public int[] FirstTEIndex
        {
            get {
                int[] result=new int[dim];
                // Same as FirstIndex, but the native call skips entries that hold no defined data.
                DllImports.XPRMgetfirstarrtruentry(arrRef, result);
                GC.KeepAlive(Model);
                return result;
            }
        }

        /**
           The index values of the last entry in an array. Array
           indices in Mosel index tuples are numbered from 1.
        */
        public int[] LastIndex
        {
            get {
                int[] result=new int[dim];
                // Writes the last tuple into result, which is sized to dim.
                DllImports.XPRMgetlastarrentry(arrRef, result);
                GC.KeepAlive(Model);
                return result;
            }
        }

        /**
           The list of index tuples of all the elements in an array. Array
           indices in Mosel index tuples are numbered from 1.
        */
        public IList Indices
        {
            get {
                int[] idx;
                IList lst=new ArrayList();
                // Starts from the first tuple; the do-while adds it even when the array holds no
                // entries, so callers should check IsEmpty first.
                idx=FirstIndex;
                do {
                    // Each tuple is cloned because the native call below overwrites idx in place;
                    // without the clone every list item would be the same final array.
                    lst.Add(idx.Clone());
                } while(0==DllImports.XPRMgetnextarrentry(arrRef, idx));
                GC.KeepAlive(Model);
                return lst;
            }
        }

        /**
           The list of index tuples of all the elements in an array for which
           data has been defined. Array
           indices in Mosel index tuples are numbered from 1. The result does
           not include the undefined entries (where array elements
           have been defined on larger ranges than indices have).
        */
        public IList TEIndices
        {
            get {
                int[] idx;
                IList lst=new ArrayList();
                idx=FirstTEIndex;
                do {
                    // Clone for the same reason as in Indices: the next native call advances idx
                    // in place.
                    lst.Add(idx.Clone());
                } while(0==DllImports.XPRMgetnextarrtruentry(arrRef, idx));
                GC.KeepAlive(Model);
                return lst;
            }
        }

        /**
           Search for the next index tuple of the array. Return true
           iff such an index was found, false at the end of the array.
        */
        public bool NextTEIndex(int[] indices)
        {
            try {
                // Advances indices in place; the array must have dim elements and hold a tuple of
                // this array.
                return 0==DllImports.XPRMgetnextarrtruentry(arrRef, indices);
            } finally {
                GC.KeepAlive(Model);
            }
        }

        /**
           Search for the next index tuple of the array. Return true
           iff such an index was found, false at the end of the array.
        */
        public bool NextIndex(int[] indices)
        {
            try {
                // Advances indices in place over all entries, including undefined ones.
                return 0==DllImports.XPRMgetnextarrentry(arrRef, indices);
            } finally {
                GC.KeepAlive(Model);
            }
        }

        /**
           Return the value of a Mosel array reference at a specified index.
           The object returned can be queried on its Mosel internal type description.

           The array index must be represented by a list of int values, where
           the array indices are counted starting from 1.
        */
        public XPRMValue Get(int[] ndx)
        {
            // The native call reads exactly dim indices, so a tuple of the wrong length is
            // rejected here rather than passed down.
            if (ndx.Length==dim) {
                DllImports.XPRMalltypes value=new DllImports.XPRMalltypes();
                // The native call fills value by output; MakeValue below reads it using this
                // array's element type code.
                DllImports.XPRMgetarrval(arrRef, ndx, out value);
                GC.KeepAlive(Model);
                return XPRMValue.MakeValue(this, (int)TypeCode, value);
            } else
                throw new XPRMException("Index with "+ndx.Length+
                        " tuples passed to array with "+dim+" dimensions.");
        }

        /**
           Return the value of a Mosel array reference at a specified index
           in a one-dimensional array.
           The object returned can be queried on its Mosel internal type description.

           The array index must be represented by an int value. Array indices
           in Mosel arrays are counted starting from 1.
        */
        public XPRMValue Get(int ndx) { return Get(new int[] {ndx}); }

        /**
           Return the value of a Mosel array reference at a specified index.
           The object returned can be queried on its Mosel internal type description.

           The array index must be represented by int values. Array indices
           in Mosel arrays are counted starting from 1.
        */
        public XPRMValue Get(int ndx1, params int[] ndx2p)
        {
            // Joins the first index and the params tail into one tuple, e.g. Get(2, 3, 1) becomes
            // {2,3,1}.
            int[] ndx=new int[1+ndx2p.Length];
            ndx[0]=ndx1;
            ndx2p.CopyTo(ndx, 1);
            return Get(ndx);
        }

        /**
           Return the value of a Mosel array reference at a specified index.
           The returned int value is the result
           of AsInteger().
           
           The array index must be represented by int values. Array indices
           in Mosel arrays are counted starting from 1.
        */
        public virtual int GetAsInteger(int[] ndx) { return Get(ndx).AsInteger(); }

        /**
           A one-dimensional version of GetAsInteger for convenience.
        */
        public int GetAsInteger(int ndx) { return Get(ndx).AsInteger(); }

        /**
           Return the value of a Mosel array reference at a specified index.
           The returned int value is the result
           of AsInteger().
           
           The array index must be represented by int values. Array indices
           in Mosel arrays are counted starting from 1.
        */
        public int GetAsInteger(int ndx1, params int[] ndx2p)
        {
            // Builds one tuple, then dispatches to the virtual int[] overload so subclasses can
            // override a single method.
            int[] ndx=new int[1+ndx2p.Length];
            ndx[0]=ndx1;
            ndx2p.CopyTo(ndx, 1);
            return GetAsInteger(ndx);
        }

        /**
           Return the value of a Mosel array reference at a specified index.
           The returned double value is the result
           of AsReal().

           The array index must be represented by int values. Array indices
           in Mosel arrays are counted starting from 1.
        */
        public virtual double GetAsReal(int[] ndx) { return Get(ndx).AsReal(); }

        /**
           A one-dimensional version of GetAsReal for convenience.
        */
        public double GetAsReal(int ndx) { return Get(ndx).AsReal(); }

        /**
           Return the value of a Mosel array reference at a specified index.
           The returned double value is the result
           of AsReal().

           The array index must be represented by int values. Array indices
           in Mosel arrays are counted starting from 1.
        */
        public double GetAsReal(int ndx1, params int[] ndx2p)
        {
            // Builds one tuple, then dispatches to the virtual int[] overload.
            int[] ndx=new int[1+ndx2p.Length];
            ndx[0]=ndx1;
            ndx2p.CopyTo(ndx, 1);
            return GetAsReal(ndx);
        }

        /**
           Return the value of a Mosel array reference at a specified index.
           The returned boolean value is the result
           of AsBoolean().
           
           The array index must be represented by int values. Array indices
           in Mosel arrays are counted starting from 1.
        */
        public virtual  bool GetAsBoolean(int[] ndx) { return Get(ndx).AsBoolean(); }

        /**
           A one-dimensional version of GetAsBoolean for convenience.
        */
        public bool GetAsBoolean(int ndx) { return Get(ndx).AsBoolean(); }

        /**
           Return the value of a Mosel array reference at a specified index.
           The returned boolean value is the result
           of AsBoolean().
           
           The array index must be represented by int values. Array indices
           in Mosel arrays are counted starting from 1.
        */
        public bool GetAsBoolean(int ndx1, params int[] ndx2p)
        {
            // Builds one tuple, then dispatches to the virtual int[] overload.
            int[] ndx=new int[1+ndx2p.Length];
            ndx[0]=ndx1;
            ndx2p.CopyTo(ndx, 1);
            return GetAsBoolean(ndx);
        }

        /**
           Return the value of a Mosel array reference at a specified index.
           The returned string value is the result
           of AsString().
           
           The array index must be represented by int values. Array indices
           in Mosel arrays are counted starting from 1.
        */
        public virtual  string GetAsString(int[] ndx) { return Get(ndx).AsString(); }

        /**
           A one-dimensional version of GetAsString for convenience.
        */
        public string GetAsString(int ndx) { return Get(ndx).AsString(); }

        /**
           Return the value of a Mosel array reference at a specified index.
           The returned string value is the result
           of AsString().
           
           The array index must be represented by int values. Array indices
           in Mosel arrays are counted starting from 1.
        */
        public string GetAsString(int ndx1, params int[] ndx2p)
        {
            // Builds one tuple, then dispatches to the virtual int[] overload.
            int[] ndx=new int[1+ndx2p.Length];
            ndx[0]=ndx1;
            ndx2p.CopyTo(ndx, 1);
            return GetAsString(ndx);
        }

        /**
           Follow an array index down into the index set and return the
           values in the index sets which correspond to the integer index
           tuple. This is the inverse operation to
           LookupIndexValues(XPRMValue[]).
           <seealso cref="LookupIndexValues(XPRMValue[])"/>
        */
        public XPRMValue[] DereferenceIndex(int[] ndx)
        {
            if (ndx.Length!=Dim)
                throw new XPRMException("Index with "+ndx.Length+
                        " tuples passed to array with "+dim+" dimensions.");
            XPRMValue[] result=new XPRMValue[ndx.Length];
            // IndexSets is a property that queries the native sets anew on each call, so this loop
            // rebuilds them once per dimension.
            for (int i=0; i<ndx.Length; i++)
                result[i]=IndexSets[i].Get(ndx[i]);
            return result;
        }

        /**
           Determine the integer index tuple which corresponds to
           the passed in values in the index sets of the
           array. This is the inverse operation to
           DereferenceIndex(int[]).
           <seealso cref="DereferenceIndex(int[])"/>
        */
        public int[] LookupIndexValues(params XPRMValue[] indexValues)
        {
            if (indexValues.Length!=Dim)
                throw new XPRMException("Index with "+indexValues.Length+
                        " tuples passed to array with "+dim+" dimensions.");
            int[] result=new int[indexValues.Length];
            for (int i=0; i<result.Length; i++) {
                // A return of -1 means the value is not in that dimension's index set; it is
                // turned into an exception below.
                result[i]=IndexSets[i].GetIndex(indexValues[i]);
                if (result[i]==-1)
                    throw new XPRMException("Value {0} does not exist in index set",
                            new object[] { indexValues[i] });
            }
            return result;
        }

        /**
           Convenience overload, taking a list of objects representing
           the values of the index tuple on which to access.
        */
        public int[] LookupIndexValues(params object[] indexValues)
        {
            if (indexValues.Length!=Dim)
                throw new XPRMException("Index with "+indexValues.Length+
                        " tuples passed to array with "+dim+" dimensions.");
            int[] result=new int[indexValues.Length];
            for (int i=0; i<result.Length; i++) {
                // Dispatch on the runtime type; only double, int, string and bool are accepted. A
                // null element fails at GetType in the else branch.
                if (indexValues[i] is double)
                    result[i]=IndexSets[i].GetIndex((double)indexValues[i]);
                else if (indexValues[i] is int)
                    result[i]=IndexSets[i].GetIndex((int)indexValues[i]);
                else if (indexValues[i] is string)
                    result[i]=IndexSets[i].GetIndex((string)indexValues[i]);
                else if (indexValues[i] is bool)
                    result[i]=IndexSets[i].GetIndex((bool)indexValues[i]);
                else
                    throw new XPRMException("Type {0} cannot be used in the index of an array",
                            new object[] { indexValues[i].GetType().Name });
                if (result[i]==-1)
                    throw new XPRMException("Value {0} does not exist in index set",
                            new object[] { indexValues[i] });
            }
            return result;
        }

        /**
           This method performs a lookup based on the concrete parameters
           given as a list of objects.

           The implementation calls LookupIndexValues(object[]) with indexValues
           and then Get(int[]) with the results of the index lookup.
        */
        public XPRMValue GetValue(params object[] indexValues)
        {
            // Converts the index set values to 1-based positions first, then reads by position.
            return Get(LookupIndexValues(indexValues));
        }

        /**
           This method performs a lookup based on the concrete parameters
           given as a list of objects.
           
           The implementation calls GetValue(object[]) with indexValues
           and then AsBoolean() with the results of the lookup.
        */
        public bool GetValueAsBoolean(params object[] indexValues)
        {
            return GetValue(indexValues).AsBoolean();
        }

        /**
           This method performs a lookup based on the concrete parameters
           given as a list of objects.
           
           The implementation calls GetValue(object[]) with indexValues
           and then AsInteger() with the results of the lookup.
        */
        public int GetValueAsInteger(params object[] indexValues)
        {
            return GetValue(indexValues).AsInteger();
        }

        /**
           This method performs a lookup based on the concrete parameters
           given as a list of objects.
           
           The implementation calls GetValue(object[]) with indexValues
           and then AsReal() with the results of the lookup.
        */
        public double GetValueAsReal(params object[] indexValues)
        {
            return GetValue(indexValues).AsReal();
        }

        /**
           This method performs a lookup based on the concrete parameters
           given as a list of objects.
           
           The implementation calls GetValue(object[]) with indexValues
           and then AsString() with the results of the lookup.
        */
        public string GetValueAsString(params object[] indexValues)
        {
            return GetValue(indexValues).AsString();
        }

        /**
           Formats the array with index set translated array
           elements.
        */
        public override string ToString()
        {
            // Checked first because IsEmpty and IndexSets both depend on a valid native array
            // reference.
            if (!IsInitialised)
                return "{(uninitialized)}";
            if (!IsEmpty) {
                bool first=true;
                XPRMSet[] sets=IndexSets;
                string str="[";
                // Only defined entries are listed, e.g. "[(a,1)=5, (b,2)=7]" for a 2-D array.
                foreach(int[] idx in TEIndices) {
                    if (!first)
                        str+=", ";
                    else
                        first=false;
                    str+="(";
                    for (int i=0; i<idx.Length; i++) {
                        if (i>0)
                            str+=",";
                        // Translates each 1-based position to its index set value before printing.
                        str+=sets[i].Get(idx[i]);
                    }
                    str+=")="+Get(idx);
                }
                str+="]";
                return str;
            } else
                return "[]";
        }

        /**
           Converts an index tuple of the array into a string representation.
           The string is a comma-seperated list of index set elements in
           normal parentheses.
           
           The index tuple must have a length equal to the dimension of the
           array.
        */
        public string IndexToString(int[] idx)
        {
            if (idx.Length==dim) {
                bool first=true;
                string str="(";
                // Produces the form "(a,1)" for the tuple {1,1} when the first set starts with "a"
                // and the second with 1.
                foreach (XPRMValue v in DereferenceIndex(idx)) {
                    if (!first)
                        str+=",";
                    else
                        first=false;
                    str+=v;
                }
                str+=")";
                return str;
            } else
                throw new XPRMException("Index with "+idx.Length+
                        " tuples passed to array with "+dim+" dimensions.");
        }

        internal IntPtr arrRef;
        internal int dim;
    }


    /**
       Subclass of XPRMArray which represents references to top-level arrays.
     */
    class XPRMArrayIdentifier: XPRMArray,XPRMIdentifier
    {
        internal XPRMArrayIdentifier(XPRMObject owner, string name,
                XPRMVarType type, IntPtr arrref): base(owner, type, arrref)
        {
            // The name is kept on the managed side only; equality and hashing still come from
            // arrRef alone.
            this.name=name;
        }

        public string Name { get { return name; } }

        public override string ToString()
        {
            // Formats as "name=" followed by the array contents, e.g. "x=[(1)=2]".
            return Name+"="+base.ToString();
        }

        private string name;
    }
}
