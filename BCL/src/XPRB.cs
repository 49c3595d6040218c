using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Linq;

using Optimizer;

namespace BCL
{
    /// <summary>
    /// The base BCL object.
    /// Memory-managed analogue of "void" variable in XPRB BCL C API.
    /// This is the object that should be instantiated first in the modeling process,
    /// and which can be disposed last in the modeling process and from which all other
    /// Dispose() operations are initiated (if needed).
    /// </summary>
    public class XPRB : IDisposable
    {
#region Programming model management
        private int disposed;

        /// <summary>
        /// Base constructor.
        /// You may just as well use this object without any instances; the static methods are available too.
        /// </summary>
        [Obsolete("Deprecated since version 46.00, use the optimizer's .NET API instead.")]
        public XPRB() {
            // A successful init adds one to the shared count, and Dispose gives it back. A failed
            // init adds nothing, so the object is never built.
            if (init() != 0) throw new Exception("License initialization failed");
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            // Only the first Dispose goes on to finish, so one instance never lowers the shared
            // init count twice.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
                return;
            finish();
        }
#endregion

#region Memory pressure management
        private static long nativeMemoryPressure = 0;
        private static readonly object nativeMemoryLock = new object();

        /// <summary>
        /// Called from native code with a byte delta, possibly from several threads at once. The
        /// running total and the GC pressure must rise and fall together, under one lock.
        /// </summary>
        internal static void onNativeMemoryPressureIncrease(IntPtr nBytes) {
            long increaseBytes = nBytes.ToInt64();
            lock (nativeMemoryLock) {
                nativeMemoryPressure += increaseBytes;
                GC.AddMemoryPressure(increaseBytes);
            }
        }

        internal static void onNativeMemoryPressureDecrease(IntPtr nBytes) {
            long decreaseBytes = nBytes.ToInt64();
            // The total never goes below zero, so the GC is never asked to remove more pressure
            // than was added.
            lock (nativeMemoryLock) {
                if (decreaseBytes > nativeMemoryPressure)
                    throw new Exception("Memory delta greater than memory pressure");
                nativeMemoryPressure -= decreaseBytes;
                GC.RemoveMemoryPressure(decreaseBytes);
            }
        }
#endregion

#region Initialization and deinitialization management of modeling and optimizer layer
        private static ulong initCount = 0;
        private static readonly object initLock = new object();
        private static bool hasInitializedOptimizerDotNet = false;

        /// <summary>
        /// The delegates are kept in static fields so they stay reachable while the native layer
        /// holds pointers to them. A collected delegate would leave those callbacks dangling.
        /// </summary>
        private static DllImports.MemoryAllocationDllDelegate nativeMemoryGrowDelegate = new DllImports.MemoryAllocationDllDelegate(onNativeMemoryPressureIncrease);
        private static DllImports.MemoryDeallocationDllDelegate nativeMemoryShrinkDelegate = new DllImports.MemoryDeallocationDllDelegate(onNativeMemoryPressureDecrease);
        private static DllImports.ExitOnErrorCbDllDelegate exitOnErrorDelegate = new DllImports.ExitOnErrorCbDllDelegate(exitOnError);

        /// <summary>
        /// Initialize BCL. Besides XPRBinit (and when XPRBfinish is run) this also initializes
        /// .NET objects for the optimizer layer (see e.g. XPRS.Init()).
        /// </summary>
        [Obsolete("Deprecated since version 46.00, use the optimizer's .NET API instead.")]
        public static int init() {
            lock (initLock) {
                int xbslInitRes = 0;
                // Only the first caller registers the callbacks and starts the native layer. Later
                // callers just add to the count.
                if (initCount == 0) {
                    // First time someone tries to initialize the BCL.

                    // Link up custom memory handlers that can notify us about the native state.
                    xbslInitRes = DllImports.xbslinitdn(nativeMemoryGrowDelegate,
                                                  nativeMemoryShrinkDelegate,
                                                  exitOnErrorDelegate);
                    if (xbslInitRes != 0)
                        return xbslInitRes;
                    xbslInitRes = DllImports.xbslinit();

                }
                // The count grows only on success, so a failed init needs no matching finish.
                if (xbslInitRes == 0)
                    initCount++;
                return xbslInitRes;
            }
        }

        /// <summary>
        /// Deinitialize BCL. When the last initialization is released, all living problems are disposed,
        /// the native layer is finished and the optimizer .NET layer is freed if it was initialized.
        /// 
        /// This function is also called on XPRB Dispose.
        /// </summary>
        public static int finish() {
            return free();
        }

        /// <summary>
        /// When an invocation object is present, the error is recorded on it instead of thrown from
        /// inside the callback.
        /// </summary>
        internal static void exitOnError(int exitCode, string errMsg) {
            XPRBexception ex = new XPRBexception(errMsg);
            var localInvocation = DllImportInvocation.LocalInvocation;
            // If we cant find the non-static invocation object, we just
            // have to fall back to static throws.
            if (localInvocation != null)
                localInvocation.InvocationException = ex;
            else
                throw ex;

        }

        public static int free() {
            lock (initLock) {
                // Extra finish calls while not initialized do nothing and return 0.
                if (initCount == 0) {
                    return 0;
                }
                if (--initCount != 0) {
                    return 0; // Other initializations are still outstanding.
                }

                // Free all currently living problems
                lock (XPRBprob.CreationAndDeletionLock) {
                    while(liveProblems.Any()) {
                        var probRef = liveProblems.First();
                        liveProblems.Remove(probRef);
                        // Target is null for a problem the GC has already collected.
                        var prob = (XPRBprob)probRef.Target;
                        if (prob != null)
                            prob.Dispose();
                    }
                }

                int xbslfinishResult = DllImports.xbslfinish();
                // The optimizer layer is freed only if this class initialized it.
                if (hasInitializedOptimizerDotNet) {
                    XPRS.Free();
                    hasInitializedOptimizerDotNet = false;
                }
                return xbslfinishResult;
            }
        }
#endregion

#region Optimizer solver tracking
        /// <summary>
        /// Weak references keep this tracking from holding problems alive. WeakReference compares
        /// by reference, so removal needs the same instance that was added.
        /// </summary>
        private static ICollection<WeakReference> liveProblems = new HashSet<WeakReference>();

        internal static void addLiveProbReference(WeakReference probRef) {
            liveProblems.Add(probRef);
        }

        internal static void removeLiveProbReference(WeakReference probRef) {
            liveProblems.Remove(probRef);
        }
#endregion

#region Utility methods (applicable also when there exist no known XPRBprob/BCL instance)

        /// <summary>
        /// Controls whether function return values are checked or not.
        /// </summary>
        public static int setErrCtrl(int flag) {
            return DllImports.xbseterrctrl(flag);
        }

        /// <summary>
        /// Enable and begin licensing process for the optimizer.
        /// Functions in the optimizer require licensing.
        /// </summary>
        public static bool beginLicensing() {
            return XPRS.BeginLicensing();
        }

        /// <summary>
        /// Undo beginLicensing of the optimizer.
        /// </summary>
        public static void endLicensing() {
            XPRS.EndLicensing();
        }

        /// <summary>
        /// Set message printing level for the process and all new BCL objects (problems and models).
        /// </summary>
        public static int setMsgLevel(int lev) {
            // A zero problem handle applies the setting process-wide and to problems created
            // afterwards.
            return DllImports.xbsetmsglevel_prob(IntPtr.Zero, lev);
        }

        /// <summary>
        /// Set output format for real numbers.
        /// Format control characters used are as sprintf, "%20.13E" or similar.
        /// </summary>
        public static int setRealFmt(string fmt) {
            return DllImports.xbsetrealfmt_prob(IntPtr.Zero, fmt);
        }

        /// <summary>
        /// Set the orderings of variables in MPS, LP and posted solutions files.
        /// Has an impact when creating new problems.
        /// </summary>
        public static int setColOrder(int num) {
            return DllImports.xbsetcolorder_prob(IntPtr.Zero, num);
        }

        /// <summary>
        /// Get library version text.
        /// </summary>
        public static string getVersion() {
            return Marshal.PtrToStringAnsi(DllImports.xbgetversion());
        }

        /// <summary>
        /// Get wall-clock time.
        /// </summary>
        public static int getTime() {
            return DllImports.xbgettime();
        }
#endregion

#region Static utility methods
        // --- memory related static info queries ---

        /// <summary>
        /// Get the current memory usage on the modeling layer.
        /// It might not correspond exactly to the sum of the memory usage of all the XPRMs.
        /// </summary>
        public static ulong modelingLayerMemoryUsage  { get {
            // Bytes counted through the native allocation callbacks.
            return (ulong)nativeMemoryPressure;
        } }

        /// <summary>
        /// Configure how often to notify the GC of updates in native memory usage.
        /// </summary>
        public static ulong modelingLayerMemoryUsageUpdateGranularity {
            get {
                return (ulong)DllImports.xbgetmemoryusagechangethreshold().ToInt64();
            }
            set {
                DllImports.xbsetmemoryusagechangethreshold((IntPtr)(long)value);
            }
        }

        // --- /end memory related static info queries ---

        /// <summary>Optimizer interface initialization for .NET layer.</summary>
        internal static void ensureOptimizerDotNetInitialized() {
            // Uses the same lock as init and free, so XPRS.Init and XPRS.Free never run at the
            // same time.
            lock (initLock) {
                if (!hasInitializedOptimizerDotNet) {
                    XPRS.Init();
                    hasInitializedOptimizerDotNet = true;
                }
            }
        }

        /// <summary> Check if the BCL has been initialized. </summary>
        internal static Boolean isInitialized {
            get {
                return initCount != 0;
            }
        }

#endregion

#region Useful utility classes

        /// <summary>
        /// Iterator support (important) generic pindown structure for use with nextXXX function call sequences.
        /// </summary>
        /// <typeparam name="T">The type of the collected elements.</typeparam>
        internal delegate T NextFetcher<T>(ref IntPtr memo);

        /// <summary>
        /// Helper to iterate (with C# support) over the native opaque datastructures used by XPRB with nextXXX calls.
        /// 
        /// Usage: If XPRBctr next(invalid) returns the first XPRBctr it can extract,
        ///   foreach (XPRBctr ctr in iterNext(p.nextctr)) ...
        /// will extract and yield all XPRBctr structs.
        /// </summary>
        internal static IEnumerable<T> iterNext<T>(NextFetcher<T> next) {
            // A zero memo asks for the first element. The loop ends when the fetcher sets memo
            // back to zero, and the element returned with it is discarded.
            IntPtr memo = IntPtr.Zero;
            while (true) {
                var e1 = next(ref memo);
                if (memo == IntPtr.Zero) break;
                yield return e1;
            }
        }
#endregion
    }
}
