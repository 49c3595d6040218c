using System;
using System.Runtime.InteropServices;

namespace Mosel
{
    /// <summary>
    /// <para>
    /// I/O driver object; objects of this type are retrieved using XPRM.GetIODrivers.
    /// </para>
    /// </summary>
    public class XPRMIODriver : XPRMObjectBase, XPRMNamed
    {
        private string dso, name, info;

        /// <summary>
        /// The argument order is (dso, name, info), which differs from the order the properties are
        /// listed in.
        /// </summary>
        internal XPRMIODriver(string dso, string name, string info, XPRMObject owner) : base(owner)
        {
            this.dso = dso;
            this.name = name;
            this.info = info;
        }

        /// <summary>
        /// Gets the name of the I/O driver.
        /// </summary>
        /// <value>Name corresponding to the protocol/filename Mosel passes to it.</value>
        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Gets the name of the module exporting the I/O driver.
        /// </summary>
        /// <value>Name of the module; may be null for drivers not provided by a module.</value>
        public string ModuleName
        {
            get
            {
                return dso;
            }
        }

        /// <summary>
        /// Gets the module exporting the I/O driver.
        /// </summary>
        /// <returns>Module, or null if it could not be found.</returns>
        public XPRMModule GetModule()
        {
            // Drivers that do not come from a module have no module to look up, so null is
            // returned without a search.
            if (ModuleName == null) return null;
            return XPRM.GetXPRM(this).FindModule(ModuleName);
        }

        /// <summary>
        /// Gets the I/O driver information string.
        /// </summary>
        /// <value>Information string.</value>
        public string Info
        {
            get
            {
                return info;
            }
        }
    }

    /// <summary>
    /// Interface to a .NET application I/O driver
    /// </summary>
    internal abstract class IODrv_DotNet : IODrv
    {
        /// <summary>
        /// Open-mode bit flags from Mosel. ModeInit marks an open made from an initialisations
        /// block.
        /// </summary>
        internal const int ModeBinary = DllImports.XPRM_F_BINARY;
        internal const int ModeWrite = DllImports.XPRM_F_WRITE;
        internal const int ModeInit = DllImports.XPRM_F_INIT;

        internal IODrv_DotNet(mmDotNet mmdn) : base(mmdn)
        {

        }
        public override void Dispose()
        {
            base.Dispose();
            // The native callback data is created lazily by Pointer, so it may never have been
            // allocated; it is freed only if it exists.
            if (cbdata != IntPtr.Zero)
            {
                DllImports.s_cbdata_free(cbdata);
                cbdata = IntPtr.Zero;
            }
        }
        private IntPtr cbdata = IntPtr.Zero;
        public override IntPtr Pointer
        {
            get
            {
                // Double-checked lock, so that two threads opening at the same moment cannot each
                // allocate and leak their own callback data.
                if (cbdata == IntPtr.Zero)
                {
                    lock (this)
                    {
                        if (cbdata == IntPtr.Zero)
                        {
                            // For stream drivers InitCallback is null, so the callback data is
                            // created with no init callback.
                            cbdata = DllImports.s_cbdata_create_init(InitCallback);
                            if (cbdata == IntPtr.Zero) throw new XPRMException("Out of memory allocating s_cbdata");
                        }
                    }
                }
                return cbdata;
            }
        }
        protected abstract DllImports.CBData_Fcn_Init InitCallback { get; }

        internal static IODrv_DotNet open(mmDotNet mmdotnet, IntPtr ctx, ref int mode, string fname)
        {
            IODrv_DotNet result = null;
            var bound = mmdotnet.GetBoundObject(mmdotnet.GetCurrentModel(ctx), fname);
            var asTextWriter = bound as System.IO.TextWriter;
            // The checks run in a fixed order and the first match wins, so an object that is both
            // a TextReader and a TextWriter is treated as a writer.
            if (result == null && asTextWriter != null)
                result = IODrv_DotNetStream_TextWriter.open(mmdotnet, asTextWriter, ctx, ref mode, fname);
            var asTextReader = bound as System.IO.TextReader;
            if (result == null && asTextReader != null)
                result = IODrv_DotNetStream_TextReader.open(mmdotnet, asTextReader, ctx, ref mode, fname);
            var asStream = bound as System.IO.Stream;
            if (result == null && asStream != null)
                result = IODrv_DotNetStream_Stream.open(mmdotnet, asStream, ctx, ref mode, fname);
            var asInitializationFrom = bound as XPRMInitializationFrom;
            if (result == null && asInitializationFrom != null)
                result = IODrv_DotNetInitFromCB.open(mmdotnet, asInitializationFrom, ctx, ref mode, fname);
            var asInitializationTo = bound as XPRMInitializationTo;
            if (result == null && asInitializationTo != null)
                result = IODrv_DotNetInitToCB.open(mmdotnet, asInitializationTo, ctx, ref mode, fname);
            // A null bound object is reported as of type 'null'.
            if (result == null)
                throw new XPRMException(string.Format("object '{0}' is of type '{1}'; dotnet I/O driver can only accept objects of type: TextReader, TextWriter, Stream, XPRMInitializationFrom, XPRMInitializationTo", fname, bound == null ? "null" : bound.GetType().Name));
            // The driver is registered under its native pointer so that later native calls can
            // find it; reading Pointer is what allocates that pointer.
            IODrv.CurrentIODrivers[result.Pointer] = result;
            return result;
        }
    }
}
