namespace Mosel
{
    /// <summary>
    /// Identifier referenced by a name (or generically by a Mosel DSO handle).
    /// </summary>
    public abstract class XPRMTypedIdentifier : XPRMTypedObject, XPRMIdentifier
    {
        private string name;

        /// <summary>
        /// The name is fixed at construction; nothing in this class changes it afterwards.
        /// </summary>
        internal XPRMTypedIdentifier(XPRMObject owner, string name, int type) : base(owner, type)
        {
            this.name = name;
        }

        public string Name
        {
            get
            {
                return this.name;
            }
        }
    }

    /// <summary>
    /// Dictionaries of compile-time references (other than types and masks) - identifiers and constants.
    /// </summary>
    public abstract class XPRMDicoIdent : XPRMTypedIdentifier
    {
        internal XPRMDicoIdent(XPRMObject owner, string name, int type) : base(owner, name, type)
        {
        }
    }
}
