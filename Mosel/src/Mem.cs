using System;
using System.Runtime.InteropServices;

namespace Mosel
{
    internal static class Mem
    {
        /// <summary>
        /// Copies data from a memory buffer allocated inside the Mosel/XPRESS-family model into a C# data structure
        /// suitable for transfer to the managed host application.
        /// </summary>
        ///
        /// <typeparam name="T"> Type to read from the model. This is typically a struct class whose layout
        /// will match a C struct defined inside the model.</typeparam>
        /// <param name="mem">  Address of memory pointed to to read from the model. The buffer must be at least as large
        /// as the number of bytes needed to initialise T.</param>
        /// <param name="val">  Receives the result of copying from memory.</param>
        public static void Read<T>(IntPtr mem, out T val) where T : struct
        {
            // Reads sizeof(T) bytes from mem, so mem must point to at least that many readable
            // bytes laid out as T.
            val = (T)Marshal.PtrToStructure(mem, typeof(T));
        }

        public static void Write<T>(T val, IntPtr mem) where T : struct
        {
            // fDeleteOld is false, so any memory referenced by what was already in the buffer is
            // not released.
            Marshal.StructureToPtr(val, mem, false);  // existing contents of the buffer are not freed first.
        }
    }
}
