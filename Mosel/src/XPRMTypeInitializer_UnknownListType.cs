/*
 * Chooses the list handling on each call by inspecting the list object itself. Lists shaped as
 * parallel arrays go to XPRMTypeInitializer_ListOfParallelArrays and all others to
 * XPRMTypeInitializer_List. InitNew has no existing object to inspect, so it uses the plain list
 * path.
 */
using System;

namespace Mosel
{
    internal class XPRMTypeInitializer_UnknownListType : XPRMTypeInitializer
    {
        protected internal XPRMTypeInitializer_UnknownListType(IntPtr ctx, MoselTypeCode typecode, DotNetRawFlags flags) :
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
        /// Builds a new delegate initializer on every call, since the choice depends on the
        /// contents of the given list and not only on its type code.
        /// </summary>
        internal XPRMTypeInitializer GetInitializer(IntPtr ctx, ref DllImports.XPRMalltypes listObj)
        {
            if (XPRMTypeInitializer_ListOfParallelArrays.IsListOfParallelArrays(ctx, typecode, ref listObj))
                return new XPRMTypeInitializer_ListOfParallelArrays(ctx, typecode, flags);
            else
                return new XPRMTypeInitializer_List(ctx, typecode, flags);
        }

        internal override int InitFrom(IntPtr ctx, ref DllImports.XPRMalltypes moselObj, object rootObj, ValueAccessor dnField)
        {
            return GetInitializer(ctx, ref moselObj).InitFrom(ctx, ref moselObj, rootObj, dnField);
        }

        internal override XPRMtypeval InitNew(IntPtr ctx, object rootObj, ValueAccessor dnField)
        {
            // This typecode is unknown - default to plain list
            return new XPRMTypeInitializer_List(ctx, typecode, flags).InitNew(ctx, rootObj, dnField);
        }


        internal override void InitTo(IntPtr ctx, ref DllImports.XPRMalltypes moselObj, object rootObj, ValueAccessor dnField)
        {
            GetInitializer(ctx, ref moselObj).InitTo(ctx, ref moselObj, rootObj, dnField);
        }
    }
}
