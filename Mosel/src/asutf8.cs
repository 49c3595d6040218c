/*
 * Converts between .NET strings and NUL-terminated UTF-8 byte buffers, and serves as a custom
 * marshaler for P/Invoke string arguments. Managed-to-native marshaling encodes the string, pins
 * the byte array with a GCHandle, and records that handle in a per-thread map keyed by the pinned
 * address. CleanUpNativeData later looks the address up, removes it and frees the handle, so
 * cleanup has to run on the same thread that marshaled the string. The class also declares imports
 * for a native stream-conversion helper that calls back through StreamCB.
 */
namespace Mosel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text;

    internal class AsUtf8 : ICustomMarshaler
    {
        public enum XNLSenc {
          Wchar = -2,
          UTF16 = -4,
        }
        /// <summary>
        /// The Flags attribute lets options combine, e.g. Write|NoBom is 6. Read is 0, so it is
        /// simply the absence of Write.
        /// </summary>
        [Flags]
        public enum XNLSopt {
          Read             =    0,
          Write            =    2,
          NoBom            =    4,
        }
        /// <summary>
        /// The delegate uses the Cdecl convention so native code can call it directly.
        /// </summary>
        [UnmanagedFunctionPointer (CallingConvention.Cdecl)] 
        public delegate Int32 StreamCB(IntPtr vctx, IntPtr buf, Int32 size); 
        
        [DllImport("xprmdn-c-helper", EntryPoint="dnXNLSopenconv32")]
        public static extern IntPtr dnXNLSopenconv32(XNLSenc enc, XNLSopt flags, StreamCB cb);
        [DllImport("xprmdn-c-helper", EntryPoint="dnXNLScloseconv32")]
        public static extern int dnXNLScloseconv32(IntPtr vctx, IntPtr stream);
        [DllImport("xprmdn-c-helper", EntryPoint="dnXNLSconvread32")]
        public static extern int dnXNLSconvread32(IntPtr vctx, IntPtr stream, [In, Out] byte[] buf, int size);
        [DllImport("xprmdn-c-helper", EntryPoint="dnXNLSconvwrite32")]
        public static extern int dnXNLSconvwrite32(IntPtr vctx, IntPtr stream, byte[] buf, int size);

        /// <summary>
        /// A single 0 byte is appended so native code can read the buffer as a C string, e.g. "ab"
        /// becomes {0x61,0x62,0}. Null input returns null.
        /// </summary>
        public static byte[] toUtf8(string s)
        {
            if (s==null)
                return null;
            byte []r=Encoding.UTF8.GetBytes(s);
            byte []q=new byte[r.Length+1];
            Array.Copy(r, 0, q, 0, r.Length);
            q[r.Length]=0;
            return q;
        }
        /// <summary>
        /// Decoding stops at the first 0 byte or at the end of the array, so any bytes after an
        /// embedded 0 are dropped.
        /// </summary>
        public static string fromUtf8(byte[] b)
        {
            if (b==null)
                return null;
            int i=0;
            for (; i<b.Length && b[i]!=0; i++)
                ;
            return Encoding.UTF8.GetString(b, 0, i);
        }
        /// <summary>
        /// Scans native memory for the terminating 0 to get the length, then copies and decodes
        /// that many bytes. The pointer must reference a NUL-terminated buffer.
        /// </summary>
        public static unsafe string fromUtf8(IntPtr pBytes)
        {
            if (pBytes==IntPtr.Zero)
                return null;
            else
            {
                byte *p=(byte *)pBytes.ToPointer();
                int len=0;
                for(; p[len]!=0; len++)
                    ;
                byte[] r=new byte[len];
                Marshal.Copy(pBytes, r, 0, len);
                return Encoding.UTF8.GetString(r);
            }
        }
        /// <summary>
        /// Null entries map to null strings.
        /// </summary>
        public static string[] fromUtf8(IntPtr[] ptrs)
        {
            return ptrs.Select(p => fromUtf8(p)).ToArray();
        }
        public static unsafe string[] fromUtf8(byte*[] ptrs)
        {
            string[] r=new string[ptrs.Length];
            for (int i=0; i<ptrs.Length; i++)
                r[i]=fromUtf8((IntPtr)ptrs[i]);
            return r;
        }
        public static byte[][] toUtf8(string[] ss)
        {
            return ss.Select(s => toUtf8(s)).ToArray();
        }

        /// <summary>
        /// The same instance is returned for every cookie, so all pinning state lives in the static
        /// per-thread map.
        /// </summary>
        private static readonly AsUtf8 instance = new AsUtf8();
        public static ICustomMarshaler GetInstance(string cookie)
        {
            return instance;
        }
        /// <summary>
        /// Wraps a GCHandle so a using block frees it on exit, unless Detach has already cleared
        /// it.
        /// </summary>
        private struct Pinning: IDisposable
        {
            internal class PinMap : Dictionary<IntPtr, GCHandle> {}
            /// <summary>
            /// ThreadStatic gives each thread its own map, created lazily by Map.
            /// </summary>
            [ThreadStatic] static PinMap map;
            GCHandle hgc;
            internal Pinning(byte[] bytes): this(GCHandle.Alloc(bytes, GCHandleType.Pinned))
            {
            }
            internal Pinning(GCHandle hgc)
            {
                this.hgc=hgc;
            }
            internal GCHandle Handle { get { return hgc; } }
            internal IntPtr Address { get { return hgc.AddrOfPinnedObject(); } }
            bool HasAddress { get { return hgc.IsAllocated; } }
            /// <summary>
            /// Replacing the handle with a default one makes the following Dispose see IsAllocated
            /// as false, which keeps the buffer pinned.
            /// </summary>
            internal IntPtr Detach()
            {
                IntPtr rv = HasAddress? Address: IntPtr.Zero;
                hgc=new GCHandle();
                return rv;
            }
            public void Dispose() { if (hgc.IsAllocated) hgc.Free(); }

            internal static PinMap Map { get {
                if (map==null) map=new PinMap();
                return map;
            } }
        };

        /// <summary>
        /// The handle is stored under its address before Detach, so the buffer stays pinned until
        /// unpin. If anything throws before Detach, Dispose frees the handle instead.
        /// </summary>
        private static IntPtr pin(byte[] bytes)
        {
            using(Pinning pin = new Pinning(bytes))
            {
                Pinning.Map[pin.Address] = pin.Handle;
                return pin.Detach();
            }
        }

        /// <summary>
        /// Addresses that are not in this thread's map are ignored, including IntPtr.Zero, which
        /// pin never registers. A known handle is removed from the map and then freed by the
        /// Pinning's Dispose.
        /// </summary>
        private static void unpin(IntPtr p)
        {
            Pinning.PinMap map = Pinning.Map;
            GCHandle handle = new GCHandle();
            if (!map.TryGetValue(p, out handle))
                return;
            using(Pinning pin = new Pinning(handle))
            {
                map.Remove(p);
            }
        }
        /// <summary>
        /// Counts only the buffers still pinned by the calling thread.
        /// </summary>
        public static int PinnedCount { get { return Pinning.Map.Count; } }
        /// <summary>
        /// Null maps to a null pointer, and anything other than a string throws ArgumentException.
        /// </summary>
        IntPtr ICustomMarshaler.MarshalManagedToNative(object x)
        {
            if (x == null)
                return IntPtr.Zero;
            else if (!(x is string))
                throw new ArgumentException("Expected a String got, object of type " + x.GetType());
            else
                return pin(toUtf8((string)x));
        }
        void ICustomMarshaler.CleanUpNativeData(IntPtr p)
        {
            unpin(p);
        }
        object ICustomMarshaler.MarshalNativeToManaged(IntPtr ptr)
        {
            return fromUtf8(ptr);
        }
        void ICustomMarshaler.CleanUpManagedData(object x) {}
        /// <summary>
        /// Returns -1 because the native data is a pointer to a variable-length buffer, not a
        /// fixed-size value type.
        /// </summary>
        int ICustomMarshaler.GetNativeDataSize() { return -1; }
    }
}
