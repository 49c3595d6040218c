using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Mosel
{
    /// <summary>Callback reading data provided by the Mosel model (data from Mosel <code>write</code> statement with no label).</summary>
    /// <param name="model">XPRMModel associated with this call.</param>
    /// <param name="obj">User-defined object passed to XPRMModel.AddIOCallback, which will be the same as returned by XPRMModel.GetUserObjectFromOutputCallback.</param>
    /// <param name="buffer">Array of bytes representing the object being passed by Mosel.</param>
    public delegate void XPRMIOCallbackOutput(XPRMModel model, object obj, byte[] buffer);

    /// <summary>Callback reading data provided by the Mosel model (data from Mosel <code>write</code> statement with no label) and interpreting it as a string.</summary>
    /// <param name="model">XPRMModel associated with this call.</param>
    /// <param name="obj">User-defined object passed to XPRMModel.AddIOCallback, which will be the same as returned by XPRMModel.GetUserObjectFromOutputCallback.</param>
    /// <param name="buffer">String representation of the data being passed by Mosel (i.e. assuming that the byte sequence is just the bytes of the string and therefore does not contain any control codes).</param>
    public delegate void XPRMIOCallbackOutputText(XPRMModel model, object obj, string buffer);

    /// <summary>Callback reading data provided by the host application and passing it to the Mosel program.</summary>
    /// <param name="model">XPRMModel associated with this call.</param>
    /// <param name="obj">User-defined object passed to XPRMModel.AddIOCallback, which will be the same as returned by XPRMModel.GetUserObjectFromInputCallback.</param>
    /// <param name="maxbytes">Max length of buffer to be returned (Mosel read requests may be larger).</param>
    /// <returns>Byte buffer of length at most maxbytes.</returns>
    public delegate byte[] XPRMIOCallbackInput(XPRMModel model, object obj, uint maxbytes);

    /// <summary>
    /// Registration of an I/O callback function with the Mosel model.
    /// Exactly one of the callbacks is set, depending on the constructor used.
    /// </summary>
    internal class XPRMIOCallback : XPRMObjectBase
    {
        /// <summary>
        /// The native delegate fields are held by this object so that the garbage collector cannot
        /// reclaim them while Mosel holds their function pointers.
        /// </summary>
        private readonly XPRMIOCallbackOutput outputCallback;
        private readonly XPRMIOCallbackOutputText textOutputCallback;
        private readonly XPRMIOCallbackInput inputCallback;
        private readonly object obj;
        private string cbname;

        internal XPRMIOCallback(XPRMObject owner, XPRMIOCallbackOutput r, object obj) : base(owner)
        {
            this.obj = obj;
            this.outputCallback = r;
            this.outputDirectDelegate = OutputCallbackDirect;
        }

        internal XPRMIOCallback(XPRMObject owner, XPRMIOCallbackOutputText t, object obj) : base(owner)
        {
            this.obj = obj;
            this.textOutputCallback = t;
            this.textOutputDirectDelegate = TextOutputCallbackDirect;
        }

        internal XPRMIOCallback(XPRMObject owner, XPRMIOCallbackInput w, object obj) : base(owner)
        {
            this.obj = obj;
            this.inputCallback = w;
            this.inputDirectDelegate = InputCallbackDirect;
        }

        ~XPRMIOCallback()
        {
        }

        private readonly DllImports.XPRMIOCallbackFunction outputDirectDelegate;
        private readonly DllImports.XPRMIOCallbackFunction textOutputDirectDelegate;
        private readonly DllImports.XPRMIOCallbackFunction inputDirectDelegate;

        internal string GetCB()
        {
            if (this.cbname != null)
            {
                return this.cbname;
            }
            // Only one of the three delegates is non-null, so the first non-null one is the
            // delegate made by the constructor that was used.
            IntPtr cbref = new DllImports.XPRMIOCallbackFunction[] { this.outputDirectDelegate, this.textOutputDirectDelegate, this.inputDirectDelegate }.Where(cb => cb != null).Select(cb => Marshal.GetFunctionPointerForDelegate(cb)).FirstOrDefault();
            // The name is cached so that every call returns the same string. Example: a pointer at
            // 0x1A2B gives "cb:0x1A2B/0".
            this.cbname = string.Format("cb:0x{0:X}/0", (ulong)(long)cbref);
            return this.cbname;
        }

        internal int OutputCallbackDirect(IntPtr modref, IntPtr reference, IntPtr buf, uint bufsize)
        {
            // The bytes are copied into managed memory because buf belongs to Mosel and is not
            // guaranteed to stay valid once the call returns.
            byte[] array = new byte[(int)bufsize];
            Marshal.Copy(buf, array, 0, (int)bufsize);
            XPRMModel model = null;
            // A null model handle is passed to the user callback as a null model rather than being
            // looked up.
            if (modref != DllImports.NULL)
                model = XPRM.GetXPRM(this).FindModel(modref);
            this.outputCallback(model, this.obj, array);
            return 0;
        }

        internal int TextOutputCallbackDirect(IntPtr modref, IntPtr reference, IntPtr buf, uint bufsize)
        {
            // The bytes are decoded as ANSI and the length given is used, so the buffer does not
            // need to end with a NUL character.
            string text = Marshal.PtrToStringAnsi(buf, (int)bufsize);
            XPRMModel model = null;
            if (modref != DllImports.NULL)
                model = XPRM.GetXPRM(this).FindModel(modref);
            this.textOutputCallback(model, this.obj, text);
            return 0;
        }

        internal int InputCallbackDirect(IntPtr modref, IntPtr reference, IntPtr buf, uint bufsize)
        {
            XPRMModel model = null;
            if (modref != DllImports.NULL)
                model = XPRM.GetXPRM(this).FindModel(modref);

            byte[] data = this.inputCallback(model, this.obj, bufsize);
            // A callback may return more than bufsize bytes; the copy is cut to bufsize so the
            // native buffer is never overrun.
            Marshal.Copy(data, 0, buf, (int)Math.Min((long)data.Length, (long)bufsize));
            // The value returned is the number of bytes written. A null result from the callback
            // causes Marshal.Copy to throw before this line.
            return (int)Math.Min((long)bufsize, (long)data.Length);
        }
    }
}
