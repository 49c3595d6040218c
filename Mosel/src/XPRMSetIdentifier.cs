using System;

namespace Mosel
{
	/// <summary>
	/// A Mosel set that has an identifier. May be stored  in modules or models'
	/// dictionaries and imported using
	/// <see cref="XPRMModel.GetElement(string)" /> or
	/// <see cref="XPRMModule.GetElement(string)" />.
	/// </summary>
	internal class XPRMSetIdentifier : XPRMSet, XPRMIdentifier
	{
		private String name;

		internal XPRMSetIdentifier(XPRMObject owner, string name, int type, IntPtr sref) : base(owner,type,sref)
		{
			this.name=name;
		}

		/// <summary>
		/// Returns the name of the set object.
		/// </summary>
		public String Name
		{
			get {return name;}
		}

		/// <summary>
		/// A textual representation of the set.
		/// </summary>
		public override String ToString()
		{
			// Prefixes the set's text with its identifier, e.g. "S={1..3}".
			return Name+"="+base.ToString();
		}
	}
}
