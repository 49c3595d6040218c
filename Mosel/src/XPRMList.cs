using System;
using System.Collections;
using System.Collections.Generic;

namespace Mosel
{

    /// <summary>
    /// Class providing access to list objects (and tuple objects).
    /// </summary>
    /// <remarks>
    /// <para>
    /// List contents (items) are converted to (appropriate) Mosel objects when they are enumerated. The base XPRMList
    /// object simply provides an enumerator - it is aware of nothing about its contents.
    /// </para>
    /// <para>
    /// Lists, whether returned from XPRMModel.FindIdentifier or XPRMModel.GetReferences, are read-only - elements cannot be
    /// added, removed or modified.
    /// </para>
    /// <para>
    /// See XPRMList.ToString for information about the format used to represent lists.
    /// </para>
    /// <para>
    /// Lists implement ICollection.
    /// </para>
    /// </remarks>

    public class XPRMList : XPRMValue, ICollection
    {
        internal IntPtr lstRef;
        /// <summary>
        /// For a real list the type is read from Mosel and marked as a list; the typecode
        /// argument is used only when lstRef is null.
        /// </summary>
        internal XPRMList(XPRMObject owner, int typecode, IntPtr lstRef) : base(owner, lstRef != IntPtr.Zero ? (int)XPRMVarStruct.LIST | (int)DllImports.XPRM_TYP(DllImports.XPRMgetlisttype(lstRef)) : typecode)
        {
            this.lstRef = lstRef;
        }

        public bool IsDynamic
        {
            get
            {
                return (Type & (int)XPRMStorageState.GRP_DYN) != 0;
            }
        }

        public bool IsEmpty
        {
            get
            {
                return this.Count == 0;
            }
        }

        /// <summary>
        /// Queries the number of items in the list.
        /// </summary>
        public int Count
        {
            get
            {
                try
                {
                    // The model is kept alive until the native size query returns, so the list
                    // handle stays valid.
                    return DllImports.XPRMgetlistsize(this.lstRef);
                }
                finally
                {
                    GC.KeepAlive(Model);
                }
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// SyncRoot is the list itself and IsSynchronized is false, so callers must do their own
        /// locking.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// No bounds check is made here; array.SetValue throws if the list does not fit after
        /// index.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            foreach (XPRMValue value in this)
            {
                array.SetValue(value, index);
                index++;
            }
        }

        public override bool IsInitialised
        {
            get
            {
                return lstRef != DllImports.NULL;
            }
        }

        public override XPRMList AsList()
        {
            return this;
        }

        /// <summary>
        /// Returns a string representation of a list: its items separated by commas, in square brackets.
        /// </summary>
        /// <example>[1,2,3]</example>
        public override string ToString()
        {
            if (!IsInitialised)
            {
                return "[(uninitialized)]";
            }

            string str = "[";
            int itemCount = 0;
            foreach (XPRMValue value in this)
            {
                // The comma is added before every item except the first, so no comma is left at
                // the end.
                if (itemCount++ > 0)
                    str += ",";
                str += value.ToString();
            }
            return str + "]";
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return new XPRMListEnumerator(this);
        }

        internal class XPRMListEnumerator : System.Collections.IEnumerator
        {
            private bool atEndOfList = false;
            private IntPtr reference = IntPtr.Zero;
            private XPRMList lst;
            private XPRMValue currentValue;

            internal XPRMListEnumerator(XPRMList lst)
            {
                this.lst = lst;
                this.Reset();
            }

            public object Current
            {
                get
                {
                    if (atEndOfList)
                    {
                        throw new InvalidOperationException("At end of list!");
                    }
                    // currentValue is null only before the first MoveNext; at the end of the list
                    // atEndOfList is checked first.
                    if (currentValue == null)
                    {
                        throw new InvalidOperationException("Before start of list!");
                    }
                    return currentValue;
                }
            }

            public void Reset()
            {
                reference = IntPtr.Zero;
                currentValue = null;
                atEndOfList = false;
            }

            public bool MoveNext()
            {
                if (atEndOfList)
                {
                    return false;
                }
                int usertype;
                DllImports.XPRMalltypes val;
                // Mosel steps through the list by handle. Zero starts at the head, and a zero
                // result means there are no more items.
                reference = DllImports.XPRMgetnextlistelt(lst.lstRef, reference, out usertype, out val);
                GC.KeepAlive(lst.Model);
                if (reference == IntPtr.Zero)
                {
                    atEndOfList = true;
                    currentValue = null;
                    return false;
                }
                // Each item is built with the list as its owner, so the items keep the list and
                // its model reachable.
                currentValue = XPRMValue.MakeValue(lst, usertype, val);
                return true;
            }
        }
    }

    /// <summary>
    /// List objects which may be referenced by a name (or generically by a Mosel DSO handle)
    /// </summary>
    internal class XPRMListIdentifier : XPRMList, XPRMIdentifier
    {
        private string name;
        internal XPRMListIdentifier(XPRMObject owner, string name, int typecode, IntPtr lstref) : base(owner, typecode, lstref)
        {
            this.name = name;
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Returns a string representation of a list, preceded by the identifier name.
        /// </summary>
        /// <example>X=[1,2,3]</example>
        public override string ToString()
        {
            return this.Name + "=" + base.ToString();
        }
    }
}
