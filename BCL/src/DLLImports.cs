/*
 * Exposes the native "xprs" modelling library to managed code as static calls on opaque IntPtr
 * handles. xbnewprob yields the problem handle that the _prob calls take first. Those calls return
 * further handles for variables, arrays, constraints, cuts, SOS, index sets, solutions and
 * expressions, which then flow into the per-object get, set, add and del calls. Results come back
 * as an int or double return value, as out or ref parameters the native side fills, or as raw
 * string pointers the caller converts. Several resources appear in create and release pairs:
 * xbslinit or xbslinitdn with xbslfinish, xbnewprob with xbdelprob_prob, xbnewsol_prob with
 * xbdelsol, xbsavebasis_prob with xbloadbasis and xbdelbasis, and xbexpr2str with xbfree2str.
 * XPRB_MKVER at the end is a pure managed helper.
 */
using System;
using System.Runtime.InteropServices;

namespace BCL
{
    /// <summary>
    /// Flat binding layer over the native "xprs" library. It holds only static members and is never
    /// instantiated. Each private impl_ extern has a public wrapper of the same name without the
    /// prefix. Every wrapper makes exactly one native call inside a DllImportInvocation scope. The
    /// using block disposes that scope when the call returns and also when it throws, so scope
    /// entry and exit always pair up. Callers should go through the wrappers and not reach the
    /// impl_ externs directly, or the call runs outside any invocation scope.
    /// </summary>
    internal abstract class DllImports
    {
        /// <summary>
        /// Callback shape the native side calls back into for the delvar hook. The last two
        /// arguments are IntPtr, so they are pointer-width on every platform, not fixed 32-bit
        /// values. A delegate instance handed to native code is only a function pointer to the
        /// native side. The caller must keep a managed reference alive for as long as the
        /// registration stands, or the garbage collector can reclaim it and the native call lands
        /// on freed code.
        /// </summary>
        public delegate void DelVarDllDelegate(IntPtr prob, IntPtr vContext, IntPtr XBvar, IntPtr len);

        /// <summary>
        /// Error callback signature: two int codes followed by a message string that the runtime
        /// marshals for the managed handler. The same rule on keeping the delegate reachable
        /// applies as for every delegate passed to native code here.
        /// </summary>
        public delegate void ErrorDllDelegate(IntPtr prob, IntPtr vContext, int arg1, int arg2, string msg);

        /// <summary>
        /// Passed only to impl_xbslinitdn, as the third callback. It receives an exit code and a
        /// message string.
        /// </summary>
        public delegate void ExitOnErrorCbDllDelegate(int exitCode, string msg);

        /// <summary>
        /// Both memory callbacks take a pointer-width size. A size_t value therefore arrives
        /// without truncation on 64-bit processes.
        /// </summary>
        public delegate void MemoryAllocationDllDelegate(IntPtr sz);

        /// <summary>
        /// Passed to xbslinitdn as shrinkcb, right next to the allocation callback. It has the same
        /// single IntPtr size parameter, so one managed method shape can serve both, with the size
        /// read through ToInt64 when it may exceed 32 bits.
        /// </summary>
        public delegate void MemoryDeallocationDllDelegate(IntPtr sz);

        /// <summary>
        /// Message callback signature used by impl_xbdefcbmsg_prob. The delegate must stay
        /// referenced on the managed side while it is registered.
        /// </summary>
        public delegate void MessageDllDelegate(IntPtr prob, IntPtr vContext, string msg);

        /// <summary>
        /// Every extern below uses CharSet.Ansi, which converts each string argument to a
        /// null-terminated ANSI copy for the duration of the call. Characters the active code page
        /// cannot represent are replaced, so names outside that code page do not round-trip.
        /// ExactSpelling = false lets the runtime also try the entry name with an "A" suffix on
        /// Windows when the plain name is not found. The library name "xprs" has no extension; the
        /// runtime adds the platform's own prefix and suffix when probing for it. The trailing
        /// IntPtr p is passed through untouched to the native side.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBdefcbmsg", ExactSpelling = false)]
        internal static extern int impl_xbdefcbmsg_prob(IntPtr prob, MessageDllDelegate message, IntPtr p);

        /// <summary>
        /// The error delegate is turned into a native function pointer when this call is made. The
        /// marshaller keeps the delegate alive only while this call runs and not while it stays
        /// registered. p crosses as a raw pointer value that managed code never reads.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBdefcberr", ExactSpelling = false)]
        internal static extern int impl_xbdefcberr_prob(IntPtr prob, ErrorDllDelegate error, IntPtr p);

        /// <summary>
        /// Registers the delvar hook. DelVarDllDelegate delivers XBvar and len as IntPtr, so a
        /// handler that treats len as a count must convert it itself, for example with ToInt32 when
        /// the value is known to fit.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBdefcbdelvar", ExactSpelling = false)]
        internal static extern int impl_xbdefcbdelvar_prob(IntPtr prob, DelVarDllDelegate delvar, IntPtr p);

        /// <summary>
        /// The message is copied to a temporary null-terminated ANSI buffer that the runtime frees
        /// when the call returns. The native side therefore cannot hold on to that pointer
        /// afterwards. A null message is passed as a null pointer.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBprint", ExactSpelling = false)]
        internal static extern int impl_xbprint_prob(IntPtr prob, string msg);

        /// <summary>
        /// The out double marshals as the address of a single double. Native code sees a pointer to
        /// exactly one value, not to a managed array.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBaddarrterm", ExactSpelling = false)]
        internal static extern int impl_xbaddarrterm(IntPtr ctr, IntPtr tv, out double tc);

        /// <summary>
        /// Same marshalling as impl_xbaddarrterm: a pointer to one double.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBaddcutarrterm", ExactSpelling = false)]
        internal static extern int impl_xbaddcutarrterm(IntPtr cut, IntPtr tv, out double tc);

        /// <summary>
        /// The managed array is marshalled as a pointer to its first element, with num given
        /// separately as the count. num must not exceed cta.Length, because the native side reads
        /// num pointers from that address.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBaddcuts", ExactSpelling = false)]
        internal static extern int impl_xbaddcuts_prob(IntPtr prob, IntPtr[] cta, int num);

        /// <summary>
        /// Has the same argument shape as impl_xbaddterm: two handles by value and a coefficient.
        /// The only difference on the managed side is the native entry point it binds.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBaddcutterm", ExactSpelling = false)]
        internal static extern int impl_xbaddcutterm(IntPtr lct, IntPtr var, double coeff);

        /// <summary>
        /// name goes through the ANSI conversion used by every string here. Two names that differ
        /// only in characters the active code page cannot represent can therefore arrive at the
        /// native side as the same bytes.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBaddidxel", ExactSpelling = false)]
        internal static extern int impl_xbaddidxel(IntPtr idx, string name);

        /// <summary>
        /// Unlike the arrterm bindings, tc here is a double[] marshalled as a pointer to its first
        /// element. The native side receives no length for it.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBaddsosarrel", ExactSpelling = false)]
        internal static extern int impl_xbaddsosarrel(IntPtr sos, IntPtr tv, double[] tc);

        /// <summary>
        /// reference is a plain double passed by value. Unlike impl_xbaddsosarrel, no array and no
        /// pointer are involved, so there is nothing to pin.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBaddsosel", ExactSpelling = false)]
        internal static extern int impl_xbaddsosel(IntPtr sos, IntPtr lv, double reference);

        /// <summary>
        /// Linear counterpart of impl_xbaddqterm. It takes one variable handle where the quadratic
        /// form takes two, and the coefficient still travels by value.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBaddterm", ExactSpelling = false)]
        internal static extern int impl_xbaddterm(IntPtr lct, IntPtr var, double coeff);

        /// <summary>
        /// Both arguments are handles passed by value, and the int return is the only outcome the
        /// caller sees. impl_xbsetarrvarel is the indexed variant that also takes an int ndx.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBapparrvarel", ExactSpelling = false)]
        internal static extern int impl_xbapparrvarel(IntPtr tvar, IntPtr var);

        /// <summary>
        /// Takes only the problem handle and reports through its int return.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBcleardir", ExactSpelling = false)]
        internal static extern int impl_xbcleardir_prob(IntPtr prob);

        /// <summary>
        /// Quadratic form of impl_xbaddterm with two variable handles and one coefficient. Nothing
        /// on the managed side compares var1 with var2, so passing the same handle twice is
        /// forwarded as is.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBaddqterm", ExactSpelling = false)]
        internal static extern int impl_xbaddqterm(IntPtr ctr, IntPtr var1, IntPtr var2, double coeff);

        /// <summary>
        /// IntPtr is a value type, so this call cannot reset the caller's tvar. Any copy of the
        /// handle kept elsewhere still holds the old pointer value after the call.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBdelarrvar", ExactSpelling = false)]
        internal static extern int impl_xbdelarrvar(IntPtr tvar);

        /// <summary>
        /// The basis is passed as a raw void** and so requires an unsafe context. The same pointer
        /// type is returned by impl_xbsavebasis_prob and accepted by impl_xbloadbasis.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBdelbasis", ExactSpelling = false)]
        internal unsafe extern static void impl_xbdelbasis(void** basis);

        /// <summary>
        /// lct is copied in by value, so the caller's variable keeps its pointer value after
        /// deletion. Clearing it to IntPtr.Zero is up to the caller.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBdelctr", ExactSpelling = false)]
        internal static extern int impl_xbdelctr(IntPtr lct);

        /// <summary>
        /// Cut deletion. It passes its handle by value in the same way as impl_xbdelctr.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBdelcut", ExactSpelling = false)]
        internal static extern int impl_xbdelcut(IntPtr lct);

        /// <summary>
        /// The signature carries only lct and var and no coefficient, so the term to remove is
        /// identified by the variable handle alone.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBdelcutterm", ExactSpelling = false)]
        internal static extern int impl_xbdelcutterm(IntPtr lct, IntPtr var);

        /// <summary>
        /// Takes the handle produced by impl_xbnewprob. Delegates registered for this problem
        /// through the defcb calls are separate managed objects, and this call does nothing to
        /// release them on the managed side.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBdelprob", ExactSpelling = false)]
        internal static extern int impl_xbdelprob_prob(IntPtr prob);

        /// <summary>
        /// SOS deletion by handle; only the int return reports the result.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBdelsos", ExactSpelling = false)]
        internal static extern int impl_xbdelsos(IntPtr sos);

        /// <summary>
        /// Removes one element identified by its variable handle. It is the counterpart in naming
        /// of impl_xbaddsosel, which also takes a reference double.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBdelsosel", ExactSpelling = false)]
        internal static extern int impl_xbdelsosel(IntPtr sos, IntPtr var);

        /// <summary>
        /// Linear-term removal for constraints. impl_xbdelcutterm has the same two-handle shape for
        /// cuts.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBdelterm", ExactSpelling = false)]
        internal static extern int impl_xbdelterm(IntPtr lct, IntPtr var);

        /// <summary>
        /// Takes only the array handle. Its name pairs with impl_xbnewarrvar_prob and
        /// impl_xbapparrvarel.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBendarrvar", ExactSpelling = false)]
        internal static extern int impl_xbendarrvar(IntPtr tvar);

        /// <summary>
        /// format is a plain int. BCLconstant defines XPRB_LP as 1 and XPRB_MPS as 2 for file
        /// formats. filename is ANSI-converted, so a path with characters outside the active code
        /// page may not reach the native side intact.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBexportprob", ExactSpelling = false)]
        internal static extern int impl_xbexportprob_prob(IntPtr prob, int format, string filename);

        /// <summary>
        /// Takes no problem handle, so it acts library-wide rather than per problem.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBfinish", ExactSpelling = false)]
        internal static extern int impl_xbslfinish();

        /// <summary>
        /// Both arguments travel by value and c is not range-checked on the managed side. A value
        /// such as XPRB_INFINITY (1e+20) is forwarded like any other.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBfixvar", ExactSpelling = false)]
        internal static extern int impl_xbfixvar(IntPtr lv, double c);

        /// <summary>
        /// Returns double results directly, so any native error signal has to come through the
        /// value itself or through the registered error callback.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetact", ExactSpelling = false)]
        internal static extern double impl_xbgetact(IntPtr ctr);

        /// <summary>
        /// Returns a raw native pointer to a string rather than a managed string. The caller
        /// converts it, for example with Marshal.PtrToStringAnsi. IntPtr.Zero must be checked for
        /// before converting.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetarrvarname", ExactSpelling = false)]
        internal static extern IntPtr impl_xbgetarrvarname(IntPtr tvar);

        /// <summary>
        /// Returns the size directly as an int rather than through an out parameter.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetarrvarsize", ExactSpelling = false)]
        internal static extern int impl_xbgetarrvarsize(IntPtr tvar);

        /// <summary>
        /// Each out double marshals as its own pointer to one double. C# treats lbd and ubd as
        /// assigned after the call whatever the native side did, so the int result is where success
        /// must be checked.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetbounds", ExactSpelling = false)]
        internal static extern int impl_xbgetbounds(IntPtr var, out double lbd, out double ubd);

        /// <summary>
        /// The type argument selects what kind of object is looked up by name. The result is a raw
        /// handle that can be IntPtr.Zero.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetbyname", ExactSpelling = false)]
        internal static extern IntPtr impl_xbgetbyname_prob(IntPtr prob, string name, int type);

        /// <summary>
        /// The result is declared IntPtr, so the marshaller neither copies nor frees the native
        /// text. Had the return type been string, the runtime would try to free the returned buffer
        /// after copying it.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetctrname", ExactSpelling = false)]
        internal static extern IntPtr impl_xbgetctrname(IntPtr ctr);

        /// <summary>
        /// what selects the quantity. BCLconstant's XPRB_UPACT to XPRB_LCOST, codes 0 to 5, are the
        /// range selectors. The double result carries no separate status.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetctrrng", ExactSpelling = false)]
        internal static extern double impl_xbgetctrrng(IntPtr ctr, int what);

        /// <summary>
        /// The type comes back as a bare int. BCLconstant's sense codes XPRB_N to XPRB_R run 0 to
        /// 4, and XPRBrel.EQ, LEQ and GEQ equal 3, 1 and 2.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetctrtype", ExactSpelling = false)]
        internal static extern int impl_xbgetctrtype(IntPtr ctr);

        /// <summary>
        /// Returns the constraint size as an int, with no out parameters.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetctrsize", ExactSpelling = false)]
        internal static extern int impl_xbgetctrsize(IntPtr ctr);

        /// <summary>
        /// Getter matching impl_xbsetcutid in name. Both sides use a plain int.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetcutid", ExactSpelling = false)]
        internal static extern int impl_xbgetcutid(IntPtr ct);

        /// <summary>
        /// Returns the value as a double directly, so no status code accompanies it.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetcutrhs", ExactSpelling = false)]
        internal static extern double impl_xbgetcutrhs(IntPtr ct);

        /// <summary>
        /// XPRBcutType.XB_G is defined as BCLconstant.XPRB_G, which is 2. A returned 2 compares
        /// equal to that member after a cast to the enum.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetcuttype", ExactSpelling = false)]
        internal static extern int impl_xbgetcuttype(IntPtr ct);

        /// <summary>
        /// Double result returned directly, like impl_xbgetact and impl_xbgetslack.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetdual", ExactSpelling = false)]
        internal static extern double impl_xbgetdual(IntPtr ctr);

        /// <summary>
        /// Looks up by name but returns an int rather than a handle. The name is ANSI-converted as
        /// everywhere in this class.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetidxel", ExactSpelling = false)]
        internal static extern int impl_xbgetidxel(IntPtr idx, string name);

        /// <summary>
        /// i is an int passed by value. The result is a raw native string pointer that may be
        /// IntPtr.Zero.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetidxelname", ExactSpelling = false)]
        internal static extern IntPtr impl_xbgetidxelname(IntPtr idx, int i);

        /// <summary>
        /// Raw pointer result. Convert it only after checking for IntPtr.Zero.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetidxsetname", ExactSpelling = false)]
        internal static extern IntPtr impl_xbgetidxsetname(IntPtr idx);

        /// <summary>
        /// Returns the set size as an int.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetidxsetsize", ExactSpelling = false)]
        internal static extern int impl_xbgetidxsetsize(IntPtr idx);

        /// <summary>
        /// One out double, marshalled as a pointer to a single value. impl_xbsetlim goes the other
        /// way and passes c by value.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetlim", ExactSpelling = false)]
        internal static extern int impl_xbgetlim(IntPtr var, out double lim);

        /// <summary>
        /// The int arrives unmapped. BCLconstant names the LP status values 1 to 8, XPRB_LP_OPTIMAL
        /// to XPRB_LP_NONCONVEX, so for example a 2 matches XPRB_LP_INFEAS.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetlpstat", ExactSpelling = false)]
        internal static extern int impl_xbgetlpstat_prob(IntPtr prob);

        /// <summary>
        /// BCLconstant's MIP status codes run 0 to 7. A returned 6 matches XPRB_MIP_OPTIMAL and a 4
        /// matches XPRB_MIP_SOLUTION.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetmipstat", ExactSpelling = false)]
        internal static extern int impl_xbgetmipstat_prob(IntPtr prob);

        /// <summary>
        /// Getter paired in name with impl_xbsetmodcut; both use a plain int.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetmodcut", ExactSpelling = false)]
        internal static extern int impl_xbgetmodcut(IntPtr lct);

        /// <summary>
        /// Returns a count as an int. impl_xbgetmiis_prob takes an int numiis along with its
        /// pointer arguments.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetnumiis", ExactSpelling = false)]
        internal static extern int impl_xbgetnumiis_prob(IntPtr prob);

        /// <summary>
        /// Double result returned directly, with no status code beside it.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetobjval", ExactSpelling = false)]
        internal static extern double impl_xbgetobjval_prob(IntPtr prob);

        /// <summary>
        /// Raw pointer to the name. impl_xbsetprobname_prob is the setter, and it takes a managed
        /// string.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetprobname", ExactSpelling = false)]
        internal static extern IntPtr impl_xbgetprobname_prob(IntPtr prob);

        /// <summary>
        /// Status returned as a bare int.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetprobstat", ExactSpelling = false)]
        internal static extern int impl_xbgetprobstat_prob(IntPtr prob);

        /// <summary>
        /// Two out doubles, each marshalled as a pointer to one value. impl_xbsetrange passes the
        /// same pair by value.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetrange", ExactSpelling = false)]
        internal static extern int impl_xbgetrange(IntPtr lct, out double low, out double up);

        /// <summary>
        /// Double returned directly for one variable handle.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetrcost", ExactSpelling = false)]
        internal static extern double impl_xbgetrcost(IntPtr lvar);

        /// <summary>
        /// Double returned directly for one constraint handle.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetrhs", ExactSpelling = false)]
        internal static extern double impl_xbgetrhs(IntPtr ctr);

        /// <summary>
        /// Returns an int row number. impl_xbgetcolnum is its variable-side counterpart.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetrownum", ExactSpelling = false)]
        internal static extern int impl_xbgetrownum(IntPtr ctr);

        /// <summary>
        /// Compare the result with BCLconstant's XPRB_MAXIM (1) and XPRB_MINIM (0).
        /// impl_xbsetsense_prob passes the same int codes the other way.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetsense", ExactSpelling = false)]
        internal static extern int impl_xbgetsense_prob(IntPtr prob);

        /// <summary>
        /// Double returned directly for one constraint handle.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetslack", ExactSpelling = false)]
        internal static extern double impl_xbgetslack(IntPtr ctr);

        /// <summary>
        /// Double returned directly for one variable handle.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetsol", ExactSpelling = false)]
        internal static extern double impl_xbgetsol(IntPtr lvar);

        /// <summary>
        /// Raw pointer result. It is not converted or freed here.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetsosname", ExactSpelling = false)]
        internal static extern IntPtr impl_xbgetsosname(IntPtr sos);

        /// <summary>
        /// BCLconstant defines XPRB_S1 as 0 and XPRB_S2 as 1.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetsostype", ExactSpelling = false)]
        internal static extern int impl_xbgetsostype(IntPtr sos);

        /// <summary>
        /// Library-wide query with no problem handle.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgettime", ExactSpelling = false)]
        internal static extern int impl_xbgettime();

        /// <summary>
        /// Raw pointer result. It is never freed by the marshaller because the return type is
        /// IntPtr.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetvarname", ExactSpelling = false)]
        internal static extern IntPtr impl_xbgetvarname(IntPtr var);

        /// <summary>
        /// what takes the same 0 to 5 range selectors as impl_xbgetctrrng, XPRB_UPACT to
        /// XPRB_LCOST.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetvarrng", ExactSpelling = false)]
        internal static extern double impl_xbgetvarrng(IntPtr lvar, int what);

        /// <summary>
        /// BCLconstant's variable type codes run from XPRB_PL (0) to XPRB_SI (5), with XPRB_BV at
        /// 1.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetvartype", ExactSpelling = false)]
        internal static extern int impl_xbgetvartype(IntPtr var);

        /// <summary>
        /// Returns a raw native version string. XPRB_VERSION in BCLconstant is a separate managed
        /// constant, and nothing here compares the two.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetversion", ExactSpelling = false)]
        internal static extern IntPtr impl_xbgetversion();

        /// <summary>
        /// Converts a BCL problem handle into the underlying optimiser problem handle, returned as
        /// a raw pointer.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetXPRSprob", ExactSpelling = false)]
        internal static extern IntPtr impl_xbgetsprob_prob(IntPtr prob);

        /// <summary>
        /// impl_xbslinit and impl_xbslinitdn both initialise the library. The dn variant
        /// additionally registers the memory callbacks and the exit-on-error callback.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBinit", ExactSpelling = false)]
        internal static extern int impl_xbslinit();

        /// <summary>
        /// Both expression handles go by value and an expression handle comes back.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBassignexpr", ExactSpelling = false)]
        internal static extern IntPtr impl_xbassignexpr(IntPtr tlsto, IntPtr tlsfrom);

        /// <summary>
        /// This entry point name is lower-case and has no XPRB prefix. It is resolved exactly as
        /// spelt, with the same ANSI fallback rule as the others. All three delegates must outlive
        /// the library session, because native code may call them at any later point.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "xbslinitdn", ExactSpelling = false)]
        internal static extern int impl_xbslinitdn(MemoryAllocationDllDelegate growcb, MemoryDeallocationDllDelegate shrinkcb, ExitOnErrorCbDllDelegate exitcb);

        /// <summary>
        /// Accepts the void** produced by impl_xbsavebasis_prob.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBloadbasis", ExactSpelling = false)]
        internal unsafe extern static int impl_xbloadbasis(void** basis);

        /// <summary>
        /// Takes only the problem handle and reports through its int return.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBloadmat", ExactSpelling = false)]
        internal static extern int impl_xbloadmat_prob(IntPtr prob);

        /// <summary>
        /// alg is ANSI-converted, and null is passed as a null pointer.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBmaxim", ExactSpelling = false)]
        internal static extern int impl_xbmaxim_prob(IntPtr prob, string alg);

        /// <summary>
        /// Same shape as impl_xbmaxim_prob: a problem handle plus an alg string.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBminim", ExactSpelling = false)]
        internal static extern int impl_xbminim_prob(IntPtr prob, string alg);

        /// <summary>
        /// Another single-double out parameter, marshalled as a pointer to one value.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBnewarrsum", ExactSpelling = false)]
        internal static extern IntPtr impl_xbnewarrsum_prob(IntPtr prob, string name, IntPtr tv, out double tc, int qtype, double rhs);

        /// <summary>
        /// Creates nbvar variables in one call and returns a handle to the array as a whole.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBnewarrvar", ExactSpelling = false)]
        internal static extern IntPtr impl_xbnewarrvar_prob(IntPtr prob, int nbvar, int type, string name, double lob, double upb);

        /// <summary>
        /// qrtype is a plain int. XPRBrel maps EQ, LEQ and GEQ to 3, 1 and 2, and XPRB_N (0) and
        /// XPRB_R (4) complete the sense codes.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBnewctr", ExactSpelling = false)]
        internal static extern IntPtr impl_xbnewctr_prob(IntPtr prob, string name, int qrtype);

        /// <summary>
        /// Unlike impl_xbnewctr_prob it takes no name, only two ints. mtype is the same parameter
        /// name impl_xbsetcutid uses.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBnewcut", ExactSpelling = false)]
        internal static extern IntPtr impl_xbnewcut_prob(IntPtr prob, int qrtype, int mtype);

        /// <summary>
        /// Cut counterpart of impl_xbnewprec_prob: takes the same v1, dur, v2 arguments plus mtype.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBnewcutprec", ExactSpelling = false)]
        internal static extern IntPtr impl_xbnewcutprec_prob(IntPtr prob, IntPtr v1, double dur, IntPtr v2, int mtype);

        /// <summary>
        /// Cut form of impl_xbnewsum_prob. It drops the name and adds mtype.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBnewcutsum", ExactSpelling = false)]
        internal static extern IntPtr impl_xbnewcutsum_prob(IntPtr prob, IntPtr tv, int qrtype, double rhs, int mtype);

        /// <summary>
        /// maxsize is a plain int and is not validated on the managed side.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBnewidxset", ExactSpelling = false)]
        internal static extern IntPtr impl_xbnewidxset_prob(IntPtr prob, string name, int maxsize);

        /// <summary>
        /// v1 and v2 are variable handles and dur is a double. All three go by value along with the
        /// ANSI name.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBnewprec", ExactSpelling = false)]
        internal static extern IntPtr impl_xbnewprec_prob(IntPtr prob, string name, IntPtr v1, double dur, IntPtr v2);

        /// <summary>
        /// The only creation call without a prob argument. Its result is the handle that every
        /// _prob call takes first. A name of null marshals as a null char pointer.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBnewprob", ExactSpelling = false)]
        internal static extern IntPtr impl_xbnewprob(string name);

        /// <summary>
        /// type is a plain int. BCLconstant's XPRB_S1 and XPRB_S2 are 0 and 1.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBnewsos", ExactSpelling = false)]
        internal static extern IntPtr impl_xbnewsos_prob(IntPtr prob, string name, int type);

        /// <summary>
        /// Takes both an array handle and a constraint handle, alongside the same name and type as
        /// impl_xbnewsos_prob.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBnewsosrc", ExactSpelling = false)]
        internal static extern IntPtr impl_xbnewsosrc_prob(IntPtr prob, string name, int type, IntPtr tvar, IntPtr ctr);

        /// <summary>
        /// tc here is a single double passed by value. This differs from impl_xbaddsosarrel, which
        /// takes a double array, and from impl_xbnewarrsum_prob, which takes an out double.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBnewsosw", ExactSpelling = false)]
        internal static extern IntPtr impl_xbnewsosw_prob(IntPtr prob, string name, int type, IntPtr tvar, double tc);

        /// <summary>
        /// Returns a solution handle. impl_xbdelsol takes it back.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBnewsol", ExactSpelling = false)]
        internal static extern IntPtr impl_xbnewsol_prob(IntPtr prob);

        /// <summary>
        /// Takes the handle from impl_xbnewsol_prob. The caller's IntPtr copy is left unchanged.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBdelsol", ExactSpelling = false)]
        internal static extern int impl_xbdelsol(IntPtr sol);

        /// <summary>
        /// Stores val against a variable handle within a solution. All arguments go by value.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetsolvar", ExactSpelling = false)]
        internal static extern int impl_xbsetsolvar(IntPtr sol, IntPtr var, double val);

        /// <summary>
        /// Removes by variable handle alone; no value is needed.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBdelsolvar", ExactSpelling = false)]
        internal static extern int impl_xbdelsolvar(IntPtr sol, IntPtr var);

        /// <summary>
        /// val is an out double, marshalled as a pointer to one value. Test the int result before
        /// relying on it.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetsolvar", ExactSpelling = false)]
        internal static extern int impl_xbgetsolvar(IntPtr sol, IntPtr var, out double val);

        /// <summary>
        /// Returns the size as an int.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetsolsize", ExactSpelling = false)]
        internal static extern int impl_xbgetsolsize(IntPtr sol);

        /// <summary>
        /// tv is a handle, and qrtype and rhs are plain values. The name is ANSI-converted.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBnewsum", ExactSpelling = false)]
        internal static extern IntPtr impl_xbnewsum_prob(IntPtr prob, string name, IntPtr tv, int qrtype, double rhs);

        /// <summary>
        /// lob and upb are plain doubles. XPRB_INFINITY in BCLconstant is 1e+20, the named constant
        /// for an unbounded side.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBnewvar", ExactSpelling = false)]
        internal static extern IntPtr impl_xbnewvar_prob(IntPtr prob, int type, string name, double lob, double upb);

        /// <summary>
        /// Print call. The int return is the only output to managed code.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBprintarrvar", ExactSpelling = false)]
        internal static extern int impl_xbprintarrvar(IntPtr av);

        /// <summary>
        /// Print call for a constraint handle.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBprintctr", ExactSpelling = false)]
        internal static extern int impl_xbprintctr(IntPtr lc);

        /// <summary>
        /// [In, Out] copies the array contents in both directions, so values the native side writes
        /// into sol are visible to the caller afterwards. A double[] is blittable, so the runtime
        /// pins it for the call instead of copying it. ncol is the count the native side uses and
        /// should not exceed sol.Length.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBloadmipsol", ExactSpelling = false)]
        internal static extern int impl_xbloadmipsol_prob(IntPtr prob, [In, Out] double[] sol, int ncol, int ifopt);

        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBaddmipsol", ExactSpelling = false)]
        internal static extern int impl_xbaddmipsol_prob(IntPtr prob, IntPtr sol, string name);

        /// <summary>
        /// Print call for a cut handle.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBprintcut", ExactSpelling = false)]
        internal static extern int impl_xbprintcut(IntPtr lc);

        /// <summary>
        /// Print call for an index-set handle.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBprintidxset", ExactSpelling = false)]
        internal static extern int impl_xbprintidxset(IntPtr idx);

        /// <summary>
        /// Print call for the whole problem.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBprintprob", ExactSpelling = false)]
        internal static extern int impl_xbprintprob_prob(IntPtr prob);

        /// <summary>
        /// Print call for an SOS handle.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBprintsos", ExactSpelling = false)]
        internal static extern int impl_xbprintsos(IntPtr ls);

        /// <summary>
        /// Print call for a variable handle.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBprintvar", ExactSpelling = false)]
        internal static extern int impl_xbprintvar(IntPtr var);

        /// <summary>
        /// Print call for a solution handle.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBprintsol", ExactSpelling = false)]
        internal static extern int impl_xbprintsol(IntPtr sol);

        /// <summary>
        /// Declared void, so this call gives no status code back. The same applies to
        /// impl_xbappcut, impl_xbappctr, impl_xbsetsos, impl_xbappsos and impl_xbsetcut.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetctr", ExactSpelling = false)]
        internal static extern void impl_xbsetctr(IntPtr lct, IntPtr tls, int type);

        /// <summary>
        /// Declared void, so a failure cannot be seen through the return value here.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBappcut", ExactSpelling = false)]
        internal static extern void impl_xbappcut(IntPtr lct, IntPtr tls);

        /// <summary>
        /// Void like impl_xbappcut, so there is no status code to check.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBappctr", ExactSpelling = false)]
        internal static extern void impl_xbappctr(IntPtr lct, IntPtr tls);

        /// <summary>
        /// Returns an int column number. impl_xbgetrownum is its constraint-side counterpart.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetcolnum", ExactSpelling = false)]
        internal static extern int impl_xbgetcolnum(IntPtr var);

        /// <summary>
        /// dstat is a plain int. impl_xbgetdelayed reads the same setting back.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetdelayed", ExactSpelling = false)]
        internal static extern int impl_xbsetdelayed(IntPtr lct, int dstat);

        /// <summary>
        /// dir is an int and varref is a variable handle. impl_xbgetindicator and impl_xbgetindvar
        /// read the two parts back separately.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetindicator", ExactSpelling = false)]
        internal static extern int impl_xbsetindicator(IntPtr lct, int dir, IntPtr varref);

        /// <summary>
        /// ivstat is a plain int, read back by impl_xbgetincvars.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetincvars", ExactSpelling = false)]
        internal static extern int impl_xbsetincvars(IntPtr lct, int ivstat);

        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetdelayed", ExactSpelling = false)]
        internal static extern int impl_xbgetdelayed(IntPtr lct);

        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetindicator", ExactSpelling = false)]
        internal static extern int impl_xbgetindicator(IntPtr lct);

        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetincvars", ExactSpelling = false)]
        internal static extern int impl_xbgetincvars(IntPtr lct);

        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetindvar", ExactSpelling = false)]
        internal static extern IntPtr impl_xbgetindvar(IntPtr lct);

        /// <summary>
        /// coeff comes first here, before the two variable handles, which is the reverse of
        /// impl_xbaddexpr_term's order.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBnewexpr", ExactSpelling = false)]
        internal static extern IntPtr impl_xbnewexpr(double coeff, IntPtr var, IntPtr var2);

        /// <summary>
        /// Returns a raw native string pointer. The caller must convert it before anything frees
        /// it.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBexpr2str", ExactSpelling = false)]
        internal static extern IntPtr impl_xbexpr2str(IntPtr expr, int type);

        /// <summary>
        /// impl_xbfreeiismem further down binds to this same native entry point, XPRBfree2str,
        /// under a different managed name.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBfree2str", ExactSpelling = false)]
        internal static extern void impl_xbfree2str(IntPtr str);

        /// <summary>
        /// Double result with no separate status.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBevalexpr", ExactSpelling = false)]
        internal static extern double impl_xbevalexpr(IntPtr termlst);

        /// <summary>
        /// Returns an expression handle that may differ from tls, so keep the returned value.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBchsexpr", ExactSpelling = false)]
        internal static extern IntPtr impl_xbchsexpr(IntPtr tls);

        /// <summary>
        /// Takes rhs as a double alongside the expression, so it can print a full relation rather
        /// than just the terms.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBprintexpr", ExactSpelling = false)]
        internal static extern int impl_xbprintexpr(IntPtr prob, IntPtr expr, int type, double rhs);

        /// <summary>
        /// Void, so no status code comes back.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetsos", ExactSpelling = false)]
        internal static extern void impl_xbsetsos(IntPtr ls, IntPtr tls);

        /// <summary>
        /// Void, like impl_xbsetsos.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBappsos", ExactSpelling = false)]
        internal static extern void impl_xbappsos(IntPtr ls, IntPtr tls);

        /// <summary>
        /// Cut form of impl_xbsetctr, with the same void return and argument shape.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetcut", ExactSpelling = false)]
        internal static extern void impl_xbsetcut(IntPtr lct, IntPtr tls, int type);

        /// <summary>
        /// Takes a problem handle and an expression handle, and reports through its int return.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetobjexpr", ExactSpelling = false)]
        internal static extern int impl_xbsetobjexpr(IntPtr prob, IntPtr tls);

        /// <summary>
        /// Takes only the problem handle.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBresetprob", ExactSpelling = false)]
        internal static extern int impl_xbresetprob_prob(IntPtr prob);

        /// <summary>
        /// name is ANSI-converted. impl_xbgetprobname_prob returns it later as a raw pointer.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetprobname", ExactSpelling = false)]
        internal static extern int impl_xbsetprobname_prob(IntPtr prob, string name);

        /// <summary>
        /// Returns a native-owned void** that is handed back later to impl_xbloadbasis or
        /// impl_xbdelbasis.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsavebasis", ExactSpelling = false)]
        internal unsafe extern static void** impl_xbsavebasis_prob(IntPtr prob);

        /// <summary>
        /// ndx is an int passed unchecked. Bounding it by the array size is left to the caller or
        /// the native side.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetarrvarel", ExactSpelling = false)]
        internal static extern int impl_xbsetarrvarel(IntPtr tvar, int ndx, IntPtr var);

        /// <summary>
        /// colorder is a plain int flag.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetcolorder", ExactSpelling = false)]
        internal static extern int impl_xbsetcolorder_prob(IntPtr prob, int colorder);

        /// <summary>
        /// The managed name says fixglobals, but the bound native entry point is
        /// XPRBfixmipentities.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBfixmipentities", ExactSpelling = false)]
        internal static extern int impl_xbfixglobals_prob(IntPtr prob, int ifround);

        /// <summary>
        /// fname and flags are both ANSI strings. This one pattern repeats for the other write and
        /// read calls below.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBwritesol", ExactSpelling = false)]
        internal static extern int impl_xbwritesol_prob(IntPtr prob, string fname, string flags);

        /// <summary>
        /// Same string arguments as impl_xbwritesol_prob, bound to a different entry point.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBwritebinsol", ExactSpelling = false)]
        internal static extern int impl_xbwritebinsol_prob(IntPtr prob, string fname, string flags);

        /// <summary>
        /// Same argument shape as the other solution writers.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBwriteslxsol", ExactSpelling = false)]
        internal static extern int impl_xbwriteslxsol_prob(IntPtr prob, string fname, string flags);

        /// <summary>
        /// Same argument shape as the other solution writers.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBwriteprtsol", ExactSpelling = false)]
        internal static extern int impl_xbwriteprtsol_prob(IntPtr prob, string fname, string flags);

        /// <summary>
        /// Reader counterpart of impl_xbwritebinsol_prob, with the same arguments.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBreadbinsol", ExactSpelling = false)]
        internal static extern int impl_xbreadbinsol_prob(IntPtr prob, string fname, string flags);

        /// <summary>
        /// Reader counterpart of impl_xbwriteslxsol_prob, with the same arguments.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBreadslxsol", ExactSpelling = false)]
        internal static extern int impl_xbreadslxsol_prob(IntPtr prob, string fname, string flags);

        /// <summary>
        /// qrtype takes the same int codes as impl_xbnewctr_prob.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetctrtype", ExactSpelling = false)]
        internal static extern int impl_xbsetctrtype(IntPtr lct, int qrtype);

        /// <summary>
        /// mtype is a plain int. impl_xbgetcutid reads it back.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetcutid", ExactSpelling = false)]
        internal static extern int impl_xbsetcutid(IntPtr ct, int mtype);

        /// <summary>
        /// mode is a plain int applied to the whole problem.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetcutmode", ExactSpelling = false)]
        internal static extern int impl_xbsetcutmode_prob(IntPtr prob, int mode);

        /// <summary>
        /// Cut form of impl_xbsetterm.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetcutterm", ExactSpelling = false)]
        internal static extern int impl_xbsetcutterm(IntPtr lct, IntPtr var, double coeff);

        /// <summary>
        /// Cut form of impl_xbsetctrtype.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetcuttype", ExactSpelling = false)]
        internal static extern int impl_xbsetcuttype(IntPtr ct, int qrtype);

        /// <summary>
        /// Under CharSet.Ansi a C# char marshals as a single ANSI byte, so sign should be an ASCII
        /// character.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetdecsign", ExactSpelling = false)]
        internal static extern int impl_xbsetdecsign(char sign);

        /// <summary>
        /// Library-wide setting, not per problem; it takes no prob handle.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetdictionarysize", ExactSpelling = false)]
        internal static extern int impl_xbsetdictsize_prob(IntPtr prob, int dico, int size);

        /// <summary>
        /// Takes only an int flag and no handle.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBseterrctrl", ExactSpelling = false)]
        internal static extern int impl_xbseterrctrl(int flag);

        /// <summary>
        /// c is passed by value. impl_xbsetub is the upper-bound counterpart.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetlb", ExactSpelling = false)]
        internal static extern int impl_xbsetlb(IntPtr lv, double c);

        /// <summary>
        /// impl_xbgetlim returns the same value through an out double.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetlim", ExactSpelling = false)]
        internal static extern int impl_xbsetlim(IntPtr lv, double c);

        /// <summary>
        /// mcstat is a plain int, read back by impl_xbgetmodcut.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetmodcut", ExactSpelling = false)]
        internal static extern int impl_xbsetmodcut(IntPtr lct, int mcstat);

        /// <summary>
        /// level is a plain int for this problem only.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetmsglevel", ExactSpelling = false)]
        internal static extern int impl_xbsetmsglevel_prob(IntPtr prob, int level);

        /// <summary>
        /// Takes a constraint handle as the objective, whereas impl_xbsetobjexpr takes an
        /// expression handle.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetobj", ExactSpelling = false)]
        internal static extern int impl_xbsetobj_prob(IntPtr prob, IntPtr lct);

        /// <summary>
        /// low and up by value. impl_xbgetrange reads them back through out parameters.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetrange", ExactSpelling = false)]
        internal static extern int impl_xbsetrange(IntPtr lct, double low, double up);

        /// <summary>
        /// realfmt is an ANSI format string. A null string is passed as a null pointer.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetrealfmt", ExactSpelling = false)]
        internal static extern int impl_xbsetrealfmt_prob(IntPtr prob, string realfmt);

        /// <summary>
        /// dir uses BCLconstant's XPRB_MAXIM (1) or XPRB_MINIM (0).
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetsense", ExactSpelling = false)]
        internal static extern int impl_xbsetsense_prob(IntPtr prob, int dir);

        /// <summary>
        /// type is an int and val a double, both by value.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetsosdir", ExactSpelling = false)]
        internal static extern int impl_xbsetsosdir(IntPtr ls, int type, double val);

        /// <summary>
        /// Replaces rather than adds, by name, and has the same argument shape as impl_xbaddterm.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetterm", ExactSpelling = false)]
        internal static extern int impl_xbsetterm(IntPtr lcs, IntPtr var, double coeff);

        /// <summary>
        /// c passed by value, mirroring impl_xbsetlb.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetub", ExactSpelling = false)]
        internal static extern int impl_xbsetub(IntPtr lv, double c);

        /// <summary>
        /// type takes BCLconstant's branching codes XPRB_PR to XPRB_PD (1 to 5), or DIR_SOS (16).
        /// cost is a double.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetvardir", ExactSpelling = false)]
        internal static extern int impl_xbsetvardir(IntPtr lv, int type, double cost);

        /// <summary>
        /// Both arguments are raw handles passed by value.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetvarlink", ExactSpelling = false)]
        internal static extern int impl_xbsetvarlink(IntPtr var, IntPtr val);

        /// <summary>
        /// type takes the variable codes 0 to 5 from BCLconstant, for example XPRB_BV (1).
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetvartype", ExactSpelling = false)]
        internal static extern int impl_xbsetvartype(IntPtr var, int type);

        /// <summary>
        /// alg is ANSI-converted, and null is passed as a null pointer.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsolve", ExactSpelling = false)]
        internal static extern int impl_xbsolve_prob(IntPtr prob, string alg);

        /// <summary>
        /// The problem parameter is named probRef here, but it is the same kind of handle as prob
        /// elsewhere.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBlpoptimize", ExactSpelling = false)]
        internal static extern int impl_xblpoptimize_prob(IntPtr probRef, string alg);

        /// <summary>
        /// MIP counterpart of impl_xblpoptimize_prob, with the same arguments.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBmipoptimize", ExactSpelling = false)]
        internal static extern int impl_xbmipoptimize_prob(IntPtr probRef, string alg);

        /// <summary>
        /// synctype is a plain int.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsync", ExactSpelling = false)]
        internal static extern int impl_xbsync_prob(IntPtr prob, int synctype);

        /// <summary>
        /// Takes two handles: the modelling problem and a separate optimiser-side handle.
        /// impl_xbgetsprob_prob yields a handle of that second kind.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBbegincb", ExactSpelling = false)]
        internal static extern int impl_xbbegincb_prob(IntPtr prob, IntPtr optprob);

        /// <summary>
        /// Closes what impl_xbbegincb_prob opens, in naming, and takes only the problem handle.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBendcb", ExactSpelling = false)]
        internal static extern int impl_xbendcb_prob(IntPtr prob);

        /// <summary>
        /// filename is ANSI-converted like every path here.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBwritedir", ExactSpelling = false)]
        internal static extern int impl_xbwritedir_prob(IntPtr prob, string filename);

        /// <summary>
        /// Returns an int, unlike the other expression operations here, which return an IntPtr
        /// expression handle.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBmulexpr", ExactSpelling = false)]
        internal static extern int impl_xbmulexpr(IntPtr tls1, IntPtr tls2);

        /// <summary>
        /// termlistptr is passed by reference, so the native call can overwrite the caller's
        /// variable. The method also returns an IntPtr of its own.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBdupexpr", ExactSpelling = false)]
        internal static extern IntPtr impl_xbdupexpr(ref IntPtr termlistptr, IntPtr termlst);

        /// <summary>
        /// d is a double by value. The expression handle returned may differ from tls.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBmulcexpr", ExactSpelling = false)]
        internal static extern IntPtr impl_xbmulcexpr(IntPtr tls, double d);

        /// <summary>
        /// Takes two variable handles and a coefficient. The order differs from impl_xbnewexpr,
        /// which puts coeff first.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBsetexpr_term", ExactSpelling = false)]
        internal static extern IntPtr impl_xbsetexpr_term(IntPtr tls, IntPtr var, IntPtr var2, double coeff);

        /// <summary>
        /// Both expression handles go by value, and the result is a third handle.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBaddexpr", ExactSpelling = false)]
        internal static extern IntPtr impl_xbaddexpr(IntPtr tls1, IntPtr tls2);

        /// <summary>
        /// Same argument order as impl_xbsetexpr_term, with add instead of set by name.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBaddexpr_term", ExactSpelling = false)]
        internal static extern IntPtr impl_xbaddexpr_term(IntPtr tls, IntPtr var, IntPtr var2, double coeff);

        /// <summary>
        /// Double result with no status beside it, looked up by one variable handle.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetcoeff", ExactSpelling = false)]
        internal static extern double impl_xbgetcoeff(IntPtr lct, IntPtr var);

        /// <summary>
        /// Quadratic counterpart of impl_xbgetcoeff, keyed by a pair of variable handles.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetqcoeff", ExactSpelling = false)]
        internal static extern double impl_xbgetqcoeff(IntPtr lct, IntPtr v1, IntPtr v2);

        /// <summary>
        /// Same native entry point as impl_xbfree2str. It is exposed under a separate name for
        /// releasing memory obtained through impl_xbgetmiis_prob.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBfree2str", ExactSpelling = false)]
        internal static extern void impl_xbfreeiismem(IntPtr p);

        /// <summary>
        /// The managed name reads "miis" but the native entry is "XPRBgetmiiis", and the runtime
        /// binds by EntryPoint. Every pointer argument addresses caller-supplied storage for one
        /// value. That storage must stay fixed in memory for the duration of the call, for example
        /// as stack locals or a fixed block.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetmiiis", ExactSpelling = false)]
        internal unsafe extern static int impl_xbgetmiis_prob(IntPtr probRef, IntPtr* pVarRefs, int* pnVars, IntPtr* pCtrRefs, int* pnCtrs, IntPtr* pSosRefs, int* pnSoss, int numiis);

        /// <summary>
        /// Void, so the caller learns nothing from the return.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBdelexpr", ExactSpelling = false)]
        internal static extern void impl_xbdelexpr(IntPtr expr);

        /// <summary>
        /// The signature takes a previous constraint handle and returns another one. This lets a
        /// caller step through constraints by feeding each result back in as prevCtr.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetnextctr", ExactSpelling = false)]
        internal static extern IntPtr impl_xbgetnextctr_prob(IntPtr prob, IntPtr prevCtr);

        /// <summary>
        /// The memo handle and the returned IntPtr let terms be read one per call. The out values
        /// are written through pointers to caller-owned locals.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetnextterm", ExactSpelling = false)]
        internal static extern IntPtr impl_xbgetnextterm(IntPtr ctr, IntPtr memo, out IntPtr v, out double coeff);

        /// <summary>
        /// Quadratic-term counterpart of impl_xbgetnextterm, with two variable outputs.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "XPRBgetnextqterm", ExactSpelling = false)]
        internal static extern IntPtr impl_xbgetnextqterm(IntPtr ctr, IntPtr memo, out IntPtr v1, out IntPtr v2, out double coeff);

        /// <summary>
        /// Lower-case entry point without the XPRB prefix. The threshold is pointer-width, so it
        /// can hold values above the 32-bit range on 64-bit processes.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "xbsetmemoryusagechangethreshold", ExactSpelling = false)]
        internal static extern void impl_xbsetmemoryusagechangethreshold(IntPtr threshold_in_kb);

        /// <summary>
        /// Pointer-width result. Read it with ToInt64 so values above the 32-bit range survive on
        /// 64-bit processes.
        /// </summary>
        [DllImport("xprs", CharSet = System.Runtime.InteropServices.CharSet.Ansi, EntryPoint = "xbgetmemoryusagechangethreshold", ExactSpelling = false)]
        internal static extern IntPtr impl_xbgetmemoryusagechangethreshold();

        /// <summary>
        /// Registration wrapper. The native library keeps the function pointer after this call
        /// returns. The caller must therefore hold the delegate for as long as it stays registered.
        /// </summary>
        public static int xbdefcbmsg_prob(IntPtr prob, MessageDllDelegate message, IntPtr p)
        {
            // The scope is disposed as soon as the registration call returns. The delegate's
            // required lifetime is much longer than this block and unrelated to it.
            using (new DllImportInvocation())
            {
                // A lambda created inline at the call site would have no other managed reference
                // once this returns, which is why the caller must store it in a field.
                return impl_xbdefcbmsg_prob(prob, message, p);
            }
        }

        /// <summary>
        /// Same lifetime rule as xbdefcbmsg_prob: the error delegate must stay referenced while
        /// registered.
        /// </summary>
        public static int xbdefcberr_prob(IntPtr prob, ErrorDllDelegate error, IntPtr p)
        {
            using (new DllImportInvocation())
            {
                return impl_xbdefcberr_prob(prob, error, p);
            }
        }

        /// <summary>
        /// Same lifetime rule: keep the delegate referenced while it is registered.
        /// </summary>
        public static int xbdefcbdelvar_prob(IntPtr prob, DelVarDllDelegate delvar, IntPtr p)
        {
            using (new DllImportInvocation())
            {
                return impl_xbdefcbdelvar_prob(prob, delvar, p);
            }
        }

        /// <summary>
        /// message is forwarded unchanged. Its ANSI copy exists only for the duration of the inner
        /// call.
        /// </summary>
        public static int xbprint_prob(IntPtr prob, string message)
        {
            using (new DllImportInvocation())
            {
                return impl_xbprint_prob(prob, message);
            }
        }

        /// <summary>
        /// tc receives the single double the native call writes; the int result is returned
        /// unchanged.
        /// </summary>
        public static int xbaddarrterm(IntPtr ctr, IntPtr tv, out double tc)
        {
            // In a return inside using, the call's value is computed first, then Dispose runs,
            // then the method returns. tc is therefore already filled when the scope closes.
            using (new DllImportInvocation())
            {
                return impl_xbaddarrterm(ctr, tv, out tc);
            }
        }

        public static int xbaddcutarrterm(IntPtr cut, IntPtr tv, out double tc)
        {
            using (new DllImportInvocation())
            {
                return impl_xbaddcutarrterm(cut, tv, out tc);
            }
        }

        /// <summary>
        /// Forwards cta and num unchanged. num must not exceed cta.Length, because the native side
        /// reads num entries.
        /// </summary>
        public static int xbaddcuts_prob(IntPtr prob, IntPtr[] cta, int num)
        {
            // cta is pinned for the inner call only. A null array is passed as a null pointer.
            using (new DllImportInvocation())
            {
                return impl_xbaddcuts_prob(prob, cta, num);
            }
        }

        public static int xbaddcutterm(IntPtr lct, IntPtr var, double coeff)
        {
            using (new DllImportInvocation())
            {
                return impl_xbaddcutterm(lct, var, coeff);
            }
        }

        public static int xbaddidxel(IntPtr idx, string name)
        {
            using (new DllImportInvocation())
            {
                return impl_xbaddidxel(idx, name);
            }
        }

        /// <summary>
        /// The double array is blittable, so the runtime pins it rather than copying it. tc and its
        /// length are not checked here.
        /// </summary>
        public static int xbaddsosarrel(IntPtr sos, IntPtr tv, double[] tc)
        {
            using (new DllImportInvocation())
            {
                return impl_xbaddsosarrel(sos, tv, tc);
            }
        }

        public static int xbaddsosel(IntPtr sos, IntPtr lv, double reference)
        {
            using (new DllImportInvocation())
            {
                return impl_xbaddsosel(sos, lv, reference);
            }
        }

        public static int xbaddterm(IntPtr lct, IntPtr var, double coeff)
        {
            using (new DllImportInvocation())
            {
                return impl_xbaddterm(lct, var, coeff);
            }
        }

        public static int xbapparrvarel(IntPtr tvar, IntPtr var)
        {
            using (new DllImportInvocation())
            {
                return impl_xbapparrvarel(tvar, var);
            }
        }

        public static int xbcleardir_prob(IntPtr prob)
        {
            using (new DllImportInvocation())
            {
                return impl_xbcleardir_prob(prob);
            }
        }

        public static int xbaddqterm(IntPtr ctr, IntPtr var1, IntPtr var2, double coeff)
        {
            using (new DllImportInvocation())
            {
                return impl_xbaddqterm(ctr, var1, var2, coeff);
            }
        }

        public static int xbdelarrvar(IntPtr tvar)
        {
            using (new DllImportInvocation())
            {
                return impl_xbdelarrvar(tvar);
            }
        }

        /// <summary>
        /// Unsafe wrapper, so callers need an unsafe context. The basis pointer should come from
        /// xbsavebasis_prob.
        /// </summary>
        public unsafe static void xbdelbasis(void** basis)
        {
            // The qualified DllImports. prefix resolves to the same extern as the unqualified
            // calls used in the other wrappers.
            using (new DllImportInvocation())
            {
                DllImports.impl_xbdelbasis(basis);
            }
        }

        public static int xbdelctr(IntPtr lct)
        {
            using (new DllImportInvocation())
            {
                return impl_xbdelctr(lct);
            }
        }

        public static int xbdelcut(IntPtr lct)
        {
            using (new DllImportInvocation())
            {
                return impl_xbdelcut(lct);
            }
        }

        public static int xbdelcutterm(IntPtr lct, IntPtr var)
        {
            using (new DllImportInvocation())
            {
                return impl_xbdelcutterm(lct, var);
            }
        }

        public static int xbdelprob_prob(IntPtr prob)
        {
            using (new DllImportInvocation())
            {
                return impl_xbdelprob_prob(prob);
            }
        }

        public static int xbdelsos(IntPtr sos)
        {
            using (new DllImportInvocation())
            {
                return impl_xbdelsos(sos);
            }
        }

        public static int xbdelsosel(IntPtr sos, IntPtr var)
        {
            using (new DllImportInvocation())
            {
                return impl_xbdelsosel(sos, var);
            }
        }

        public static int xbdelterm(IntPtr lct, IntPtr var)
        {
            using (new DllImportInvocation())
            {
                return impl_xbdelterm(lct, var);
            }
        }

        public static int xbendarrvar(IntPtr tvar)
        {
            using (new DllImportInvocation())
            {
                return impl_xbendarrvar(tvar);
            }
        }

        public static int xbexportprob_prob(IntPtr prob, int format, string filename)
        {
            using (new DllImportInvocation())
            {
                return impl_xbexportprob_prob(prob, format, filename);
            }
        }

        /// <summary>
        /// Library-wide shutdown counterpart of xbslinit. It takes no problem handle.
        /// </summary>
        public static int xbslfinish()
        {
            // Runs inside its own invocation scope like every per-problem call, even though it
            // acts library-wide.
            using (new DllImportInvocation())
            {
                return impl_xbslfinish();
            }
        }

        public static int xbfixvar(IntPtr lv, double c)
        {
            using (new DllImportInvocation())
            {
                return impl_xbfixvar(lv, c);
            }
        }

        /// <summary>
        /// A double result leaves no room for a separate status inside this wrapper.
        /// </summary>
        public static double xbgetact(IntPtr ctr)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetact(ctr);
            }
        }

        /// <summary>
        /// Hands back the raw native pointer unchanged; no string conversion happens here.
        /// </summary>
        public static IntPtr xbgetarrvarname(IntPtr tvar)
        {
            using (new DllImportInvocation())
            {
                // No conversion happens, so the pointer is only as valid as the native data behind
                // it.
                return impl_xbgetarrvarname(tvar);
            }
        }

        public static int xbgetarrvarsize(IntPtr tvar)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetarrvarsize(tvar);
            }
        }

        public static int xbgetbounds(IntPtr var, out double lbd, out double ubd)
        {
            using (new DllImportInvocation())
            {
                // Both out parameters are filled before the using block disposes.
                return impl_xbgetbounds(var, out lbd, out ubd);
            }
        }

        public static IntPtr xbgetbyname_prob(IntPtr prob, string name, int type)
        {
            using (new DllImportInvocation())
            {
                // type can be taken from BCLType, whose members equal XPRB_VAR (1), XPRB_CTR (3),
                // XPRB_SOS (4) and XPRB_IDX (5). Cast the enum to int first.
                return impl_xbgetbyname_prob(prob, name, type);
            }
        }

        public static IntPtr xbgetctrname(IntPtr ctr)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetctrname(ctr);
            }
        }

        public static double xbgetctrrng(IntPtr ctr, int what)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetctrrng(ctr, what);
            }
        }

        public static int xbgetctrtype(IntPtr ctr)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetctrtype(ctr);
            }
        }

        public static int xbgetctrsize(IntPtr ctr)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetctrsize(ctr);
            }
        }

        public static int xbgetcutid(IntPtr ct)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetcutid(ct);
            }
        }

        public static double xbgetcutrhs(IntPtr ct)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetcutrhs(ct);
            }
        }

        public static int xbgetcuttype(IntPtr ct)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetcuttype(ct);
            }
        }

        public static double xbgetdual(IntPtr ctr)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetdual(ctr);
            }
        }

        public static int xbgetidxel(IntPtr idx, string name)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetidxel(idx, name);
            }
        }

        public static IntPtr xbgetidxelname(IntPtr idx, int i)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetidxelname(idx, i);
            }
        }

        public static IntPtr xbgetidxsetname(IntPtr idx)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetidxsetname(idx);
            }
        }

        public static int xbgetidxsetsize(IntPtr idx)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetidxsetsize(idx);
            }
        }

        public static int xbgetlim(IntPtr var, out double lim)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetlim(var, out lim);
            }
        }

        public static int xbgetlpstat_prob(IntPtr prob)
        {
            using (new DllImportInvocation())
            {
                // Compare against the XPRB_LP_ codes, which start at 1.
                return impl_xbgetlpstat_prob(prob);
            }
        }

        public static int xbgetmipstat_prob(IntPtr prob)
        {
            using (new DllImportInvocation())
            {
                // Compare against the XPRB_MIP_ codes. Here 0 is meaningful, XPRB_MIP_NOT_LOADED.
                return impl_xbgetmipstat_prob(prob);
            }
        }

        public static int xbgetmodcut(IntPtr lct)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetmodcut(lct);
            }
        }

        public static int xbgetnumiis_prob(IntPtr prob)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetnumiis_prob(prob);
            }
        }

        public static double xbgetobjval_prob(IntPtr prob)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetobjval_prob(prob);
            }
        }

        public static IntPtr xbgetprobname_prob(IntPtr prob)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetprobname_prob(prob);
            }
        }

        public static int xbgetprobstat_prob(IntPtr prob)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetprobstat_prob(prob);
            }
        }

        public static int xbgetrange(IntPtr lct, out double low, out double up)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetrange(lct, out low, out up);
            }
        }

        public static double xbgetrcost(IntPtr lvar)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetrcost(lvar);
            }
        }

        public static double xbgetrhs(IntPtr ctr)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetrhs(ctr);
            }
        }

        public static int xbgetrownum(IntPtr ctr)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetrownum(ctr);
            }
        }

        public static int xbgetsense_prob(IntPtr prob)
        {
            using (new DllImportInvocation())
            {
                // 1 means XPRB_MAXIM and 0 means XPRB_MINIM.
                return impl_xbgetsense_prob(prob);
            }
        }

        public static double xbgetslack(IntPtr ctr)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetslack(ctr);
            }
        }

        public static double xbgetsol(IntPtr lvar)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetsol(lvar);
            }
        }

        public static IntPtr xbgetsosname(IntPtr sos)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetsosname(sos);
            }
        }

        public static int xbgetsostype(IntPtr sos)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetsostype(sos);
            }
        }

        public static int xbgettime()
        {
            using (new DllImportInvocation())
            {
                return impl_xbgettime();
            }
        }

        public static IntPtr xbgetvarname(IntPtr var)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetvarname(var);
            }
        }

        public static double xbgetvarrng(IntPtr lvar, int what)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetvarrng(lvar, what);
            }
        }

        public static int xbgetvartype(IntPtr var)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetvartype(var);
            }
        }

        public static IntPtr xbgetversion()
        {
            using (new DllImportInvocation())
            {
                // Hands back the native pointer without conversion.
                return impl_xbgetversion();
            }
        }

        public static IntPtr xbgetsprob_prob(IntPtr prob)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetsprob_prob(prob);
            }
        }

        /// <summary>
        /// Library-wide initialisation with no callbacks. See xbslinitdn for the variant that also
        /// registers callbacks.
        /// </summary>
        public static int xbslinit()
        {
            using (new DllImportInvocation())
            {
                // Library-wide start-up with no delegates, so nothing needs to be kept alive
                // afterwards.
                return impl_xbslinit();
            }
        }

        public static IntPtr xbassignexpr(IntPtr tlsto, IntPtr tlsfrom)
        {
            using (new DllImportInvocation())
            {
                return impl_xbassignexpr(tlsto, tlsfrom);
            }
        }

        /// <summary>
        /// All three delegates cross into native code. Each must stay reachable from managed code
        /// until the library is finished with, or a later callback may run through a collected
        /// delegate.
        /// </summary>
        public static int xbslinitdn(MemoryAllocationDllDelegate growcb, MemoryDeallocationDllDelegate shrinkcb, ExitOnErrorCbDllDelegate exitcb)
        {
            // The scope closes when this returns, but the three delegates must outlive it by the
            // whole session.
            using (new DllImportInvocation())
            {
                return impl_xbslinitdn(growcb, shrinkcb, exitcb);
            }
        }

        /// <summary>
        /// Unsafe wrapper that passes the saved basis back to native code.
        /// </summary>
        public static unsafe int xbloadbasis(void** basis)
        {
            using (new DllImportInvocation())
            {
                return impl_xbloadbasis(basis);
            }
        }

        public static int xbloadmat_prob(IntPtr prob)
        {
            using (new DllImportInvocation())
            {
                return impl_xbloadmat_prob(prob);
            }
        }

        public static int xbmaxim_prob(IntPtr prob, string alg)
        {
            using (new DllImportInvocation())
            {
                return impl_xbmaxim_prob(prob, alg);
            }
        }

        public static int xbminim_prob(IntPtr prob, string alg)
        {
            using (new DllImportInvocation())
            {
                return impl_xbminim_prob(prob, alg);
            }
        }

        public static IntPtr xbnewarrsum_prob(IntPtr prob, string name, IntPtr tv, out double tc, int qtype, double rhs)
        {
            using (new DllImportInvocation())
            {
                // tc is an out parameter that the native call fills. The handle result and tc are
                // both set before the scope disposes.
                return impl_xbnewarrsum_prob(prob, name, tv, out tc, qtype, rhs);
            }
        }

        public static IntPtr xbnewarrvar_prob(IntPtr prob, int nbvar, int type, string name, double lob, double upb)
        {
            using (new DllImportInvocation())
            {
                // nbvar is forwarded as is. A zero or negative count is not rejected on the
                // managed side.
                return impl_xbnewarrvar_prob(prob, nbvar, type, name, lob, upb);
            }
        }

        public static IntPtr xbnewctr_prob(IntPtr prob, string name, int qrtype)
        {
            using (new DllImportInvocation())
            {
                return impl_xbnewctr_prob(prob, name, qrtype);
            }
        }

        public static IntPtr xbnewcut_prob(IntPtr prob, int qrtype, int mtype)
        {
            using (new DllImportInvocation())
            {
                return impl_xbnewcut_prob(prob, qrtype, mtype);
            }
        }

        public static IntPtr xbnewcutprec_prob(IntPtr prob, IntPtr v1, double dur, IntPtr v2, int mtype)
        {
            using (new DllImportInvocation())
            {
                return impl_xbnewcutprec_prob(prob, v1, dur, v2, mtype);
            }
        }

        public static IntPtr xbnewcutsum_prob(IntPtr prob, IntPtr tv, int qrtype, double rhs, int mtype)
        {
            using (new DllImportInvocation())
            {
                return impl_xbnewcutsum_prob(prob, tv, qrtype, rhs, mtype);
            }
        }

        public static IntPtr xbnewidxset_prob(IntPtr prob, string name, int maxsize)
        {
            using (new DllImportInvocation())
            {
                return impl_xbnewidxset_prob(prob, name, maxsize);
            }
        }

        public static IntPtr xbnewprec_prob(IntPtr prob, string name, IntPtr v1, double dur, IntPtr v2)
        {
            using (new DllImportInvocation())
            {
                return impl_xbnewprec_prob(prob, name, v1, dur, v2);
            }
        }

        public static IntPtr xbnewprob(string name)
        {
            using (new DllImportInvocation())
            {
                // The returned handle is the first argument for every _prob wrapper that follows.
                return impl_xbnewprob(name);
            }
        }

        public static IntPtr xbnewsos_prob(IntPtr prob, string name, int type)
        {
            using (new DllImportInvocation())
            {
                return impl_xbnewsos_prob(prob, name, type);
            }
        }

        public static IntPtr xbnewsosrc_prob(IntPtr prob, string name, int type, IntPtr tvar, IntPtr ctr)
        {
            using (new DllImportInvocation())
            {
                return impl_xbnewsosrc_prob(prob, name, type, tvar, ctr);
            }
        }

        public static IntPtr xbnewsosw_prob(IntPtr prob, string name, int type, IntPtr tvar, double tc)
        {
            using (new DllImportInvocation())
            {
                return impl_xbnewsosw_prob(prob, name, type, tvar, tc);
            }
        }

        public static IntPtr xbnewsol_prob(IntPtr prob)
        {
            using (new DllImportInvocation())
            {
                return impl_xbnewsol_prob(prob);
            }
        }

        public static int xbdelsol(IntPtr sol)
        {
            using (new DllImportInvocation())
            {
                return impl_xbdelsol(sol);
            }
        }

        public static int xbsetsolvar(IntPtr sol, IntPtr var, double val)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetsolvar(sol, var, val);
            }
        }

        public static int xbdelsolvar(IntPtr sol, IntPtr var)
        {
            using (new DllImportInvocation())
            {
                return impl_xbdelsolvar(sol, var);
            }
        }

        public static int xbgetsolvar(IntPtr sol, IntPtr var, out double val)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetsolvar(sol, var, out val);
            }
        }

        public static int xbgetsolsize(IntPtr sol)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetsolsize(sol);
            }
        }

        public static IntPtr xbnewsum_prob(IntPtr prob, string name, IntPtr tv, int qrtype, double rhs)
        {
            using (new DllImportInvocation())
            {
                return impl_xbnewsum_prob(prob, name, tv, qrtype, rhs);
            }
        }

        public static IntPtr xbnewvar_prob(IntPtr prob, int type, string name, double lob, double upb)
        {
            using (new DllImportInvocation())
            {
                // XPRB_INFINITY, 1e+20, is the named constant for an open bound in lob or upb.
                return impl_xbnewvar_prob(prob, type, name, lob, upb);
            }
        }

        public static int xbprintarrvar(IntPtr av)
        {
            using (new DllImportInvocation())
            {
                return impl_xbprintarrvar(av);
            }
        }

        public static int xbprintctr(IntPtr lc)
        {
            using (new DllImportInvocation())
            {
                return impl_xbprintctr(lc);
            }
        }

        /// <summary>
        /// The array is pinned for the call and written back, so sol holds any values the native
        /// side stores into it.
        /// </summary>
        public static int xbloadmipsol_prob(IntPtr prob, [In, Out] double[] sol, int ncol, int ifopt)
        {
            // The [In, Out] attributes on this managed parameter have no effect in a
            // managed-to-managed call; the ones on the extern govern the marshalling.
            using (new DllImportInvocation())
            {
                return impl_xbloadmipsol_prob(prob, sol, ncol, ifopt);
            }
        }

        public static int xbaddmipsol_prob(IntPtr prob, IntPtr sol, string name)
        {
            using (new DllImportInvocation())
            {
                return impl_xbaddmipsol_prob(prob, sol, name);
            }
        }

        public static int xbprintcut(IntPtr lc)
        {
            using (new DllImportInvocation())
            {
                return impl_xbprintcut(lc);
            }
        }

        public static int xbprintidxset(IntPtr idx)
        {
            using (new DllImportInvocation())
            {
                return impl_xbprintidxset(idx);
            }
        }

        public static int xbprintprob_prob(IntPtr prob)
        {
            using (new DllImportInvocation())
            {
                return impl_xbprintprob_prob(prob);
            }
        }

        public static int xbprintsos(IntPtr ls)
        {
            using (new DllImportInvocation())
            {
                return impl_xbprintsos(ls);
            }
        }

        public static int xbprintvar(IntPtr var)
        {
            using (new DllImportInvocation())
            {
                return impl_xbprintvar(var);
            }
        }

        public static int xbprintsol(IntPtr sol)
        {
            using (new DllImportInvocation())
            {
                return impl_xbprintsol(sol);
            }
        }

        /// <summary>
        /// No status is returned because the native call is declared void. The same holds for the
        /// other void set and app wrappers.
        /// </summary>
        public static void xbsetctr(IntPtr lct, IntPtr tls, int type)
        {
            using (new DllImportInvocation())
            {
                // With no return value, this wrapper only opens the scope and calls through.
                impl_xbsetctr(lct, tls, type);
            }
        }

        public static void xbappcut(IntPtr lct, IntPtr tls)
        {
            using (new DllImportInvocation())
            {
                impl_xbappcut(lct, tls);
            }
        }

        public static void xbappctr(IntPtr lct, IntPtr tls)
        {
            using (new DllImportInvocation())
            {
                impl_xbappctr(lct, tls);
            }
        }

        public static int xbgetcolnum(IntPtr var)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetcolnum(var);
            }
        }

        public static int xbsetdelayed(IntPtr lct, int dstat)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetdelayed(lct, dstat);
            }
        }

        public static int xbsetindicator(IntPtr lct, int dir, IntPtr varref)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetindicator(lct, dir, varref);
            }
        }

        public static int xbsetincvars(IntPtr lct, int ivstat)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetincvars(lct, ivstat);
            }
        }

        public static int xbgetdelayed(IntPtr lct)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetdelayed(lct);
            }
        }

        public static int xbgetindicator(IntPtr lct)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetindicator(lct);
            }
        }

        public static int xbgetincvars(IntPtr lct)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetincvars(lct);
            }
        }

        public static IntPtr xbgetindvar(IntPtr lct)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetindvar(lct);
            }
        }

        public static IntPtr xbnewexpr(double coeff, IntPtr var, IntPtr var2)
        {
            using (new DllImportInvocation())
            {
                return impl_xbnewexpr(coeff, var, var2);
            }
        }

        /// <summary>
        /// Returns a raw native string pointer that the caller must convert itself.
        /// </summary>
        public static IntPtr xbexpr2str(IntPtr expr, int type)
        {
            using (new DllImportInvocation())
            {
                // The pointer is forwarded unconverted. xbfree2str is the entry point that takes a
                // pointer for release.
                return impl_xbexpr2str(expr, type);
            }
        }

        public static void xbfree2str(IntPtr str)
        {
            using (new DllImportInvocation())
            {
                // Void, so nothing reports whether the release happened.
                impl_xbfree2str(str);
            }
        }

        public static double xbevalexpr(IntPtr termlst)
        {
            using (new DllImportInvocation())
            {
                return impl_xbevalexpr(termlst);
            }
        }

        public static IntPtr xbchsexpr(IntPtr tls)
        {
            using (new DllImportInvocation())
            {
                return impl_xbchsexpr(tls);
            }
        }

        public static int xbprintexpr(IntPtr prob, IntPtr expr, int type, double rhs)
        {
            using (new DllImportInvocation())
            {
                return impl_xbprintexpr(prob, expr, type, rhs);
            }
        }

        public static void xbsetsos(IntPtr ls, IntPtr tls)
        {
            using (new DllImportInvocation())
            {
                impl_xbsetsos(ls, tls);
            }
        }

        public static void xbappsos(IntPtr ls, IntPtr tls)
        {
            using (new DllImportInvocation())
            {
                impl_xbappsos(ls, tls);
            }
        }

        public static void xbsetcut(IntPtr lct, IntPtr tls, int type)
        {
            using (new DllImportInvocation())
            {
                impl_xbsetcut(lct, tls, type);
            }
        }

        public static int xbsetobjexpr(IntPtr prob, IntPtr tls)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetobjexpr(prob, tls);
            }
        }

        public static int xbresetprob_prob(IntPtr prob)
        {
            using (new DllImportInvocation())
            {
                return impl_xbresetprob_prob(prob);
            }
        }

        public static int xbsetprobname_prob(IntPtr prob, string name)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetprobname_prob(prob, name);
            }
        }

        /// <summary>
        /// Returns the raw void** unchanged. The caller holds it until it is passed to xbloadbasis
        /// or xbdelbasis.
        /// </summary>
        public unsafe static void** xbsavebasis_prob(IntPtr prob)
        {
            using (new DllImportInvocation())
            {
                // The void** returned is native memory that the garbage collector does not track.
                // It stays valid regardless of managed object moves.
                return DllImports.impl_xbsavebasis_prob(prob);
            }
        }

        public static int xbsetarrvarel(IntPtr tvar, int ndx, IntPtr var)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetarrvarel(tvar, ndx, var);
            }
        }

        public static int xbsetcolorder_prob(IntPtr prob, int colorder)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetcolorder_prob(prob, colorder);
            }
        }

        /// <summary>
        /// Calls the native XPRBfixmipentities entry point despite the wrapper's name.
        /// </summary>
        public static int xbfixglobals_prob(IntPtr prob, int ifround)
        {
            using (new DllImportInvocation())
            {
                // ifround is a plain int flag forwarded unchanged.
                return impl_xbfixglobals_prob(prob, ifround);
            }
        }

        public static int xbwritesol_prob(IntPtr prob, string fname, string flags)
        {
            using (new DllImportInvocation())
            {
                return impl_xbwritesol_prob(prob, fname, flags);
            }
        }

        public static int xbwritebinsol_prob(IntPtr prob, string fname, string flags)
        {
            using (new DllImportInvocation())
            {
                return impl_xbwritebinsol_prob(prob, fname, flags);
            }
        }

        public static int xbwriteslxsol_prob(IntPtr prob, string fname, string flags)
        {
            using (new DllImportInvocation())
            {
                return impl_xbwriteslxsol_prob(prob, fname, flags);
            }
        }

        public static int xbwriteprtsol_prob(IntPtr prob, string fname, string flags)
        {
            using (new DllImportInvocation())
            {
                return impl_xbwriteprtsol_prob(prob, fname, flags);
            }
        }

        public static int xbreadbinsol_prob(IntPtr prob, string fname, string flags)
        {
            using (new DllImportInvocation())
            {
                return impl_xbreadbinsol_prob(prob, fname, flags);
            }
        }

        public static int xbreadslxsol_prob(IntPtr prob, string fname, string flags)
        {
            using (new DllImportInvocation())
            {
                return impl_xbreadslxsol_prob(prob, fname, flags);
            }
        }

        public static int xbsetctrtype(IntPtr lct, int qrtype)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetctrtype(lct, qrtype);
            }
        }

        public static int xbsetcutid(IntPtr ct, int mtype)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetcutid(ct, mtype);
            }
        }

        public static int xbsetcutmode_prob(IntPtr prob, int mode)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetcutmode_prob(prob, mode);
            }
        }

        public static int xbsetcutterm(IntPtr lct, IntPtr var, double coeff)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetcutterm(lct, var, coeff);
            }
        }

        public static int xbsetcuttype(IntPtr ct, int qrtype)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetcuttype(ct, qrtype);
            }
        }

        /// <summary>
        /// sign is narrowed to one ANSI byte on the way across.
        /// </summary>
        public static int xbsetdecsign(char sign)
        {
            using (new DllImportInvocation())
            {
                // A ',' (U+002C) crosses as the single byte 0x2C. Characters outside the active
                // code page do not arrive as typed.
                return impl_xbsetdecsign(sign);
            }
        }

        public static int xbsetdictsize_prob(IntPtr prob, int dico, int size)
        {
            using (new DllImportInvocation())
            {
                // dico selects the dictionary. BCLconstant defines XPRB_DICT_NAMES as 0 and
                // XPRB_DICT_IDX as 1.
                return impl_xbsetdictsize_prob(prob, dico, size);
            }
        }

        public static int xbseterrctrl(int flag)
        {
            using (new DllImportInvocation())
            {
                // Takes only a flag and no handle.
                return impl_xbseterrctrl(flag);
            }
        }

        public static int xbsetlb(IntPtr lv, double c)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetlb(lv, c);
            }
        }

        public static int xbsetlim(IntPtr lv, double c)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetlim(lv, c);
            }
        }

        public static int xbsetmodcut(IntPtr lct, int mcstat)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetmodcut(lct, mcstat);
            }
        }

        public static int xbsetmsglevel_prob(IntPtr prob, int level)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetmsglevel_prob(prob, level);
            }
        }

        public static int xbsetobj_prob(IntPtr prob, IntPtr lct)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetobj_prob(prob, lct);
            }
        }

        public static int xbsetrange(IntPtr lct, double low, double up)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetrange(lct, low, up);
            }
        }

        public static int xbsetrealfmt_prob(IntPtr prob, string realfmt)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetrealfmt_prob(prob, realfmt);
            }
        }

        public static int xbsetsense_prob(IntPtr prob, int dir)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetsense_prob(prob, dir);
            }
        }

        public static int xbsetsosdir(IntPtr ls, int type, double val)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetsosdir(ls, type, val);
            }
        }

        public static int xbsetterm(IntPtr lcs, IntPtr var, double coeff)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetterm(lcs, var, coeff);
            }
        }

        public static int xbsetub(IntPtr lv, double c)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetub(lv, c);
            }
        }

        public static int xbsetvardir(IntPtr lv, int type, double cost)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetvardir(lv, type, cost);
            }
        }

        public static int xbsetvarlink(IntPtr var, IntPtr val)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetvarlink(var, val);
            }
        }

        public static int xbsetvartype(IntPtr var, int type)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetvartype(var, type);
            }
        }

        public static int xbsolve_prob(IntPtr prob, string alg)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsolve_prob(prob, alg);
            }
        }

        public static int xblpoptimize_prob(IntPtr probRef, string alg)
        {
            using (new DllImportInvocation())
            {
                // probRef is handled exactly like prob in the other wrappers.
                return impl_xblpoptimize_prob(probRef, alg);
            }
        }

        public static int xbmipoptimize_prob(IntPtr probRef, string alg)
        {
            using (new DllImportInvocation())
            {
                return impl_xbmipoptimize_prob(probRef, alg);
            }
        }

        public static int xbsync_prob(IntPtr prob, int synctype)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsync_prob(prob, synctype);
            }
        }

        public static int xbbegincb_prob(IntPtr prob, IntPtr optprob)
        {
            using (new DllImportInvocation())
            {
                return impl_xbbegincb_prob(prob, optprob);
            }
        }

        public static int xbendcb_prob(IntPtr prob)
        {
            using (new DllImportInvocation())
            {
                return impl_xbendcb_prob(prob);
            }
        }

        public static int xbwritedir_prob(IntPtr prob, string filename)
        {
            using (new DllImportInvocation())
            {
                return impl_xbwritedir_prob(prob, filename);
            }
        }

        public static int xbmulexpr(IntPtr tls1, IntPtr tls2)
        {
            using (new DllImportInvocation())
            {
                return impl_xbmulexpr(tls1, tls2);
            }
        }

        /// <summary>
        /// termlistptr may be updated by the native side, because it is passed on by reference.
        /// </summary>
        public static IntPtr xbdupexpr(ref IntPtr termlistptr, IntPtr termlst)
        {
            using (new DllImportInvocation())
            {
                // ref passes the caller's variable by address, so a native write to it lands in
                // that variable after return.
                return impl_xbdupexpr(ref termlistptr, termlst);
            }
        }

        public static IntPtr xbmulcexpr(IntPtr tls, double d)
        {
            using (new DllImportInvocation())
            {
                return impl_xbmulcexpr(tls, d);
            }
        }

        public static IntPtr xbsetexpr_term(IntPtr tls, IntPtr var, IntPtr var2, double coeff)
        {
            using (new DllImportInvocation())
            {
                return impl_xbsetexpr_term(tls, var, var2, coeff);
            }
        }

        public static IntPtr xbaddexpr(IntPtr tls1, IntPtr tls2)
        {
            using (new DllImportInvocation())
            {
                return impl_xbaddexpr(tls1, tls2);
            }
        }

        public static IntPtr xbaddexpr_term(IntPtr tls, IntPtr var, IntPtr var2, double coeff)
        {
            using (new DllImportInvocation())
            {
                return impl_xbaddexpr_term(tls, var, var2, coeff);
            }
        }

        public static double xbgetcoeff(IntPtr lct, IntPtr var)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetcoeff(lct, var);
            }
        }

        public static double xbgetqcoeff(IntPtr lct, IntPtr v1, IntPtr v2)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetqcoeff(lct, v1, v2);
            }
        }

        /// <summary>
        /// Calls XPRBfree2str, the same native function as xbfree2str.
        /// </summary>
        public static void xbfreeiismem(IntPtr p)
        {
            using (new DllImportInvocation())
            {
                // Binds the same native release function as xbfree2str, under a name for IIS
                // memory.
                impl_xbfreeiismem(p);
            }
        }

        /// <summary>
        /// Every pointer is forwarded unchanged. The memory behind each one has to stay pinned or
        /// unmanaged until this call returns.
        /// </summary>
        public unsafe static int xbgetmiis_prob(IntPtr probRef, IntPtr* pVarRefs, int* pnVars, IntPtr* pCtrRefs, int* pnCtrs, IntPtr* pSosRefs, int* pnSoss, int numiis)
        {
            using (new DllImportInvocation())
            {
                // The int* and IntPtr* arguments must point at storage that does not move, such as
                // stack locals taken with the address-of operator.
                return impl_xbgetmiis_prob(probRef, pVarRefs, pnVars, pCtrRefs, pnCtrs, pSosRefs, pnSoss, numiis);
            }
        }

        public static void xbdelexpr(IntPtr expr)
        {
            using (new DllImportInvocation())
            {
                impl_xbdelexpr(expr);
            }
        }

        public static IntPtr xbgetnextctr_prob(IntPtr prob, IntPtr prevCtr)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetnextctr_prob(prob, prevCtr);
            }
        }

        /// <summary>
        /// v and coeff receive the term the native side reports. The returned IntPtr is handed back
        /// unchanged.
        /// </summary>
        public static IntPtr xbgetnextterm(IntPtr ctr, IntPtr memo, out IntPtr v, out double coeff)
        {
            using (new DllImportInvocation())
            {
                // v and coeff are filled by the native call. The returned IntPtr is passed back
                // unchanged.
                return impl_xbgetnextterm(ctr, memo, out v, out coeff);
            }
        }

        public static IntPtr xbgetnextqterm(IntPtr ctr, IntPtr memo, out IntPtr v1, out IntPtr v2, out double coeff)
        {
            using (new DllImportInvocation())
            {
                return impl_xbgetnextqterm(ctr, memo, out v1, out v2, out coeff);
            }
        }

        public static void xbsetmemoryusagechangethreshold(IntPtr threshold_in_kb)
        {
            using (new DllImportInvocation())
            {
                // Void, so the wrapper gives no confirmation.
                impl_xbsetmemoryusagechangethreshold(threshold_in_kb);
            }
        }

        public static IntPtr xbgetmemoryusagechangethreshold()
        {
            using (new DllImportInvocation())
            {
                // Pointer-width result, passed back unconverted.
                return impl_xbgetmemoryusagechangethreshold();
            }
        }

        /// <summary>
        /// Packs a version triple into one int as major*1000000 + minor*1000 + release. For
        /// example, 8, 10, 0 gives 8010000, and 3, 2, 1 gives 3002001. The packing stays
        /// unambiguous only while minor and release are each in 0..999. A major above 2147
        /// overflows int. Unlike the native wrappers, this helper opens no invocation scope because
        /// it makes no native call.
        /// </summary>
        public static int XPRB_MKVER(int major, int minor, int release)
        {
            // Unchecked by default, so 2148, 0, 0 gives 2148000000, which wraps past int.MaxValue
            // (2147483647) to a negative value. Out-of-range parts collide: 1, 1000, 0 and 2, 0, 0
            // both give 2000000. A typical value: 9, 4, 2 gives 2 + 4000 + 9000000 = 9004002.
            return release + minor * 1000 + major * 1000000;
        }
    }
}
