/*
 * Copies data between .NET collections and a Mosel set. InitFrom builds one temporary Mosel value
 * per .NET item through the set's element initializer and adds it to the set, then finalizes the
 * set depending on a context parameter. InitNew allocates an empty set and fills it the same way.
 * InitTo reads set elements in index order into consecutive slots of a one-dimensional .NET array.
 */
using System;
using System.Collections;

namespace Mosel
{
    internal class XPRMTypeInitializer_Set : XPRMTypeInitializer
    {
        protected internal XPRMTypeInitializer_Set(IntPtr ctx, MoselTypeCode typecode, DotNetRawFlags flags) :
            base(ctx, typecode, flags)
        {
            // The element initializer is created once from the set's element type and serves both
            // directions.
            setElemType = new MoselTypeCode(ctx, typecode.VarTypeCode);
            setElemInitializer = Create(ctx, setElemType);
        }


        private XPRMTypeInitializer setElemInitializer;
        private MoselTypeCode setElemType;


        public override bool IsCollection
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// Returns the number of .NET items passed to addelset.
        /// </summary>
        internal override int InitFrom(IntPtr ctx, ref DllImports.XPRMalltypes moselObj, object rootObj, ValueAccessor dnField)
        {
            int result = 0;
            // The whole body sits inside try, so the finally block runs on every exit, including
            // the early return for an empty collection and any exception.
            try
            {
                IEnumerable dnList = dnField.GetValue(rootObj) as IEnumerable;
                if (dnList == null)
                    throw new XPRMException("Mosel set can only be initialized from a .NET array or an object implementing IEnumerable.");

                if (!dnList.GetEnumerator().MoveNext()) // Nothing to do
                    return 0;

                IList indexAccessors = dnField.FieldAccessors;
                ValueAccessor vaElemValue;
                if (indexAccessors.Count == 0)
                    vaElemValue = new ValueAccessor_This();
                else if (indexAccessors.Count > 1)
                    throw new XPRMException("You must only specify one object field for initializing a set");
                else
                    vaElemValue = (ValueAccessor)indexAccessors[0];

                foreach (object dnElem in dnList)
                {
                    using (XPRMtypeval mvElem = setElemInitializer.InitNew(ctx, dnElem, vaElemValue))
                    {
                        int idx;
                        // The position reported by addelset is not needed here and is discarded.
                        if (DllImports.XPRMnifct_addelset(ctx, moselObj.moselset, ref mvElem.valStruct, out idx) != 0)
                            throw new XPRMException("Failed to add element to set");
                    }
                    ++result;
                }
                return result;
            }
            finally
            {
                // Could be triggered by addelset call; if not, we should be ok anyway
                DllImports.XPRMalltypes autoFinalize = new DllImports.XPRMalltypes();
                // Reads context parameter 7 and calls fnlset only when its Bool field is true. An
                // exception thrown here replaces any exception already propagating from the try
                // block.
                if (DllImports.XPRMnifct_getparam(ctx, 7, out autoFinalize) != 0)
                    throw new XPRMException("FAILED to read autofinalization parameter");
                if (autoFinalize.Bool)
                    DllImports.XPRMnifct_fnlset(ctx, moselObj.moselset);
            }
        }

        /// <summary>
        /// Allocates a new set of this type and fills it via InitFrom, disposing the set before
        /// rethrowing if filling fails.
        /// </summary>
        internal override XPRMtypeval InitNew(IntPtr ctx, object rootObj, ValueAccessor dnField)
        {
            IntPtr setRef = DllImports.XPRMnifct_newref(ctx, this.typecode.TypeNumber, IntPtr.Zero);
            if (setRef == IntPtr.Zero)
                throw new XPRMException("Failed to create new set of type {0}", this.typecode);

            XPRMtypeval mvNew = new XPRMtypeval_referenced(ctx, this.typecode.TypeNumber, setRef);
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


        internal override void InitTo(IntPtr ctx, ref DllImports.XPRMalltypes moselObj, object rootObj, ValueAccessor dnField)
        {
            Array dnArray = dnField.GetValue(rootObj) as Array;
            if (dnArray == null)
                throw new XPRMException("A Mosel set can only be initialized to a .NET array");

            if (dnArray.Rank != 1)
                throw new XPRMException("A Mosel set can only be initialized to a 1-dimensional .NET array");

            // The size check runs before the accessor check, so an empty set returns without
            // validating the accessors.
            int len = DllImports.XPRMnifct_getsetsize(moselObj.moselset);
            if (len == 0)
                return; // Nothing to copy - don't call Mosel type initializers

            if (dnArray.Length < len)
                throw new XPRMException("Cannot initialize .NET array of length {0} from Mosel set of length {1}; insufficient capacity", dnArray.Length, len);

            ValueAccessor dnElements = null; // The single accessor to the element - null means "this"
            ValueAccessor_ArrayElement vaElemValue = null; // The index corresponding to this array slot - filled in as we iterate through the array
            if (dnField.FieldAccessors.Count == 0)
            {
                vaElemValue = new ValueAccessor_ArrayElement();
            }
            else if (dnField.FieldAccessors.Count == 1)
            {
                dnElements = (ValueAccessor)dnField.FieldAccessors[0];
            }
            else
            {
                throw new XPRMException("When initializing a Mosel set to a .NET array, at most 1 object field can be specified in brackets after the object name");
            }

            // Walks every index position from first to last; a position where getelsetval returns
            // a zero pointer is a hole.
            int firstSetIndex = DllImports.XPRMnifct_getfirstsetndx(moselObj.moselset);
            int lastSetIndex = DllImports.XPRMnifct_getlastsetndx(moselObj.moselset);

            // i counts only the elements actually found, so results are packed with no gaps; if
            // positions 1, 2 and 4 are filled, they land in slots 0, 1 and 2.
            int i = 0;
            for (int setIndex = firstSetIndex; setIndex <= lastSetIndex; ++setIndex)
            {
                DllImports.XPRMalltypes mvElem = new DllImports.XPRMalltypes();
                if (DllImports.XPRMnifct_getelsetval(ctx, moselObj.moselset, setIndex, out mvElem) == IntPtr.Zero)
                    continue; // Skip holes in set
                if (vaElemValue != null)
                {
                    vaElemValue.ArrayIndex = i; // 0-based
                    setElemInitializer.InitTo(ctx, ref mvElem, dnArray, vaElemValue);
                }
                else
                {
                    object dnElem = RecordAt(dnArray, i);
                    setElemInitializer.InitTo(ctx, ref mvElem, dnElem, dnElements);
                    // Writing the record back makes the field updates visible in dnArray even when
                    // the record is a copy.
                    dnArray.SetValue(dnElem, i);
                }
                ++i;
            }
        }
    }
}
