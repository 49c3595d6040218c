using System;
using System.Runtime.InteropServices;

namespace Mosel
{
    /// <summary>
    /// <para>
    /// Memory block in the form of an XPRMTypedIdentifier. This object is created to allow copies of the contents of memory blocks to
    /// be returned by XPRMModel.FindIdentifier and XPRMModel.GetReferences.
    /// </para>
    /// <para>
    /// It does not allow changing the location/size of the memory block.
    /// </para>
    /// </summary>
    /// <remarks>
    /// The contents of the memory block are copied into a byte array when this object is created and whenever Refresh is called.
    /// </remarks>
    public class XPRMMemBlock : XPRMTypedIdentifier
    {
        private IntPtr memblkptr;
        private byte[] val;

        /// <summary>
        /// The constructor takes a snapshot at once, so Value is never null after construction.
        /// </summary>
        internal XPRMMemBlock(XPRMModel model, string name, int type, IntPtr memblkptr) : base(model, name, type)
        {
            this.memblkptr = memblkptr;
            this.Refresh();
        }

        /// <summary>
        /// Refreshes the content of the memory block.
        /// </summary>
        public void Refresh()
        {
            // The descriptor is read again on every call, so a block that Mosel has moved or
            // resized since the last read is picked up.
            DllImports.XPRMmemblk mb = (DllImports.XPRMmemblk)Marshal.PtrToStructure(memblkptr, typeof(DllImports.XPRMmemblk));
            // A null pointer and a zero size both give an empty array, so callers never have to
            // check Value for null.
            if (mb.blkptr == DllImports.NULL || mb.size == 0)
            {
                val = new byte[0];
            }
            else
            {
                val = new byte[(int)mb.size];
                Marshal.Copy(mb.blkptr, val, 0, (int)mb.size);
            }
            // Keeps the model alive until the copy has finished, so the native block cannot be
            // released while it is being read.
            GC.KeepAlive(Model);
        }

        /// <summary>
        /// Updates the content of the memory block from the byte array returned by the Value property.
        /// The memory block cannot be resized by Update.
        /// </summary>
        public void Update()
        {
            DllImports.XPRMmemblk mb = (DllImports.XPRMmemblk)Marshal.PtrToStructure(memblkptr, typeof(DllImports.XPRMmemblk));
            // Copies at most mb.size bytes, the current native size, and no more than the snapshot
            // holds when the block has grown since the last Refresh.
            if (val.Length != 0)
                Marshal.Copy(val, 0, mb.blkptr, Math.Min(val.Length, (int)mb.size));
            GC.KeepAlive(Model);
        }

        /// <summary>
        /// Gets the memory block pointed to by this XPRMMemBlock.
        /// </summary>
        /// <value>Array of bytes representing the contents of the memory block (empty if the contents are NULL).</value>
        public byte[] Value
        {
            get
            {
                return val;
            }
        }

        public override string ToString()
        {
            return Name + "=Memory block - size " + val.Length + " bytes.";
        }
    }
}
