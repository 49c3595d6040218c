/*
 * Adapts .NET TextWriter, TextReader and Stream objects so Mosel can use them as file handles. The
 * two text drivers open a native conversion stream at construction: bytes Mosel writes go to
 * dnXNLSconvwrite32, which passes UTF-16 data to onWrite, and dnXNLSconvread32 pulls UTF-16
 * characters from onRead. An exception raised inside these callbacks is stored in lastError, and
 * write or read rethrows it when the conversion call reports failure. The Stream driver passes
 * bytes through unchanged. Each open checks the requested mode before constructing, and close
 * releases the conversion stream before calling the base close.
 */
using System;
using System.Runtime.InteropServices;

namespace Mosel
{
    /// <summary>
    /// Driver for using TextWriter object as a Mosel file-handle
    /// </summary>
    internal class IODrv_DotNetStream_TextWriter : IODrv_DotNet
    {
        private readonly System.IO.TextWriter writer;
        /// <summary>
        /// Holds the delegate passed to the native conversion stream, so it stays reachable for as
        /// long as that stream may call it.
        /// </summary>
        private readonly AsUtf8.StreamCB cbOnWrite;
        private IntPtr stream;
        /// <summary>
        /// Exception caught in onWrite, kept here until write can rethrow it on the managed side;
        /// cleared once rethrown.
        /// </summary>
        private Exception lastError;

        private IODrv_DotNetStream_TextWriter(mmDotNet mmdn, System.IO.TextWriter tw) : base(mmdn)
        {
            this.writer = tw;
            this.cbOnWrite = onWrite;
            // Stays open until close; the UTF16 encoding is the form onWrite receives, and NoBom
            // stops a byte-order mark from reaching the writer.
            this.stream = AsUtf8.dnXNLSopenconv32(AsUtf8.XNLSenc.UTF16, AsUtf8.XNLSopt.Write | AsUtf8.XNLSopt.NoBom, cbOnWrite);
        }
        protected override DllImports.CBData_Fcn_Init InitCallback
        {
            // no I/O driver initialisation callback
            get { return null; }
        }

        internal static IODrv_DotNetStream_TextWriter open(mmDotNet mmdotnet, System.IO.TextWriter tw, IntPtr ctx, ref int mode, string fname)
        {
            // A TextWriter is accepted only for text output, so read mode or binary mode is
            // rejected before any native stream is opened.
            if ((mode & ModeWrite) == 0)
                throw new XPRMException(string.Format("Object '{0}' is a TextWriter; this cannot be opened for reading", fname));
            if ((mode & ModeBinary) != 0)
                throw new XPRMException(string.Format("Object '{0}' is a TextWriter; only text data can be written to this object", fname));
            return new IODrv_DotNetStream_TextWriter(mmdotnet, tw);
        }

        internal override int close(IntPtr ctx, int mode)
        {
            int result;
            // The finally block clears the stream handle and runs the base close even if closing
            // the conversion or flushing the writer throws.
            try
            {
                if (stream != IntPtr.Zero)
                    AsUtf8.dnXNLScloseconv32(IntPtr.Zero, stream);
                writer.Flush();
            }
            finally
            {
                stream = IntPtr.Zero;
                result = base.close(ctx, mode);
            }
            return result;
        }

        internal override int write(IntPtr ctx, byte[] bytebuf)
        {
            // A return of 0 means the conversion failed, either in the native code or because
            // onWrite returned 0.
            var ret = AsUtf8.dnXNLSconvwrite32(IntPtr.Zero, stream, bytebuf, bytebuf.Length);
            if (ret == 0)
            {
                // Prefers the exception captured in onWrite, so the caller sees the writer's own
                // error rather than a generic one.
                if (lastError != null)
                {
                    var lerr = lastError;
                    lastError = null;
                    throw lerr;
                }
                else
                    throw new Exception("Failure when converting TextWriter content to UTF8");
            }
            return ret;
        }

        /// <summary>
        /// size is in bytes of UTF-16 data, so it is halved to get a char count; for example, 10
        /// bytes become 5 chars. Returns 1 on success and 0 after storing the exception.
        /// </summary>
        private int onWrite(IntPtr ctx, IntPtr buf, int size)
        {
            try
            {
                var buffer = new char[size / 2];
                Marshal.Copy(buf, buffer, 0, buffer.Length);
                writer.Write(buffer);
                writer.Flush(); // less efficient but ensures IDEs update their display
                return 1;
            }
            catch (Exception e)
            {
                lastError = e;
                return 0;
            }
        }
    }

    /// <summary>
    /// Driver for using TextReader object as a Mosel file-handle
    /// </summary>
    internal class IODrv_DotNetStream_TextReader : IODrv_DotNet
    {
        private System.IO.TextReader reader;
        private readonly AsUtf8.StreamCB cbOnRead;
        private IntPtr stream;
        private Exception lastError;

        private IODrv_DotNetStream_TextReader(mmDotNet mmdn, System.IO.TextReader tr) : base(mmdn)
        {
            this.reader = tr;
            this.cbOnRead = onRead;
            // Without the Write option this conversion stream runs in the read direction and pulls
            // its input through onRead.
            this.stream = AsUtf8.dnXNLSopenconv32(AsUtf8.XNLSenc.UTF16, AsUtf8.XNLSopt.NoBom, cbOnRead);
        }
        protected override DllImports.CBData_Fcn_Init InitCallback
        {
            // no I/O driver initialisation callback
            get { return null; }
        }

        internal static IODrv_DotNetStream_TextReader open(mmDotNet mmdotnet, System.IO.TextReader tr, IntPtr ctx, ref int mode, string fname)
        {
            if ((mode & ModeWrite) != 0)
                throw new XPRMException(string.Format("Object '{0}' is a TextReader; this cannot be opened for writing", fname));
            if ((mode & ModeBinary) != 0)
                throw new XPRMException(string.Format("Object '{0}' is a TextReader; only text data can be read from this object", fname));
            return new IODrv_DotNetStream_TextReader(mmdotnet, tr);
        }
        internal override int close(IntPtr ctx, int mode)
        {
            int result;
            try
            {
                if (stream != IntPtr.Zero)
                    AsUtf8.dnXNLScloseconv32(IntPtr.Zero, stream);
            }
            finally
            {
                stream = IntPtr.Zero;
                result = base.close(ctx, mode);
            }
            return result;
        }

        internal override int read(IntPtr ctx, byte[] buffer, uint size)
        {
            // Clamped because the native read takes an int; any larger request reads at most
            // int.MaxValue bytes.
            if (size > int.MaxValue)
                size = int.MaxValue;
            var ret = AsUtf8.dnXNLSconvread32(IntPtr.Zero, stream, buffer, (int)size);
            // A negative result signals failure, such as onRead returning -1; 0 is not treated as
            // an error here.
            if (ret < 0)
            {
                if (lastError != null)
                {
                    var lerr = lastError;
                    lastError = null;
                    throw lerr;
                }
                else
                    throw new Exception("Failure when converting TextReader content from UTF8");
            }
            return ret;
        }

        /// <summary>
        /// Fills at most size/2 chars and returns the byte count, twice the chars read; for
        /// example, 3 chars read give 6. A zero-char buffer or end of input returns 0, and an
        /// exception returns -1.
        /// </summary>
        private int onRead(IntPtr ctx, IntPtr buf, int size)
        {
            try
            {
                var buffer = new char[size / 2];
                if (buffer.Length == 0) return 0;
                var alen = reader.Read(buffer, 0, buffer.Length);
                Marshal.Copy(buffer, 0, buf, alen);
                return alen * 2;
            }
            catch (Exception e)
            {
                lastError = e;
                return -1;
            }
        }
    }

    /// <summary>
    /// Driver for using Stream object as a Mosel file-handle
    /// </summary>
    internal class IODrv_DotNetStream_Stream : IODrv_DotNet
    {
        private System.IO.Stream str;

        private IODrv_DotNetStream_Stream(mmDotNet mmdn, System.IO.Stream str) : base(mmdn)
        {
            this.str = str;
        }
        protected override DllImports.CBData_Fcn_Init InitCallback
        {
            // no I/O driver initialisation callback
            get { return null; }
        }

        internal static IODrv_DotNetStream_Stream open(mmDotNet mmdotnet, System.IO.Stream str, IntPtr ctx, ref int mode, string fname)
        {
            // Binary mode is allowed here; only the direction is checked against CanWrite or
            // CanRead.
            if ((mode & ModeWrite) != 0 &&
            !str.CanWrite)
                throw new XPRMException(string.Format("Stream '{0}' is a Stream that does not support writing", fname));
            if ((mode & ModeWrite) == 0 &&
                !str.CanRead)
                throw new XPRMException(string.Format("Stream '{0}' is a Stream that does not support reading", fname));
            return new IODrv_DotNetStream_Stream(mmdotnet, str);
        }

        internal override int close(IntPtr ctx, int mode)
        {
            if (str.CanWrite)
                str.Flush();
            return base.close(ctx, mode);
        }
        internal override int write(IntPtr ctx, byte[] bytebuf)
        {
            str.Write(bytebuf, 0, bytebuf.Length);
            // Returns 1 after the write, the same success value the text writer's callback uses.
            str.Flush(); // less efficient but ensures IDEs update their display
            return 1;
        }

        internal override int read(IntPtr ctx, byte[] buffer, uint size)
        {
            // Returns the count from Stream.Read, which is 0 at the end of the stream.
            return str.Read(buffer, 0, buffer.Length);
        }
    }
}
