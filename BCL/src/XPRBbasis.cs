/*
 * XPRBbasis holds a native basis pointer, saved from a problem through xbsavebasis_prob or empty
 * when built without one. Copies made with the copy constructor share one BasisRefHolder, which
 * counts how many XPRBbasis objects point at that basis. The holder deletes the native basis
 * through xbdelbasis when the count drops to zero or when the holder is finalized.
 */
using System;
using System.Threading;
using Optimizer;

namespace BCL {
    class BasisRefHolder : IDisposable {
        private IntPtr value;

        /// <summary>
        /// Starts at 1 for the XPRBbasis that created this holder.
        /// </summary>
        int numXPRBbasis = 1;

        internal BasisRefHolder(IntPtr b) {
            value = b;
        }

        ~BasisRefHolder() {
            Dispose();
        }

        void IDisposable.Dispose() {
            Dispose();
        }

        public unsafe void Dispose() {
            // The atomic swap to zero lets only one caller, explicit or finalizer, reach
            // xbdelbasis.
            IntPtr b = Interlocked.Exchange(ref value, IntPtr.Zero);
            if (b != IntPtr.Zero)
                DllImports.xbdelbasis(((void**)(void*)b));
        }

        internal void incrementRefCount() {
            lock (this) {
                numXPRBbasis++;
            }
        }

        internal void decrementRefCount() {
            lock (this) {
                numXPRBbasis--;
                // For example, an original plus one copy counts 2, and the second decrement
                // deletes the native basis.
                if (numXPRBbasis == 0)
                    Dispose();
            }
        }
    }

    public class XPRBbasis : IDisposable {
        public IntPtr basRef;
        public unsafe void** VbasRef;

        internal BasisRefHolder basRefHolder;

        public unsafe XPRBbasis() {
            VbasRef = null;
            basRef = (IntPtr)VbasRef;
            basRefHolder = new BasisRefHolder(basRef);
        }

        public unsafe XPRBbasis(IntPtr b) {
            VbasRef = null;
            VbasRef = DllImports.xbsavebasis_prob(b);
            basRef = (IntPtr)VbasRef;
            basRefHolder = new BasisRefHolder(basRef);
        }

        public unsafe XPRBbasis(XPRBprob prob) {
            VbasRef = null;
            VbasRef = DllImports.xbsavebasis_prob(prob.getCRef());
            basRef = (IntPtr)VbasRef;
            basRefHolder = new BasisRefHolder(basRef);
        }

        /// <summary>
        /// Shares the existing native basis and its holder instead of saving a new one, so the
        /// shared count rises by one.
        /// </summary>
        public unsafe XPRBbasis(XPRBbasis b) {
            VbasRef = b.VbasRef;
            basRef = (IntPtr)VbasRef;
            basRefHolder = b.basRefHolder;
            b.basRefHolder.incrementRefCount();
        }

        ~XPRBbasis() {
            Dispose();
            GC.KeepAlive(basRefHolder);
        }

        void IDisposable.Dispose() {
            Dispose();
        }

        public unsafe void Dispose() {
            // Repeated Dispose calls, or the finalizer after an explicit Dispose, find null here
            // and do nothing.
            if (VbasRef != null) {
                VbasRef = null;
                basRef = (IntPtr)VbasRef;
                basRefHolder.decrementRefCount();
                // The replacement holder wraps a zero pointer, so disposing it never deletes
                // anything.
                basRefHolder = new BasisRefHolder(basRef);
            }
        }

        public unsafe IntPtr getCRef() {
            return (IntPtr)VbasRef;
        }

        public unsafe bool isValid() {
            return VbasRef != null;
        }

        public void reset() {
            Dispose();
        }
    }
}
