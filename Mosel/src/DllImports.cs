/*
 * Declares the managed side of the native calls to the runtime library, the compiler library and a
 * C helper library, together with the numeric flags and property codes those calls take. Values
 * cross the boundary in the overlaid XPRMalltypes struct, which has no type tag, so the caller
 * must always know from a separate type code which field to read. Strings are mostly converted to
 * and from UTF-8 by the AsUtf8 custom marshaler. Native code calls back into managed code through
 * the delegate types, including the I/O driver entry points that the helper library registers. The
 * class holds no mutable state.
 */
namespace Mosel {
    using System;
    using System.Runtime.InteropServices;
    using System.IO;

    /// <summary>
    /// Abstract and made only of constants, static helpers, nested types and extern methods, so it
    /// is never instantiated; callers use its members through the class name.
    /// </summary>
    internal abstract class DllImports {
        /* Flags for XPRMgettype */
        public const int XPRM_PBSOL = 0x0001;  /* Current problem solution */
        /// <summary>
        /// These values are bit masks. Combined values reuse the single bits: 0x0006 is 0x0004 |
        /// 0x0002, 0x000a is 0x0008 | 0x0002, and 0x000e is 0x0008 | 0x0004 | 0x0002. A test such
        /// as (x &amp; XPRM_PBRES) != 0 is therefore also true when only XPRM_PBOPT is set. Compare
        /// (x &amp; mask) == mask when the full combination is meant.
        /// </summary>
        public const int XPRM_PBOPT = 0x0002;  /* Optimization direction */
        public const int XPRM_PBUNF = 0x0004;  /* Unsorted forward pointers */
        public const int XPRM_PBINF = 0x0006;  /* Sorted forward pointers */
        public const int XPRM_PBUNB = 0x0008;  /* Unsorted backward pointers */
        public const int XPRM_PBOTH = 0x000a;  /* Sorted all backward pointers */
        public const int XPRM_PBRES = 0x000e;  /* Results (solution, reduced cost, dual, slack) */
        public const int XPRM_PBCHG = 0x0010;  /* Changed stamps on entities */
        public const int XPRM_PBOBJ = 0x0020;  /* Object match */

        /* File flags */
        public const int XPRM_F_TEXT    =  0x00;  /* Open file in text mode        */
        /// <summary>
        /// Flags are ORed into one mode word. For example, XPRM_F_BINARY | XPRM_F_APPEND gives
        /// 0x05. XPRM_F_TEXT, XPRM_F_READ and XPRM_F_INPUT are 0, so ORing them changes nothing and
        /// they cannot be detected with &amp;. Text mode and read mode are simply the absence of
        /// the BINARY and WRITE bits.
        /// </summary>
        public const int XPRM_F_BINARY  =  0x01;  /* Open file in binary mode      */
        public const int XPRM_F_READ    =  0x00;  /* Open file for reading         */
        /// <summary>
        /// Alias of XPRM_F_READ with the same value 0, so either name yields an identical mode
        /// word.
        /// </summary>
        public const int XPRM_F_INPUT   =  0x00;
        public const int XPRM_F_WRITE   =  0x02;  /* Open file for output          */
        /// <summary>
        /// Alias of XPRM_F_WRITE. Both are 0x02, so setting both is the same as setting one.
        /// </summary>
        public const int XPRM_F_OUTPUT  =  0x02;
        public const int XPRM_F_APPEND  =  0x04;  /* Open file for appending (out) */
        public const int XPRM_F_ERROR   =  0x08;  /* Error stream (output)         */
        public const int XPRM_F_LINBUF  =  0x10;  /* Use line buffering            */
        public const int XPRM_F_INIT    =  0x20;  /* Initial batch files           */
        public const int XPRM_F_SILENT  =  0x40;  /* Suppress normal messages      */
        public const int XPRM_F_ONCE    =  0x80;  /* Only read data from file once */

        /* Types of model property */
        public const int XPRM_PROP_NAME    = 0; /* File name of the model */
        /// <summary>
        /// These codes are selectors, not bits. They run consecutively from 0 to 15 and are passed
        /// one at a time as the what argument of XPRMgetmodprop. The answer comes back in an
        /// XPRMalltypes, and the caller picks the field that matches the chosen property.
        /// </summary>
        public const int XPRM_PROP_ID      = 1; /* Internal model id */
        public const int XPRM_PROP_VERSION = 2; /* Model version */
        public const int XPRM_PROP_SYSCOM  = 3; /* System commands */
        public const int XPRM_PROP_USRCOM  = 4; /* Source code of user function dummies */
        public const int XPRM_PROP_SIZE    = 5; /* Size of model in memory (memory blocks only) */
        public const int XPRM_PROP_NBREF   = 6; /* Reference counter */
        public const int XPRM_PROP_DATE    = 7; /* Date and time of last loading action on model */
        public const int XPRM_PROP_PATH    = 8; /* Search path for the model */
        public const int XPRM_PROP_IMCI    = 9; /* Initialization of model instructions */
public const int XPRM_PROP_PRIORITY= 10; /* Priority of model execution thread */
public const int XPRM_PROP_SECSTAT = 11;/* Security status of model */
public const int XPRM_PROP_SKEYFP  = 12;/* Secret key fingerprint */
        public const int XPRM_PROP_NBTYPES = 13; /* Number of user types */
        public const int XPRM_PROP_DSOSTRE = 14; /* Flag for storing DSO */
        public const int XPRM_PROP_UNAME   = 15; /* File name entered by the user */


        /* Flags for XPRM_PROP_SECSTAT */
        public const int XPRM_SECSTAT_CRYPTED   =1;
        /// <summary>
        /// Unlike the property codes above, these are single distinct bits (1, 2, 4, 8), so one
        /// status value can carry several at once and each is tested with &amp;.
        /// </summary>
        public const int XPRM_SECSTAT_SIGNED    =2;
        public const int XPRM_SECSTAT_VERIFIED  =4;
        public const int XPRM_SECSTAT_UNVERIFIED=8;

        /* Types of user type properties */
        public const int XPRM_TPROP_NAME  = 0;   /* Type name */
        /// <summary>
        /// Consecutive selectors for the what argument of XPRMgettypeprop and
        /// XPRMnifct_gettypeprop. As with the model properties, the result field to read in
        /// XPRMalltypes depends on the selector.
        /// </summary>
        public const int XPRM_TPROP_FEAT  = 1;   /* Type category code */
        public const int XPRM_TPROP_EXP   = 2;   /* Type expansion flag */
        public const int XPRM_TPROP_PBID  = 3;   /* Type inside problems */
        public const int XPRM_TPROP_ITYPS = 4;   /* Type is inherited */
        public const int XPRM_TPROP_NBELT = 5;   /* Number of elements */
        public const int XPRM_TPROP_SIGN  = 6;   /* Number of basic Mosel types for predefined types;
                                                     Number of identifiers in enumerated type */

        /* "What" masks for the overall routine XPRM_NIF_getvarprop */
        public const int XPRM_MSK_TYP  = 0xfff;              /* Basic type */
        /// <summary>
        /// The four masks cover disjoint bit ranges: bits 0 to 11, bits 12 to 16, bits 17 and 18,
        /// and bit 19. One packed int therefore carries all four parts independently, and the
        /// helpers below extract each part without disturbing the others.
        /// </summary>
        public const int XPRM_MSK_STR  = 0x1f000;            /* Varaiable structure */
        public const int XPRM_MSK_GRP  = 0x60000;            /* Group */
        public const int XPRM_MSK_FIN  = 0x80000;            /* Final type code */

        /// <summary>
        /// Keeps only the low 12 bits. For example, 0x21003 &amp; 0xfff gives 0x003. The enum cast
        /// does not check that the enum declares a member with that value.
        /// </summary>
        public static XPRMVarType     XPRM_TYP(int o) { return (XPRMVarType    )((o) & DllImports.XPRM_MSK_TYP); }
        /// <summary>
        /// The bits are not shifted down, so the result keeps its position. For example, 0x21003
        /// &amp; 0x1f000 gives 0x01000, and the enum values it is compared with must use the same
        /// positions.
        /// </summary>
        public static XPRMVarStruct   XPRM_STR(int o) { return (XPRMVarStruct  )((o) & DllImports.XPRM_MSK_STR); }
        /// <summary>
        /// Also unshifted. For example, 0x21003 &amp; 0x60000 gives 0x20000.
        /// </summary>
        public static XPRMStorageState XPRM_GRP(int o) { return (XPRMStorageState)((o) & DllImports.XPRM_MSK_GRP); }
        /* Calculate a (major,minor,release) version number code */
        public static int XPRM_MKVER(int major, int minor, int release) {
            // Packs three numbers into one decimal-scaled int. For example, (5, 3, 2) gives 2 +
            // 3000 + 5000000 = 5003002. The packing is only unique when minor and release are each
            // below 1000, and major must stay at 2147 or less to avoid int overflow.
            return (release + minor * 1000 + major * 1000 * 1000);
        }

        /// <summary>
        /// Given without a file extension, so the .NET loader applies its usual platform-specific
        /// name probing when it resolves the library. The runtime imports below use this name.
        /// </summary>
        public const string dll = "xprm_rt";
        /// <summary>
        /// Library name used only by the compiler and execution imports further down.
        /// </summary>
        public const string dllc = "xprm_mc";
        /* A "struct" type capable of holding all possible type values */
        [StructLayout(LayoutKind.Explicit)]
        public struct XPRMalltypes {
            /// <summary>
            /// Every field sits at offset 0, so the struct mirrors a C union. Its size is that of
            /// the largest member, which is at least the 8 bytes of real. Writing any one field
            /// overwrites the bytes of all the others.
            /// </summary>
            [FieldOffset(0)] public int       integer;
            [FieldOffset(0)] public double    real;
            /// <summary>
            /// An int rather than a bool, so the width matches the native 4-byte value. Use the
            /// Bool property below to read and write it.
            /// </summary>
            [FieldOffset(0)] public int       boolean;
            /// <summary>
            /// Like the other IntPtr fields, this is a native handle whose lifetime belongs to the
            /// native side. Only the pointer is stored here.
            /// </summary>
            [FieldOffset(0)] public IntPtr    moselstring;
            [FieldOffset(0)] public IntPtr    mpvar;
            [FieldOffset(0)] public IntPtr    linctr;
            [FieldOffset(0)] public IntPtr    moselset;
            [FieldOffset(0)] public IntPtr    list;
            [FieldOffset(0)] public IntPtr    array;
            [FieldOffset(0)] public IntPtr    munion;          /* Insert "union" for C use */
            [FieldOffset(0)] public IntPtr    moselref;
            [FieldOffset(0)] public IntPtr    proc;
            [FieldOffset(0)] public IntPtr    memblk;          /* Insert "XPRMmemblk" for C use */
            /// <summary>
            /// Pointer-sized and unsigned, so it follows the process bitness together with the
            /// IntPtr fields.
            /// </summary>
            [FieldOffset(0)] public UIntPtr   size;
            /// <summary>
            /// Meaningful only when the union currently holds a string pointer. The pointer is
            /// decoded as UTF-8 through the AsUtf8 helper, and reading it after another field was
            /// written decodes unrelated bytes.
            /// </summary>
            public string GetString() { return AsUtf8.fromUtf8(this.moselstring); }
            /// <summary>
            /// The text is marshalled to UTF-8 and handed to XPRMnifct_regstring with ctx. What is
            /// stored is the pointer that native call returns, not a managed buffer. This
            /// overwrites every other field of the union.
            /// </summary>
            public void SetString(IntPtr ctx, string s) { this.moselstring = XPRMnifct_regstring(ctx, s); }
            /// <summary>
            /// The getter treats any nonzero value as true, so a stored 2 also reads as true. The
            /// setter always writes exactly 1 or 0.
            /// </summary>
            public bool Bool { get => this.boolean != 0; set => this.boolean = value ? 1 : 0; }
        }
        /// <summary>
        /// Sequential layout keeps the field order for native code. On a 64-bit process the 8-byte
        /// pointer followed by the 4-byte size is normally padded to 16 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct XPRMmemblk {
            public IntPtr blkptr;
            public UInt32 size;
        }

        /* I/O callback function */
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int XPRMIOCallbackFunction(IntPtr modref, IntPtr reference, IntPtr buf, UInt32 bufsize);

        /* Debugger callback */
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int XPRMDebuggerCallback(IntPtr dctx, XPRMRunResult vmstat, int lindex);

        /* Callback to initialize CBDATA element */
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int CBData_Fcn_Init(IntPtr cbinit, IntPtr reference,
            IntPtr pLabel, int type, IntPtr obj);

        /// <summary>
        /// Holds the pointer value 1, so it never equals NULL and can be told apart from a real
        /// null handle. It is readonly rather than const because C# does not allow IntPtr
        /// constants.
        /// </summary>
        public static readonly IntPtr XPRM_KEEPOBJ = new IntPtr( 1);
        /// <summary>
        /// An alias for IntPtr.Zero, used to compare native handles against the null pointer.
        /// </summary>
        public static readonly IntPtr NULL = IntPtr.Zero;
        /// <summary>
        /// CharSet.Ansi only governs string parameters that have no marshaler of their own. The
        /// string parameters here carry the AsUtf8 custom marshaler, so they are sent as UTF-8
        /// instead. No CallingConvention is given, so these runtime imports use the platform
        /// default.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMfindmod([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string name, int number);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMgetnextmod(IntPtr model);
        /// <summary>
        /// Returns the run status as the XPRMRunResult enum. The model's own return value arrives
        /// separately through returned. parlist is passed as one UTF-8 string.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern XPRMRunResult XPRMrunmod(IntPtr model, out int returned, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string parlist);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern void XPRMresetmod(IntPtr model);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMisrunmod(IntPtr model);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern void XPRMstoprunmod(IntPtr model);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMloadmod([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string bname, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string intname);
        /// <summary>
        /// Takes the same bname and intname as XPRMloadmod, plus four further strings that are all
        /// UTF-8 marshalled.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMloadmodsec([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string bname, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string intname, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string options, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string passfile, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string privkey, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string keys);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMunloadmod(IntPtr model);
        /// <summary>
        /// value is filled through the untagged union, so the caller must decide which field to
        /// read from information outside value itself.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMfindident(IntPtr model, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string text, out XPRMalltypes value);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMfindtypecode(IntPtr model, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string typenme);
        /// <summary>
        /// reference is passed by ref, so the native side can update the cursor. The same variable
        /// must be passed back on each call, and the name is returned as a UTF-8 decoded string.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] public static extern string XPRMgetnextident(IntPtr model, ref IntPtr reference);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] public static extern string XPRMgetnextparam(IntPtr model, ref IntPtr reference);
        /// <summary>
        /// partyp comes back as a string through the UTF-8 marshaler, while nbpar and type are
        /// plain out ints.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetprocinfo(IntPtr proc, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] out string partyp, out int nbpar, out int type);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMgetnextproc(IntPtr proc);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetsetsize(IntPtr set);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetsettype(IntPtr set);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetfirstsetndx(IntPtr set);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetlastsetndx(IntPtr set);
        /// <summary>
        /// Returns a pointer and also fills value. Which union field in value is valid depends on
        /// the set's element type, which can be obtained from XPRMgetsettype.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMgetelsetval(IntPtr set, int ndx, out XPRMalltypes value);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetelsetndx(IntPtr model, IntPtr set, ref XPRMalltypes value);
        /// <summary>
        /// An int[] is passed as a pointer to its first element, with no length. The array must
        /// therefore already hold as many entries as the native side reads. XPRMgetarrdim gives the
        /// dimension count, which XPRMcmpindices also takes as nbdim.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetarrval(IntPtr tab, int[] indices, out XPRMalltypes val);
        /// <summary>
        /// The sets array is allocated by the caller and written in place. Arrays of blittable
        /// types such as IntPtr are pinned during the call, so the native writes land directly in
        /// the managed array.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern void XPRMgetarrsets(IntPtr tab, IntPtr[] sets);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetarrdim(IntPtr tab);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetarrtype(IntPtr tab);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetarrsize(IntPtr tab);
        /// <summary>
        /// The indices array works as an in-out cursor. The first-entry call writes a position into
        /// it, and the next-entry calls read it and overwrite it, so the same array must be reused
        /// throughout a walk.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetfirstarrentry(IntPtr tab, int[] indices);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetfirstarrtruentry(IntPtr tab, int[] indices);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetlastarrentry(IntPtr tab, int[] indices);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetnextarrentry(IntPtr tab, int[] indices);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetnextarrtruentry(IntPtr tab, int[] indices);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMchkarrind(IntPtr tab, int[] indices);
        /// <summary>
        /// nbdim tells the native side how many entries to compare, so both arrays need at least
        /// that many elements.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMcmpindices(int nbdim, int[] ind1, int[] ind2);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetvarnum(IntPtr model, IntPtr var);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetctrnum(IntPtr model, IntPtr ctr);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetprobstat(IntPtr model);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern double XPRMgetobjval(IntPtr model);
        /// <summary>
        /// Like the other solution queries around it, this returns a double directly and takes the
        /// model handle together with the variable or constraint handle.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern double XPRMgetvsol(IntPtr model, IntPtr var);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern double XPRMgetcsol(IntPtr model, IntPtr ctr);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern double XPRMgetrcost(IntPtr model, IntPtr var);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern double XPRMgetdual(IntPtr model, IntPtr ctr);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern double XPRMgetslack(IntPtr model, IntPtr ctr);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern double XPRMgetact(IntPtr model, IntPtr ctr);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMinit();
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMfinish();
        /// <summary>
        /// The caller supplies the buffer, and len should not exceed msgbuf.Length. The bytes come
        /// back raw and must be decoded by the caller.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetlicerrmsg(byte[] msgbuf, int len);
        /// <summary>
        /// The message is sent as a UTF-8 string, while oemnum is passed by ref so the native side
        /// can both read it and replace it.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMlicense(ref int oemnum, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string oemmsg);
        /// <summary>
        /// The same native symbol as XPRMlicense, bound a second time through EntryPoint. The
        /// second argument is a writable byte[] instead of an outgoing string, so one function can
        /// be used both to send and to receive the message. No length is passed, so buf must be
        /// large enough for whatever the native side writes.
        /// </summary>
        [DllImport(DllImports.dll, EntryPoint="XPRMlicense", CharSet=CharSet.Ansi)] public static extern int XPRMlicense_getoemmsg(ref int oemnum, byte[] buf);
        /// <summary>
        /// is_oem is written by the native side. The int result is separate from that flag.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMbeginlicensing(out int is_oem);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMendlicensing();
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] public static extern string XPRMgetlicinfo();
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern void XPRMsetlocaledir([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string path);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] public static extern string XPRMgetlocaledir();
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern void XPRMsetdefworkdir([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string path);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] public static extern string XPRMgetdefworkdir();
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMremovetmpdir();
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMsetdefstream(IntPtr model, int wmd, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string name);
        /// <summary>
        /// The result is written into path, whose capacity is given by rlen; rlen should not exceed
        /// path.Length. str is the UTF-8 input and acc is passed through unchanged as an int.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMpathcheck([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string str, byte[] path, int rlen, int acc);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] public static extern string XPRMgetlibpath();
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern void XPRMfreelibpath();
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] public static extern string XPRMgetversion();
        /// <summary>
        /// whichone is an integer selector. The result is an int, which can be compared with codes
        /// built by XPRM_MKVER.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetversions(int whichone);
        /// <summary>
        /// obj is an untyped pointer, so any IntPtr, including NULL or XPRM_KEEPOBJ, is accepted by
        /// the signature.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMexportprob(IntPtr model, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string options, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string fname, IntPtr obj);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMpreloaddso([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string name);
        /// <summary>
        /// reference is passed by value and a new pointer is returned. A loop feeds each returned
        /// pointer into the next call. The same pattern applies to the constant, type and parameter
        /// listings below.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMgetnextdsoproc(IntPtr dso, IntPtr reference, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] out string name, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] out string partyp, out int nbpar, out int type);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMgetnextdsoconst(IntPtr dso, IntPtr reference, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] out string name, out int type, out XPRMalltypes value);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMgetnextdsotype(IntPtr dso, IntPtr reference, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] out string name, out UInt32 props);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMgetnextdsoparam(IntPtr dso, IntPtr reference, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] out string name, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] out string desc, out int type);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetdsoparam(IntPtr model, IntPtr dso, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string name, out int type, out XPRMalltypes value);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetdsoprop(IntPtr dso, int type, out XPRMalltypes value);
        /// <summary>
        /// [In][Out] asks the marshaler to copy the buffer both ways. size should not exceed
        /// buf.Length.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMdsotyptostr(IntPtr model, int code, IntPtr value,
            [In] [Out] byte[] buf, int size);
        /// <summary>
        /// yesno is an int rather than a bool because bool parameters marshal by default as a
        /// 4-byte Win32 BOOL. An int makes the native width and the 0/1 value explicit.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern void XPRMautounloaddso(int yesno);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern void XPRMflushdso();
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMgetnextdso(IntPtr dso);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMfinddso([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string name);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern void XPRMsetdsopath([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string name);
        /// <summary>
        /// The caller allocates path and gives its capacity in len, and the bytes are decoded by
        /// the caller.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetdsopath(byte[] path, int len);
        /// <summary>
        /// Three strings come back together, each through the UTF-8 marshaler.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMgetnextiodrv(IntPtr prev, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] out string name, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] out string module, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] out string info);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetmodprop(IntPtr model, int what, out XPRMalltypes result);
        /// <summary>
        /// The returned pointer serves as the next value of p when walking the list; the name,
        /// version and what fields describe the current element.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMgetnextdep(IntPtr Reference, IntPtr p, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] out string nameptr, out int version, out int what);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgettypeprop(IntPtr model, int code, int what, out XPRMalltypes result);
        /// <summary>
        /// data is an untyped native pointer whose meaning depends on the returned type.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMgetnextreq(IntPtr model, IntPtr Reference, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] out string nameptr, out int type, out IntPtr data);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMgetnextpbcomp(IntPtr model, IntPtr Reference, int code, out int component_type);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMselectprob(IntPtr model, int code, IntPtr pb);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMgetnextfield(IntPtr model, IntPtr reference, int code, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] out string name, out int type, out int number);
        /// <summary>
        /// num is a field number such as the one XPRMgetnextfield returns, and code identifies the
        /// record type whose fields are being read.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern void XPRMgetfieldval(IntPtr model, int code, IntPtr recRef, int num, out XPRMalltypes value);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetlistsize(IntPtr lstRef);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetlisttype(IntPtr lstRef);
        /// <summary>
        /// type reports which XPRMalltypes field of value holds the element. The returned pointer
        /// is passed back as reference for the next element.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMgetnextlistelt(IntPtr lstRef, IntPtr reference, out int type, out XPRMalltypes value);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern IntPtr XPRMgetnextuncomptype(IntPtr model, IntPtr reference, int code, out int type);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetuntype(IntPtr un);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetuntypeid(IntPtr un);
        /// <summary>
        /// The union value is filled according to the union's current type, which XPRMgetuntype
        /// reports.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetunvalue(IntPtr model, IntPtr un, out XPRMalltypes value);
        /// <summary>
        /// flush is an int flag passed straight through. The sendreal, sendstring and sendctrl
        /// calls below take the same final argument.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMcb_sendint(IntPtr cb, int i, int flush);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMcb_sendreal(IntPtr cb, double d, int flush);
        /// <summary>
        /// len is passed separately from the text, so it counts whatever the native side expects
        /// rather than the managed character count.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMcb_sendstring(IntPtr cb, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string text, int len, int flush);
        /// <summary>
        /// ctrl is a single byte, marshalled as one unsigned 8-bit value.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMcb_sendctrl(IntPtr cb, byte ctrl, int flush);
        /// <summary>
        /// cb uses the StdCall delegate type declared for the debugger. The delegate object is an
        /// argument of this call, so it stays reachable while the call runs, which covers callbacks
        /// made before the call returns. dbgctx is passed through untouched.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern XPRMRunResult XPRMdbg_runmod(IntPtr model, out int returned, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string parlist, XPRMDebuggerCallback cb, IntPtr dbgctx);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMdbg_getnblndx(IntPtr model);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMdbg_clearbrkp(IntPtr model, int lindex);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMdbg_setbrkp(IntPtr model, int lindex);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMdbg_setstacklev(IntPtr model, int level);
        /// <summary>
        /// filename is returned through the UTF-8 marshaler and line as an out int.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMdbg_getlocation(IntPtr model, int lindex, out int line, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] out string filename);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMdbg_findproclndx(IntPtr model, IntPtr proc);
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] public static extern string XPRMgetnextanident(IntPtr model, ref IntPtr reference);
        /// <summary>
        /// ann is allocated by the caller and must hold at least maxann entries, because the native
        /// side receives only the pointer and the count.
        /// </summary>
        [DllImport(DllImports.dll, CharSet=CharSet.Ansi)] public static extern int XPRMgetannotations(IntPtr model, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string ident, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string prefix, IntPtr[] ann, int maxann);

        /* C functions from xprm_mc */
        [DllImport(DllImports.dllc, CharSet=CharSet.Ansi)] public static extern int XPRMcompmod([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string options, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string srcfile, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string destfile, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string userc);
        /// <summary>
        /// Uses the compiler library named by dllc, with seven UTF-8 string arguments in the order
        /// shown.
        /// </summary>
        [DllImport(DllImports.dllc, CharSet=CharSet.Ansi)] public static extern int XPRMcompmodsec([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string options, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string srcfile, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string destfile, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string userc, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string passkey, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string privkey, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string kfile);
        /// <summary>
        /// Compiles and runs from source in one call. It returns both the run's returned value and,
        /// through rtmod, a runtime model pointer.
        /// </summary>
        [DllImport(DllImports.dllc, CharSet=CharSet.Ansi)] public static extern int XPRMexecmod([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string options, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string srcfile, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string parlist, out int returned, out IntPtr rtmod);

        /* C functions from xprmdn-c-helper */
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi)] public static extern int mmdotnet_iodrvs_set_generic_function_pointers(
            mm_iodrv_close close,
            mm_iodrv_sync read,
            mm_iodrv_sync write,
            mm_iodrv_initfrom initfrom,
            mm_iodrv_initto initto
        );
        /// <summary>
        /// Hands managed delegates to native code as function pointers. If the native side keeps
        /// those pointers beyond the call, the managed code must hold references to the delegates
        /// for as long as native code may call them, because the garbage collector does not see
        /// native references.
        /// </summary>
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi)] public static extern int mmdotnet_iodrvs_set_open_function_pointers(
            mm_iodrv_open dotnet_open,
            mm_iodrv_open dotnetraw_open
        );
        /// <summary>
        /// Takes no arguments and returns an int status.
        /// </summary>
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi)] public static extern int mmdotnet_register();
        /// <summary>
        /// Maps one native context pointer to another. Both are untyped IntPtr values.
        /// </summary>
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi)] public static extern IntPtr mmdotnet_get_mosel_debug_context(IntPtr mmctx);
        /// <summary>
        /// cbinit is a StdCall delegate passed to native code. The same keep-alive rule as for the
        /// I/O driver delegates applies if the native side calls it after this call returns.
        /// </summary>
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi)] public static extern IntPtr s_cbdata_create_init(CBData_Fcn_Init cbinit);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi)] public static extern void s_cbdata_free(IntPtr cbdata);
        /// <summary>
        /// Cdecl is set explicitly on these helper imports, while the runtime imports above use the
        /// platform default. On 32-bit Windows a mismatched convention corrupts the stack.
        /// </summary>
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_getparam(IntPtr ctx, int parnum, out XPRMalltypes val);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_getsetsize(IntPtr set);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_getsettype(IntPtr set);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_getfirstsetndx(IntPtr set);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_getlastsetndx(IntPtr set);
        /// <summary>
        /// vals is passed by ref, so native code gets a pointer to the caller's union. The index of
        /// the element comes back in ndx.
        /// </summary>
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_addelset(IntPtr ctx, IntPtr set, ref XPRMalltypes vals, out int ndx);
        /// <summary>
        /// Follows the same indices rules as XPRMgetarrval, going through the helper library with
        /// the Cdecl convention.
        /// </summary>
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_getarrval(IntPtr tab, int[] indices, out XPRMalltypes adr);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern void XPRMnifct_getarrsets(IntPtr tab, IntPtr[] sets);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_getarrdim(IntPtr tab);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_getarrtype(IntPtr tab);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_getarrsize(IntPtr tab);
        /// <summary>
        /// The indices array acts as the iteration cursor, in the same way as for the runtime
        /// imports: the first call writes the position and the next calls advance it.
        /// </summary>
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_getfirstarrentry(IntPtr tab, int[] indices);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_getfirstarrtruentry(IntPtr tab, int[] indices);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_getnextarrentry(IntPtr tab, int[] indices);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_getnextarrtruentry(IntPtr tab, int[] indices);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_cmpindices(int nbdim, int[] ind1, int[] ind2);
        /// <summary>
        /// val is passed by ref as a pointer to the caller's union, and the union field that is set
        /// must match the array's element type.
        /// </summary>
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_setarrval(IntPtr ctx, IntPtr tab, int[] indices, ref XPRMalltypes val);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_gettypeprop(IntPtr ctx, int code, int what, out XPRMalltypes result);
        /// <summary>
        /// Called by XPRMalltypes.SetString. The string goes out as UTF-8, and the returned pointer
        /// is what SetString stores.
        /// </summary>
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern IntPtr XPRMnifct_regstring(IntPtr ctx, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string s);
        /// <summary>
        /// Unlike the other string parameters in this class, format has no custom marshaler, so it
        /// is marshalled according to CharSet.Ansi rather than UTF-8.
        /// </summary>
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern void XPRMnifct_dispmsg(IntPtr ctx, string format);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern IntPtr XPRMnifct_getelsetval(IntPtr ctx, IntPtr set, int ndx, out XPRMalltypes val);
        /// <summary>
        /// type and reference are passed through as given, and a pointer is returned.
        /// </summary>
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern IntPtr XPRMnifct_newref(IntPtr ctx, int type, IntPtr reference);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern void XPRMnifct_delref(IntPtr ctx, int type, IntPtr reference);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_getlistsize(IntPtr list);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern IntPtr XPRMnifct_getnextlistelt(IntPtr list, IntPtr prev, out int type, out XPRMalltypes elt);
        /// <summary>
        /// type tells native code which field of elt to read. elt is passed by ref as a pointer to
        /// the union.
        /// </summary>
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_addellist(IntPtr ctx, IntPtr list, int type, ref XPRMalltypes elt);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern IntPtr XPRMnifct_getnextfield(IntPtr ctx, IntPtr prev, int code, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] out string name, out int type, out int number);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern void XPRMnifct_getfieldval(IntPtr ctx, int code, IntPtr rec, int num, out XPRMalltypes val);
        /// <summary>
        /// num selects the field, and val is passed by pointer through ref.
        /// </summary>
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_setfieldval(IntPtr ctx, int code, IntPtr rec, int num, ref XPRMalltypes val);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern void XPRMnifct_fnlset(IntPtr ctx, IntPtr set);
        /// <summary>
        /// Takes the same ctx and tab handle that XPRMnifct_endarrinit takes. The end call also
        /// carries an int status.
        /// </summary>
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_beginarrinit(IntPtr ctx, IntPtr tab);
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern int XPRMnifct_endarrinit(IntPtr ctx, IntPtr tab, int status);
        /// <summary>
        /// The message is sent as UTF-8 together with an int error code.
        /// </summary>
        [DllImport("xprmdn-c-helper", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)] public static extern void XPRMnifct_setioerrmsg(IntPtr ctx, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef=typeof(AsUtf8))] string errmsg, int errcode);

        /* C function pointer types for standard I/O drivers (cf. xprmiod-c.c) */
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate IntPtr mm_iodrv_open(IntPtr ctx, ref int mode, IntPtr pFname, ref int enc);
        /// <summary>
        /// stream is the pointer produced by the open delegate. mode is an int passed by value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int mm_iodrv_close(IntPtr ctx, IntPtr stream, int mode);
        /// <summary>
        /// SizeParamIndex=3 names the zero-based fourth parameter, size, as the element count of
        /// bytes. When native code calls in with size 4096, the marshaler builds a 4096-byte
        /// managed array, and [In][Out] copies its contents back to the native buffer when the
        /// delegate returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public delegate int mm_iodrv_sync(IntPtr ctx, IntPtr stream, [In][Out][MarshalAs(UnmanagedType.LPArray,SizeParamIndex=3)] byte[] bytes, uint size);
        /// <summary>
        /// SizeParamIndex=2 points to nbrec, so labelsArray and typesArray arrive as managed arrays
        /// of nbrec elements. For example, nbrec 3 gives two arrays of length 3. pAddrsArray and
        /// pNbReadArray stay raw pointers without a size, so writes through them go straight to
        /// native memory, which requires compiling with unsafe enabled.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public unsafe delegate int mm_iodrv_initfrom(IntPtr ctx, IntPtr stream, int nbrec,
		[MarshalAs(UnmanagedType.LPArray,SizeParamIndex=2)] IntPtr[] labelsArray, [MarshalAs(UnmanagedType.LPArray,SizeParamIndex=2)] int[] typesArray,
		IntPtr* pAddrsArray, int* pNbReadArray);
        /// <summary>
        /// Has the same sizing as the initfrom delegate, with labelsArray and typesArray each
        /// holding nbrec elements and pAddrsArray left as a raw pointer, but no per-record count
        /// pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] public unsafe delegate int mm_iodrv_initto(IntPtr ctx, IntPtr stream, int nbrec,
		[MarshalAs(UnmanagedType.LPArray,SizeParamIndex=2)] IntPtr[] labelsArray, [MarshalAs(UnmanagedType.LPArray,SizeParamIndex=2)] int[] typesArray,
		IntPtr* pAddrsArray);
    }
}
