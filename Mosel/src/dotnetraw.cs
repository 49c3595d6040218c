using System;
using System.Linq;

namespace Mosel
{
    /// <summary>
    ///  DotNetRaw flags; parsed from the filename and the initializations labels.
    /// </summary>
    internal struct DotNetRawFlags
    {
        public bool noindex; // disables index information
        public bool all;     // return all information to the host application.
        /// <summary>
        /// Copy constructor, so that per-label flags change a copy and the driver's defaults are
        /// left unchanged.
        /// </summary>
        public DotNetRawFlags(DotNetRawFlags flg)
        {
            noindex = flg.noindex;
            all = flg.all;
        }
    }

    /// <summary>
    /// DotNetRaw I/O driver
    /// </summary>
    internal class IODrv_DotNetRaw : IODrv
    {
        private DotNetRawFlags default_flags;

        internal IODrv_DotNetRaw(mmDotNet mmdn, DotNetRawFlags flags) : base(mmdn)
        {
            this.default_flags = flags;
        }

        /// <summary>
        /// Opens an I/O driver handle for the specified filename-like string.
        /// The driver may only be used within an initializations block.
        /// </summary>
        /// <param name="mmdotnet">Mosel-mapped-.NET model object.</param>
        /// <param name="ctx">Mosel context object.</param>
        /// <param name="mode">Open mode flags; the initializations flag is cleared.</param>
        /// <param name="fname">Filename passed by Mosel, interpreted as a list of default flags.</param>
        /// <returns>I/O driver handle.</returns>
        internal static IODrv_DotNetRaw open(mmDotNet mmdotnet, IntPtr ctx, ref int mode, string fname)
        {
            if ((mode & IODrv_DotNet.ModeInit) == 0) throw new XPRMException("dotnetraw: I/O driver may only be used within an initializations block");
            // The init flag is cleared once the check has passed, as the other init drivers also
            // do.
            mode = mode & ~IODrv_DotNet.ModeInit;
            // initial flags: no flags
            var initialFlags = new DotNetRawFlags
            {
                noindex = false,
                all = false,
            };
            // The filename is read only as a list of flags, which become the defaults for every
            // label in the block.
            var flags = ParseInitializationFlags(fname, initialFlags);
            var iodrv = new IODrv_DotNetRaw(mmdotnet, flags);
            // Reading Pointer also creates the native callback data, as it does for the .NET
            // stream drivers.
            IODrv.CurrentIODrivers[iodrv.Pointer] = iodrv;
            return iodrv;
        }

        #region initialisation machinery
        /// <summary>
        /// Group 1 holds optional flags ending in a comma and containing no '('; group 2 holds the
        /// name with an optional trailing "(...)". Example: "noindex, a.b" gives flags "noindex,"
        /// and name "a.b".
        /// </summary>
        private static System.Text.RegularExpressions.Regex LABEL_PARSER = new System.Text.RegularExpressions.Regex(@"^\s*([^(]+,)?\s*(\S[^(]*(?:\(.*\))?)\s*$");

        /// <summary>
        /// Interprets an initializations label of the form [flags,] name.
        /// </summary>
        /// <param name="ctx">Mosel context handle</param>
        /// <param name="label">label within initializations block</param>
        /// <param name="boundObj">Returns the .NET object that will be used for the initializations</param>
        /// <param name="fieldAccessor">Returns the accessor for the value within the bound object</param>
        /// <param name="flags">Returns a flags object for the initialisations</param>
        private void ParseInitializationLabel(IntPtr ctx, string label, out object boundObj, out ValueAccessor fieldAccessor, out DotNetRawFlags flags)
        {
            var mtch = LABEL_PARSER.Match(label);
            if (!mtch.Success) throw new XPRMException(string.Format("dotnetraw I/O driver did not understand line '{0}'", label));
            var flagsString = mtch.Groups[1].Value;
            var qualifiedName = mtch.Groups[2].Value;
            // Flags in the label are added to the defaults from the filename; they can turn flags
            // on but never off.
            flags = ParseInitializationFlags(flagsString, default_flags);

            boundObj = mmdotnet.GetBoundObject(mmdotnet.GetCurrentModel(ctx), qualifiedName, out fieldAccessor);
        }

        private static DotNetRawFlags ParseInitializationFlags(string flagsString, DotNetRawFlags default_flags)
        {
            var flags = new DotNetRawFlags(default_flags);
            // A null or empty string splits into a single empty item, which is skipped, so the
            // defaults are returned unchanged.
            if (flagsString == null) flagsString = "";
            var flgs = flagsString.Split(',');
            foreach (var flag in flgs)
            {
                // Matching ignores case and surrounding spaces. A trailing comma gives an empty
                // item, which is accepted.
                var flg = flag.Trim().ToLower();
                if (flg.Equals("noindex"))
                    flags.noindex = true;
                else if (flg.Equals("all"))
                    flags.all = true;
                else if (!flg.Equals(""))
                {
                    throw new XPRMException(string.Format("Unrecognised flag '{0}' passed to dotnetraw I/O driver in flags list '{1}'", flg, flagsString));
                }
            }
            return flags;
        }

        #endregion

        #region initialisation thunks
        internal unsafe override int initfrom(IntPtr ctx, int nbrec, string[] labelsArray, int[] types, IntPtr* pAddrsArray, int* pNbReadArray)
        {
            foreach (var recordIdx in Enumerable.Range(0, nbrec))
            {
                var label = labelsArray[recordIdx];
                var type = types[recordIdx];
                var pAddr = pAddrsArray[recordIdx];
                try
                {
                    object boundObj;
                    ValueAccessor fieldAccessor;
                    DotNetRawFlags flags;
                    ParseInitializationLabel(ctx, label, out boundObj, out fieldAccessor, out flags);
                    var nbRead = XPRMTypeInitializer.InitFrom(ctx, pAddr, type, boundObj, fieldAccessor, flags);
                    // Clearing the address marks the record as handled for the native caller.
                    pAddrsArray[recordIdx] = IntPtr.Zero;
                    pNbReadArray[recordIdx] = nbRead;
                }
                catch (XPRMException e)
                {
                    // Only XPRMException gets the label added to it; other exceptions pass through
                    // unchanged.
                    throw new XPRMException("{0} in line '{1}'", e.Message, label);
                }
            };
            return 0;
        }

        unsafe internal override int initto(IntPtr ctx, int nbrec, string[] labels, int[] types, IntPtr* pAddrsArray)
        {
            foreach (var recordIdx in Enumerable.Range(0, nbrec))
            {
                var label = labels[recordIdx];
                var type = types[recordIdx];
                var pAddr = pAddrsArray[recordIdx];
                try
                {
                    object boundObj;
                    ValueAccessor fieldAccessor;
                    DotNetRawFlags flags;
                    ParseInitializationLabel(ctx, label, out boundObj, out fieldAccessor, out flags);
                    XPRMTypeInitializer.InitTo(ctx, pAddr, type, boundObj, fieldAccessor, flags);
                    // Clearing the address marks the record as written for the native caller.
                    pAddrsArray[recordIdx] = IntPtr.Zero;
                }
                catch (XPRMException e)
                {
                    throw new XPRMException("{0} in line '{1}'", e.Message, label);
                }
            };
            return 0;
        }
        #endregion

    }
}
