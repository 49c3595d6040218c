using System.Reflection;
using BCL;
using Xunit;

namespace BCL.Tests
{
    /// <summary>
    /// Tests begin behind the licence check: XPRB.init() registers the callbacks and is refused,
    /// then the private init count is set to 1 (and the optimizer flag for getXPRSprob).
    /// </summary>
    static class Licence
    {
        private static readonly object gate = new object();

        public static void BeginBehindCheck()
        {
            lock (gate)
            {
                FieldInfo initCount = typeof(XPRB).GetField("initCount", BindingFlags.NonPublic | BindingFlags.Static);
                if ((ulong)initCount.GetValue(null) != 0) return;
                Assert.NotEqual(0, XPRB.init());
                initCount.SetValue(null, 1UL);
                typeof(XPRB).GetField("hasInitializedOptimizerDotNet", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
            }
        }
    }
}
