/*
 * Maps an untyped Mosel list of arrays that share the same index sets to and from a .NET sequence
 * of records. Each record carries one index tuple plus one value per array. IsListOfParallelArrays
 * decides whether a list has that shape, and GetArrays collects the arrays in list order. InitFrom
 * enumerates the records and writes each record's values into every array at the tuple built from
 * its index fields. InitTo gathers the union of index tuples present in any array, then emits one
 * record per distinct tuple. Accessors are positional: one per index set, then one per array in
 * list order.
 */
using System;
using System.Collections;

namespace Mosel
{
    internal class XPRMTypeInitializer_ListOfParallelArrays : XPRMTypeInitializer
    {
        protected internal XPRMTypeInitializer_ListOfParallelArrays(IntPtr ctx, MoselTypeCode typecode, DotNetRawFlags flags) :
            base(ctx, typecode, flags)
        {
        }


        public override bool IsCollection
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// Returns true only for an untyped list (struct LIST, element type NO) with at least one
        /// element, where every element is an array with the same dimension count and the very same
        /// index set handles as the first.
        /// </summary>
        public static bool IsListOfParallelArrays(IntPtr ctx, MoselTypeCode typecode, ref DllImports.XPRMalltypes moselObj)
        {
            if (typecode.StructCode != XPRMVarStruct.LIST)
                return false;
            if (typecode.VarTypeCode != XPRMVarType.NO)
                return false;
            if (DllImports.XPRMnifct_getlistsize(moselObj.list) < 1)
                return false;

            IntPtr iterator;
            int elemtn;
            DllImports.XPRMalltypes elem;
            if ((iterator = DllImports.XPRMnifct_getnextlistelt(moselObj.list, IntPtr.Zero, out elemtn, out elem)) == IntPtr.Zero)
                return false;
            MoselTypeCode elemtypecode = new MoselTypeCode(ctx, elemtn);
            if (elemtypecode.StructCode != XPRMVarStruct.ARRAY)
                return false;

            // The first array's dimension count and index set handles are the reference that every
            // later element is compared against.
            int firstarrdims = DllImports.XPRMnifct_getarrdim(elem.array);
            IntPtr[] firstset = new IntPtr[firstarrdims];
            DllImports.XPRMnifct_getarrsets(elem.array, firstset);

            int elemtn_check;
            // Iteration resumes from the first element's handle, so this loop checks the second
            // element onward; a list holding a single array passes.
            while ((iterator = DllImports.XPRMnifct_getnextlistelt(moselObj.list, iterator, out elemtn_check, out elem)) != IntPtr.Zero)
            {
                MoselTypeCode elemtypecode_check = new MoselTypeCode(ctx, elemtn_check);
                if (elemtypecode_check.StructCode != XPRMVarStruct.ARRAY)
                    return false;
                int arrdims_check = DllImports.XPRMnifct_getarrdim(elem.array);
                if (arrdims_check != firstarrdims)
                    return false; // Dimension mismatch
                IntPtr[] set_check = new IntPtr[arrdims_check];
                DllImports.XPRMnifct_getarrsets(elem.array, set_check);
                // Index sets are compared as handles, so two arrays over distinct sets with equal
                // contents do not count as parallel.
                for (int i = 0; i < arrdims_check; ++i)
                    if (set_check[i] != firstset[i])
                        return false; // Index set mismatch
            }

            return true;
        }

        /// <summary>
        /// Every list element is read through its array field, so the list must contain only
        /// arrays, which is the shape IsListOfParallelArrays verifies.
        /// </summary>
        private XPRMArrayInfo[] GetArrays(IntPtr ctx, ref DllImports.XPRMalltypes moselObj)
        {
            XPRMArrayInfo[] mvArrays = new XPRMArrayInfo[DllImports.XPRMnifct_getlistsize(moselObj.list)];
            int arrayCounter = 0;
            IntPtr iterator = IntPtr.Zero;
            int elemtn;
            DllImports.XPRMalltypes elem;
            while ((iterator = DllImports.XPRMnifct_getnextlistelt(moselObj.list, iterator, out elemtn, out elem)) != IntPtr.Zero)
            {
                mvArrays[arrayCounter] = new XPRMArrayInfo(ctx, elem.array);
                ++arrayCounter;
            }

            return mvArrays;
        }


        /// <summary>
        /// Returns the number of records processed. An empty collection or a list with no arrays
        /// returns 0 before any initialization bracket is opened.
        /// </summary>
        internal override int InitFrom(IntPtr ctx, ref DllImports.XPRMalltypes moselObj, object rootObj, ValueAccessor dnField)
        {
            IEnumerable dnList = dnField.GetValue(rootObj) as IEnumerable;
            if (dnList == null)
                throw new XPRMException("Mosel list can only be initialized from a .NET array or an object implementing IEnumerable.");

            if (!dnList.GetEnumerator().MoveNext()) // Nothing to do
                return 0;

            XPRMArrayInfo[] moselArrays = GetArrays(ctx, ref moselObj);
            if (moselArrays.Length == 0)
                return 0; // Nothing to do

            IList dnIndexAccessors = dnField.FieldAccessors;

            if (dnIndexAccessors.Count == 0)
                throw new XPRMException("You must specify object fields in brackets after object name");
            // Example: two arrays over one index set need 1 + 2 = 3 accessors [Key, A, B]. Key
            // gives the index, A the value for the first array and B the value for the second.
            if (dnIndexAccessors.Count != moselArrays[0].IndexSets.Length + moselArrays.Length)
                throw new XPRMException("You must specify an object field for each array index set, then one for array element value");

            // Sized from the first array, which fits all of them because the arrays share their
            // dimensions.
            int[] arrayIndices = new int[moselArrays[0].ArrayDimensions];
            // Every array enters initialization mode before any record is written, and the finally
            // block ends it on each array.
            foreach (XPRMArrayInfo moselArray in moselArrays)
            {
                if (DllImports.XPRMnifct_beginarrinit(ctx, moselArray.ArrayRef) != 0)
                    throw new XPRMException("beginarrinit unexpectedly failed");
            }
            int result = 0;
            try
            {
                foreach (object dnElem in dnList)
                {
                    for (int arrayIdx = 0; arrayIdx < moselArrays.Length; ++arrayIdx)
                    {
                        XPRMArrayInfo moselArray = moselArrays[arrayIdx];

                        // Index positions are recomputed from the record for each array; the index
                        // accessors are the same for every array, and only the value accessor
                        // differs.
                        for (int i = 0; i < moselArray.ArrayDimensions; ++i)
                        {
                            using (XPRMtypeval idx = moselArray.IndexSets[i].SetElemInitializer.InitNew(ctx, dnElem, (ValueAccessor)dnIndexAccessors[i]))
                            {
                                if (DllImports.XPRMnifct_addelset(ctx, moselArray.IndexSets[i].SetRef, ref idx.valStruct, out arrayIndices[i]) != 0)
                                    throw new XPRMException("Error adding item to index set");
                            }
                        }

                        // Uses the same two write paths as a single array. Direct initialization
                        // requires setarrval to return 2 and fills the Mosel slot in place;
                        // otherwise a temporary element is copied in and then disposed.
                        if (moselArray.InitializeElementsDirectly)
                        {
                            DllImports.XPRMalltypes mvElemRef = new DllImports.XPRMalltypes();
                            int ret = DllImports.XPRMnifct_setarrval(ctx, moselArray.ArrayRef, arrayIndices, ref mvElemRef);
                            if (ret != 2)
                                throw new XPRMException("Error adding item to array (setarrval return code {0})", ret);
                            // The value accessor for array arrayIdx sits at ArrayDimensions +
                            // arrayIdx; for example, it is position 2 for the second of two arrays
                            // over one index set.
                            moselArray.ArrayElemInitializer.InitFrom(ctx, ref mvElemRef, dnElem, (ValueAccessor)dnIndexAccessors[moselArray.ArrayDimensions + arrayIdx]);
                        }
                        else
                        {
                            using (XPRMtypeval mvElem = moselArray.ArrayElemInitializer.InitNew(ctx, dnElem, (ValueAccessor)dnIndexAccessors[moselArray.ArrayDimensions + arrayIdx]))
                            {
                                if (DllImports.XPRMnifct_setarrval(ctx, moselArray.ArrayRef, arrayIndices, ref mvElem.valStruct) != 0)
                                    throw new XPRMException("Error adding item to array");
                            }
                        }
                    }
                    ++result;
                }
            }
            finally
            {
                foreach (XPRMArrayInfo moselArray in moselArrays)
                    DllImports.XPRMnifct_endarrinit(ctx, moselArray.ArrayRef, 0);
            }

            return result;
        }


        /// <summary>
        /// Allocates a new list of this type and fills it through InitFrom. If filling fails, the
        /// list is disposed and the exception rethrown.
        /// </summary>
        internal override XPRMtypeval InitNew(IntPtr ctx, object rootObj, ValueAccessor dnField)
        {
            IntPtr listRef = DllImports.XPRMnifct_newref(ctx, this.typecode.TypeNumber, IntPtr.Zero);
            if (listRef == IntPtr.Zero)
                throw new XPRMException("Failed to create new list of type {0}", this.typecode);

            XPRMtypeval mvNew = new XPRMtypeval_referenced(ctx, this.typecode.TypeNumber, listRef);
            try
            {
                this.InitFrom(ctx, ref mvNew.valStruct, rootObj, dnField);
            }
            catch (Exception)
            {
                mvNew.Dispose();
                throw;
            }

            return mvNew;
        }


        /// <summary>
        /// Writes one record per distinct index tuple into consecutive slots of a one-dimensional
        /// .NET array, starting at slot 0.
        /// </summary>
        internal override void InitTo(IntPtr ctx, ref DllImports.XPRMalltypes moselObj, object rootObj, ValueAccessor dnField)
        {
            Array dnArray = dnField.GetValue(rootObj) as Array;
            if (dnArray == null)
                throw new XPRMException("A Mosel list can only be initialized to a .NET array");

            if (dnArray.Rank != 1)
                throw new XPRMException("A Mosel list can only be initialized to a 1-dimensional .NET array");

            XPRMArrayInfo[] moselArrays = GetArrays(ctx, ref moselObj);
            if (moselArrays.Length == 0)
                return; // Nothing to copy - don't call Mosel type initializers

            IList dnIndexAccessors = dnField.FieldAccessors;

            if (dnIndexAccessors.Count == 0)
                throw new XPRMException("You must specify object fields in brackets after object name");
            if (dnIndexAccessors.Count != moselArrays[0].IndexSets.Length + moselArrays.Length)
                throw new XPRMException("You must specify an object field for each array index set, then one for array element value");

            XPRMSetInfo[] moselIndexSets = moselArrays[0].IndexSets;


            // Any empty index set returns before the array iterators are called; the check needs
            // only the first array's sets because all the arrays share them.
            for (int i = 0; i < moselIndexSets.Length; i++)
            {
                if (DllImports.XPRMnifct_getsetsize(moselIndexSets[i].SetRef) == 0)
                    return; // Nothing to copy; also, calling the array initializers is dangerous on this array
            }

            // At this point, we build a hashtable mapping index set values to arrays describing which arrays have an element at that index
            Hashtable indexSetTable = new Hashtable(new IndexSetEqualityComparer());
            // A single buffer that every iterator step overwrites with the current index tuple.
            int[] arrayIndices = new int[moselArrays[0].ArrayDimensions];
            for (int i = 0; i < moselArrays.Length; ++i)
            {
                // 'all' visits every index combination, while otherwise only the entries the array
                // holds are visited. A non-zero first-entry result skips that array.
                if ((flags.all ? DllImports.XPRMnifct_getfirstarrentry(moselArrays[i].ArrayRef, arrayIndices) : DllImports.XPRMnifct_getfirstarrtruentry(moselArrays[i].ArrayRef, arrayIndices)) != 0)
                    continue; // Assume empty

                do
                {
                    // The lookup can use the live buffer as its key because the comparer compares
                    // contents, not references.
                    bool[] hasElemFlags = (bool[])indexSetTable[arrayIndices];
                    if (hasElemFlags == null)
                    {
                        hasElemFlags = new bool[moselArrays.Length];
                        for (int j = 0; j < moselArrays.Length; ++j)
                            hasElemFlags[j] = false;
                        // The key is stored as a clone because arrayIndices is overwritten by the
                        // next iterator step; storing the buffer itself would change every stored
                        // key.
                        indexSetTable[arrayIndices.Clone()] = hasElemFlags;
                    }
                    // Marks that array i has an entry at this tuple; a tuple reached through
                    // several arrays shares one flag row.
                    hasElemFlags[i] = true;
                }
                while ((flags.all ?
                    DllImports.XPRMnifct_getnextarrentry(moselArrays[i].ArrayRef, arrayIndices) :
                    DllImports.XPRMnifct_getnextarrtruentry(moselArrays[i].ArrayRef, arrayIndices)) == 0);
            }


            // Now copy the entries in. dnArray will be our output ".NET array-of-structs"
            int dnStructNum = 0;
            DllImports.XPRMalltypes mvElemRef = new DllImports.XPRMalltypes();
            // Records come out in Hashtable enumeration order, which is not tied to index order,
            // and dnStructNum counts distinct tuples.
            foreach (DictionaryEntry entry in indexSetTable)
            {
                int[] indexEntry = (int[])entry.Key;
                bool[] hasElemFlags = (bool[])entry.Value;

                object elemStruct = RecordAt(dnArray, dnStructNum);

                for (int j = 0; j < moselIndexSets.Length; ++j)
                {
                    // Index values are taken from the first array's sets, which are the same
                    // handles for every array.
                    if (DllImports.XPRMnifct_getelsetval(ctx, moselIndexSets[j].SetRef, indexEntry[j], out mvElemRef) == IntPtr.Zero)
                        throw new XPRMException("Unexpected failure from XPRMnifct_getelsetval");
                    moselIndexSets[j].SetElemInitializer.InitTo(ctx, ref mvElemRef, elemStruct, (ValueAccessor)dnIndexAccessors[j]);
                }

                for (int j = 0; j < moselArrays.Length; ++j)
                {
                    // Arrays with no entry at this tuple are skipped, so that record field keeps
                    // whatever RecordAt returned.
                    if (!hasElemFlags[j])
                        continue;
                    if (DllImports.XPRMnifct_getarrval(moselArrays[j].ArrayRef, indexEntry, out mvElemRef) != 0)
                        throw new XPRMException("Unexpected failure from XPRMnifct_getarrval");
                    moselArrays[j].ArrayElemInitializer.InitTo(ctx, ref mvElemRef, elemStruct, (ValueAccessor)dnIndexAccessors[moselIndexSets.Length + j]);
                }

                // Storing the record back makes the updates visible in dnArray even when the
                // record is a copy.
                dnArray.SetValue(elemStruct, dnStructNum);
                ++dnStructNum;
            }
        }


        /// <summary>
        /// Lets the Hashtable treat int[] index tuples with equal contents as the same key.
        /// </summary>
        private class IndexSetEqualityComparer : IEqualityComparer
        {
            public bool Equals(object o1, object o2)
            {
                int[] i1 = (int[])o1, i2 = (int[])o2;
                if (i1.Length != i2.Length) return false;
                // Arrays of different lengths are unequal; otherwise they are equal when
                // XPRMnifct_cmpindices returns zero over all positions.
                return DllImports.XPRMnifct_cmpindices(i1.Length, i1, i2) == 0;
            }

            public int GetHashCode(object obj)
            {
                int[] indices = (int[])obj;
                int hash = 0;
                // XORs each index shifted left by its position, so order matters: [3, 5] hashes to
                // 3 ^ (5 << 1) = 3 ^ 10 = 9, while [5, 3] hashes to 5 ^ 6 = 3.
                for (int i = 0; i < indices.Length; ++i)
                    hash ^= indices[i] << i;
                return hash;
            }
        }
    }
}
