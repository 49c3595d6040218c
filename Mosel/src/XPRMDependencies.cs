using System;

namespace Mosel
{
	/// <summary>
	/// Provides access to the dependencies of the Model.
	/// 
	/// Use indexing to get a <see cref="XPRMDependency"/> object.
	/// </summary>
	public class XPRMDependencies : XPRMNamedObjectsList
	{

		internal XPRMDependencies(XPRMModel model) : base(model)
		{
		}


		/// <summary>
		/// Gets Dependency objects from dll and puts them in the specified IList.
		/// </summary>
		/// <param name="lst"></param>
		internal override void PopulateList(System.Collections.IList lst)
		{
			string depname;
			int depvers;
			int depisPack;

			// Native iteration starts from a zero handle and ends when a zero handle comes back.
			// Each returned handle is the cursor for the next call.
			IntPtr lastdep = IntPtr.Zero;
			while ((lastdep = DllImports.XPRMgetnextdep(Model.Reference, lastdep, out depname, out depvers, out depisPack)) != IntPtr.Zero)
			{
				// The native package flag is an int, and any nonzero value means package.
				lst.Add(new XPRMDependency(this.Owner, depname, depvers, depisPack != 0));
			}
			// Keeps the model alive until the native iteration has finished with its reference.
			GC.KeepAlive(Model);
		}
	}
}
