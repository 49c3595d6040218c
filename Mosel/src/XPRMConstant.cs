using System;

namespace Mosel
{
	/// <summary>
	/// Represents a constant in an IVE library.
	/// </summary>
	public abstract class XPRMConstant : XPRMValue, XPRMIdentifier, XPRMNamed
	{

		internal XPRMConstant(XPRMObject owner, string name, int type)
			: base(owner, type)
		{
			this.name = name;
		}

		/// <summary>
		/// The name of the constant
		/// </summary>
		public string Name {
			get { return name; }
		}

		/// <summary>
		/// Returns <c>Name + '=' + constant.ToString()</c>
		/// </summary>
		public override string ToString()
		{
			// The subclasses override ToString with only the value, so base.ToString here gives
			// that value, for example "n=3".
			return Name + "=" + base.ToString();
		}

		/// <summary>
		/// Returns this constant.
		/// </summary>
		public XPRMValue Value {
			get {
				return this;
			}
		}

		private string name;
	}


	/// <summary>
	/// Represents an integer constant in an IVE library.
	/// </summary>
	internal class XPRMConstantInteger : XPRMConstant
	{

		public XPRMConstantInteger(XPRMObject owner, string n, int v)
			: base(owner, n, XPRMType.INTEGER)
		{
			val = v;
		}

		/// <summary>
		/// Always returns <c>true</c>.
		/// </summary>
		public override bool IsInitialised {
			get {
				return true;
			}
		}

		public override int AsInteger()
		{
			return val;
		}

		public override string ToString()
		{
			return Convert.ToString(val);
		}

		private int val;
	}


	/// <summary>
	/// Represents a real constant in an IVE library.
	/// </summary>
	internal class XPRMConstantReal : XPRMConstant
	{

		public XPRMConstantReal(XPRMObject owner, string n, double v)
			: base(owner, n, XPRMType.REAL)
		{
			val = v;
		}

		/// <summary>
		/// Always returns <c>true</c>.
		/// </summary>
		public override bool IsInitialised {
			get {
				return true;
			}
		}

		public override double AsReal()
		{
			return val;
		}

		public override string ToString()
		{
			// The output follows the current culture, so a real may print with a comma as the
			// decimal separator.
			return Convert.ToString(val);
		}

		private double val;
	}


	/// <summary>
	/// Represents a boolean constant in an IVE library.
	/// </summary>
	internal class XPRMConstantBoolean : XPRMConstant
	{

		public XPRMConstantBoolean(XPRMObject owner, string n, bool v)
			: base(owner, n, XPRMType.BOOLEAN)
		{
			val = v;
		}

		/// <summary>
		/// Always returns <c>true</c>.
		/// </summary>
		public override bool IsInitialised {
			get {
				return true;
			}
		}

		public override bool AsBoolean()
		{
			return val;
		}

		public override string ToString()
		{
			// This gives "True" or "False", not Mosel's lowercase literals.
			return Convert.ToString(val);
		}

		private bool val;
	}


	/// <summary>
	/// Represents a string constant in an IVE library.
	/// </summary>
	internal class XPRMConstantString : XPRMConstant
	{

		public XPRMConstantString(XPRMObject owner, string n, string v)
			: base(owner, n, XPRMType.STRING)
		{
			val = v;
		}

		/// <summary>
		/// Always returns <c>true</c>.
		/// </summary>
		public override bool IsInitialised {
			get {
				return true;
			}
		}

		public override string AsString()
		{
			return val;
		}

		public override string ToString()
		{
			// A null value yields null here, and the base ToString then prints only "name=".
			return val;
		}

		private string val;
	}
}
