using System;
using System.Runtime.InteropServices;

namespace BCL
{
  /* Macros */
  public class BCLconstant
  {
    /* XPRBinfinity.  */
    public const double XPRB_INFINITY = 1e+20;
   
    /* Library version.  */
    public const string XPRB_VERSION = "47.01.01";

    /** Constant indicating an error message.  */
    public const int XPRB_ERR = 1;

    /** Constant indicating a warning message.  */
    public const int XPRB_WAR = 0;
    
    /// <summary>
    /// Variable type codes run from 0 to 5, with XPRB_BV at 1; each code must stay unique.
    /// </summary>
    public const int XPRB_PL		= 0;

    /** Constant for binary type.  */
    public const int XPRB_BV = 1;

    /// <summary>
    /// Fits in the variable type range between binary (1) and XPRB_PI (3).
    /// </summary>
    public const int XPRB_UI = 2;

    /// <summary>
    /// The next variable type code after XPRB_UI.
    /// </summary>
    public const int XPRB_PI = 3;

    /// <summary>
    /// The next variable type code after XPRB_PI.
    /// </summary>
    public const int XPRB_SC = 4;

    /// <summary>
    /// The highest variable type code.
    /// </summary>
    public const int XPRB_SI = 5;

    /** Constant for the select senses operator "N" (any sense).  */
    public const int XPRB_N = 0;

    /** Constant for the select senses operator "L" (less).  */
    public const int XPRB_L = 1;

    /** Constant for the select senses operator "G" (greater).  */
    public const int XPRB_G = 2;

    /** Constant for the select senses operator "E" (equal).  */
    public const int XPRB_E = 3;

    /** Constant for the select senses operator "R" (range).  */
    public const int XPRB_R = 4;

    /** Constant indicating a maximisation objective.  */
    public const int XPRB_MAXIM = 1;

    /** Constant indicating a minimisation objective.  */
    public const int XPRB_MINIM = 0;

    /** Constant indicating SOS of type 1.  */
    public const int XPRB_S1 = 0;

    /** Constant indicating SOS of type 2.  */
    public const int XPRB_S2 = 1;

    /** Constant for the direction of branching on a variable. */
    public const int XPRB_PR = 1;

    /** Constant for the direction of branching on a variable.
      * 2 indicates that it should round up first in branch and
      * bound search.  */
    public const int XPRB_UP = 2;

    /** Constant for the direction of branching on a variable.
      * 3 indicates that it should round down first in branch
      * and bound search.  */
    public const int XPRB_DN = 3;

    /** Constant for the direction of branching on a variable. */
    public const int XPRB_PU = 4;

    /** Constant for the direction of branching on a variable. */
    public const int XPRB_PD = 5;

    /** Constant for the direction of branching on a variable. */
    public const int DIR_SOS = 16;
    
    /// <summary>
    /// These six codes form a contiguous range from 0 to 5 and must stay distinct.
    /// </summary>
    public const int XPRB_UPACT	= 0;

    public const int XPRB_LOACT	= 1;

    public const int XPRB_UUP		= 2;

    public const int XPRB_UDN		= 3;

    public const int XPRB_UCOST	= 4;

    public const int XPRB_LCOST	= 5;

    /** Constant indicating a pure variable type.  */
    public const int XPRB_VAR = 1;

    /** Constant indicating an array type.  */
    public const int XPRB_ARR = 2;

    /** Constant indicating a constraint type.  */
    public const int XPRB_CTR = 3;

    /** Constant indicating a SOS type.  */
    public const int XPRB_SOS = 4;

    /** Constant indicating an index type.  */
    public const int XPRB_IDX = 5;

    /** Constant indicating a dictionary given by names. */
    public const int XPRB_DICT_NAMES = 0;

    /** Constant indicating a dictionary given by index values.  */
    public const int XPRB_DICT_IDX = 1;
   
    /** Constant indicating a file in LP format.  */
    public const int XPRB_LP = 1;

    /** Constant indicating a file in MPS format.  */
    public const int XPRB_MPS = 2;

    /** Constant indicating solution output.  */
    public const int XPRB_XPRS_SOL = 1;

    /// <summary>
    /// The output codes are not in name order: SOL is 1, PROB is 2 and SOLMIP is 3.
    /// </summary>
    public const int XPRB_XPRS_SOLMIP = 3;

    /// <summary>
    /// Keep this distinct from 1 and 3, because the three output codes share one range.
    /// </summary>
    public const int XPRB_XPRS_PROB = 2;

    /** Constant indicating all available data will be loaded.  */
    public const int XPRB_GEN = 1;

    /** Constant indicating only the directives will be loaded
        (ie objective function sense, variable types and bounds -
        and no matrix information).  */
    public const int XPRB_DIR = 2;

    /// <summary>
    /// Load options are distinct bit values (1, 2, 4, 8), so they can be combined, e.g. XPRB_GEN |
    /// XPRB_SOL gives 9.
    /// </summary>
    public const int XPRB_MOD = 4;

    /** Constant indicating the solution will also be loaded.  */
    public const int XPRB_SOL = 8;
    
    /** Solution status of an LP: global optimum found.  */
    public const int XPRB_LP_OPTIMAL		= 1;
    /** Solution status of an LP: no feasible solution exists.  */
    public const int XPRB_LP_INFEAS		= 2;
    /** Solution status of an LP: the solution exceeds the cutoff value.  */
    public const int XPRB_LP_CUTOFF		= 3;
    /** Solution status of an LP: optimisation unfinished (no feasible 
        solution found).  */
    public const int XPRB_LP_UNFINISHED	= 4;
    /** Solution status of an LP: unbounded.  */
    public const int XPRB_LP_UNBOUNDED	= 5;
    /** Solution status of an LP: the solution to the dual is greater than the
    cutoff value.  */
    public const int XPRB_LP_CUTOFF_IN_DUAL = 6;
    /** Solution status of an LP: optimisation unfinished (the problem was
        unsolved).  */
    public const int XPRB_LP_UNSOLVED     = 7;
    /** Solution status of an LP: non-convex  */
    public const int XPRB_LP_NONCONVEX    = 8;

    /// <summary>
    /// MIP statuses start at 0, while LP statuses start at 1, so a zero value only has a meaning
    /// for MIP status.
    /// </summary>
    public const int XPRB_MIP_NOT_LOADED  = 0;
    /// <summary>
    /// Values 0 to 2 describe the state before any MIP solution exists; values 3 to 7 describe the
    /// search outcome.
    /// </summary>
    public const int XPRB_MIP_LP_NOT_OPTIMAL = 1;
    public const int XPRB_MIP_LP_OPTIMAL = 2;
    /** Solution status of a MIP: no global optimum found and no solution found  */
    public const int XPRB_MIP_NO_SOL_FOUND = 3;
    /** Solution status of a MIP: no global optimum found but solution found  */
    public const int XPRB_MIP_SOLUTION = 4;
    /** Solution status of a MIP: solution is proved to be infeasible  */
    public const int XPRB_MIP_INFEAS = 5;
    /** Solution status of a MIP: a global optimum is found  */
    public const int XPRB_MIP_OPTIMAL = 6;
    /** Solution status of a MIP: there is no bound on the global optimal objective  */
    public const int XPRB_MIP_UNBOUNDED = 7;

    /** Type embedding all possible types in the BCL header file  */
    [StructLayout(LayoutKind.Explicit)]
    public struct XPRBalltypes
    {
      /** An integer  */
      [FieldOffset(0)] public int integer;
      /** A real  */
      [FieldOffset(0)] public double real;
      /** A boolean  */
      [FieldOffset(0)] public int boolean;
      /** A string  */
      [FieldOffset(0)] public IntPtr moselstring;
      /** A variable  */
      [FieldOffset(0)] public IntPtr mpvar;
      /** A constraint  */
      [FieldOffset(0)] public IntPtr linctr;
      /** A set  */
      [FieldOffset(0)] public IntPtr moselset;
      /** An array  */
      [FieldOffset(0)] public IntPtr array;
      /** An identifier reference  */
      [FieldOffset(0)] public IntPtr moselref;
      /** An procedure parameter reference  */
      [FieldOffset(0)] public IntPtr proc;
      /** A block of memory  */
      [FieldOffset(0)] public IntPtr memblk;
    }

    /** Structure containing the address of the problem and an
        error tolerance. May be defined by the user and passed
        to user procedures as an initialisation structure. Note
        that C# objects (i.e. XPRBprob) may change location in memory so that
        when declaring it, mark it as [Obsolete].  */
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    [System.Obsolete("Use your own user-defined structure instead")]
    public struct XPRBprobStruct
    {
      /// <summary>
      /// Sequential layout with Pack = 1 places tol directly after the prob reference, with no
      /// padding between them.
      /// </summary>
      public XPRBprob prob;
      public double tol;
    }
  }
  /// <summary>Relation codes, the same values as BCLconstant.XPRB_E, XPRB_L and XPRB_G.</summary>
  public static class XPRBrel
  {
    public const int EQ = BCLconstant.XPRB_E;
    public const int LEQ = BCLconstant.XPRB_L;
    public const int GEQ = BCLconstant.XPRB_G;
  }

  /// <summary>Object kinds for name lookups, the codes of BCLconstant.XPRB_VAR, XPRB_CTR, XPRB_SOS and XPRB_IDX.</summary>
  public enum BCLType
  {
    XB_XPRBvar = BCLconstant.XPRB_VAR,
    XB_XPRBctr = BCLconstant.XPRB_CTR,
    XB_XPRBsos = BCLconstant.XPRB_SOS,
    XB_XPRBindexSet = BCLconstant.XPRB_IDX
  }

  /// <summary>Cut types, the relation codes of BCLconstant.</summary>
  public enum XPRBcutType
  {
    XB_G = BCLconstant.XPRB_G
  }
}
