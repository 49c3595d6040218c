/*
 * Wraps a native index set, a named list of text elements with integer positions, held by handle
 * together with its owning XPRBprob. Every native call keeps the problem object reachable until it
 * returns. A Zero handle marks a set not attached to any native set.
 */
using System;

namespace BCL{

  public class XPRBindexSet {
    private IntPtr idxRef;
    /// <summary>
    /// Kept only so the problem stays reachable during native calls on idxRef.
    /// </summary>
    private XPRBprob prob;

    [Obsolete("always create XPRBindexSet with reference to XPRBprob")]
    public XPRBindexSet () {
	this.idxRef=IntPtr.Zero;
    }

    [Obsolete("always create XPRBindexSet with reference to XPRBprob")]
    public XPRBindexSet (IntPtr i) {
	this.idxRef=i;
    }
    
    public XPRBindexSet (XPRBprob p) {
	this.idxRef=IntPtr.Zero;
	this.prob=p;
    }

    public XPRBindexSet (IntPtr i, XPRBprob p) {
	this.idxRef=i;
	this.prob=p;
    }

    public IntPtr getCRef() {
	return idxRef;
    }

    public Boolean isValid () {
	return idxRef!=IntPtr.Zero;
    }

    public void reset () {
	// Clears only the managed handle; the native set is not touched.
	idxRef=IntPtr.Zero;
    }

    public int print () {
	try {
           return DllImports.xbprintidxset(idxRef);
        } catch {
    	    return 1;
        } finally {
            GC.KeepAlive(prob);
        }
    }
 
    public String getName () {
        try {
            // PtrToStringAnsi returns null when the native call gives a zero pointer.
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(DllImports.xbgetidxsetname(idxRef));
        } finally {
            GC.KeepAlive(prob);
        }
    }
    
    public override String ToString () {
	return getName();
    }

    public int getSize () {
        try {
            return DllImports.xbgetidxsetsize(idxRef);
        } finally {
            GC.KeepAlive(prob);
        }
    }

    public int addElement (String text) {
        try {
	       // Returns the native call's integer result, not the set.
	       return DllImports.xbaddidxel(idxRef, text);
        } finally {
            GC.KeepAlive(prob);
        }
    }
    
    public int getIndex (String text) {
        try {
            return DllImports.xbgetidxel(idxRef, text);
        } finally {
            GC.KeepAlive(prob);
        }
    }

    public String getIndexName (int i) {
        try {
            return System.Runtime.InteropServices.Marshal.PtrToStringAnsi(DllImports.xbgetidxelname(idxRef, i));
        } finally {
            GC.KeepAlive(prob);
        }
    }  

    /// <summary>
    /// The result is that integer, so s + "a" adds the element and evaluates to an int rather than
    /// to the set.
    /// </summary>
    public static int operator +(XPRBindexSet lhs, String text) 
    { 
      return lhs.addElement(text); 
    } 
}//class XPRBindexSet
}//namespace BCL
