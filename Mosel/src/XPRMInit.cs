using System;
using System.Linq;

namespace Mosel
{
    /// <summary>
    /// <para>
    /// Initializations <strong>into</strong>a Mosel model (alternative added to XPRMModel.AddIOCallback).
    /// A method delegated by such a delegate will be called to fill values in using the protocol used by Mosel's initializations blocks.
    /// </para>
    /// <para>
    /// The method should call the <code>Send</code> methods of the supplied XPRMInitializeContext to send back
    /// values for the record. Each value can be batched (flush=false), until the last, which
    /// should force a write to Mosel (flush=true).
    /// </para>
    /// <para>
    /// Values sent are not constrained to being uniform; the receiving Mosel initialisations block will read
    /// the values one at time and cast them (or raise errors) as required.
    /// </para>
    /// </summary>
    /// <param name="controlCallback">
    /// Callback for sending data to the initializations-from block; see XPRMInitializeContext.
    /// </param>
    /// <param name="label">
    /// Label for the data object, which is the first element of the record (i.e. the identifier Mosel wishes to initialize),
    /// which will be an empty string for unlabelled records.
    /// </param>
    /// <param name="type">
    /// Mosel type of the identifier being initialized.
    /// </param>
    /// <returns>
    /// Result of processing the record; it is passed back to the initializations block.
    /// </returns>
    public delegate bool XPRMInitializationFrom(XPRMInitializeContext controlCallback, string label, XPRMType type);

    /// <summary>
    /// <para>
    /// Initializations <strong>from</strong>a Mosel model (alternative added to XPRMModel.AddIOCallback).
    /// A method delegated by such a delegate will be called when a new value from the Mosel initializations block is available.
    /// </para>
    /// </summary>
    /// <param name="label">
    /// Label for the data object, which is the first element of the record (i.e. the identifier Mosel wishes
    /// to <code>initializations to</code>), which will be an empty string for unlabelled records.
    /// </param>
    /// <param name="value">
    /// Value sent by the Mosel initializations block.
    /// </param>
    /// <returns>
    /// Result of processing the value; it is passed back to the initializations block.
    /// </returns>
    public delegate bool XPRMInitializationTo(string label, XPRMValue value);

    /// <summary>
    /// <para>
    /// Object passed by Mosel to XPRMInitializationFrom initialisations callbacks to send values to the Mosel script.
    /// </para>
    /// <para>
    /// The Send methods should be called on the thread on which the callback was invoked.
    /// </para>
    /// </summary>
    public class XPRMInitializeContext
    {
        private IntPtr cbinit;
        /// <summary>
        /// cbinit is only the native handle passed to one callback call, so the context must not be
        /// used after that callback returns.
        /// </summary>
        internal XPRMInitializeContext(IntPtr cbinit)
        {
            this.cbinit = cbinit;
        }

        /// <summary>
        /// Callback used to write/send boolean data back to the XPRMInitializationFrom initialization function.
        /// </summary>
        /// <param name="b">Value to send back.</param>
        public void Send(bool b)
        {
            this.Send(b, false);
        }

        /// <summary>
        /// Callback used to write/send boolean data back to the XPRMInitializationFrom initialization function.
        /// </summary>
        public void Send(bool b, bool flush)
        {
            // Booleans are sent as the integers 1 or 0, so the receiving block sees the value as
            // an integer.
            this.Send(b ? 1 : 0, flush);
        }

        /// <summary>
        /// Callback used to write/send floating-point data back to the XPRMInitializationFrom initialization function.
        /// </summary>
        /// <param name="r">Value to send back.</param>
        public void Send(double r)
        {
            this.Send(r, false);
        }

        /// <summary>
        /// Callback used to write/send floating-point data back to the XPRMInitializationFrom initialization function.
        /// </summary>
        public void Send(double r, bool flush)
        {
            // Only -1 is treated as failure; every other return code is accepted.
            if (DllImports.XPRMcb_sendreal(cbinit, r, flush ? 1 : 0) == -1)
            {
                throw new XPRMException("Error returned by XPRMcb_sendreal");
            }
        }

        /// <summary>
        /// Callback used to write/send integer data back to the XPRMInitializationFrom initialization function.
        /// </summary>
        /// <param name="i">Value to send back.</param>
        public void Send(int i)
        {
            this.Send(i, false);
        }

        /// <summary>
        /// Callback used to write/send integer data back to the XPRMInitializationFrom initialization function.
        /// </summary>
        public void Send(int i, bool flush)
        {
            if (DllImports.XPRMcb_sendint(cbinit, i, flush ? 1 : 0) == -1)
            {
                throw new XPRMException("Error returned by XPRMcb_sendint");
            }
        }

        /// <summary>
        /// Callback used to write/send string data back to the XPRMInitializationFrom initialization function.
        /// </summary>
        /// <param name="s">Value to send back - note that embedded 'null' characters are not allowed.</param>
        public void Send(string s)
        {
            this.Send(s, false);
        }

        /// <summary>
        /// Callback used to write/send string data back to the XPRMInitializationFrom initialization function.
        /// </summary>
        /// <param name="s">Value to send back.</param>
        /// <param name="flush">Flushes the value and all previous values.</param>
        public void Send(string s, bool flush)
        {
            // The length -1 makes the native side measure the string itself, which is why embedded
            // NUL characters cut the value short.
            if (DllImports.XPRMcb_sendstring(cbinit, s, -1, flush ? 1 : 0) == -1)
            {
                throw new XPRMException("Error returned by XPRMcb_sendstring");
            }
        }

        /// <summary>
        /// Callback used to send a control value back to the XPRMInitializationFrom initialization function.
        /// </summary>
        /// <param name="c">Control to send back.</param>
        public void Send(XPRMInitializeControl c)
        {
            this.Send(c, false);
        }

        /// <summary>
        /// Callback used to send a control value back to the XPRMInitializationFrom initialization function.
        /// </summary>
        /// <param name="c">Control to send back.</param>
        /// <param name="flush">to flush the control character and all previous values.</param>
        public void Send(XPRMInitializeControl c, bool flush)
        {
            // The control is cast to a byte, so only its low eight bits are sent.
            if (DllImports.XPRMcb_sendctrl(cbinit, (byte)c, flush ? 1 : 0) == -1)
            {
                throw new XPRMException("Error returned by XPRMcb_sendctrl");
            }
        }
    }
}
