using System;

namespace Mosel
{
	/// <summary>
	/// Encapsulates a physical line in a Mosel source file, used for debugging.
	/// </summary>
	public class XPRMLocation : XPRMObjectBase
	{

		/// <summary>
		/// These are sentinel locations with no model and indexes of zero or below. Only LineIndex
		/// is usable on them, because Line, FileName and ToString throw.
		/// </summary>
		public static XPRMLocation DBG_STOP = new XPRMLocation(null, -3);
		public static XPRMLocation DBG_NEXT = new XPRMLocation(null, -2);
		public static XPRMLocation DBG_STEP = new XPRMLocation(null, -1);
		public static XPRMLocation DBG_CONT = new XPRMLocation(null, 0);


		internal XPRMLocation(XPRMModel m, int i) : base(m)
		{
			lineIndex=i;
		}

		/// <summary>
		/// Gets the internal line index.
		/// </summary>
		public int LineIndex {
			get {
				return lineIndex;
			}
		}

		/// <summary>
		/// Gets the actual line number.
		/// </summary>
		/// <exception cref="XPRMException">if there is an error obtaining the line number, such as an invalid line index</exception>
		public int Line {
			get {
				if (Model == null) {
					throw new XPRMException("Model not set - is this a real XPRMLocation?");
				}
				int line;
				string file;
				// Line and file both come from the same native call, so ToString makes two native
				// lookups.
				if (DllImports.XPRMdbg_getlocation(Model.Reference, lineIndex, out line, out file) != 0) {
					throw new XPRMException("XPRMdbg_getlocation returned error code.");
				}
				// Keeps the model from being finalised while the native call still uses its
				// reference.
				GC.KeepAlive(Model);
				return line;
			}
		}

		/// <summary>
		/// Gets the name of the file this line refers to.
		/// </summary>
		/// <exception cref="XPRMException">if there is an error obtaining the line number, such as an invalid line index</exception>
		public string FileName {
			get {
				if (Model == null) {
					throw new XPRMException("Model not set - is this a real XPRMLocation?");
				}
				int line;
				string file;
				if (DllImports.XPRMdbg_getlocation(Model.Reference, lineIndex, out line, out file) != 0) {
					throw new XPRMException("XPRMdbg_getlocation returned error code.");
				}
				GC.KeepAlive(Model);
				return file;
			}
		}

		public override string ToString()
		{
			// Throws XPRMException for the sentinel locations.
			return FileName + ":" + Line.ToString();
		}

		private int lineIndex;
	}
}
