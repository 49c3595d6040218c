using System;
using System.Runtime.InteropServices;

namespace Mosel
{
    /// <summary>
    /// Driver to wrap an XPRMInitializationFrom so that it can be used as an I/O-driver callback
    /// </summary>
    internal class IODrv_DotNetInitFromCB : IODrv_DotNet
    {
        private XPRMInitializationFrom initFrom;
        private DllImports.CBData_Fcn_Init initcb_delegate;
        private XPRMModel model;

        internal IODrv_DotNetInitFromCB(mmDotNet mmdotnet, XPRMInitializationFrom initFrom, IntPtr ctx) : base(mmdotnet)
        {
            this.initFrom = initFrom;
            // The delegate is kept in a field because its native pointer is handed to the native
            // callback data through InitCallback.
            this.initcb_delegate = initfrom_cb;
            this.model = mmdotnet.GetCurrentModel(ctx);
        }

        internal static IODrv_DotNetInitFromCB open(mmDotNet mmdotnet, XPRMInitializationFrom initFrom, IntPtr ctx, ref int mode, string fname)
        {
            // initfrom callback must only be used in a initialisations from block
            if ((mode & ModeInit) == 0) throw new XPRMException("dotnet: XPRMInitializationFrom delegate may only be used within an initialisations-from block");
            if ((mode & ModeWrite) != 0) throw new XPRMException("dotnet: XPRMInitializationFrom delegate may only be used within an initialisations-from block");
            // ModeInit is cleared and ModeBinary set, so that Mosel exchanges records through the
            // init callback instead of as text.
            mode = mode & ~ModeInit;
            mode = mode | ModeBinary;
            return new IODrv_DotNetInitFromCB(mmdotnet, initFrom, ctx);
        }

        protected override DllImports.CBData_Fcn_Init InitCallback
        {
            get { return initcb_delegate; }
        }

        private int initfrom_cb(IntPtr cbinit, IntPtr reference, IntPtr pLabel, int type, IntPtr obj)
        {
            string label = "<unknown>";
            try
            {
                label = AsUtf8.fromUtf8(pLabel);
                // Returning 1 tells Mosel to go on to the next record. The user's true result is
                // turned into 0, and false into 1.
                return !initFrom(new XPRMInitializeContext(cbinit), label, new XPRMType(model, type)) ? 1 : 0;
            }
            catch (Exception e)
            {
                // Reports any exception with the record label to show which record failed (the label
                // stays "<unknown>" if decoding it failed); nothing may be thrown into native code,
                // so the failure is returned as -1.
                DllImports.XPRMnifct_dispmsg(reference, String.Format("{0} in line '{1}'\n", e.Message, label));
                return -1;
            }
        }

    }

    /// <summary>
    /// Driver to wrap an XPRMInitializationTO so that it can be used as an I/O-driver callback
    /// </summary>
    internal class IODrv_DotNetInitToCB : IODrv_DotNet
    {
        private XPRMInitializationTo initTo;
        private DllImports.CBData_Fcn_Init initcb_delegate;
        private XPRMModel model;

        internal IODrv_DotNetInitToCB(mmDotNet mmdotnet, XPRMInitializationTo initTo, IntPtr ctx) : base(mmdotnet)
        {
            this.initTo = initTo;
            this.initcb_delegate = initto_cb;
            this.model = mmdotnet.GetCurrentModel(ctx);
        }

        internal static IODrv_DotNetInitToCB open(mmDotNet mmdotnet, XPRMInitializationTo initTo, IntPtr ctx, ref int mode, string fname)
        {
            // initto callback must only be used in a initialisations to block
            if ((mode & ModeInit) == 0) throw new XPRMException("dotnet: XPRMInitializationTo delegate may only be used within an initialisations-to block");
            if ((mode & ModeWrite) == 0) throw new XPRMException("dotnet: XPRMInitializationTo delegate may only be used within an initialisations-to block");
            // Same mode change as initialisations-from: the init flag is cleared and binary record
            // mode is forced.
            mode = mode & ~ModeInit;
            mode = mode | ModeBinary;
            return new IODrv_DotNetInitToCB(mmdotnet, initTo, ctx);
        }

        protected override DllImports.CBData_Fcn_Init InitCallback
        {
            get { return initcb_delegate; }
        }

        private int initto_cb(IntPtr cbinit, IntPtr reference, IntPtr pLabel, int type, IntPtr obj)
        {
            string label = "<unknown>";
            try
            {
                label = AsUtf8.fromUtf8(pLabel);
                // The native value is read as an XPRMalltypes union and converted according to the
                // type code; the result is inverted in the same way as in initfrom_cb.
                return !initTo(label, XPRMValue.MakeValue(model, type, (DllImports.XPRMalltypes)Marshal.PtrToStructure(obj, typeof(DllImports.XPRMalltypes)))) ? 1 : 0;
            }
            catch (Exception e)
            {
                DllImports.XPRMnifct_dispmsg(reference, String.Format("{0} in line '{1}'\n", e.Message, label));
                return -1;
            }
        }

    }

}
