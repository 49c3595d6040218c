using System;
using System.Collections;
using System.Runtime.InteropServices;
using BCL;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace BCL
{

    /// <summary>
    /// This class defines a BCL problem. Functions for solving this problem are defined
    /// in XPRBprob
    /// </summary>
	public partial class XPRBprob : IDisposable
	{
        internal static object CreationAndDeletionLock = new Object();

        private System.WeakReference probWeakRef;
        /// <summary>
        /// Should never be exposed outside of xprbdn. It may cause undefined behavior
        /// if misused.
        /// </summary>
        protected internal IntPtr prob_ref;

        // Must keep strong references to the delegates since the .NET garbage collector
        // can't track unmanaged stuff
        private Hashtable InternalDelegates = new Hashtable();
        private Hashtable MessageCallbackHash = new Hashtable();
        private Hashtable ErrorCallbackHash = new Hashtable();
        [Obsolete("Deprecated since version 41, will be removed in the future.")]
        private Hashtable DelVarCallbackHash = new Hashtable();

        private XPRBprob()
        {
        }

		~XPRBprob()
		{
			Dispose(false);
		}

        /// <summary>
        /// This runs both from Dispose (disposing true) and from the finalizer (disposing false).
        /// The GCHandles of the callback data are freed on both paths; only the disposing path
        /// clears the managed Hashtables. The native handle is released on both paths.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            foreach (GCHandle handle in InternalDelegates.Values)
                handle.Free();
            if (disposing)
            {
                // Clearing these drops the strong references to the dispatcher delegates, whose
                // GCHandles were freed just above.
                InternalDelegates.Clear();
                MessageCallbackHash.Clear();
            }

            // Creation and deletion share one static lock, so the native library never sees a
            // problem being deleted while another is being created. The handle swap and the
            // live-reference update also happen as one step.
            lock (CreationAndDeletionLock) // Ugly, without this we might delete the same pointer multiple times
            {
                // Swapping the handle to zero atomically means that a second Dispose, or the
                // finalizer racing an explicit Dispose, sees zero and skips the native delete. The
                // same native problem is therefore freed at most once.
                IntPtr tempProbRef = Interlocked.Exchange(ref prob_ref, IntPtr.Zero);
                // The weak reference is removed from the live set even when the handle was already
                // zero, so a repeated Dispose still calls this. XPRB.removeLiveProbReference must
                // therefore tolerate a reference it no longer holds.
                XPRB.removeLiveProbReference(probWeakRef);
                if (tempProbRef != IntPtr.Zero)
                {
                    DllImports.xbdelprob_prob(tempProbRef);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Creates a new XPRB problem.
        /// </summary>
        /// <param name="name">The problem name</param>
        /// <remarks>
        /// <p>The problem and all entities created subsequently may be referred to using the
        /// handle (prob), or using the name: thus variables, constraints etc. can only be
        /// stored in arrays if they have been created with a user-defined name. Objects of
        /// any type may be retrieved using the function XPRBprob.getObjByName.</p>
        /// </remarks>
        /// @class XPRBprob
        /// @function XPRBprob
        [Obsolete("Deprecated since version 46.00, use the optimizer's .NET API instead.", false)]
        public XPRBprob(string name)
        {
            // The short-circuit means XPRB.init runs only while the library is not yet
            // initialized. A nonzero return from init aborts construction before any native
            // problem exists.
            if (!XPRB.isInitialized && XPRB.init() != 0)
            {
                throw new Exception("License initialization failed");
            }
            lock (CreationAndDeletionLock)
            {
                // The native handle is assigned inside the lock, so a concurrent Dispose of
                // another problem cannot interleave with this allocation.
                prob_ref = DllImports.xbnewprob(name);
                // The second argument true makes this a long weak reference that tracks
                // resurrection. It does not keep the problem alive, so the finalizer can still run
                // and call Dispose(false).
                probWeakRef = new System.WeakReference(this, true);
                XPRB.addLiveProbReference(probWeakRef);
            }
        }

        /// <summary>
        /// Defines a message callback.
        /// </summary>
        /// <param name="cb">The name of the hander which will process the message</param>
        /// <param name="data">Process-specific data to be passed to the callback</param>
        /// <remarks>
        /// It is possible to have several
        /// callbacks for the same problem; these will be executed in reverse order of
        /// definition. Any number of different message callbacks can be defined. Callbacks
        /// can be removed by using the function XPRBprob.removeMessageCallback.
        /// </remarks>
        /// @class XPRBprob
        /// @function setMsgCallback
        public virtual void AddMessageCallback(XPRBMessageCallback cb, object data)
        {
            // Only the first registration installs the native hook. Later registrations only add
            // to the Hashtable, and the single dispatcher fans each message out to all of them.
            if (MessageCallbackHash.Count == 0)
            {
                // The delegate is stored in InternalDelegates so the collector does not reclaim it
                // while native code still holds the function pointer.
                DllImports.MessageDllDelegate del = new DllImports.MessageDllDelegate(MessageCallbackDispatcher);
                // Only the data of the first registration is pinned and handed to native code. The
                // dispatcher passes each callback its own data from the Hashtable instead.
                GCHandle handle = GCHandle.Alloc(data);
                InternalDelegates.Add(del, handle);
                DllImports.xbdefcbmsg_prob(prob_ref, del, (IntPtr)handle);
            }
            // The indexer rather than Add is used, so registering the same callback twice replaces
            // its data instead of throwing.
            MessageCallbackHash[cb] = data;
        }

        /// <summary>
        /// Undefines a message callback
        /// </summary>
        /// <param name="cb">The name of the callback which is to be removed</param>
        /// <remarks>
        /// Any number of different message
        /// callbacks may be removed.
        /// </remarks>
        /// @class XPRBprob
        /// @function delMsgCallback
        public virtual void RemoveMessageCallback(XPRBMessageCallback cb)
        {
            // Removing a callback that was never added is a no-op on a Hashtable. If the table was
            // already empty, the native hook is already detached and the block below is skipped.
            MessageCallbackHash.Remove(cb);
            if (MessageCallbackHash.Count == 0 && InternalDelegates.Contains(new DllImports.MessageDllDelegate(MessageCallbackDispatcher)))
            {
                // The native hook is detached before the handle is freed, so native code cannot
                // call back into a delegate whose state is being torn down.
                DllImports.xbdefcbmsg_prob(prob_ref, null, IntPtr.Zero);
                ((GCHandle)InternalDelegates[new DllImports.MessageDllDelegate(MessageCallbackDispatcher)]).Free();
                // This removes the last strong reference to the dispatcher delegate. It is safe
                // only because the native hook was cleared just above.
                InternalDelegates.Remove(new DllImports.MessageDllDelegate(MessageCallbackDispatcher));
            }
        }


        /// <summary>
        /// Event syntax registers with null data. Removing it through the event removes every
        /// registration of that delegate, including ones added with data.
        /// </summary>
        public event XPRBMessageCallback MessageCallbacks
        {
            add { AddMessageCallback(value, null); }
            remove { RemoveMessageCallback(value); }
        }

        /// <summary>
        /// The native problem pointer and data arguments are ignored. Each callback receives this
        /// wrapper's handle and the data it registered.
        /// </summary>
        private void MessageCallbackDispatcher(IntPtr probPtr, IntPtr data, string msg)
        {
            IntPtr probRef = prob_ref;
            // Enumerating a Hashtable gives no defined order. A callback that adds or removes
            // callbacks during dispatch invalidates this enumerator and throws on the next
            // MoveNext.
            IDictionaryEnumerator it = MessageCallbackHash.GetEnumerator();
            while (it.MoveNext())
            {
                XPRBMessageCallback callback = (XPRBMessageCallback)it.Key;
                callback(probRef, it.Value, msg);
            }
        }

        /// <summary>
        /// Defines an error callback
        /// </summary>
        /// <remarks>
        /// It is possible to have several
        /// callbacks for the same problem; these will be executed in reverse order of
        /// definition. Any number of different error callbacks can be defined. Callbacks
        /// can be removed by using the function XPRBprob.removeErrorCallback. A program
        /// can throw an exception or otherwise terminate inside a callback, thus
        /// preventing it from running subsequently defined callbacks.
        /// </remarks>
        /// <param name="cb">The name of the hander which will process the error</param>
        /// <param name="data"> Process-specific data to be passed to the callback</param>
        /// @class XPRBprob
        /// @function setErrCallback
        public virtual void AddErrorCallback(XPRBErrorCallback cb, object data)
        {
            // Same scheme as the message callbacks: one native hook installed on the first
            // registration, then fan-out through the Hashtable.
            if (ErrorCallbackHash.Count == 0)
            {
                // Kept in InternalDelegates so the marshalled function pointer stays valid for
                // native code.
                DllImports.ErrorDllDelegate del = new DllImports.ErrorDllDelegate(ErrorCallbackDispatcher);
                GCHandle handle = GCHandle.Alloc(data);
                InternalDelegates.Add(del, handle);
                DllImports.xbdefcberr_prob(prob_ref, del, (IntPtr)handle);
            }
            // Re-registering the same callback overwrites its data rather than adding a second
            // entry.
            ErrorCallbackHash[cb] = data;
        }

        /// <summary>
        /// Undefines an error callback
        /// </summary>
        /// <param name="cb"> The name of the callback which is to be removed</param>
        /// <remarks>
        /// Any number of different error callbacks may be removed.
        /// </remarks>
        /// @class XPRBprob
        /// @function delErrCallback
        public virtual void RemoveErrorCallback(XPRBErrorCallback cb)
        {
            // Removal uses delegate equality, so any delegate with the same target and method
            // removes the entry.
            ErrorCallbackHash.Remove(cb);
            if (ErrorCallbackHash.Count == 0 && InternalDelegates.Contains(new DllImports.ErrorDllDelegate(ErrorCallbackDispatcher)))
            {
                // Detach natively first, then free the pinned data handle and drop the delegate
                // reference.
                DllImports.xbdefcberr_prob(prob_ref, null, IntPtr.Zero);
                ((GCHandle)InternalDelegates[new DllImports.ErrorDllDelegate(ErrorCallbackDispatcher)]).Free();
                // The lookup key is a newly built delegate that compares equal to the stored one.
                InternalDelegates.Remove(new DllImports.ErrorDllDelegate(ErrorCallbackDispatcher));
            }
        }

        /// <summary>
        /// Registers with null data. Removal through the event drops the delegate regardless of its
        /// data.
        /// </summary>
        public event XPRBErrorCallback ErrorCallbacks
        {
            add { AddErrorCallback(value, null); }
            remove { RemoveErrorCallback(value); }
        }

        /// <summary>
        /// arg1 and arg2 are passed through unchanged from native code. Their meaning is defined by
        /// the native library.
        /// </summary>
        private void ErrorCallbackDispatcher(IntPtr probPtr, IntPtr data, int arg1, int arg2, string msg)
        {
            IntPtr probRef = prob_ref;
            // The order of dispatch follows Hashtable enumeration, not registration order. An
            // exception in one callback stops the remaining ones.
            IDictionaryEnumerator it = ErrorCallbackHash.GetEnumerator();
            while (it.MoveNext())
            {
                XPRBErrorCallback callback = (XPRBErrorCallback)it.Key;
                callback(probRef, it.Value, arg1, arg2, msg);
            }
        }

        [Obsolete("Deprecated since version 41, will be removed in the future.")]
        public virtual void AddDelVarCallback(XPRBDelVarCallback cb, object data)
        {
            // Same single-hook fan-out scheme as the message and error callbacks.
            if (DelVarCallbackHash.Count == 0)
            {
                DllImports.DelVarDllDelegate del = new DllImports.DelVarDllDelegate(DelVarCallbackDispatcher);
                GCHandle handle = GCHandle.Alloc(data);
                InternalDelegates.Add(del, handle);
                // The GCHandle is cast to IntPtr for native code. The dispatcher never reads it
                // back.
                DllImports.xbdefcbdelvar_prob(prob_ref, del, (IntPtr)handle);
            }
            DelVarCallbackHash[cb] = data;
        }

        [Obsolete("Deprecated since version 41, will be removed in the future.")]
        public virtual void RemoveDelVarCallback(XPRBDelVarCallback cb)
        {
            // When the last entry goes, the block below unregisters natively and releases the
            // pinned handle.
            DelVarCallbackHash.Remove(cb);
            if (DelVarCallbackHash.Count == 0 && InternalDelegates.Contains(new DllImports.DelVarDllDelegate(DelVarCallbackDispatcher)))
            {
                // The hook is cleared before the GCHandle is freed.
                DllImports.xbdefcbdelvar_prob(prob_ref, null, IntPtr.Zero);
                ((GCHandle)InternalDelegates[new DllImports.DelVarDllDelegate(DelVarCallbackDispatcher)]).Free();
                InternalDelegates.Remove(new DllImports.DelVarDllDelegate(DelVarCallbackDispatcher));
            }
        }

        [Obsolete("Deprecated since version 41, will be removed in the future.")]
        public event XPRBDelVarCallback DelVarCallbacks
        {
            add { AddDelVarCallback(value, null); }
            remove { RemoveDelVarCallback(value); }
        }

        [Obsolete("Deprecated since version 41, will be removed in the future.")]
        private void DelVarCallbackDispatcher(IntPtr probPtr, IntPtr data, IntPtr XBvar, IntPtr len)
        {
            IntPtr probRef = prob_ref;
            IDictionaryEnumerator it = DelVarCallbackHash.GetEnumerator();
            while (it.MoveNext())
            {
                XPRBDelVarCallback callback = (XPRBDelVarCallback)it.Key;
                callback(probRef, it.Value, XBvar, len);
            }
        }

        /// <summary>
        /// Write the given message. If message is null, no action is performed.
        /// </summary>
        /// <param name="message"> Message to be output or null</param>
        /// <remarks>
        /// The function is an analogue of the C <code>printf</code> function, but the message
        /// is silently discarded if it is <code>null</code>.
        /// </remarks>
        /// <returns> Number of characters printed or a negative number if either an error occurred
        /// or no message was printed because the argument was null.</returns>
        /// @class XPRBprob
        /// @function print
        public int printF(string message) {
            // The try/finally with GC.KeepAlive keeps this object reachable until the native call
            // returns. Otherwise the finalizer could delete prob_ref mid-call, because only the
            // IntPtr is used after the field is read. The same pattern recurs throughout the
            // class.
            try {
                return DllImports.xbprint_prob(prob_ref, message);
            } finally {
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// This is a utility method and should not be called from user code as the underlying
        /// pointer may become corrupt.
        /// </summary>
        public IntPtr getCRef() {
            // This returns the raw handle without extending this object's lifetime. A caller
            // holding only the IntPtr can see it freed by the finalizer.
            return prob_ref;
        }


        /// Resets the problem.
        /// Removes everything created in a problem. The problem is then effectively in the
        /// same state as after its definition.
        /// <p>
        ///
        /// <b>[Visual Basic\.Net]</b>
        /// The function may be called explicitly. To avoid problems with the garbage
        /// collection process it is recommended to call first \ref BCL.XPRBprob.close
        /// "close" to unlink all variables and constraints contained in this problem.
        /// </p>
        /// <p>
        ///
        /// \return Value of kept pointers.
        /// </p>
        /// <p>
        ///
        /// %Class XPRBprob
        /// </p>
        /// <p>
        ///
        /// %Functions \ref BCL.XPRBprob.delprob,
        /// \ref BCL.XPRBprob.sync
        /// </p>
        public int reset()
        {
            try {
                return DllImports.xbresetprob_prob(prob_ref);
            } finally {
                GC.KeepAlive(this);
            }
        }


        /// Writes the list of all defined variables and objects.
        /// Displays all objects which have been defined plus all variables, where each
        /// object and variable appears with its reference number. The formulation of
        /// constraints is not shown here; to view constraints please see the function
        /// \ref BCL.XPRBprob.exportProb; expressions and matrices may be viewed using
        /// the functions \ref BCL.XPRBexpr.print"XPRBexpr.print" and
        /// \ref BCL.XPRBprob.loadMat"XPRBprob.loadMat", respectively.
        /// <p>
        ///
        /// %Class XPRBprob
        /// </p>
        /// <p>
        ///
        /// %Functions \ref BCL.XPRBexpr.print"XPRBexpr.print",
        ///\ref BCL.XPRBprob.exportProb
        ///\ref BCL.XPRBprob.writeDir
        ///\ref BCL.XPRBprob.loadMat"XPRBprob.loadMat"
        ///\ref BCL.XPRBprob.print
        /// </p>
        public int print()
        {
            // Any exception from the native call is turned into a return value of 1, so callers
            // cannot tell it apart from a native error code of 1.
            try {
                return DllImports.xbprintprob_prob(prob_ref);
            } catch {
                return 1;
            } finally {
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Define the size of dictionaries.
        /// </summary>
        /// <param name="dict">Dictionary type: XPRB_HASH_PROB</param>
        /// <param name="size">New size</param>
        /// <remarks>
        /// XPRB uses dictionaries to store the names of all the entities (e.g., variables,
        /// constraints, etc.) which have been referred to. The size of a dictionary is the
        /// maximum number of names which can be stored in it: it is possible to increase
        /// this if the given size is insufficient for a particular problem. Any value of
        /// <em>size</em> which is inferior to 256 will however not have any effect, since this
        /// is the minimum dictionary size.
        /// </remarks>
        /// @class XPRBprob
        /// @function setHashSize
        public int setDictionarySize(int dict, int size) {
            try {
                return DllImports.xbsetdictsize_prob(prob_ref, dict, size);
            } finally {
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Define the level of messages to be displayed.
        /// </summary>
        /// <param name="lev"> Message level</param>
        /// @class XPRBprob
        /// @function setMsgLevel
        public int setMsgLevel(int lev) {
            try {
                return DllImports.xbsetmsglevel_prob(prob_ref, lev);
            } finally {
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Define the format for printing floating-point numbers.
        /// </summary>
        /// <param name="fmt">Format description</param>
        /// <remarks>
        /// The default format for print out of floating-point numbers is <em> %12.6f</em>.
        /// </remarks>
        /// @class XPRBprob
        /// @function setRealFmt
        public int setRealFmt(String fmt) {
            try {
                return DllImports.xbsetrealfmt_prob(prob_ref, fmt);
            } finally {
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Define the default sorting order for non-zero matrix coefficients.
        /// </summary>
        /// <param name="num">Ordering type</param>
        /// <remarks>
        /// First written, last read: the last column (respectively the last row) order given
        /// by num is written first to the file, and last read after reading the file<br />
        /// 0 No ordering in columns<br />
        /// +1 ascending in row<br />
        /// -1 descending in row
        /// </remarks>
        /// @class XPRBprob
        /// @function setColOrder
        public int setColOrder(int num) {
            try {
                return DllImports.xbsetcolorder_prob(prob_ref, num);
            } finally {
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Define which error or exception is triggered.
        /// </summary>
        /// <param name="flag">Error type to be raised</param>
        /// <remarks>
        /// If the autoerrmsg flag of the Optimizer was set to 3, no exception will be
        /// raised, instead the execution continues and a non-zero error code will be
        /// returned.<br />
        /// </remarks>
        /// @class XPRBprob
        /// @function setErrCtrl
        public int setErrCtrl(int flag) {
            try {
                // This call passes no problem handle, so the setting is not tied to this problem.
                // The KeepAlive here only mirrors the surrounding pattern.
                return DllImports.xbseterrctrl(flag);
            } finally {
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Returns the Optimizer Problem object for the given XPRBprob object.
        /// </summary>
        /// <returns> The Optimizer problem object.</returns>
        /// <remarks>
        /// XPRBprob objects (see BCL object model) are designed to be used with the old
        /// Optimizer function calls. Sometimes the user may need to access the new .net
        /// framework, which is why this method is designed.
        /// </remarks>
        /// @class XPRBprob
        /// @function getXPRSprob
        public Optimizer.XPRSprob getXPRSprob() {
            try {
                // The optimizer's .NET layer must be initialized before an XPRSprob can wrap the
                // native optimizer problem.
                XPRB.ensureOptimizerDotNetInitialized();
                // The wrapper is built around the optimizer problem owned by this BCL problem. It
                // stays valid only while this object's native problem exists.
                return new Optimizer.XPRSprob(DllImports.xbgetsprob_prob(prob_ref), null);
            } finally {
                GC.KeepAlive(this);
            }
        }


        /// Creates a new optimization variable.
        /// <p>
        /// Optimization variables created with XPRBvar.newVar are entities that can be
        /// used to construct expressions together with arithmetic operators (+, -, *, /, ^),
        /// mathematical functions and other variables. In the case of linear or quadratic
        /// functions the use of XPRBexpr methods is recommended instead.
        /// </p>
        /// <p>
        ///
        /// \return Pointer to the new variable.
        /// </p>
        /// <p>
        ///
        /// \param[in] prob The problem.
        /// </p>
        /// <p>
        ///
        /// \param[in] name The variable name.
        /// </p>
        /// <p>
        ///
        /// \param[in] type Type of variables: \ref xb_char XB_PL, \ref xb_char
        ///            XB_SC, \ref xb_char XB_UI, \ref xb_char XB_BV, \ref xb_char
        ///            XB_PI, \ref xb_char XB_SI.
        /// </p>
        /// <p>
        ///
        /// \param[in] lob Lower bound for this variable.
        /// </p>
        /// <p>
        ///
        /// \param[in] upb Upper bound for this variable.
        /// </p>
        /// <p>
        ///
        /// %Class XPRBprob
        /// </p>
        /// <p>
        ///
        /// %Functions \ref BCL.XPRBexpr.newExpr
        ///\ref BCL.XPRBvar.setType
        /// </p>

        public XPRBvar newVar(string name, int type, double lob, double upb)
        {
            try
            {
                // Bounds are passed through as given. Any rejection of them is left to the native
                // library.
                return new XPRBvar(DllImports.xbnewvar_prob(prob_ref, type, name, lob, upb), this);
            }
            finally { 
                GC.KeepAlive(this);
            }
        }

        /// Creates a new optimization variable with default bounds.
        /// <p>
        /// Default lower and upper bounds are set to
        /// 0 and +inf.
        /// Optimization variables created with XPRBprob.newVar are entities that can be
        /// used to construct expressions together with arithmetic operators (+, -, *, /, ^),
        /// mathematical functions and other variables. In the case of linear or quadratic
        /// functions the use of XPRBexpr methods is recommended instead.
        /// </p>
        /// <p>
        ///
        /// \return Pointer to the new variable.
        /// </p>
        /// <p>
        ///
        /// \param[in] name The variable name.
        /// </p>
        /// <p>
        ///
        /// \param[in] type Type of variables: \ref xb_char XB_PL, \ref xb_char
        ///            XB_SC, \ref xb_char XB_UI, \ref xb_char XB_BV, \ref xb_char
        ///            XB_PI, \ref xb_char XB_SI.
        /// </p>
        /// <p>
        ///
        /// %Class XPRBprob
        /// </p>
        /// <p>
        ///
        /// %Functions \ref BCL.XPRBexpr.newExpr
        ///\ref BCL.XPRBvar.setType
        /// </p>


        public XPRBvar newVar(string name, int type)
        {
            try
            {
                double lob = 0;
                double upb = BCLconstant.XPRB_INFINITY;
                return new XPRBvar(DllImports.xbnewvar_prob(prob_ref, type, name, lob, upb), this);
            }
            finally
            {
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Creates a new optimization variable with default bounds.
        /// </summary>
        /// <returns>
        /// Pointer to the new variable.
        /// </returns>
        /// <param name="name">The variable name.</param>
        /// <remarks>
        /// <p>Default lower and upper bounds are set to 0 and +inf.
        /// Default type is \ref xb_char XB_PL.
        /// Optimization variables created with XPRBprob.newVar are entities that can be
        /// used to construct expressions together with arithmetic operators (+, -, *, /, ^),
        /// mathematical functions and other variables. In the case of linear or quadratic
        /// functions the use of XPRBexpr methods is recommended instead.
        /// </p>
        /// @class XPRBprob
        /// @function newVar
        public XPRBvar newVar(string name)
        {
            try
            {
                int type = BCLconstant.XPRB_PL;
                double lob = 0;
                double upb = BCLconstant.XPRB_INFINITY;
                return new XPRBvar(DllImports.xbnewvar_prob(prob_ref, type, name, lob, upb), this);
            }
            finally { GC.KeepAlive(this); }
        }


        /// Creates a new constraint.
        /// <p>
        /// A new optimization constraint is defined using XPRBprob.newCtr or XPRBctr.XPRBctr.
        /// The type (<=, >=, =) is defined by defining an expression from two
        /// sides of an equation, which are normally separated by an arithmetic operator
        /// (<=, >=, =). This may be done directly, i.e. <i>&lt;side1&gt;&lt;operator&gt;
        /// &lt;side2&gt;</i>, using the XPRBctr.XPRBctr function, or by using XPRBprob.newCtr
        /// and XPRBctr.addTerm or XPRBctr.setTerm.
        /// </p>
        /// <p>
        ///
        /// \return Pointer to the new constraint.
        /// </p>
        /// <p>
        ///
        /// \param[in] name The constraint name.
        /// </p>
        /// <p>
        ///
        /// \param[in] ac The expression defining the constraint's left-hand
        ///            coefficients, right-hand coefficient and type in the
        ///            constructor XPRBctr.XPRBctr, otherwise the constraint
        ///            type.
        /// </p>

        public XPRBctr newCtr(string name, XPRBrelation ac)
        {
            try
            {
                // The native constraint is created with only a name. The relation is applied
                // afterwards by the XPRBctr constructor.
                return new XPRBctr(DllImports.xbnewctr_prob(prob_ref, name, BCLconstant.XPRB_N), ac, this);
            }
            finally
            {
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Defines a constraint from an expression holding an XPRBrelation object.
        /// </summary>
        /// <returns>Pointer to the new constraint.</returns>
        /// <param name="name">The constraint name.</param>
        /// <param name="eac">Expression defining the constraint. The expression must be an expression holding an XPRBrelation object.</param>
        /// <remarks>
        /// <p>
        /// A new optimization constraint is defined using XPRBprob::newCtr or XPRBctr::XPRBctr.
        /// The type (<=, >=, =) is defined by defining an expression from two
        /// sides of an equation, which are normally separated by an arithmetic operator
        /// (<=, >=, =). This may be done directly, i.e. <tt>&lt;side1&gt;&lt;operator&gt;
        /// &lt;side2&gt;</tt>, using the XPRBctr.XPRBctr function, or by using XPRBprob.newCtr
        /// and XPRBctr.addTerm or XPRBctr.setTerm.
        /// </p>
        /// @class XPRBprob
        /// @function newCtr
        public XPRBctr newCtr(string name, XPRBexpr eac)
        {
            // The relation wrapper is built before the native call. It is then kept alive in
            // finally until the constructor has consumed it.
            XPRBrelation rel = new XPRBrelation(eac);
            try
            {
                return new XPRBctr(DllImports.xbnewctr_prob(prob_ref, name, BCLconstant.XPRB_N), rel, this);
            }
            finally
            {
                GC.KeepAlive(rel);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Defines a constraint from an expression holding an XPRBrelation object.
        /// </summary>
        /// <returns>Pointer to the new constraint.</returns>
        /// <param name="eac">Expression defining the constraint. The expression must be an expression holding an XPRBrelation object.</param>
        /// <remarks>
        /// <p>
        /// A new optimization constraint is defined using XPRBprob.newCtr or XPRBctr::XPRBCtr.
        /// The type (<=, >=, =) is defined by defining an expression from two
        /// sides of an equation, which are normally separated by an arithmetic operator
        /// (<=, >=, =). This may be done directly, i.e. <tt>&lt;side1&gt;&lt;operator&gt;
        /// &lt;side2&gt;</tt>, using the XPRBctr.XPRBctr function, or by using XPRBprob.newCtr
        /// and XPRBctr.addTerm or XPRBctr.setTerm.
        /// </p>
        /// @class XPRBprob
        /// @function newCtr
        public XPRBctr newCtr(XPRBexpr eac)
        {
            XPRBrelation rel = new XPRBrelation(eac);
            try
            {
                // A null name leaves naming to the native library.
                return new XPRBctr(DllImports.xbnewctr_prob(prob_ref, null, BCLconstant.XPRB_N), rel, this);
            }
            finally
            {
                GC.KeepAlive(rel);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Creates a new constraint from a Xpress-BCL variable.
        /// </summary>
        /// <param name="v">Variable to create a constraint from.</param>
        /// <returns> Pointer to the new constraint.</returns>
        /// <remarks>
        /// <p>
        /// A new optimization constraint is defined using XPRBprob.newCtr, or XPRBctr.XPRBCtr.
        /// The type (<=, >=, =) is defined by defining an expression from two
        /// sides of an equation, which are normally separated by an arithmetic operator
        /// (<=, >=, =). This may be done directly, i.e. <tt>&lt;side1&gt;&lt;operator&gt;
        /// &lt;side2&gt;</tt>, using the XPRBctr.XPRBctr function, or by using XPRBprob.newCtr
        /// and XPRBctr.addTerm or XPRBctr.setTerm.
        /// </p>
        /// </remarks>
        /// @class XPRBprob
        /// @function newCtr
        public XPRBctr newCtr(XPRBvar v)
        {
            // The variable is wrapped as an expression and then as a relation, giving the same
            // path as newCtr(XPRBexpr).
            XPRBrelation rel = new XPRBrelation(new XPRBexpr(v));
            try
            {
                return new XPRBctr(DllImports.xbnewctr_prob(prob_ref, null, BCLconstant.XPRB_N), rel, this);
            }
            finally
            {
                GC.KeepAlive(this);
                GC.KeepAlive(rel);
            }
        }

        /// <summary>
        /// Defines a named constraint.
        /// </summary>
        /// <remarks>
        /// Any constraint must be defined using XPRBprob::newCtr prior to having any
        /// effect on the problem. Functions defining constraints as well as functions for
        /// the definition of the constraint's type (<=, >=, =) and bounds must be called.
        /// The constraint may afterwards by referred to either by a handle, or if a name
        /// was defined, using this name. This is also true for the objective function. The
        /// newly defined constraint may also be added to a list of constraints.
        /// </remarks>
        /// @class XPRBprob
        /// @function newCtr
        public XPRBctr newCtr(string name)
        {
            try
            {
                return new XPRBctr(DllImports.xbnewctr_prob(prob_ref, name, BCLconstant.XPRB_N), this);
            }
            finally
            {
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Defines a constraint from a XPRBrelation object.
        /// </summary>
        /// <remarks>
        /// <p>
        /// A new optimization constraint is defined using XPRBprob.newCtr or XPRBctr::XPRBCtr.
        /// The type (<=, >=, =) is defined by defining an expression from two
        /// sides of an equation, which are normally separated by an arithmetic operator
        /// (<=, >=, =). This may be done directly, i.e. <tt>&lt;side1&gt;&lt;operator&gt;
        /// &lt;side2&gt;</tt>, using the XPRBctr.XPRBctr function, or by using XPRBprob.newCtr
        /// and XPRBctr.addTerm or XPRBctr.setTerm.
        /// </p>
        /// @class XPRBprob
        /// @function newCtr
        public XPRBctr newCtr(XPRBrelation ac)
        {
            try
            {
                return new XPRBctr(DllImports.xbnewctr_prob(prob_ref, null, BCLconstant.XPRB_N), ac, this);
            }
            finally
            {
                GC.KeepAlive(ac);
                GC.KeepAlive(this);
            }
        }


        /// Deletes a constraint.
        /// <b><i>Please note that in .Net or Java the deletion is obsolete as the garbage collector takes care of deleting the objects!</i></b>
        /// <p>
        /// A constraint may be removed from the problem after definition using this
        /// function. The constraint may be referred to by its handle or, if it was defined
        /// with a name, using this name.
        /// </p>
        /// <p>
        ///
        /// \param[in] ctr The constraint to delete.
        /// </p>
        /// <p>
        ///
        /// \return Number of constraints remaining in memory.
        /// </p>
        /// <p>
        ///
        /// %Class XPRBprob
        /// </p>
        /// <p>
        ///
        /// %Functions \ref BCL.XPRBctr.reset
        /// </p>
        ///
        public int delCtr(XPRBctr ctr)
        {
            try
            {
                // The native count is captured before the managed wrapper is reset, so reset
                // cannot affect the returned value.
                int tmp = DllImports.xbdelctr(ctr.getCRef());
                // Resetting the wrapper clears its handle so it no longer refers to the deleted
                // native constraint.
                ctr.reset();
                return tmp;
            }
            finally { 
                GC.KeepAlive(this);
            }
        }


        /// Defines the optimization objective function.
        /// <p>
        /// The objective function may be defined like any other constraint using XPRBprob.newCtr
        /// and its related methods. It can then be defined as such
        /// using this function. One and only one constraint may fulfil this role for any
        /// problem: whenever a constraint is defined as the objective function, it
        /// automatically cancels the previous one (if any) as such.
        /// </p>
        /// <p>
        ///
        /// \return Constraint defined as objective function.
        /// </p>
        /// <p>
        ///
        /// \param[in] ctr The constraint to use as objective function.
        /// </p>
        /// <p>
        ///
        /// \sa \ref BCL.XPRBctr.XPRBctr
        /// </p>
        /// <p>
        ///
        /// %Class XPRBprob
        /// </p>
        /// <p>
        ///
        /// %Functions \ref BCL.XPRBctr.newCtr
        ///\ref BCL.XPRBprob.setObj"XPRBprob.setObj",
        ///\ref BCL.XPRBprob.delCtr
        /// </p>
        ///
        public int setObj(XPRBctr ctr)
        {
            try
            {
                // The constraint's native handle is passed. The constraint object itself is not
                // kept alive here.
                return DllImports.xbsetobj_prob(prob_ref, ctr.getCRef());
            }
            finally
            {
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Defines the optimization objective function.
        /// </summary>
        /// <remarks>
        /// The objective function may be defined using
        /// \ref BCL.XPRBprob.newExpr"XPRBprob.newExpr". It can then be defined as such
        /// using this function. One and only one constraint may fulfil this role for any
        /// problem: whenever a constraint is defined as the objective function, it
        /// automatically cancels the previous one (if any) as such.
        /// </remarks>
        /// @class XPRBprob
        /// @function setObj
        public int setObj(XPRBexpr q)
        {
            try
            {
                // q.expr is a native expression handle, so q is kept alive below until the call
                // completes.
                return DllImports.xbsetobjexpr(prob_ref, q.expr);
            }
            finally
            {
                GC.KeepAlive(q);
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Defines the optimization objective function as a constant.
        /// </summary>
        /// <remarks>
        /// o The objective function may be defined using
        /// \ref BCL.XPRBprob.newExpr"XPRBprob.newExpr". It can then be defined as such
        /// using this function. One and only one constraint may fulfil this role for any
        /// problem: whenever a constraint is defined as the objective function, it
        /// automatically cancels the previous one (if any) as such.
        /// </remarks>
        /// @class XPRBprob
        /// </remarks>
        ///
        public int setObj(double d)
        {
            // A temporary constant expression is built. Only its handle crosses to native code, so
            // it is kept alive below until the call returns.
            XPRBexpr q = new XPRBexpr(d);
            try
            {
                return DllImports.xbsetobjexpr(prob_ref, q.expr);
            }
            finally
            {
                GC.KeepAlive(q);
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Defines a new Integer SOS with default order and no name.
        /// </summary>
        /// <returns> SOS reference.</returns>
        /// <remarks>
        /// Default is order-type 1, not translated into integer formulation.
        /// </remarks>
        /// @class XPRBprob
        /// @function newSos
        public XPRBsos newSos(int type){
            try
            {
                // No name is given, and type is the SOS order passed by the caller.
                return new XPRBsos(DllImports.xbnewsos_prob(prob_ref, null, type), this);
            }
            finally
            {
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Defines a new Integer SOSof type 1, not translated into an integer formulation, with no name.
        /// </summary>
        /// <returns> Pointer to the new SOS.</returns>
        /// @class XPRBprob
        /// @function newSos
        public XPRBsos newSos(){
            try
            {
                return new XPRBsos(DllImports.xbnewsos_prob(prob_ref, null, BCLconstant.XPRB_S1), this);
            }
            finally
            {
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Defines a new Integer SOS with default order and no list.
        /// </summary>
        /// <returns> Pointer to the new SOS.</returns>
        /// <returns>SOS order.</returns>
        /// <remarks>
        /// Default is order-type 1, not translated into an integer formulation.
        /// </remarks>
        /// @class XPRBprob
        /// @function newSos
        public XPRBsos newSos(string name, int type){
            try
            {
                return new XPRBsos(DllImports.xbnewsos_prob(prob_ref, name, type), this);
            }
            finally
            {
                GC.KeepAlive(this);
            }
        }

        public XPRBsos newSos(int type, XPRBexpr le)
        {
            try
            {
                return new XPRBsos(DllImports.xbnewsos_prob(prob_ref, null, type), le, this);
            }
            finally
            {
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Defines a new Integer SOS.
        /// </summary>
        /// <param name="name">SOS name. If the name refers to an entity that has already been defined, the entity is overwritten by SOS. If <em> name</em> is the null pointer, an arbitrary name is created. This name must not be used for another entity later on.</param>
        /// <param name="type">SOS order: <em>type</em> must be 1 or 2.</param>
        /// <param name="le">List of entities to be included in SOS.</param>
        /// <returns>Pointer to the new SOS.</returns>
        /// @class XPRBprob
        /// @function newSos
        public XPRBsos newSos(string name, int type, XPRBexpr le){
            try
            {
                return new XPRBsos(DllImports.xbnewsos_prob(prob_ref, name, type), le, this);
            }
            finally
            {
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Deletes an SOS.
        /// </summary>
        /// <remarks>
        /// <b><i>Please note that in .Net or Java the deletion is obsolete as the garbage collector takes care of deleting the objects!</i></b>
        /// You should call this function whenever XPRBsos::close has been invoked
        /// and the SOS is no longer needed.
        /// </remarks>
        /// @class XPRBprob
        /// @function delSos
        public void delSos(XPRBsos sos) {
            try
            {
                // The native SOS is deleted first, then the wrapper's handle is reset so it stops
                // pointing at freed memory.
                DllImports.xbdelsos(sos.getCRef());
                sos.reset();
            }
            finally
            {
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Defines a new index set.
        /// </summary>
        /// <param name="name">Index set name.</param>
        /// <param name="maxsize">Maximum required size of this index set. If this is not known, use 0 and the index set will be expanded automatically when necessary.</param>
        /// <returns>Pointer to the new index set.</returns>
        /// @class XPRBprob
        /// @function newSet
        public XPRBindexSet newIndexSet(string name, int maxsize) {
            try
            {
                // A maxsize of 0 lets the native index set grow as needed.
                return new XPRBindexSet(DllImports.xbnewidxset_prob(prob_ref, name, maxsize), this);
            }
            finally
            {
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Defines a new index set.
        /// </summary>
        /// <param name="name">Index set name.</param>
        /// <returns>Pointer to the new index set.</returns>
        /// @class XPRBprob
        /// @function newSet
        public XPRBindexSet newIndexSet(string name) {
            try
            {
                return new XPRBindexSet(DllImports.xbnewidxset_prob(prob_ref, name, 0), this);
            }
            finally
            {
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Defines a new index set.
        /// </summary>
        /// <param name="maxsize"> Maximum required size of this index set. If this is not known, use 0 and the index set will be expanded automatically when necessary.</param>
        /// <returns>Pointer to the new index set.</returns>
        /// @class XPRBprob
        /// @function newSet
        public XPRBindexSet newIndexSet(int maxsize) {
            try
            {
                return new XPRBindexSet(DllImports.xbnewidxset_prob(prob_ref, null, maxsize), this);
            }
            finally
            {
                GC.KeepAlive(this);
            }
        }


        /// Stores the current solution as LP basis.
        /// <p>
        /// Stores the current solution as LP basis. This basis can be used in XPRBprob.loadBasis
        /// to warmstart the LP solver. Note that the basis will also be invalidated if
        /// more entities such as variables and constraints are added to the problem.
        /// </p>
        /// <p>
        ///
        /// \return Pointer to the newly created basis.
        /// </p>
        /// <p>
        ///
        /// %Class XPRBprob
        /// </p>
        /// <p>
        ///
        /// %Functions \ref BCL.XPRBprob.loadBasis
        /// </p>
        ///
        public XPRBbasis saveBasis()
        {
            try
            {
                // The basis is captured from the native problem at this moment. Adding entities
                // later invalidates it.
                return new XPRBbasis(prob_ref);
            }
            finally
            {
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Loads a basis as a MIP start.
        /// </summary>
        /// <param name="b"> A basis.</param>
        /// <returns>Returns zero if the basis was successfully loaded.</returns>
        /// <remarks>
        /// Loads a basis as a MIP start. Can be used to warmstart the LP solver after reoptimizations.
        /// </remarks>
        public unsafe int loadBasis(XPRBbasis b)
        {
            try
            {
                // Only the basis handle is passed. The problem handle is not needed by this native
                // call.
                return DllImports.xbloadbasis(b.VbasRef);
            }
            finally {
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Sets the direction of optimization for all objectives.
        /// </summary>
        /// <returns>0 if the direction is valid, 1 otherwise.</returns>
        /// <remarks>
        /// \ref xb_XPRB_MAXIM, or \ref xb_XPRB_MINIM
        /// </remarks>
        /// @class XPRBprob
        /// @function storeBasis
        public int clearDir()
        {
            try
            {
                return DllImports.xbcleardir_prob(prob_ref);
            }
            finally
            {
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Sets the direction of optimization for current objective.
        /// </summary>
        /// <param name="dir">Minimization or maximization indicator.</param>
        /// <returns>Returns 0 if the direction is valid, and 1 otherwise.</returns>
        /// <remarks>
        /// \ref xb_XPRB_MAXIM or  \ref xb_XPRB_MINIM
        /// </remarks>
        /// @class XPRBprob
        /// @function setSense
        public int setSense(int dir)
        {
            try{
                return DllImports.xbsetsense_prob(prob_ref, dir);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Gets the direction of optimization for current objective.
        /// </summary>
        /// <returns>Direction XPRB_MINIM, XPRB_MAXIM or 0 if none or error.</returns>
        /// <remarks>
        /// Gives the direction last set by XPRBprob.setSense, or XPRBprob.clearDir.
        /// \ref xb_XPRB_MAXIM or  \ref xb_XPRB_MINIM
        /// </remarks>
        /// @class XPRBprob
        /// @function getSense
        public int getSense()
        {
            try{
                return DllImports.xbgetsense_prob(prob_ref);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Gets the problem name.
        /// </summary>
        /// <returns> The problem name.</returns>
        /// @class XPRBprob
        /// @function getName
        public string getName()
        {
            try{
                // The native string is copied into a managed string. The native buffer is not
                // freed here.
                return Marshal.PtrToStringAnsi(DllImports.xbgetprobname_prob(prob_ref));
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Sets the problem name.
        /// </summary>
        /// <param name="newName">New problem name.</param>
        /// @class XPRBprob
        /// @function setName
        public void setName(string newName)
        {
            try{
                DllImports.xbsetprobname_prob(prob_ref, newName);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// While a debugger is attached this returns a fixed marker instead of calling into native
        /// code. The debugger evaluates ToString itself, and that would otherwise make native
        /// calls.
        /// </summary>
        public override string ToString()
        {
            if (Debugger.IsAttached)
            {
                return "BCL.XPRBprob.VS_DEBUG";
            }
            return getName();
        }

        /// Fixes global entities to integer values.
        /// <p>
        /// Fixes the value (XPRBvar.setLim, XPRBvar.setUp, XPRBvar.setLo, XPRBprob.setObj) of global entities of a MIP problem to values rounded
        /// to the nearest integer.
        /// </p>
        /// <p>
        ///
        /// \param[in] ifround Rounding block indication: \ref xb_logical
        ///            XB_TRUE, \ref xb_logical XB_FALSE.
        /// </p>
        /// <p>
        ///
        /// %Class XPRBprob
        /// </p>
        /// <p>
        ///
        /// %Functions \ref BCL.XPRBvar.setLim"XPRBvar.setLim",
        ///\ref BCL.XPRBvar.setUp"XPRBvar.setUp",
        ///\ref BCL.XPRBvar.setLo"XPRBvar.setLo",
        ///\ref BCL.XPRBprob.setObj"XPRBprob.setObj"
        /// </p>
        ///
        /// @class XPRBprob
        /// @function fixGlobals
        public void fixMIPEntities()
        {
            // Rounding is enabled by default.
            fixMIPEntities(true);
        }

        /// Fixes global entities to integer values.
        /// <p>
        /// Fixes the value (XPRBvar.setLim, XPRBvar.setUp, XPRBvar.setLo, XPRBprob.setObj) of global entities of a MIP problem to values rounded
        /// to the nearest integer.
        /// </p>
        /// <p>
        ///
        /// \param[in] ifround Rounding block indication: \ref xb_logical
        ///            XB_TRUE, \ref xb_logical XB_FALSE.
        /// </p>
        /// <p>
        ///
        /// %Class XPRBprob
        /// </p>
        /// <p>
        ///
        /// %Functions \ref BCL.XPRBvar.setLim"XPRBvar.setLim",
        ///\ref BCL.XPRBvar.setUp"XPRBvar.setUp",
        ///\ref BCL.XPRBvar.setLo"XPRBvar.setLo",
        ///\ref BCL.XPRBprob.setObj"XPRBprob.setObj"
        /// </p>
        ///
        /// @class XPRBprob
        /// @function fixMIPEntities
        public void fixMIPEntities(bool ifRound) {
            try
            {
                // The bool is mapped to the native 1/0 convention.
                DllImports.xbfixglobals_prob(prob_ref, ifRound ? 1 : 0);
            }
            finally
            {
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Exports a problem to the export file that is set in the settings.
        /// </summary>
        /// <param name="format">  File format in which the problem is to be saved.</param>
        /// <param name="filename">  File name; if name=null, the name that was set in the problem will be used.</param>
        /// <returns>Returns 0.</returns>
        /// <example>
        /// <code>
        /// prob.exportProb(3, "res.prt");
        ///  will export the current problem in an MPS format that is suitable for CoinUtils, and store the exported
        ///  prob in file res.prt.
        /// </code>
        /// </example>
        /// <remarks>
        /// format:  <br />
        /// B 1 print the current problem in binary (COIN only)<br />
        /// C 2 print the current problem in CPLEX LP format (CPLEX only)<br />
        /// M 3 print the current problem in MPS format (bnd cols rows) (MPS only)<br />
        /// M 4 QPS, MPS including quadratic parts (not COIN or CPLEX)
        /// </remarks>
        /// @class XPRBprob
        /// @function exportProb
        public int exportProb(int format, string filename)
        {
            try{
                return DllImports.xbexportprob_prob(prob_ref, format, filename);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Exports a problem to the default export file, using the problem name as filename.
        /// </summary>
        /// <returns>Returns 0.</returns>
        /// <remarks>
        /// The default export type is MPS. To use a different file type and filename you need
        /// to call the method XPRBprob::exportProb(int,string).
        /// </remarks>
        /// @class XPRBprob
        /// @function exportProb
        public int exportProb()
        {
            try{
                // The MPS format with a null filename, so the native library picks the file name.
                return DllImports.xbexportprob_prob(prob_ref, BCLconstant.XPRB_MPS, null);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Prints the problem to an .lst file.
        /// </summary>
        /// <param name="filename">Original problem file name; if name=null, the current problem name is taken followed by .lst.</param>
        /// <returns>Returns 0.</returns>
        /// @class XPRBprob
        /// @function writeDir
        public int writeDir(string filename)
        {
            try{
                return DllImports.xbwritedir_prob(prob_ref, filename);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Prints the problem matrix to a file.
        /// </summary>
        /// <returns>Returns 0 for success.</returns>
        /// <remarks>
        /// The file name equals the current problem name with the extension .mat.
        /// </remarks>
        /// @class XPRBprob
        /// @function loadMat
        public int loadMat()
        {
            try{
                return DllImports.xbloadmat_prob(prob_ref);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        ///  Loads a MIP solution.
        /// </summary>
        /// <param name="sol">Array of solution values. Value i is copied into the solution vector for optimizer column i-1. You may need to call provide more space in the array to copy auxiliary variables values to if ifopt is set to 0.</param>
        /// <param name="ncol">Number of elements available in the vector.</param>
        /// <param name="ifopt">Option flag: 1 only input of original problem variables, 0 original plus auxiliary variables input.</param>
        /// <returns>0 if the load was successful, non-zero otherwise.</returns>
        /// @class XPRBprob
        /// @function loadMIPSol
        public int loadMIPSol(double[] sol, int ncol, bool ifopt)
        {
            try{
                // ifopt is mapped to the native 1/0 flag. ncol must not exceed sol.Length.
                return DllImports.xbloadmipsol_prob(prob_ref, sol, ncol, ifopt ? 1 : 0);
            }
            finally{
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        ///  Loads a MIP solution.
        /// </summary>
        /// <param name="sol">Array of solution values. Value i is copied into the solution vector for optimizer column i-1. You may need to call provide more space in the array to copy auxiliary variables values to if ifopt is set to 0.</param>
        /// <param name="ncol">Number of elements available in the vector.</param>
        /// <returns>0 if the load was successful, non-zero otherwise.</returns>
        /// <remarks>
        /// The function assumes original problem and auxiliary columns are loaded (ifopt=0).
        /// </remarks>
        /// @class XPRBprob
        /// @function loadMIPSol
        public int loadMIPSol(double[] sol, int ncol)
        {
            try{
                // Fixed ifopt 0: original plus auxiliary columns.
                return DllImports.xbloadmipsol_prob(prob_ref, sol, ncol, 0);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Reads a line from a problem file.
        /// </summary>
        /// <param name="fileStreamIn">Pointer to the file.</param>
        /// <param name="maxlen">Maximum length of the line.</param>
        /// <param name="format">
        /// Format of the data to be read from the file.<br />
        /// \ref xb_string XB_STRING reads a string, this is not case sensitive.<br />
        /// \ref xb_integer XB_INTEGER reads an integer.
        /// </param>
        /// <param name="output">Pointer to a list of arrays to hold the read data.</param>
        /// <param name="numData">Size of the output array.</param>
        /// <returns></returns>
        public int XPRBreadarrline(StreamReader fileStreamIn, int maxlen, string format, out double[] output, int numData)
        {
            // The per-item format is repeated numData times. The last '}' is then located so any
            // text after it can be cut.
            string largerFormat = "";
            object[] items;
            int ncols = 0;
            // The per-item format is repeated numData times, so the scanner reads up to numData
            // items from the line.
            for (int i = 0; i < numData; i++)
                largerFormat += format;
            // Anything after the final '}' is dropped. For example, "{g} " repeated 3 times
            // becomes "{g} {g} {g}". A format with no '}' gives LastIndexOf -1, and Substring(0,
            // 0) then yields an empty format.
            largerFormat = largerFormat.Substring(0, largerFormat.LastIndexOf('}') + 1);
            ncols = XPRBreadline(fileStreamIn, maxlen, largerFormat, out items);
            // A negative count means end of file. output is set to null in that case.
            if (ncols < 0)
            {
                output = null;
                return ncols;
            }
            output = new double[ncols];
            for (int i = 0; i < ncols; i++)
            {
                // This unboxing cast throws if the scanner produced an item that is not a boxed
                // double.
                output[i] = (double)items[i];
            }
            return ncols;
        }
        /// <summary>
        /// Reads a line from a problem file.
        /// </summary>
        /// <param name="string">Pointer to the string.</param>
        /// <param name="maxlen">Maximum length of the line.</param>
        /// <param name="format">
        /// Format of the data to be read from the file.<br />
        /// \ref xb_string XB_STRING reads a string, this is not case sensitive.<br />
        /// \ref xb_integer XB_INTEGER reads an integer.
        /// </param>
        /// <param name="output">Pointer to a list of arrays to hold the read data.</param>
        /// <param name="numData">Size of the output array.</param>
        /// <returns></returns>
        public int XPRBreadarrline(StreamReader fileStreamIn, int maxlen, string format, out int[] output, int numData)
        {
            string largerFormat = "";
            object[] items;
            int ncols = 0;
            for (int i = 0; i < numData; i++)
                largerFormat += format;
            largerFormat = largerFormat.Substring(0, largerFormat.LastIndexOf('}') + 1);
            ncols = XPRBreadline(fileStreamIn, maxlen, largerFormat, out items);
            if (ncols < 0)
            {
                output = null;
                return ncols;
            }
            output = new int[ncols];
            for (int i = 0; i < ncols; i++)
            {
                // The unboxing cast requires each scanned item to be a boxed int.
                output[i] = (int)items[i];
            }
            return ncols;
        }

        /// <summary>
        /// Reads a line from a problem file.
        /// </summary>
        /// <param name="fileStreamIn">Pointer to the file.</param>
        /// <param name="maxlen">Maximum length of the line.</param>
        /// <param name="format">
        /// Format of the data to be read from the file.<br />
        /// \ref xb_string XB_STRING reads a string, this is not case sensitive.<br />
        /// \ref xb_integer XB_INTEGER reads an integer.
        /// </param>
        /// <param name="output">Pointer to a list of arrays to hold the read data.</param>
        /// <param name="numData">Size of the output array.</param>
        /// <returns></returns>
        public int XPRBreadarrline(StreamReader fileStreamIn, int maxlen, string format, out object[] output, int numData)
        {
            string largerFormat = "";
            for (int i = 0; i < numData; i++)
                largerFormat += format;
            largerFormat = largerFormat.Substring(0, largerFormat.LastIndexOf('}') + 1);
            // This overload returns the scanner's objects directly, without conversion.
            return XPRBreadline(fileStreamIn, maxlen, largerFormat, out output);
        }

        /// <summary>
        /// Reads a line from a problem file.
        /// </summary>
        /// <param name="string">Pointer to the string.</param>
        /// <param name="maxlen">Maximum length of the line.</param>
        /// <param name="format">
        /// Format of the data to be read from the file.<br />
        /// \ref xb_string XB_STRING reads a string, this is not case sensitive.<br />
        /// \ref xb_integer XB_INTEGER reads an integer.
        /// </param>
        /// <param name="output">Pointer to a list of arrays to hold the read data.</param>
        /// <param name="numData">Size of the output array.</param>
        /// <returns></returns>
        public int XPRBreadarrline(StreamReader fileStreamIn, int maxlen, string format, out string[] output, int numData)
        {
            string largerFormat = "";
            object[] items;
            int ncols = 0;
            for (int i = 0; i < numData; i++)
                largerFormat += format;
            largerFormat = largerFormat.Substring(0, largerFormat.LastIndexOf('}') + 1);
            ncols = XPRBreadline(fileStreamIn, maxlen, largerFormat, out items);
            if (ncols < 0)
            {
                output = null;
                return ncols;
            }
            output = new string[ncols];
            for (int i = 0; i < ncols; i++)
            {
                // Items that are not strings make this cast throw.
                output[i] = (string)items[i];
            }
            return ncols;
        }

        /// <summary>
        /// Reads a line from a problem file.
        /// </summary>
        /// <param name="fileStreamIn">Pointer to the first-line of the file.</param>
        /// <param name="maxlen">Maximum length of the line.</param>
        /// <param name="format">
        /// Format of the data to be read from the file.<br />
        /// \ref xb_string XB_STRING reads a string, this is not case sensitive.<br />
        /// \ref xb_integer XB_INTEGER reads an integer.
        /// </param>
        /// <param name="output">Pointer to a list of arrays to hold the read data.</param>
        /// <returns>Number of items read, or -1 at the end of the file.</returns>
        public int XPRBreadline(StreamReader fileStreamIn, int maxlen, string format, out object[] output)
        {

            string line = null;
            string joined = "";
            while (true)
            {
                // Reading stops at end of stream, and -1 signals end of file to the callers.
                if ((line = fileStreamIn.ReadLine()) == null)
                {
                    output = null;
                    return -1;
                }
                if (line.Length == 0) continue;
                // The line is truncated to maxlen before trimming. For example, with maxlen 5, "ab
                // cdefg" becomes "ab cd".
                line = line.Substring(0, line.Length >= maxlen ? maxlen : line.Length);
                line = line.Trim();
                // Lines starting with '!' are comment lines and are skipped entirely.
                if (line.StartsWith("!") || line.StartsWith("\r") || line.StartsWith("\n"))
                    continue;
                // Text from '!' onward is an inline comment and is dropped, and tabs become
                // spaces. Tabs are only converted on lines that had a comment.
                if (line.IndexOf('!') != -1)
                {
                    line = line.Remove(line.IndexOf('!'), line.Length - line.IndexOf('!'));
                    line = line.Replace('\t', ' ');
                    line = line.Trim();
                }
                // A trailing '&' continues the logical line onto the next one. For example, "1 2
                // &" followed by "3" is scanned as "1 2  3".
                if (!(line.EndsWith("&")))
                    break;
                else
                {
                    // Every '&' is replaced, not just the trailing one.
                    line = line.Replace('&', ' ');
                    joined += line;
                    line = null;
                }
            }
            // After a continuation the loop only exits on a non-continued line, so line is set
            // here. joined then holds all the joined pieces.
            joined += line;
            output = new Scanner().Scan(joined, format);

            // The number of items returned is the scanner's output length.
            return output.GetLength(0);

        }

        /// <summary>
        /// Tests whether a pointer type corresponds to anything.
        /// </summary>
        /// <returns>A logical value.</returns>
        public bool isValid()
        {
            // False after Dispose, because Dispose zeroes prob_ref.
            return prob_ref != IntPtr.Zero;
        }







        // SOLVING METHODS

        /// <summary>
        /// This method is obsolete. Please use lpOptimize and mipOptimize instead.
        /// </summary>
        /// <param name="alg"></param>
        /// <returns></returns>
        [Obsolete("Use lpOptimize and mipOptimize methods instead")]
        public int solve(string alg){
            try{
                return DllImports.xbsolve_prob(prob_ref, alg);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// This method is obsolete. Please use lpOptimize and mipOptimize instead.
        /// </summary>
        /// <returns></returns>
        [Obsolete("Use lpOptimize and mipOptimize methods instead")]
        public int solve() {
            try{
                return DllImports.xbsolve_prob(prob_ref, null);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// This method is obsolete. Please set sense and use lpOptimize or mipOptimize instead.
        /// </summary>
        /// <param name="alg"></param>
        /// <returns></returns>
        [Obsolete("Use setSense(BCLconstant.XPRB_MINIM) followed by lpOptimize and mipOptimize methods instead")]
        public int minim(string alg){
            try{
                return DllImports.xbminim_prob(prob_ref, alg);
            }
            finally{
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// This method is obsolete. Please set sense and use lpOptimize or mipOptimize instead.
        /// </summary>
        /// <returns></returns>
        [Obsolete("Use setSense(BCLconstant.XPRB_MINIM) followed by lpOptimize and mipOptimize methods instead")]
        public int minim(){
            try{
                return DllImports.xbminim_prob(prob_ref, null);
            }
            finally{
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// This method is obsolete. Please set sense and use lpOptimize or mipOptimize instead.
        /// </summary>
        /// <param name="alg"></param>
        /// <returns></returns>
        [Obsolete("Use setSense(BCLconstant.XPRB_MAXIM) followed by lpOptimize and mipOptimize methods instead")]
        public int maxim(string alg){
            try{
                return DllImports.xbmaxim_prob(prob_ref, alg);
            }
            finally{
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// This method is obsolete. Please set sense and use lpOptimize or mipOptimize instead.
        /// </summary>
        /// <returns></returns>
        [Obsolete("Use setSense(BCLconstant.XPRB_MAXIM) followed by lpOptimize and mipOptimize methods instead")]
        public int maxim() {
            try{
                return DllImports.xbmaxim_prob(prob_ref, null);
            }
            finally{
                GC.KeepAlive(this);
            }
        }







        /// <summary>
        /// Defines and solves the current problem as a Linear Program. The underlying Optimizer function XPRSlpoptimize is used.
        /// </summary>
        /// <returns></returns>
        [Obsolete("Deprecated since version 46.00, use the optimizer's .NET API instead.", false)]
        public int lpOptimise()
        {
            return lpOptimize();
        }

        /// <summary>
        /// Defines and solves the current problem as a Linear Program, passing algorithm info. The underlying Optimizer function XPRSlpoptimize is used.
        /// </summary>
        /// <returns></returns>
        /// <param name="alg"></param>
        [Obsolete("Deprecated since version 46.00, use the optimizer's .NET API instead.", false)]
        public int lpOptimise(string alg)
        {
            return lpOptimize(alg);
        }

        /// <summary>
        /// Defines and solves the current problem as a Linear Program. The underlying Optimizer function XPRSlpoptimize is used.
        /// </summary>
        /// <returns></returns>
        [Obsolete("Deprecated since version 46.00, use the optimizer's .NET API instead.", false)]
        public int lpOptimize(){
            // The empty string selects the native default algorithm.
            return lpOptimize("");
        }


        /// <summary>
        /// Defines and solves the current problem as a Linear Program, passing algorithm info. The underlying Optimizer function XPRSlpoptimize is used.
        /// </summary>
        /// <param name="alg"></param>
        /// <returns></returns>
        [Obsolete("Deprecated since version 46.00, use the optimizer's .NET API instead.", false)]
        public int lpOptimize(string alg){ 
            try{
                return DllImports.xblpoptimize_prob(prob_ref, alg);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Defines and solves the current problem as a Mixed Integer Program. The underlying Optimizer function XPRSmipoptimize is used.
        /// </summary>
        /// <returns></returns>
        [Obsolete("Deprecated since version 46.00, use the optimizer's .NET API instead.", false)]
        public int mipOptimise(){
            return mipOptimize();
        }

        /// <summary>
        /// Defines and solves the current problem as a Mixed Integer Program, passing algorithm info. The underlying Optimizer function XPRSmipoptimize is used.
        /// </summary>
        /// <param name="alg"></param>
        /// <returns></returns>
        [Obsolete("Deprecated since version 46.00, use the optimizer's .NET API instead.", false)]
        public int mipOptimise(string alg){
            return mipOptimize(alg);
        }

        /// <summary>
        /// Defines and solves the current problem as a Mixed Integer Program. The underlying Optimizer function XPRSmipoptimize is used.
        /// </summary>
        /// <returns></returns>
        [Obsolete("Deprecated since version 46.00, use the optimizer's .NET API instead.", false)]
        public int mipOptimize() {
            // The empty string selects the native default algorithm.
            return mipOptimize("");
        }

        /// <summary>
        /// Defines and solves the current problem as a Mixed Integer Program, passing algorithm info. The underlying Optimizer function XPRSmipoptimize is used.
        /// </summary>
        /// <param name="alg"></param>
        /// <returns></returns>
        [Obsolete("Deprecated since version 46.00, use the optimizer's .NET API instead.", false)]
        public int mipOptimize(string alg) {
            try{
                return DllImports.xbmipoptimize_prob(prob_ref, alg);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Gets the status of the current problem.
        /// </summary>
        /// <returns></returns>
        public int getProbStat()
        {
            try{
                return DllImports.xbgetprobstat_prob(prob_ref);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Gets the status of LP solution by the Optimizer. This method may only be called from within optimizer callbacks.
        /// </summary>
        /// <returns></returns>
        public int getLPStat()
        {
            try{
                return DllImports.xbgetlpstat_prob(prob_ref);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Gets the status of the MIP solution.
        /// </summary>
        /// <returns></returns>
        public int getMIPStat()
        {
            try{
                return DllImports.xbgetmipstat_prob(prob_ref);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// This method may only be called within callbacks. It retrieves variable and database information from the optimizer needed in nonlinear problems.
        /// </summary>
        /// <param name="synctype">The type of sync required: <br /> 
        /// \ref xb_B_XPRB_SV1A; Retrieve active set for current solution. <br /> 
        /// \ref xb_B_XPRB_SV1V; Retrieve primal set for current solution. <br /> 
        /// \ref xb_B_XPRB_SVDA; Retrieve active set for current dual solution. <br /> 
        /// \ref xb_B_XPRB_SVDV; Retrieve primal set for current dual solution. <br /> 
        /// \ref xb_B_XPRB_SVPV; Retrieve primal workspace. <br /> 
        /// \ref xb_B_XPRB_SVPD; Retrieve dual workspace. <br />
        /// \ref xb_B_XPRB_SInt; Retrieve solution of the LP or cut tree node from which the callback was called (CALLBACKFROMNODE = 1).
        /// </param>
        /// <returns></returns>
        public int sync(int synctype)
        {
            try{
                return DllImports.xbsync_prob(prob_ref, synctype);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// This function must be called at the start of an optimizer callback to initialize events defined in Optimizer code.
        /// </summary>
        /// <param name="optprob">The optimizer problem.</param>
        public void beginCB(Optimizer.XPRSprob optprob)
        {
            try{
                // The optimizer problem's raw pointer is passed. optprob itself is not kept alive
                // here.
                DllImports.xbbegincb_prob(prob_ref, optprob.ObjectPointer);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// This function must be called at the end of an optimizer callback to ensure events defined by the optimizer are synchronized with the model solution.
        /// </summary>
        public void endCB()
        {
            try{
                DllImports.xbendcb_prob(prob_ref);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Gets the objective function value of the global objective or of the objective used by the optimizer. For quadratic programming problems there are two objective functions: the global one (result of \ref BCL.XPRBprob.getObjVal, unscaled, with possible auxiliary constants) and the objective actually minimized by the optimizer if the problem is in convex quadratic form (result of \ref BCL.XPRBprob.qmatrix method XPRBexpr.get, scaled). Thus both XPRBprob.getObjVal and <TT>XPRBexpr.expr.eval</TT> must be used to get the complete and equivalent result corresponding to the best solution found.
        /// </summary>
        /// <returns></returns>
        public double getObjVal()
        {
            try{
                return DllImports.xbgetobjval_prob(prob_ref);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Gets the number of IIS.
        /// </summary>
        /// <returns>A number n, which is the number of IIS found.</returns>
        /// <remarks>
        /// <p>After an IIS search, this function gets the number of IIS found. 
        /// After looping from 0 to that number, one can call 
        /// <link linkend="fun.XPRBprob.getIIS.1">getIIS</link> to retrieve 
        /// the IIS information.
        ///</p>
        /// <p>
        /// NOTE: This function must come after a call to someSolveMethod 
        /// returns a 1 ("infeasible" status) or after a call to 
        /// <link linkend="fun.XPRBprob.sync">sync</link> thus ensuring that the solution 
        /// status is "infeasible.”
        ///</p>
        /// </remarks>
        /// @class prob
        public int getNumIIS()
        {
            try{
                return DllImports.xbgetnumiis_prob(prob_ref);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Owns native IIS memory. The Interlocked.Exchange in Dispose ensures a single free even
        /// when Dispose and the finalizer both run.
        /// </summary>
        private class IISMem : IDisposable {
            internal IntPtr ptr;
            internal IISMem(IntPtr ptr) {
                this.ptr = ptr;
            }
            internal IISMem() : this(IntPtr.Zero) {}
            public void Dispose() {
                IntPtr tempptr = Interlocked.Exchange(ref ptr, IntPtr.Zero);
                // Zero means the memory was never allocated or was already freed.
                if (tempptr == IntPtr.Zero) return;
                DllImports.xbfreeiismem(tempptr);
            }
            ~IISMem() {
                Dispose();
            }
        }

        /// <summary>
        /// Retrieves the variables and constraints in an IIS.
        /// </summary>
        /// <param name="vars">A list of XPRBvars</param>
        /// <param name="ctrs">A list of XPRBctrs</param>
        /// <remarks>
        /// NOTE: This function must come after a call to someSolveMethod 
        /// returns a 1 ("infeasible" status) or after a call to sync, 
        /// thus ensuring that the solution status is "infeasible".
        /// </remarks>
        /// @class prob
        public void getIIS(IList vars, IList ctrs) {
            // With null for soss, only variables and constraints are requested. IIS number 1 is
            // the default.
            getIIS(vars, ctrs, null, 1);
        }

        /// <summary>
        /// Retrieves the variables, constraints, and SOSs in an IIS.
        /// </summary>
        /// <param name="vars">A list of XPRBvars</param>
        /// <param name="ctrs">A list of XPRBctrs</param>
        /// <param name="soss">A list of XPRBsos</param>
        /// <remarks>
        /// NOTE: This function must come after a call to someSolveMethod 
        /// returns a 1 ("infeasible" status) or after a call to sync, 
        /// thus ensuring that the solution status is "infeasible".
        /// </remarks>
        /// @class prob
        public void getIIS(IList vars, IList ctrs, IList soss) {
            getIIS(vars, ctrs, soss, 1);
        }

        /// <summary>
        /// Get's the variables and constraints in a specific IIS.
        /// </summary>
        /// <param name="vars">A list of XPRBvars</param>
        /// <param name="ctrs">A list of XPRBctrs</param>
        /// <param name="num">
        /// Number indicating the IIS id from 1 to a maximum of 
        /// JSOLVE_IIS_MAX_TO_ASK. This ID comes from the namemap.
        /// </param>
        /// <remarks>
        ///  NOTE: This function must come after a call to someSolveMethod 
        /// returns a 1 ("infeasible" status) or after a call to sync, thus 
        ///  ensuring that the solution status is "infeasible".
        /// </remarks>
        /// @class prob
        public void getIIS(IList vars, IList ctrs, int num) {
            getIIS(vars, ctrs, null, num);
        }

        /// <summary>
        /// Retrieves the variables, constraints and SOSs of IIS number <c>num</c>; a null list is left out.
        /// </summary>
        /// @class prob
        public unsafe void getIIS(IList vars, IList ctrs, IList soss, int num) {
            IntPtr varRefs, ctrRefs, sosRefs;
            int nVars, nCtrs, nSoss;
            try{
                if (DllImports.xbgetmiis_prob(prob_ref, &varRefs, &nVars, &ctrRefs, &nCtrs, &sosRefs, &nSoss, num) != 0)
                    return;
                // The native arrays are freed when these holders are disposed.
                using (IISMem vm = new IISMem(varRefs), cm = new IISMem(ctrRefs), sm = new IISMem(sosRefs)) {
                    for (int i = 0; vars != null && i < nVars; i++)
                        vars.Add(new XPRBvar(((IntPtr*)varRefs)[i], this));
                    for (int i = 0; ctrs != null && i < nCtrs; i++)
                        ctrs.Add(new XPRBctr(((IntPtr*)ctrRefs)[i], this));
                    for (int i = 0; soss != null && i < nSoss; i++)
                        soss.Add(new XPRBsos(((IntPtr*)sosRefs)[i], this));
                }
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Retrieves the variable related to the input name.
        /// </summary>
        /// <param name="name">A string containing the variable name.</param>
        /// <returns>The XPRBvar returned.</returns>
        /// @class prob
        public XPRBvar getVarByName(string name) {
            try{
                // Unknown names still produce a wrapper. Whatever the native lookup returns
                // becomes its handle.
                return new XPRBvar(DllImports.xbgetbyname_prob(prob_ref, name, (int)BCLType.XB_XPRBvar), this);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Retrieves the constraint related to the input name.
        /// </summary>
        /// <param name="name">A string containing the constraint name.</param>
        /// <returns>The XPRBctr returned.</returns>
        /// @class prob
        public XPRBctr getCtrByName(string name) {
            try{
                return new XPRBctr(DllImports.xbgetbyname_prob(prob_ref, name, (int)BCLType.XB_XPRBctr), this);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Retrieves the SOS related to the input name.
        /// </summary>
        /// <param name="name">A string containing the SOS name.</param>
        /// <returns>The XPRBsos returned.</returns>
        /// @class prob
        public XPRBsos getSosByName(string name) {
            try{
                return new XPRBsos(DllImports.xbgetbyname_prob(prob_ref, name, (int)BCLType.XB_XPRBsos), this);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Retrieves the index set related to the input name.
        /// </summary>
        /// <param name="name">A string containing the index-set name.</param>
        /// <returns>The XPRBindexSet returned.</returns>
        /// @class prob
        public XPRBindexSet getIndexSetByName(string name) {
            try{
                return new XPRBindexSet(DllImports.xbgetbyname_prob(prob_ref, name, (int)BCLType.XB_XPRBindexSet), this);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// Defines an empty cut.
        /// <p>
        ///
        /// \param[in] id Identification number.
        /// </p>
        /// @class prob
        public XPRBcut newCut(int id)
        {
            try{
                // An empty cut defaults to type XB_G.
                return new XPRBcut(DllImports.xbnewcut_prob(prob_ref, (int)XPRBcutType.XB_G, id), this);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        public XPRBcut newCut(XPRBrelation ac, int id)
        {
            try{
                // The cut type is taken from the relation before the relation's terms are applied.
                return new XPRBcut(DllImports.xbnewcut_prob(prob_ref, ac.getType(), id), ac, this);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// Defines a new cut.
        /// <p>
        ///
        /// \param[in] ac Relation defining the inequality of the cut.
        /// </p>
        public XPRBcut newCut(XPRBrelation ac)
        {
            try{
                return new XPRBcut(DllImports.xbnewcut_prob(prob_ref, ac.getType(), 0), ac, this);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Deletes cut from the <TT>XPRBcutList</TT> in which it is stored. The cut is also destroyed.
        /// </summary>
        /// <returns>Number of other cuts remaining in memory. This number may be less than the number of cuts shown in a preceding listing.</returns>
        /// <remarks>
        /// <b><i>Please note that in .Net or Java the deletion is obsolete as the garbage collector takes care of deleting the objects!</i></b>
        /// </remarks>
        /// @class prob
        public int delCut(XPRBcut cut)
        {
            try{
                // The count is read before the wrapper is reset.
                int tmp = DllImports.xbdelcut(cut.getCRef());
                cut.reset();
                return tmp;
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// Sets cut mode.
        /// <p>
        ///
        /// \param[in] mode Tells whether cuts are to be added in both the
        ///            global and local cutpools in the subsequent MIP
        ///            reoptimization. Possible values are<br />
        ///            \ref xb_XPRB_CUT_AS_GLOBAL add cuts to global cutpool<br />
        ///            \ref xb_XPRB_CUT_AS_LOCAL add cuts to local
        ///            cutpool<br />
        ///            \ref xb_XPRB_CUT_AS_BOTH add cuts to both the
        ///            global and local cutpools<br />
        /// </p>
        /// @class prob
        public int setCutMode(int mode)
        {
            try{
                return DllImports.xbsetcutmode_prob(prob_ref, mode);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// Adds in cuts.
        /// <p>
        ///
        /// \param[in] cuts Array of cuts to be added.
        /// </p>
        /// <p>
        ///
        /// \param[in] num Number of cuts.
        /// </p>
        public int addCuts(XPRBcut[] cuts, int num){
            // Only the first num cuts are used, so num must not exceed cuts.Length. A null entry
            // throws.
            IntPtr[] refs = new IntPtr[num];
            for (int i=0; i<num; ++i) 
                refs[i] = cuts[i].getCRef();
            int ret = DllImports.xbaddcuts_prob(prob_ref, refs, num);
            // There is no try/finally here, so an exception while collecting the refs skips this
            // KeepAlive.
            GC.KeepAlive(this);
            return ret;
        }

        /// Defines a new solution.
        /// <p>
        /// Creates a new solution. The solution
        /// includes the values of all the variables in the model, not the optimizer
        /// problem. I.e. after loading the solution into the optimizer problem you
        /// will need to call \ref BCL.XPRBprob.sync to propagate the solution values
        /// for model variables to values for optimizer variables and slacks which
        /// were added internally in the conversion to matrix form.
        /// </p>
        /// <p>
        /// \returns XPRBsol Pointer to the new solution.
        /// </p>
        public XPRBsol newSol()
        {
            try{
                // The solution covers model variables. sync is needed to propagate it to optimizer
                // columns.
                return new XPRBsol(DllImports.xbnewsol_prob(prob_ref), this);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Deletes a solution.
        /// </summary>
        /// <remarks>
        /// <b><i>Please note that in .Net or Java the deletion is obsolete as the garbage collector takes care of deleting the objects!</i></b>
        /// </remarks>
        /// @class prob
        public void delSol(XPRBsol sol)
        {
            try{
                // The native solution is freed before the wrapper's handle is cleared.
                DllImports.xbdelsol(sol.getCRef());
                sol.reset();
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// Adds a MIP solution to be used by the problem optimizer.
        /// <p>
        ///
        /// \param[in] sol A MIP solution value.
        /// </p>
        /// <p>
        ///
        /// \param[in] name A solution name.
        /// </p>
        public void addMIPSol(XPRBsol sol, string name)
        {
            try{
                DllImports.xbaddmipsol_prob(prob_ref, sol.getCRef(), name);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Adds a MIP solution to be used by the problem optimizer.
        /// </summary>
        /// <param name="sol">A MIP solution value.</param>
        /// <tag>fun.XPRBprob.delSol</tag>
        /// @class prob
        public void addMIPSol(XPRBsol sol){
            // A null name leaves naming to the native library.
            addMIPSol(sol, null);
        }

        /// <summary>
        /// Prints the problem solution to a .sol file.
        /// </summary>
        /// @class prob
        public void writeSol(){
            // Empty strings are passed, not null, for the name and flags. How an empty name is
            // treated is up to the native library.
            writeSol("");
        }

        /// <summary>
        /// Prints the problem solution to an .sol file.
        /// </summary>
        /// <param name="fname">Original problem file name; if name=null, the current problem name is taken followed by .sol.</param>
        /// @class prob
        public void writeSol(string fname){
            writeSol(fname, "");
        }

        /// <summary>
        /// Prints the problem solution to an .sol file.
        /// </summary>
        /// <param name="fname">Original problem file name; if name=null, the current problem name is taken followed by .sol.</param>
        /// <param name="flags">
        /// Controls the output produced: <br />
        /// "h" output only the range of rows and columns included (header). <br />
        /// "n" output variable and constraint names. <br />
        /// "f" output all variables and constraints, even those with zero values (free). <br />
        /// "b" print only the problem basis.<br />
        /// Options may be combined as in "fhn".
        /// </param>
        /// @class prob
        public void writeSol(string fname, string flags){
            try{
                DllImports.xbwritesol_prob(prob_ref, fname, flags);
            }
            finally{
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Prints the problem solution to an .sol file in binary format.
        /// </summary>
        /// @class prob
        public void writeBinSol() {
            writeBinSol("");
        }

        /// <summary>
        /// Prints the problem solution to an .sol file in binary format.
        /// </summary>
        /// <param name="fname">Original problem file name; if name=null, the current problem name is taken followed by .sol.</param>
        /// @class prob
        public void writeBinSol(string fname){
            writeBinSol(fname, "");
        }

        /// <summary>
        /// Prints the problem solution to an .sol file in binary format.
        /// </summary>
        /// <param name="fname">Original problem file name; if name=null, the current problem name is taken followed by .sol.</param>
        /// <param name="flags">
        /// Controls the output produced: <br />
        /// "h" output only the range of rows and columns included (header). <br />
        /// "n" output variable and constraint names. <br />
        /// "f" output all variables and constraints, even those with zero values (free). <br />
        /// "b" print only the problem basis.<br />
        /// Options may be combined as in "fhn".
        /// </param>
        /// @class prob
        public void writeBinSol(string fname, string flags){
            try{
                DllImports.xbwritebinsol_prob(prob_ref, fname, flags);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Prints the problem solution to a .prt file.
        /// </summary>
        /// @class prob
        public void writePrtSol(){
            writePrtSol("");
        }

        /// <summary>
        /// Prints the problem solution to a .prt file.
        /// </summary>
        /// <param name="fname">Original problem file name; if name=null, the current problem name is taken followed by .prt.</param>
        /// @class prob
        public void writePrtSol(string fname){
            writePrtSol(fname, "");
        }

        /// <summary>
        /// Prints the problem solution to a .prt file.
        /// </summary>
        /// <param name="fname">Original problem file name; if name=null, the current problem name is taken followed by .prt.</param>
        /// <param name="flags">
        /// Controls the output produced: <br />
        /// "b" output only non-zero columns. <br />
        /// "f" output all variables and constraints, even those with zero values (free). <br />
        /// </param>
        /// @class prob
        public void writePrtSol(string fname, string flags){
            try{
                DllImports.xbwriteprtsol_prob(prob_ref, fname, flags);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Prints the problem solution to a .slx file.
        /// </summary>
        /// @class prob
        public void writeSlxSol(){
            writeSlxSol("");
        }

        /// <summary>
        /// Prints the problem solution to a .slx file.
        /// </summary>
        /// <param name="fname">Original problem file name; if name=null, the current problem name is taken followed by .slx.</param>
        /// @class prob
        public void writeSlxSol(string fname){
            writeSlxSol(fname, "");
        }

        /// <summary>
        /// Prints the problem solution to a .slx file.
        /// </summary>
        /// <param name="fname">Original problem file name; if name=null, the current problem name is taken followed by .slx.</param>
        /// <param name="flags">
        /// Controls the output produced: <br />
        /// "r" write the solution values in the textual 'native' format. <br />
        /// "m" write a solution in the default machine-readable format (slc). <br />
        /// </param>
        /// @class prob
        public void writeSlxSol(string fname, string flags){
            try{
                DllImports.xbwriteslxsol_prob(prob_ref, fname, flags);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Reads in a problem solution held in a .sol file in binary format.
        /// </summary>
        /// @class prob
        public void readBinSol() {
            readBinSol("");
        }


        /// <summary>
        /// Reads in a problem solution held in a .sol file in binary format.
        /// </summary>
        /// <param name="fname">Original problem file name; if null, the current problem name is taken followed by .sol.</param>
        /// @class prob
        public void readBinSol(string fname) {
            readBinSol(fname, "");
        }

        /// <summary>
        /// Reads in a problem solution held in a .sol file in binary format.
        /// </summary>
        /// <param name="fname">Original problem file name; if null, the current problem name is taken followed by .sol.</param>
        /// <param name="flags">
        /// Controls the output produced: <br />
        /// "r" reads the solution values in the textual 'native' format. <br />
        /// "m" reads a solution in the default machine-readable format (.slc). <br />
        /// </param>
        /// @class prob
        public void readBinSol(string fname, string flags) {
            try{
                DllImports.xbreadbinsol_prob(prob_ref, fname, flags);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Reads in a problem solution held in a .slx file.
        /// </summary>
        /// @class prob
        public void readSlxSol() {
            readSlxSol("");
        }

        /// <summary>
        /// Reads in a problem solution held in a .slx file.
        /// </summary>
        /// <param name="fname">Original problem file name; if null, the current problem name is taken followed by .slx.</param>
        /// @class prob
        public void readSlxSol(string fname) {
            readSlxSol(fname, "");
        }


        /// <summary>
        /// Reads in a problem solution held in a .slx file.
        /// </summary>
        /// <param name="fname">Original problem file name; if null, the current problem name is taken followed by .slx.</param>
        /// <param name="flags">
        /// Controls the output produced: <br />
        /// "n" reads the solution values in the new textual 'native' format. <br />
        /// "m" reads a solution in the default machine-readable format (slc). <br />
        /// </param>
        /// @class prob
        public void readSlxSol(string fname, string flags) {
            try{
                DllImports.xbreadslxsol_prob(prob_ref, fname, flags);
            }
            finally{
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Returns an enumerable iterator of all the constraints defined in the XPRBprob object.
        /// </summary>
        /// <returns>
        /// An enumerable iterator of XPRBctr objects.
        /// </returns>
        /// <example>
        /// <code>
        ///   foreach (XPRBctr ctr in prob.getCtrs()) {
        ///     Console.WriteLine(ctr.getRHS);
        ///   }
        /// </code>
        /// </example>
        public IEnumerable<XPRBctr> getCtrs()
        {
            // This enumerates lazily, starting from a zero handle. Each step asks native code for
            // the constraint after the previous one, and a zero handle ends the sequence by
            // returning null.
            return XPRB.iterNext<XPRBctr>(delegate(ref IntPtr ctr) {
                try{
                    // ctr is passed by ref, so the iterator keeps the cursor for the next call.
                    ctr = DllImports.xbgetnextctr_prob(this.getCRef(), ctr);
                    return ctr != IntPtr.Zero ? new XPRBctr(ctr, this) : null;
                }
                finally{
                    GC.KeepAlive(this);
                }
            });
        }

}

}
