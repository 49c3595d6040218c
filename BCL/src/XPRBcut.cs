/*
 * Wraps a native cut handle so that C# code can set a cut's relation, type, ID and terms through
 * the DllImports calls. Each method forwards cutRef, plus any variable or expression handles, to
 * one native function and then keeps prob alive with GC.KeepAlive until that call has returned.
 * assign and print turn any exception into a return value of 1, while the other methods let
 * exceptions propagate. The + and - operators append expressions to the cut in place and return
 * the same object.
 */
namespace BCL
{
    using System;

    /// <summary>
    /// Used to declare a cut
    /// </summary>
    /// <include file='docs.xml' path='doc/members/member[@name="T:XPRBcut"]/*' />
    public class XPRBcut
    {
        /// <summary>
        /// Native cut handle; zero means no cut, and only the constructors and reset write it.
        /// </summary>
        private IntPtr cutRef;
        /// <summary>
        /// Containing problem, held only so it stays reachable across native calls; the obsolete
        /// constructors leave it null.
        /// </summary>
        private XPRBprob prob;
        /**
         * for adding cuts in the node callback
         */
        /// <include file='docs.xml' path='doc/members/member[@name="M:XPRBcut.#ctor"]/*' />
        [Obsolete("always create XPRBctr with reference to XPRBprob")]
        public XPRBcut() { cutRef = IntPtr.Zero; }

        /// <include file='docs.xml' path='doc/members/member[@name="M:XPRBcut.#ctor_0"]/*' />
        [Obsolete("always create XPRBctr with reference to XPRBprob")]
        public XPRBcut(IntPtr c) { cutRef = c; }

        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.#ctor_1"]/*' />
        [Obsolete("always create XPRBctr with reference to XPRBprob")]
        public XPRBcut(IntPtr c, XPRBrelation cut) { cutRef = c; assign(cut); }

        /// <summary>
        /// Starts with a zero handle, and no member sets one later, so isValid stays false for this
        /// object.
        /// </summary>
        public XPRBcut(XPRBprob p)
        {
            cutRef = IntPtr.Zero;
            prob = p;
        }
        /// <summary>
        /// Stores the handle without a zero check, so isValid may be false right after
        /// construction.
        /// </summary>
        public XPRBcut(IntPtr c, XPRBprob p) { cutRef = c; prob = p; }
        /// <summary>
        /// Both the handle and prob are set before assign runs, because assign passes cutRef and
        /// keeps prob alive.
        /// </summary>
        public XPRBcut(IntPtr c, XPRBrelation cut, XPRBprob p) { cutRef = c; prob = p; assign(cut); }

        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.getCRef"]/*' />
        public IntPtr getCRef() { return cutRef; }
        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.isValid"]/*' />
        public bool isValid() { return cutRef != IntPtr.Zero; }
        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.assign"]/*' />
        public int assign(XPRBrelation cut)
        {
            // Unlike XPRBctr.assign, this returns a status: 0 once the native call returns and 1
            // if it throws.
            try
            {
                // The native return value is ignored, so a call that does not throw always yields
                // 0.
                DllImports.xbsetcut(cutRef, cut.expr, cut.qrtype);
                return 0;
            }
            catch (Exception) { return 1; }
            finally
            {
                GC.KeepAlive(cut);
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.reset"]/*' />
        public void reset() { cutRef = IntPtr.Zero; }

        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.print"]/*' />
        public int print()
        {
            // Any exception during printing gives 1 instead of propagating.
            try
            {
                return DllImports.xbprintcut(cutRef);
            }
            catch (Exception) { return 1; }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.ToString_2"]/*' />
        public override string ToString() { return "CUT" + getID(); }

        /*
         * for (re)setting a cut (with data transfer)
         */
        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.getRHS"]/*' />
        public double getRHS()
        {
            try
            {
                return DllImports.xbgetcutrhs(cutRef);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.setType"]/*' />
        public int setType(int type)
        {
            try
            {
                // The type code is passed through unchanged and the native status is returned.
                return DllImports.xbsetcuttype(cutRef, type);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }
        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.getType"]/*' />
        public int getType()
        {
            try
            {
                return DllImports.xbgetcuttype(cutRef);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }
        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.setID"]/*' />
        public int setID(int type)
        {
            try
            {
                // The parameter, though named type, is passed to xbsetcutid as the cut's ID.
                return DllImports.xbsetcutid(cutRef, type);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }
        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.getID"]/*' />
        public int getID()
        {
            try
            {
                // ToString builds its text from this value, for example ID 7 gives "CUT7".
                return DllImports.xbgetcutid(cutRef);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.setTerm"]/*' />
        public int setTerm(XPRBvar var, double val)
        {
            try
            {
                // A null var throws at var.getvarRef() before the native call.
                return DllImports.xbsetcutterm(cutRef, var.getvarRef(), val);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }
        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.setTerm"]/*' />
        public int setTerm(double val, XPRBvar var)
        {
            try
            {
                return DllImports.xbsetcutterm(cutRef, var.getvarRef(), val);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }
        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.setTerm_0"]/*' />
        public int setTerm(XPRBvar var)
        {
            try
            {
                // Uses a coefficient of 1.0, so setTerm(x) equals setTerm(x, 1.0).
                return DllImports.xbsetcutterm(cutRef, var.getvarRef(), 1.0);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }
        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.setTerm_1"]/*' />
        public int setTerm(double val)
        {
            try
            {
                // Passes a zero variable handle together with the value, with no variable
                // attached.
                return DllImports.xbsetcutterm(cutRef, IntPtr.Zero, val);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }
        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.addTerm"]/*' />
        public int addTerm(XPRBvar var, double val)
        {
            try
            {
                // Goes through xbaddcutterm, not xbsetcutterm; the native status is returned
                // unchanged.
                return DllImports.xbaddcutterm(cutRef, var.getvarRef(), val);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }
        public int addTerm(double val, XPRBvar var)
        {
            try
            {
                // Identical to the overload above, with the arguments in the other order.
                return DllImports.xbaddcutterm(cutRef, var.getvarRef(), val);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }
        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.addTerm_0"]/*' />
        public int addTerm(XPRBvar var)
        {
            try
            {
                return DllImports.xbaddcutterm(cutRef, var.getvarRef(), 1.0);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }
        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.addTerm_1"]/*' />
        public int addTerm(double val)
        {
            try
            {
                // A zero variable handle is sent together with val, as in setTerm(double).
                return DllImports.xbaddcutterm(cutRef, IntPtr.Zero, val);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }
        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.delTerm"]/*' />
        public int delTerm(XPRBvar var)
        {
            try
            {
                // Deletes the term for var's handle; a null var throws before the native call.
                return DllImports.xbdelcutterm(cutRef, var.getvarRef());
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }
        /// <include file='docs.xml' path='doc/members/member[@name="M:bcl-sharp-cs.XPRBcut.add"]/*' />
        public void add(XPRBexpr l)
        {
            // Appends l's expression to the cut in place and drops the native status; l is kept
            // alive until the call has returned.
            DllImports.xbappcut(cutRef, l.expr);
            GC.KeepAlive(l);
            GC.KeepAlive(prob);
        }
        /// <include file='docs.xml' path='doc/members/member[@name="M:BCL.XPRBcut.op_Addition(BCL.XPRBcut,BCL.XPRBexpr)"]/*' />
        public static XPRBcut operator +(XPRBcut lhs, XPRBexpr l)
        {
            // Changes lhs in place and returns it, so the result and lhs are the same object.
            lhs.add(l);
            return lhs;
        }
        /// <include file='docs.xml' path='doc/members/member[@name="M:BCL.XPRBcut.op_Subtraction(BCL.XPRBcut,BCL.XPRBexpr)"]/*' />
        public static XPRBcut operator -(XPRBcut lhs, XPRBexpr l)
        {
            // Appends a negated copy of l, so cut - e adds -e to the cut and leaves e unchanged.
            lhs.add(-l);
            return lhs;
        }
    }
}
