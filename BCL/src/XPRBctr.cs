/*
 * Wraps one native constraint handle so that C# code can build, edit and query a constraint
 * through the DllImports calls. Each method passes ctrRef, plus any variable or expression
 * handles, straight to one native function and returns its result unchanged, apart from bool
 * conversions and null checks. After each native call the method passes prob to GC.KeepAlive, so
 * the containing problem object stays reachable until the call has returned. The + and - operators
 * append expressions to the constraint in place and return the same object. getTerms and getQTerms
 * read the terms one at a time through a cursor that the native side hands back on each step.
 */
namespace BCL
{
    using System;
    using System.Runtime.InteropServices;

    /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]/*' />
    public class XPRBctr
    {
        /// <summary>
        /// Containing problem, kept only so that each method can hold it alive across its native
        /// call; the obsolete constructors leave it null.
        /// </summary>
        private XPRBprob prob;
        /// <summary>
        /// Native constraint handle; zero means no constraint. Only the constructors and reset
        /// write it.
        /// </summary>
        private IntPtr ctrRef;

        #region Constructors...
        /// <summary>
        /// Leaves prob null and the handle zero, and no member sets a non-zero handle later, so
        /// this object always reports isValid false.
        /// </summary>
        [Obsolete("always create XPRBctr with reference to XPRBprob")]
        public XPRBctr() { ctrRef = IntPtr.Zero; }
        /**
         * Create a XPRBctr with a reference to the containing XPRBprob
         * @param prob The containing problem
         */
        public XPRBctr(XPRBprob prob)
        {
            // No member of this class sets a non-zero handle after construction, so a constraint
            // built this way stays invalid.
            this.ctrRef = IntPtr.Zero;
            this.prob = prob;
        }
        [Obsolete("always create XPRBctr with reference to XPRBprob")]
        public XPRBctr(IntPtr c) { ctrRef = c; }
        /**
         * Wrap a constraint with containing XPRBprob
         * @param c The XPRS handle to wrap
         * @param prob The containing problem
         */
        public XPRBctr(IntPtr c, XPRBprob prob)
        {
            // Takes the handle as given with no zero check, unlike the constructors that also take
            // a relation.
            this.ctrRef = c;
            this.prob = prob;
        }

        [Obsolete("always create XPRBctr with reference to XPRBprob")]
        public XPRBctr(IntPtr c, XPRBrelation ctr)
        {
            // The exception is built before the check but thrown only when the handle is zero, so
            // a zero handle never reaches assign.
            var ex = new BCLExceptions("No constraint reference found.");
            // ctrRef must be set before assign, because assign passes ctrRef to the native call.
            if (c == IntPtr.Zero) { throw ex; } ctrRef = c; assign(ctr);
        }
        /**
         * Wrap a constraint with containing XPRBprob and assign a relation
         * @param c The XPRS handle to wrap
         * @param ctr The relation to assign to the constraint
         * @param prob The containing problem
         */
        public XPRBctr(IntPtr c, XPRBrelation ctr, XPRBprob prob)
        {
            var ex = new BCLExceptions("No constraint reference found.");
            // The handle is stored before assign runs for the same reason, and prob is stored only
            // after assign has returned.
            if (c == IntPtr.Zero) { throw ex; } ctrRef = c; assign(ctr); this.prob = prob;
        }
        #endregion

        #region Methods...
        /*************************************************************************
         * XPRBassign - assign/change the constraint expression
         *    Parameters:
         *       ctr : the constraint object
         *************************************************************************/
        public void assign(XPRBrelation ctr)
        {
            // Replaces the constraint's expression and relation type with those held by ctr; the
            // native return value is discarded and any exception propagates.
            DllImports.xbsetctr(ctrRef, ctr.expr, ctr.qrtype);
            // Keeps the relation object reachable until its expression handle has been used by the
            // native call.
            GC.KeepAlive(ctr);
            GC.KeepAlive(prob);
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="getctrRef"]/*' />
        public IntPtr getctrRef() { return ctrRef; }
        /// <summary>
        /// Only clears this wrapper's handle and makes no native call, so other wrappers holding
        /// the same handle are unaffected.
        /// </summary>
        public void reset() { ctrRef = IntPtr.Zero; }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="print"]/*' />
        public int print()
        {
            // Any exception from the native print is turned into a return value of 1, and the
            // finally block still runs.
            try
            {
                return DllImports.xbprintctr(ctrRef);
            }
            catch (Exception) { return 1; }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="getCRef"]/*' />
        public IntPtr getCRef() { return ctrRef; }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="isValid"]/*' />
        public bool isValid() { return ctrRef != IntPtr.Zero; }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="getRHS"]/*' />
        public double getRHS()
        {
            // Same shape as the getters below: return the native value directly, and in finally
            // keep prob alive whether the call returns or throws.
            try
            {
                return DllImports.xbgetrhs(ctrRef);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="getRowNum"]/*' />
        public int getRowNum()
        {
            try
            {
                return DllImports.xbgetrownum(ctrRef);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="getType"]/*' />
        public int getType()
        {
            try
            {
                // Returns the native type code as a raw int, with no mapping to named values.
                return DllImports.xbgetctrtype(ctrRef);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="getSlack"]/*' />
        public double getSlack()
        {
            try
            {
                return DllImports.xbgetslack(ctrRef);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="getAct"]/*' />
        public double getAct()
        {
            try
            {
                return DllImports.xbgetact(ctrRef);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="getDual"]/*' />
        public double getDual()
        {
            try
            {
                return DllImports.xbgetdual(ctrRef);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="getRNG"]/*' />
        public double getRNG(int rngtype)
        {
            try
            {
                // rngtype is forwarded unchanged; the kinds of range it selects are decided on the
                // native side.
                return DllImports.xbgetctrrng(ctrRef, rngtype);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="setType"]/*' />
        public int setType(int type)
        {
            try
            {
                return DllImports.xbsetctrtype(ctrRef, type);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="setRange"]/*' />
        public int setRange(double low, double up)
        {
            try
            {
                return DllImports.xbsetrange(ctrRef, low, up);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="setModCut"]/*' />
        public int setModCut(bool m)
        {
            try
            {
                // The bool becomes 1 for true and 0 for false, which is the form the native setter
                // takes.
                return DllImports.xbsetmodcut(ctrRef, m ? 1 : 0);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="isModCut"]/*' />
        public bool isModCut()
        {
            try
            {
                // Any non-zero native result counts as true; for example 2 gives true and only 0
                // gives false.
                return DllImports.xbgetmodcut(ctrRef) == 0 ? false : true;
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="setDelayed"]/*' />
        public int setDelayed(bool d)
        {
            try
            {
                return DllImports.xbsetdelayed(ctrRef, d ? 1 : 0);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="isDelayed"]/*' />
        public bool isDelayed()
        {
            try
            {
                return DllImports.xbgetdelayed(ctrRef) == 0 ? false : true;
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="setIncludeVars"]/*' />
        public void setIncludeVars(bool i)
        {
            // Unlike the other setters, this one returns nothing and drops the native status, and
            // it has no try/finally, so KeepAlive is skipped if the call throws.
            DllImports.xbsetincvars(ctrRef, i ? 1 : 0);
            GC.KeepAlive(prob);
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="getIncludeVars"]/*' />
        public bool isIncludeVars()
        {
            try
            {
                return DllImports.xbgetincvars(ctrRef) == 0 ? false : true;
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="setIndicator"]/*' />
        public int setIndicator(int dir, ref XPRBvar var)
        {
            try
            {
                // The variable's handle comes from var.getCRef(); passing it by ref does not
                // change it here.
                return DllImports.xbsetindicator(ctrRef, dir, var.getCRef());
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="setIndicator_0"]/*' />
        public int setIndicator(ref XPRBvar var, int dir)
        {
            try
            {
                // Same native call as the overload above, with the arguments only reordered.
                return DllImports.xbsetindicator(ctrRef, dir, var.getCRef());
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="setIndicator_1"]/*' />
        public int setIndicator(int dir)
        {
            try
            {
                // Passes a zero handle in place of a variable.
                return DllImports.xbsetindicator(ctrRef, dir, IntPtr.Zero);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="isIndicator"]/*' />
        public bool isIndicator()
        {
            try
            {
                // Folds the native indicator value into a bool; getIndicator below returns the
                // same value unchanged.
                return DllImports.xbgetindicator(ctrRef) == 0 ? false : true;
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="getIndicator"]/*' />
        public int getIndicator()
        {
            try
            {
                return DllImports.xbgetindicator(ctrRef);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="getIndVar"]/*' />
        public XPRBvar getIndVar()
        {
            // Builds a new XPRBvar around the returned handle on each call, so two calls give two
            // distinct wrapper objects.
            return new XPRBvar(DllImports.xbgetindvar(ctrRef));
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="getName"]/*' />
        public string getName()
        {
            try
            {
                // Converts the native ANSI string into a managed string; a zero pointer gives
                // null.
                return Marshal.PtrToStringAnsi(DllImports.xbgetctrname(ctrRef));
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="size"]/*' />
        public int size
        {
            get
            {
                try
                {
                    // The count comes straight from the native side on every read; nothing is
                    // cached.
                    return DllImports.xbgetctrsize(ctrRef);
                }
                finally
                {
                    GC.KeepAlive(prob);
                }
            }
        }

        // equiv to getName();
        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="ToString"]/*' />
        public override string ToString() { return getName(); }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="getRange"]/*' />
        public int getRange(out double lw, out double up)
        {
            try
            {
                // Returns the native status and delivers both bounds through the out parameters.
                return DllImports.xbgetrange(ctrRef, out lw, out up);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="getRangeL"]/*' />
        public double getRangeL()
        {
            double l, u;
            // Drops the native status and keeps only the lower bound.
            DllImports.xbgetrange(ctrRef, out l, out u);
            GC.KeepAlive(prob);
            return l;
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="getRangeU"]/*' />
        public double getRangeU()
        {
            double l, u;
            // Drops the native status and keeps only the upper bound.
            DllImports.xbgetrange(ctrRef, out l, out u);
            GC.KeepAlive(prob);
            return u;
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="addTerm"]/*' />
        public int addTerm(XPRBvar var, double val)
        {
            try
            {
                // A null var throws NullReferenceException at var.getvarRef() before any native
                // call is made.
                return DllImports.xbaddterm(ctrRef, var.getvarRef(), val);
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
                return DllImports.xbaddterm(ctrRef, var.getvarRef(), val);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }
        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="addTerm_2"]/*' />
        public int addTerm(XPRBvar var)
        {
            try
            {
                // Uses a coefficient of 1.0, so addTerm(x) equals addTerm(x, 1.0).
                return DllImports.xbaddterm(ctrRef, var.getvarRef(), 1.0);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="addTerm_0"]/*' />
        public int addTerm(double val)
        {
            try
            {

                // Passes a zero variable handle together with the value, with no variable
                // attached.
                return DllImports.xbaddterm(ctrRef, IntPtr.Zero, val);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }
        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="addTerm_1"]/*' />
        public int addTerm(XPRBvar var1, XPRBvar var2, double val)
        {
            try
            {
                // Quadratic term: the two variable handles and the coefficient go to xbaddqterm
                // instead of xbaddterm.
                return DllImports.xbaddqterm(ctrRef, var1.getvarRef(), var2.getvarRef(), val);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="setTerm"]/*' />
        public int setTerm(XPRBvar var, double val)
        {
            try
            {
                // Goes through xbsetterm, not xbaddterm, and as with addTerm a null var throws
                // before the native call.
                return DllImports.xbsetterm(ctrRef, var.getvarRef(), val);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }
        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="setTerm"]/*' />
        public int setTerm(XPRBvar var)
        {
            try
            {
                return DllImports.xbsetterm(ctrRef, var.getvarRef(), 1.0);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="setTerm"]/*' />
        public int setTerm(double val, XPRBvar var)
        {
            try
            {
                return DllImports.xbsetterm(ctrRef, var.getvarRef(), val);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="setTerm"]/*' />
        public int setTerm(double val)
        {
            try
            {
                // Passes a zero variable handle, as addTerm(double) does.
                return DllImports.xbsetterm(ctrRef, IntPtr.Zero, val);
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="delTerm"]/*' />
        public int delTerm(XPRBvar var)
        {
            try
            {
                // Removes the term for var's handle; the native status is returned unchanged.
                return DllImports.xbdelterm(ctrRef, var.getvarRef());
            }
            finally
            {
                GC.KeepAlive(prob);
            }
        }
        /// <summary>
        /// Appends l's expression to the constraint in place; the native status is discarded.
        /// </summary>
        public void add(XPRBexpr l)
        {
            DllImports.xbappctr(ctrRef, l.expr);
            GC.KeepAlive(l);
            GC.KeepAlive(prob);
        }
        /// <summary>
        /// The operators change lhs itself and return it, so c + e changes c even when the result
        /// is not assigned back.
        /// </summary>
        public static XPRBctr operator +(XPRBctr lhs, XPRBexpr rhs)
        {
            lhs.add(rhs);
            return lhs;
        }
        /// <summary>
        /// The expression is changed in place, the same way as by the + operators.
        /// </summary>
        public static XPRBctr operator -(XPRBctr lhs, XPRBexpr rhs)
        {
            // Subtraction appends a negated copy of the expression; rhs itself is left unchanged.
            lhs.add(-rhs);
            return lhs;
        }
        public static XPRBctr operator +(XPRBctr lhs, XPRBvar v)
        {
            lhs.add(new XPRBexpr(v));
            return lhs;
        }
        public static XPRBctr operator -(XPRBctr lhs, XPRBvar v)
        {
            // Wraps v in a new expression and negates it, so c - x appends the term x with
            // coefficient -1.
            lhs.add(new XPRBexpr(v).neg());
            return lhs;
        }

        public static XPRBctr operator +(XPRBctr lhs, XPRBterm t)
        {
            lhs.add(new XPRBexpr(t));
            return lhs;
        }
        public static XPRBctr operator -(XPRBctr lhs, XPRBterm t)
        {
            lhs.add(new XPRBexpr(t).neg());
            return lhs;
        }
        public static XPRBctr operator +(XPRBctr lhs, double d)
        {
            // The constant is built as a term of d on a freshly constructed XPRBvar, and the
            // resulting expression is then appended as a whole.
            XPRBvar unit = new XPRBvar();
            lhs.add(new XPRBexpr(new XPRBterm(d, unit)));
            return lhs;
        }
        public static XPRBctr operator -(XPRBctr lhs, double d)
        {
            XPRBvar unit = new XPRBvar();
            lhs.add(new XPRBexpr(new XPRBterm(d, unit)).neg());
            return lhs;
        }

        /// <summary>
        /// Reads one linear term per call; memo is the cursor returned by the previous step, and
        /// the native call replaces it.
        /// </summary>
        private XPRBterm nextTerm(ref IntPtr memo)
        {
            double coef;
            IntPtr varptr;
            // The native side returns the next cursor and fills in the term's variable handle and
            // coefficient.
            memo = DllImports.xbgetnextterm(getctrRef(), memo, out varptr, out coef);
            // A zero cursor after the call marks the end and gives null; otherwise coef and varptr
            // are wrapped, for example 3.5 and handle h give XPRBterm(3.5, var(h)).
            try { return memo == IntPtr.Zero ? null : new XPRBterm(coef, new XPRBvar(varptr)); }
            finally
            {
                GC.KeepAlive(prob);
            }
        }

        private XPRBqterm nextQTerm(ref IntPtr memo)
        {
            IntPtr v1, v2;
            double coef;
            // Like nextTerm, but each step yields one quadratic term with both variable handles and its
            // coefficient.
            memo = DllImports.xbgetnextqterm(getctrRef(), memo, out v1, out v2, out coef);
            // A zero cursor gives null as the end marker, in the same way as nextTerm.
            try { return memo == IntPtr.Zero ? null : new XPRBqterm(coef, new XPRBvar(v1), new XPRBvar(v2)); }
            finally
            {
                GC.KeepAlive(prob);
            }
        }
        #endregion


        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="getCoefficient"]/*' />
        public double getCoefficient(XPRBvar var)
        {
            // A null var maps to a zero handle instead of throwing, unlike addTerm and setTerm.
            IntPtr v = var is null ? IntPtr.Zero : var.getvarRef();
            try { return DllImports.xbgetcoeff(ctrRef, v); }
            finally
            {
                GC.KeepAlive(prob);
            }
        }
        /// <include file='docs.xml' path='BCL/class[@name="XPRBctr"]//*[@name="getCoefficient_0"]/*' />
        public double getCoefficient(XPRBvar var1, XPRBvar var2)
        {

            // Each variable is checked for null on its own, so either one may be null and is then
            // passed as a zero handle.
            IntPtr v1 = var1 is null ? IntPtr.Zero : var1.getvarRef();
            IntPtr v2 = var2 is null ? IntPtr.Zero : var2.getvarRef();
            try { return DllImports.xbgetqcoeff(ctrRef, v1, v2); }
            finally
            {
                GC.KeepAlive(prob);
            }
        }
        /// <summary>
        /// Gets a collection of XPRBterms for the linear terms of this constraint
        /// </summary>
        /// <returns>
        /// XPRBterm
        /// </returns>
        public System.Collections.Generic.IEnumerable<XPRBterm> getTerms()
        {
            // Terms are read lazily through the cursor in nextTerm, so changing the constraint while
            // iterating affects what later steps return.
            return XPRB.iterNext(this.nextTerm);
        }

        /// <summary>
        /// return the quadratic terms of this constraint
        /// </summary>
        public System.Collections.Generic.IEnumerable<XPRBqterm> getQTerms()
        {
            // Hands the quadratic cursor step to XPRB.iterNext, in the same way that getTerms
            // hands over nextTerm.
            return XPRB.iterNext(this.nextQTerm);
        }
    }
}
