using System.Collections.Generic;
using System.Threading;
using BCL;
using Xunit;

// The native layer keeps process-wide settings, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BCL.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void LibraryStartsWithSettingsForNewProblemsAndCountsItsMemory()
        {
            Licence.BeginBehindCheck();
            using (XPRB bcl = new XPRB())
            {
                // init and finish return 0 while the library object is held.
                Assert.Equal(0, XPRB.init());
                Assert.Equal(0, XPRB.finish());
                Assert.Equal(BCLconstant.XPRB_VERSION, XPRB.getVersion());
                int t = XPRB.getTime();
                Thread.Sleep(30);
                // getTime counts milliseconds; the wide upper bound only allows for a slow host.
                Assert.InRange(XPRB.getTime() - t, 30, 5000);
                Assert.False(XPRB.beginLicensing());
                XPRB.endLicensing();

                List<string> msgs = new List<string>();
                // These settings are process-wide and apply to problems made after them; they are
                // set back below so later tests see the defaults.
                Assert.Equal(0, XPRB.setRealFmt("%.1f"));
                Assert.Equal(0, XPRB.setMsgLevel(2));
                Assert.Equal(0, XPRB.setColOrder(1));
                Assert.Equal(0, XPRB.setErrCtrl(1));
                // Named as a temp path because loadMat leaves a .mat file under the problem name,
                // deleted below.
                string name = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "settings");
                using (XPRBprob p = new XPRBprob(name))
                {
                    p.AddMessageCallback((pr, d, m) => msgs.Add(m), null);
                    XPRBvar b = p.newVar("b", BCLconstant.XPRB_PL, 1, 2), a = p.newVar("a");
                    // At level 2 printF shows nothing and returns -1.
                    Assert.Equal(-1, p.printF("hidden at level 2"));
                    p.setMsgLevel(3);
                    // Printed in the global "%.1f" format.
                    b.print();
                    Assert.Equal(0, p.loadMat());
                    // With column order 1, b, made first, gets column 1 and a gets column 0.
                    Assert.Equal(new[] { 1, 0 }, new[] { b.getColNum(), a.getColNum() });
                }
                Assert.Equal(new[] { "b: PL [1.0, 2.0]\n" }, msgs);
                System.IO.File.Delete(name + ".mat");
                XPRB.setRealFmt("%12.6f");
                XPRB.setMsgLevel(3);
                XPRB.setColOrder(0);

                ulong granularity = XPRB.modelingLayerMemoryUsageUpdateGranularity;
                // Granularity 0 updates the usage figure on every change, so the counts below are
                // current; the old value is restored afterwards.
                XPRB.modelingLayerMemoryUsageUpdateGranularity = 0;
                ulong before = XPRB.modelingLayerMemoryUsage, grown;
                using (XPRBprob p = new XPRBprob("memory"))
                {
                    for (int i = 0; i < 1000; i++) p.newVar("x" + i);
                    grown = XPRB.modelingLayerMemoryUsage;
                }
                // 1000 variables add over 100000 bytes, and disposing the problem gives more than
                // that back.
                Assert.True(grown > before + 100000);
                Assert.True(XPRB.modelingLayerMemoryUsage < grown - 100000);
                XPRB.modelingLayerMemoryUsageUpdateGranularity = granularity;
                Assert.Equal(granularity, XPRB.modelingLayerMemoryUsageUpdateGranularity);
            }
        }

        [Fact]
        public void ProblemKeepsNameSenseSettingsAndIsResetAndDisposed()
        {
            Licence.BeginBehindCheck();
            List<string> msgs = new List<string>();
            // Not in a using block, since the test disposes it itself and then checks isValid.
            XPRBprob p = new XPRBprob("first");
            Assert.Equal("first", p.getName());
            p.setName("second");
            Assert.Equal("second", p.ToString());
            Assert.Equal(BCLconstant.XPRB_MINIM, p.getSense());
            Assert.Equal(0, p.setSense(BCLconstant.XPRB_MAXIM));
            Assert.Equal(BCLconstant.XPRB_MAXIM, p.getSense());
            p.AddMessageCallback((pr, d, m) => msgs.Add(m), null);
            p.setRealFmt("%.2f");
            XPRBvar x = p.newVar("x", BCLconstant.XPRB_UI, 0, 7);
            p.newCtr("c", x <= 3);
            Assert.Equal(0, p.setDictionarySize(BCLconstant.XPRB_DICT_NAMES, 5000));
            Assert.Equal("x", p.getVarByName("x").getName());
            Assert.Equal(0, p.print());
            x.print();
            // Level 0 silences print, so msgs holds only the two earlier lines.
            p.setMsgLevel(0);
            p.print();
            Assert.Equal(new[] { "Problem second (max)\n variables (1): x[0]\n constraints (1): c[0]\n index sets (0):\n", "x: UI [0.00, 7.00]\n" }, msgs);
            // reset drops variables and constraints but keeps the name.
            Assert.Equal(0, p.reset());
            Assert.False(p.getVarByName("x").isValid());
            Assert.Empty(p.getCtrs());
            Assert.Equal("second", p.getName());
            p.Dispose();
            Assert.False(p.isValid());
        }
    }
}
