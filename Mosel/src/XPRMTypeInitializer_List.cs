/*
 * Copies data between .NET collections and a Mosel list. A list with a known element type gets a
 * fixed element initializer, and InitFrom appends one new Mosel element per .NET item. An untyped
 * list has no fixed initializer; InitFrom instead fills the list's existing elements in order,
 * choosing an initializer from each element's own type. InitTo reads the list in order into
 * consecutive slots of a one-dimensional .NET array, and InitNew allocates an empty list and fills
 * it through InitFrom.
 */
using System;
using System.Collections;

namespace Mosel
{
    internal class XPRMTypeInitializer_List : XPRMTypeInitializer
    {
        protected internal XPRMTypeInitializer_List(IntPtr ctx, MoselTypeCode typecode, DotNetRawFlags flags) :
            base(ctx, typecode, flags)
        {
            // A VarTypeCode of NO marks a list with no single element type; both fields stay null
            // and each element's type is looked up when that element is visited.
            if (typecode.VarTypeCode == XPRMVarType.NO)
            {
                listElemInitializer = null;
                listElemType = null;
            }
            else
            {
                listElemType = new MoselTypeCode(ctx, typecode.VarTypeCode);
                listElemInitializer = Create(ctx, listElemType);
            }
        }


        private XPRMTypeInitializer listElemInitializer;
        private MoselTypeCode listElemType;


        public override bool IsCollection
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// Returns the number of .NET items processed; an empty collection returns 0 without
        /// touching the list.
        /// </summary>
        internal override int InitFrom(IntPtr ctx, ref DllImports.XPRMalltypes moselObj, object rootObj, ValueAccessor dnField)
        {
            IEnumerable dnList = dnField.GetValue(rootObj) as IEnumerable;
            if (dnList == null)
                throw new XPRMException("Mosel list can only be initialized from a .NET array or an object implementing IEnumerable.");

            if (!dnList.GetEnumerator().MoveNext()) // Nothing to do
                return 0;

            ValueAccessor vaElemValue;
            IList indexAccessors = dnField.FieldAccessors;
            // Zero accessors means each item is itself the element value, one accessor names the
            // field holding it, and more than one is rejected.
            if (indexAccessors.Count == 0)
                vaElemValue = new ValueAccessor_This();
            else if (indexAccessors.Count > 1)
                throw new XPRMException("You must only specify one object field for initializing a list");
            else
                vaElemValue = (ValueAccessor)indexAccessors[0];

            int result = 0;

            // Untyped path: no element is added. elemIndex starts at IntPtr.Zero to request the
            // first element, and each call returns a handle that is passed back in to reach the
            // next one.
            if (listElemInitializer == null)
            {
                IntPtr elemIndex = IntPtr.Zero;
                int elemTypenum;
                DllImports.XPRMalltypes mvElem = new DllImports.XPRMalltypes();
                foreach (object dnElem in dnList)
                {
                    // A zero handle means the Mosel list ran out before the .NET collection did;
                    // for example, three items against a two-element list throw on the third item.
                    if ((elemIndex = DllImports.XPRMnifct_getnextlistelt(moselObj.list, elemIndex, out elemTypenum, out mvElem)) == IntPtr.Zero)
                        throw new XPRMException("Insufficient elements in list");

                    // A new initializer is created per element, so elements of different types in
                    // the same list are each handled according to their own type.
                    XPRMTypeInitializer initializer = Create(ctx, new MoselTypeCode(ctx, elemTypenum));
                    initializer.InitFrom(ctx, ref mvElem, dnElem, vaElemValue);
                    ++result;
                }
            }
            else
            {
                foreach (object dnElem in dnList)
                {
                    // Typed path: builds a temporary element from the item and appends it with
                    // addellist, which must return 0. The temporary is disposed afterwards.
                    using (XPRMtypeval mvElem = listElemInitializer.InitNew(ctx, dnElem, vaElemValue))
                    {
                        if (DllImports.XPRMnifct_addellist(ctx, moselObj.list, listElemType.TypeNumber, ref mvElem.valStruct) != 0)
                            throw new XPRMException("Failed to add element to list");
                    }
                    ++result;
                }
            }

            return result;
        }

        /// <summary>
        /// Allocates a new list of this type and fills it through InitFrom. If filling fails, the
        /// list is disposed before the exception is rethrown, so no partly filled list escapes.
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
        /// Fills slots 0 to len-1 of the .NET array in list order; slots beyond len are left
        /// unchanged.
        /// </summary>
        internal override void InitTo(IntPtr ctx, ref DllImports.XPRMalltypes moselObj, object rootObj, ValueAccessor dnField)
        {
            Array dnArray = dnField.GetValue(rootObj) as Array;
            if (dnArray == null)
                throw new XPRMException("A Mosel list can only be initialized to a .NET array");

            if (dnArray.Rank != 1)
                throw new XPRMException("A Mosel list can only be initialized to a 1-dimensional .NET array");

            // The size check runs before the accessor check, so an empty list returns without
            // validating the accessor count.
            int len = DllImports.XPRMnifct_getlistsize(moselObj.moselref);
            if (len == 0)
                return; // Nothing to copy - don't call Mosel type initializers

            if (dnArray.Length < len)
                throw new XPRMException("Cannot initialize .NET array of length {0} from Mosel list of length {1}; insufficient capacity", dnArray.Length, len);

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
                throw new XPRMException("When initializing a Mosel list to a .NET array, at most 1 object field can be specified in brackets after the object name");
            }

            int i = 0;
            IntPtr elemIndex = IntPtr.Zero;
            int elemTypenum;
            DllImports.XPRMalltypes mvElem = new DllImports.XPRMalltypes();
            // Iteration stops when getnextlistelt returns a zero handle.
            while ((elemIndex = DllImports.XPRMnifct_getnextlistelt(moselObj.moselref, elemIndex, out elemTypenum, out mvElem)) != IntPtr.Zero)
            {
                XPRMTypeInitializer initializer;
                // For an untyped list the initializer is chosen per element from the type number
                // the iterator reports.
                if (listElemInitializer == null)
                    initializer = Create(ctx, new MoselTypeCode(ctx, elemTypenum));
                else
                    initializer = listElemInitializer;

                if (vaElemValue != null)
                {
                    vaElemValue.ArrayIndex = i; // 0-based
                    initializer.InitTo(ctx, ref mvElem, dnArray, vaElemValue);
                }
                else
                {
                    object dnElem = RecordAt(dnArray, i);
                    initializer.InitTo(ctx, ref mvElem, dnElem, dnElements);
                    // Writes the filled record back so the updates reach dnArray even if the
                    // record is a copy.
                    dnArray.SetValue(dnElem, i);
                }
                ++i;
            }
        }
    }
}
