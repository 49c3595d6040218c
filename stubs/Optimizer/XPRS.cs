// Plain stand-in for the optimizer's own .NET API (namespace Optimizer), which can't be had here.
// It holds only the members that BCL calls. It grants no licence: Init always refuses and
// BeginLicensing answers false.
using System;

namespace Optimizer
{
    /// <summary>The optimizer's process-wide entry points.</summary>
    public static class XPRS
    {
        /// <summary>Initializes the optimizer; the stand-in has no licence, so this always refuses.</summary>
        public static void Init()
        {
            throw new InvalidOperationException("Optimizer stand-in: no licence is available");
        }

        /// <summary>Releases the optimizer.</summary>
        public static void Free()
        {
        }

        /// <summary>Begins OEM licensing; the stand-in answers false.</summary>
        public static bool BeginLicensing()
        {
            return false;
        }

        /// <summary>Ends OEM licensing.</summary>
        public static void EndLicensing()
        {
        }
    }

    /// <summary>A problem of the optimizer, wrapping a native problem handle.</summary>
    public class XPRSprob
    {
        private readonly IntPtr ptr;

        /// <summary>Wraps the native handle <paramref name="ptr"/>; <paramref name="owner"/> is not used by the stand-in.</summary>
        public XPRSprob(IntPtr ptr, object owner)
        {
            this.ptr = ptr;
        }

        /// <summary>The native problem handle.</summary>
        public IntPtr ObjectPointer
        {
            get { return ptr; }
        }
    }
}
