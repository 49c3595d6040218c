namespace Mosel
{
  /// <summary>
  /// Base class for wrapped Mosel objects, used to build the XPRMObject tree.
  /// </summary>
  public abstract class XPRMObjectBase : XPRMObject 
  {
    /// <summary>
    /// The owner is fixed at construction; a null owner makes Model return null unless this object
    /// is itself a model.
    /// </summary>
    private XPRMObject XprmObjectOwner; // "Owner" was already used

    /// <summary>
    /// Wraps an existing XPRMObject reference
    /// </summary>
    /// <param name="owner"></param>
    internal XPRMObjectBase(XPRMObject owner) { this.XprmObjectOwner=owner; }

    public XPRMObject Owner
    {
      get { return XprmObjectOwner; }
    }

    public XPRMModel Model
    {
        // A model returns itself; other objects ask their owner. The Owner!=this check stops a
        // self-owned object from recursing forever.
        get { return this is XPRMModel ? (XPRMModel)this : 
            (Owner!=null && Owner!=this ? Owner.Model : null); }
    }
  }
}
