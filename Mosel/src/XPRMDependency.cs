using System;
using System.Diagnostics;

namespace Mosel
{
	
		/// <summary>
		/// Provides information about a Dependency.
		/// </summary>
		public class XPRMDependency : XPRMObjectBase , XPRMNamed
		{

			internal XPRMDependency(XPRMObject owner, string thename, int vers, bool pack) : base(owner)
			{
				name=thename;
				version=vers;
				isPackage=pack;
			}

			/// <summary>
			/// Indicates if this dependency is a package (<c>true</c>) or a library (<c>false</c>).
			/// </summary>
			public bool IsPackage {
				// The getters are marked to be stepped over in the debugger because they only
				// return stored fields.
				[DebuggerStepThrough]
				get {
					return isPackage;
				}
			}

			/// <summary>
			/// The version number of this dependency.
			/// </summary>
			public XPRMVersion Version {
				[DebuggerStepThrough]
				get {
					// A new XPRMVersion is built from the stored packed int on each access.
					return new XPRMVersion(version);
				}
			}

			/// <summary>
			/// The name of this dependency.
			/// </summary>
			public string Name {
				[DebuggerStepThrough]
				get {
					return name;
				}
			}

			//Instance Fields 
			private bool isPackage; 
			/// <summary>
			/// This is the raw version number from the runtime, and it is only turned into an
			/// XPRMVersion when read.
			/// </summary>
			private int version;
			private string name;
		}
}
