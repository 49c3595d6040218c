/*
 * Subclass of XPRBexpr kept only for older callers; each constructor forwards its arguments
 * unchanged to the matching XPRBexpr constructor.
 */
using System;

namespace BCL {
  
  //redefined just for backwards compatibility
  [Obsolete ("Please use XPRBexpr instead")]
  public class XPRBlinExp : XPRBexpr 
  {  
    public XPRBlinExp(double d) : base(d) {}

    public XPRBlinExp() : base()
    {}

    public XPRBlinExp(int i) : base(i)
    {}

    public XPRBlinExp(double d, XPRBvar v) : base(d,v)
    {}

    public XPRBlinExp(XPRBvar v, double d) : base(v,d)
    {}

    public XPRBlinExp(XPRBvar v) : base(v)
    {}

    public XPRBlinExp(double d, XPRBvar v1, XPRBvar v2) : base(d,v1, v2)
    {}

    /// <summary>
    /// The handle is passed on to the base constructor.
    /// </summary>
    public XPRBlinExp(IntPtr l) : base(l) 
    {}

    public XPRBlinExp(XPRBterm t) : base(t)
    {
    }
	
    public XPRBlinExp (XPRBterm t1, XPRBterm t2) : base(t1, t2)
    {
    }

    public XPRBlinExp(XPRBexpr l) : base(l)
    {
    }
    
  } //class
} //namespace BCL
