/*
 * Copies data between .NET collections and a Mosel array, in both directions. InitFrom enumerates
 * a .NET collection. For each item it builds an index tuple by adding the item's index values to
 * the array's index sets, then stores the item's element value at that tuple. InitNew allocates a
 * fresh Mosel array and runs InitFrom on it. InitTo walks the Mosel array's entries and writes
 * index and element values into consecutive slots of a one-dimensional .NET array. Field accessors
 * are positional: one per index set in set order, then one for the element value, except under the
 * 'noindex' flag.
 */
using System;
using System.Collections;

namespace Mosel
{
    internal class XPRMTypeInitializer_Array : XPRMTypeInitializer
    {
        protected internal XPRMTypeInitializer_Array(IntPtr ctx, MoselTypeCode typecode, DotNetRawFlags flags) :
            base(ctx, typecode, flags)
        {
            // The element initializer is created once from the array's element type and reused for
            // every entry in both directions.
            elemInitializer = Create(ctx, elemTypeCode = new MoselTypeCode(ctx, typecode.VarTypeCode));
        }

        private XPRMTypeInitializer elemInitializer;
        private MoselTypeCode elemTypeCode;


        public override bool IsCollection
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// Returns the number of .NET items enumerated. An empty collection returns 0 before
        /// beginarrinit, so no begin/end initialization pair is issued.
        /// </summary>
        internal override int InitFrom(IntPtr ctx, ref DllImports.XPRMalltypes moselObj, object rootObj, ValueAccessor dnField)
        {
            XPRMArrayInfo arrayInfo = new XPRMArrayInfo(ctx, moselObj.array, typecode, elemInitializer);

            IEnumerable dnList = dnField.GetValue(rootObj) as IEnumerable;
            if (dnList == null)
                throw new XPRMException("Mosel array can only be initialized from a .NET array or an object implementing IEnumerable.");

            // MoveNext on a throwaway enumerator only tests for emptiness; the foreach below
            // starts its own enumeration from the first item.
            if (!dnList.GetEnumerator().MoveNext()) // Nothing to do
                return 0;

            IList indexAccessors = dnField.FieldAccessors;
            // Under 'noindex' the index is not read from the items. The accessor list is rebuilt
            // as [counter, element], so the loop below handles it exactly like a one-dimensional
            // indexed array with two accessors.
            if (flags.noindex)
            {
                if (arrayInfo.ArrayDimensions != 1)
                    throw new XPRMException("'noindex' flag can only be used with 1-dimensional arrays");
                if (indexAccessors.Count > 1)
                    throw new XPRMException("Do not specify object fields for array indices when using 'noindex' flag");
                // The single index set must hold integers and have struct code NO or REF, because
                // the counter accessor supplies the index values.
                if ((arrayInfo.IndexSets[0].SetType.StructCode != XPRMVarStruct.NO &&
                    arrayInfo.IndexSets[0].SetType.StructCode != XPRMVarStruct.REF) ||
                    arrayInfo.IndexSets[0].SetType.VarTypeCode != XPRMVarType.INT)
                    throw new XPRMException("'noindex' flag may only be used to initialize an array indexed by a single set of integers");

                // With no field named, the element value is the item itself (ValueAccessor_This);
                // with one field, that field holds the element value.
                ValueAccessor vaElemValue = indexAccessors.Count > 0 ? (ValueAccessor)indexAccessors[0] : new ValueAccessor_This();
                ValueAccessor vaCounter = new ValueAccessor_Counter();

                indexAccessors = new ArrayList();
                indexAccessors.Add(vaCounter);
                indexAccessors.Add(vaElemValue);
            }
            else
            {
                if (indexAccessors.Count == 0)
                    throw new XPRMException("You must specify object fields in brackets after object name");
                // Example: a 2-dimensional array filled from items with fields Row, Col and Value
                // needs three accessors. Positions 0 and 1 give the indices, and position 2, which
                // equals ArrayDimensions, gives the element.
                if (indexAccessors.Count != arrayInfo.ArrayDimensions + 1)
                    throw new XPRMException("You must specify an object field for each array index set, and one for array element value");
            }

            // When the array info allows direct initialization, each value is written into the
            // Mosel-owned slot instead of being built separately and copied in.
            bool skipCopyIfPossible = arrayInfo.InitializeElementsDirectly;
            // arrayIndices is reused across items; the inner loop overwrites every position before
            // setarrval reads it.
            int[] arrayIndices = new int[arrayInfo.ArrayDimensions];
            if (DllImports.XPRMnifct_beginarrinit(ctx, moselObj.array) != 0) throw new XPRMException("beginarrinit unexpectedly failed");
            int result = 0;
            try
            {
                foreach (object dnElem in dnList)
                {
                    for (int i = 0; i < arrayInfo.ArrayDimensions; ++i)
                    {
                        // Builds a temporary Mosel value for index i from the item and adds it to
                        // index set i. The value's position in that set comes back in
                        // arrayIndices[i], and the using block disposes the temporary once the set
                        // has taken it.
                        using (XPRMtypeval idx = arrayInfo.IndexSets[i].SetElemInitializer.InitNew(ctx, dnElem, (ValueAccessor)indexAccessors[i]))
                        {
                            if (DllImports.XPRMnifct_addelset(ctx, arrayInfo.IndexSets[i].SetRef, ref idx.valStruct, out arrayIndices[i]) != 0)
                                throw new XPRMException("Error adding item to index set");
                        }
                    }

                    if (skipCopyIfPossible)
                    {
                        DllImports.XPRMalltypes mvElemRef = new DllImports.XPRMalltypes();
                        // On this path setarrval is called with an empty value and must return
                        // exactly 2; mvElemRef is then filled in place by the element
                        // initializer's InitFrom. Any other return code throws.
                        int ret = DllImports.XPRMnifct_setarrval(ctx, moselObj.array, arrayIndices, ref mvElemRef);
                        if (ret != 2)
                            throw new XPRMException("Error adding item to array (setarrval return code {0})", ret);
                        elemInitializer.InitFrom(ctx, ref mvElemRef, dnElem, (ValueAccessor)indexAccessors[arrayInfo.ArrayDimensions]);
                    }
                    else
                    {
                        // Otherwise a standalone element is created, setarrval must return 0 to
                        // copy it in, and the temporary is disposed right after.
                        using (XPRMtypeval mvElem = elemInitializer.InitNew(ctx, dnElem, (ValueAccessor)indexAccessors[arrayInfo.ArrayDimensions]))
                        {
                            if (DllImports.XPRMnifct_setarrval(ctx, moselObj.array, arrayIndices, ref mvElem.valStruct) != 0)
                                throw new XPRMException("Error adding item to array");
                        }
                    }
                    // Counts enumerated .NET items, not distinct index tuples.
                    ++result;
                }
            }
            finally
            {
                // EndArrayInit will call InitNew functions on elements if not directly initialized
                DllImports.XPRMnifct_endarrinit(ctx, moselObj.array, 0);
            }
            return result;
        }


        /// <summary>
        /// Allocates a new Mosel array of this initializer's type and wraps it so it is released on
        /// Dispose. It is then filled with InitFrom, whose item count is discarded.
        /// </summary>
        internal override XPRMtypeval InitNew(IntPtr ctx, object rootObj, ValueAccessor dnField)
        {
            IntPtr arrayRef = DllImports.XPRMnifct_newref(ctx, this.typecode.TypeNumber, IntPtr.Zero);
            if (arrayRef == IntPtr.Zero)
                throw new XPRMException("Failed to create new array of type {0}", this.typecode);

            XPRMtypeval mvNew = new XPRMtypeval_referenced(ctx, this.typecode.TypeNumber, arrayRef);
            try
            {
                this.InitFrom(ctx, ref mvNew.valStruct, rootObj, dnField);
            }
            catch (Exception)
            {
                // On any failure the half-built array is disposed before the exception propagates,
                // so the caller receives either a filled array or nothing.
                mvNew.Dispose();
                throw;
            }

            return mvNew;
        }


        /// <summary>
        /// Fills consecutive slots of a one-dimensional .NET array, starting at slot 0, from the
        /// Mosel array's entries. The .NET array must already be at least as long as the capacity
        /// computed below.
        /// </summary>
        internal override void InitTo(IntPtr ctx, ref DllImports.XPRMalltypes moselObj, object rootObj, ValueAccessor dnField)
        {
            XPRMArrayInfo arrayInfo = new XPRMArrayInfo(ctx, moselObj.array, typecode, elemInitializer);

            Array dnArray = dnField.GetValue(rootObj) as Array;
            if (dnArray == null)
                throw new XPRMException("A Mosel set can only be initialized to a .NET array");

            if (dnArray.Rank != 1)
                throw new XPRMException("A Mosel set can only be initialized to a 1-dimensional .NET array");

            int moselArrayCapacity;
            // With 'all' every index combination is visited, so the required capacity is the
            // product of the index set sizes; for sets of sizes 3 and 4 it is 3 * 4 = 12.
            // Otherwise it is the array's own size from getarrsize.
            if (flags.all)
            {
                moselArrayCapacity = 1;
                foreach (XPRMSetInfo set in arrayInfo.IndexSets)
                    moselArrayCapacity *= DllImports.XPRMnifct_getsetsize(set.SetRef);
            }
            else
            {
                moselArrayCapacity = DllImports.XPRMnifct_getarrsize(moselObj.array);
            }

            if (dnArray.Length < moselArrayCapacity)
                throw new XPRMException("Cannot initalize .NET array of length {0} from this Mosel array; require at least capacity {1}", dnArray.Length, moselArrayCapacity);

            ValueAccessor_ArrayElement vaElemValue = null;
            ValueAccessor[] dnIndexAccessors = new ValueAccessor[arrayInfo.ArrayDimensions];
            ValueAccessor dnElemAccessor;
            // Under 'noindex' no index values are written back, so dnIndexAccessors stays all null
            // and only the element accessor is chosen.
            if (flags.noindex)
            {
                // With no field named, element values go straight into the .NET array slots
                // through vaElemValue, whose slot number is set on each pass.
                if (dnField.FieldAccessors.Count == 0)
                {
                    vaElemValue = new ValueAccessor_ArrayElement(); // Set source and index after computation
                    dnElemAccessor = vaElemValue;
                }
                else if (dnField.FieldAccessors.Count == 1)
                {
                    dnElemAccessor = (ValueAccessor)dnField.FieldAccessors[0];
                }
                else
                {
                    throw new XPRMException("When using 'noindex' flag for array initialization, you must specify at most 1 object field in brackets after the object name.");
                }
            }
            else
            {
                // Without 'noindex' the accessors are one per index set followed by one for the
                // element, the same layout InitFrom uses.
                if (dnField.FieldAccessors.Count != arrayInfo.ArrayDimensions + 1)
                    throw new XPRMException("When initializing to this array, you must specify {0} field names in brackets after the object name, one for each index set and one for the element value", arrayInfo.ArrayDimensions + 1);

                for (int i = 0; i < arrayInfo.ArrayDimensions; i++)
                    dnIndexAccessors[i] = (ValueAccessor)dnField.FieldAccessors[i];

                dnElemAccessor = (ValueAccessor)dnField.FieldAccessors[arrayInfo.ArrayDimensions];
            }

            DllImports.XPRMalltypes mvElemRef = new DllImports.XPRMalltypes();
            int[] arrayIndices = new int[arrayInfo.ArrayDimensions];
            int slot = 0;
            // 'all' walks every index combination; otherwise only the entries the array actually
            // holds are visited. A non-zero result from the first-entry call means an empty array,
            // and nothing is copied.
            if ((flags.all ?
                DllImports.XPRMnifct_getfirstarrentry(moselObj.array, arrayIndices) :
                DllImports.XPRMnifct_getfirstarrtruentry(moselObj.array, arrayIndices)) != 0)
                return;
            do
            {
                // When writing straight into slots there is no record to fill, so dnElem stays
                // null; otherwise RecordAt supplies the record for this slot.
                object dnElem = vaElemValue != null ? null : RecordAt(dnArray, slot);
                if (!flags.noindex)
                {
                    for (int idx = 0; idx < arrayInfo.ArrayDimensions; ++idx)
                    {
                        // Converts each position in arrayIndices back into its index set value and
                        // stores it into the record through that dimension's accessor.
                        if (DllImports.XPRMnifct_getelsetval(ctx, arrayInfo.IndexSets[idx].SetRef, arrayIndices[idx], out mvElemRef) == IntPtr.Zero)
                            throw new XPRMException("Unexpected failure returned by XPRMnifct_getelsetval during index set lookup");
                        arrayInfo.IndexSets[idx].SetElemInitializer.InitTo(ctx, ref mvElemRef, dnElem, dnIndexAccessors[idx]);
                    }
                }

                if (DllImports.XPRMnifct_getarrval(moselObj.array, arrayIndices, out mvElemRef) != 0)
                    throw new XPRMException("Unexpected failure returned by XPRMnifct_getarrval");
                if (vaElemValue != null)
                {
                    vaElemValue.ArrayIndex = slot; // 0-based
                    elemInitializer.InitTo(ctx, ref mvElemRef, dnArray, vaElemValue);
                }
                else
                {
                    elemInitializer.InitTo(ctx, ref mvElemRef, dnElem, dnElemAccessor);
                    // Storing the record back into its slot makes the field updates visible in
                    // dnArray even when the record is a copy rather than the stored object, as
                    // with value-type elements.
                    dnArray.SetValue(dnElem, slot);
                }

                // slot advances once per visited entry, so entries land contiguously in the .NET
                // array whatever their index positions are.
                ++slot;
            }
            // The loop ends when the next-entry call returns a non-zero result.
            while ((flags.all ?
                DllImports.XPRMnifct_getnextarrentry(moselObj.array, arrayIndices) :
                DllImports.XPRMnifct_getnextarrtruentry(moselObj.array, arrayIndices)) == 0);
        }
    }
}
