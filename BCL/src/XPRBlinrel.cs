/*
 * Subclass of XPRBrelation kept for older callers; every constructor passes its arguments straight
 * to the base constructor.
 */
using System;

namespace BCL {
  
  //redefined just for backwards compatibility
  [Obsolete ("Please use XPRBrelation instead")]
  public class XPRBlinRel : XPRBrelation 
  {  
     public XPRBlinRel(XPRBexpr l, int t) : base(l,t)
    {}

    public XPRBlinRel(XPRBexpr l) : base(l)
    {}

    public XPRBlinRel(XPRBvar v) : base(v)
    {}

    public XPRBlinRel() : base()
    {}

    public XPRBlinRel(IntPtr dummy) : base(dummy)
    {}
  } //class

} //namespace BCL
