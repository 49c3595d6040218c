using System.IO;
using System.Linq;
using BCL;
using Xunit;

namespace BCL.Tests
{
    public class SolveTests
    {
        // max 3x + 2y  s.t.  c1: x + y <= 4,  c2: x + 3y <= 6;  optimum x = 4, y = 0, objective 12.
        private static XPRBprob Lp(out XPRBvar x, out XPRBvar y, out XPRBctr c1, out XPRBctr c2)
        {
            XPRBprob p = new XPRBprob("lp");
            x = p.newVar("x");
            y = p.newVar("y");
            c1 = p.newCtr("c1", x + y <= 4);
            c2 = p.newCtr("c2", x + 3 * y <= 6);
            // A row without a relation serves as the objective.
            p.setObj(p.newCtr("obj", 3 * x + 2 * y));
            p.setSense(BCLconstant.XPRB_MAXIM);
            return p;
        }

        [Fact]
        public void ObjectivesAreSolvedAsLpAndMipWithTheirStatuses()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = Lp(out XPRBvar x, out XPRBvar y, out XPRBctr c1, out XPRBctr c2))
            {
                Assert.Equal(0, p.lpOptimize());
                // After an LP solve the MIP status reads MIP_LP_OPTIMAL, and the problem has a
                // generated matrix and a solution.
                Assert.Equal(new[] { BCLconstant.XPRB_LP_OPTIMAL, BCLconstant.XPRB_MIP_LP_OPTIMAL, BCLconstant.XPRB_GEN | BCLconstant.XPRB_SOL },
                    new[] { p.getLPStat(), p.getMIPStat(), p.getProbStat() });
                Assert.Equal(12, p.getObjVal(), 6);
                p.setObj(3 * x + 2 * y + 1);
                // Changing the objective adds the modified flag and keeps the solution flag.
                Assert.Equal(BCLconstant.XPRB_GEN | BCLconstant.XPRB_SOL | BCLconstant.XPRB_MOD, p.getProbStat());
                p.lpOptimize("p");
                Assert.Equal(13, p.getObjVal(), 6);
                p.setObj(5.0);
                p.lpOptimize();
                // A constant objective makes the value 5 at any point.
                Assert.Equal(5, p.getObjVal(), 6);

                p.setObj(x + y);
                // c1 becomes 2x + 2y - 5 <= 0, i.e. x + y <= 2.5: the LP reaches 2.5 and integers
                // reach 2.
                c1.setTerm(x, 2);
                c1.addTerm(y, 1);
                c1.setTerm(-5.0);
                x.setType(BCLconstant.XPRB_UI);
                y.setType(BCLconstant.XPRB_UI);
                p.mipOptimize();
                Assert.Equal(new[] { BCLconstant.XPRB_LP_OPTIMAL, BCLconstant.XPRB_MIP_OPTIMAL }, new[] { p.getLPStat(), p.getMIPStat() });
                Assert.Equal(2, p.getObjVal(), 6);
                p.lpOptimize();
                Assert.Equal(2.5, p.getObjVal(), 6);
                // maxim with "g" solves the MIP and returns 0.
                Assert.Equal(0, p.maxim("g"));
                Assert.Equal(2, p.getObjVal(), 6);
                // minim without "g" solves the LP only, hence MIP_LP_OPTIMAL; min x + y is 0.
                p.minim();
                Assert.Equal(new[] { BCLconstant.XPRB_MINIM, BCLconstant.XPRB_MIP_LP_OPTIMAL }, new[] { p.getSense(), p.getMIPStat() });
                Assert.Equal(0, p.getObjVal(), 6);
                p.setSense(BCLconstant.XPRB_MAXIM);
                p.solve("g");
                // fixMIPEntities pins each integer variable to its solution value, so the next LP
                // still yields 2.
                p.fixMIPEntities();
                Assert.Equal(x.getSol(), x.getLB());
                Assert.Equal(x.getSol(), x.getUB());
                p.lpOptimize();
                Assert.Equal(2, p.getObjVal(), 6);
                Assert.Equal(0, p.sync(BCLconstant.XPRB_XPRS_SOL));
                Assert.Equal(2, x.getSol() + y.getSol(), 6);
                Assert.Equal(0, p.sync(BCLconstant.XPRB_XPRS_PROB));
                // After a problem sync only the solution flag remains.
                Assert.Equal(BCLconstant.XPRB_SOL, p.getProbStat());
            }
        }

        [Fact]
        public void SolutionGivesValuesDualsSlacksActivitiesAndRanges()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = Lp(out XPRBvar x, out XPRBvar y, out XPRBctr c1, out XPRBctr c2))
            {
                p.lpOptimize();
                // At x = 4, y = 0, c1 binds with dual 3 (the objective coefficient of x) and c2
                // has slack 6 - 4 = 2; y's reduced cost is 2 - 3 = -1; c1's activity can rise to 6
                // before c2 binds at x = 6; x + 2y + 1 = 5 and x*x - y = 16.
                double[] got = {
                    x.getSol(), y.getSol(), x.getRCost(), y.getRCost(),
                    c1.getDual(), c2.getDual(), c1.getSlack(), c2.getSlack(), c1.getAct(), c2.getAct(),
                    c1.getRNG(BCLconstant.XPRB_UPACT), c1.getRNG(BCLconstant.XPRB_LOACT), c1.getRNG(BCLconstant.XPRB_UUP), c1.getRNG(BCLconstant.XPRB_UDN),
                    y.getRNG(BCLconstant.XPRB_UPACT), y.getRNG(BCLconstant.XPRB_UUP),
                    x.getRNG(BCLconstant.XPRB_LCOST), x.getRNG(BCLconstant.XPRB_UCOST), y.getRNG(BCLconstant.XPRB_UCOST),
                    (x + 2 * y + 1).getSol(), (x * x - y).getSol(),
                };
                Assert.Equal(new double[] { 4, 0, 0, -1, 3, 0, 0, 2, 4, 4, 6, 0, 3, -3, 1, -1, 2, 1e20, 3, 5, 16 }, got.Select(v => System.Math.Round(v, 6)));
            }
        }

        [Fact]
        public void InfeasibleAndUnboundedProblemsHaveTheirStatuses()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = new XPRBprob("status"))
            {
                XPRBvar x = p.newVar("x", BCLconstant.XPRB_UI, 0, 100);
                p.setObj(new XPRBexpr(x));
                p.setSense(BCLconstant.XPRB_MAXIM);
                XPRBctr lo = p.newCtr("lo", x >= 3), hi = p.newCtr("hi", x <= 1);
                p.lpOptimize();
                // x >= 3 and x <= 1 cannot both hold; with no LP optimum the MIP status is
                // LP_NOT_OPTIMAL and the solution flag stays clear.
                Assert.Equal(new[] { BCLconstant.XPRB_LP_INFEAS, BCLconstant.XPRB_MIP_LP_NOT_OPTIMAL }, new[] { p.getLPStat(), p.getMIPStat() });
                Assert.Equal(0, p.getProbStat() & BCLconstant.XPRB_SOL);
                p.mipOptimize();
                Assert.Equal(BCLconstant.XPRB_MIP_INFEAS, p.getMIPStat());
                // lo becomes non-binding and hi admits x in [1.2, 1.8]: the LP is feasible but no
                // integer lies there.
                hi.setRange(1.2, 1.8);
                lo.setType(BCLconstant.XPRB_N);
                p.mipOptimize();
                Assert.Equal(new[] { BCLconstant.XPRB_LP_OPTIMAL, BCLconstant.XPRB_MIP_INFEAS }, new[] { p.getLPStat(), p.getMIPStat() });
                p.delCtr(hi);
                // Without hi and with no upper bound, maximizing x is unbounded.
                x.setUB(BCLconstant.XPRB_INFINITY);
                p.lpOptimize();
                Assert.Equal(BCLconstant.XPRB_LP_UNBOUNDED, p.getLPStat());
                p.mipOptimize();
                Assert.Equal(BCLconstant.XPRB_MIP_UNBOUNDED, p.getMIPStat());
            }
        }

        [Fact]
        public void ProblemIsExportedInLpAndMpsWithDirectivesAndMatrix()
        {
            Licence.BeginBehindCheck();
            string dir = Directory.CreateTempSubdirectory("bcl").FullName;
            using (XPRBprob p = Lp(out XPRBvar x, out XPRBvar y, out XPRBctr c1, out XPRBctr c2))
            {
                // The name doubles as the default file stem, so it points into the temp directory.
                p.setName(Path.Combine(dir, "m"));
                y.setType(BCLconstant.XPRB_UI);
                Assert.Equal(0, p.exportProb(BCLconstant.XPRB_LP, Path.Combine(dir, "m")));
                // With no arguments the export goes to MPS under the problem name, matching the
                // explicitly named MPS file.
                Assert.Equal(0, p.exportProb());
                Assert.Equal(0, p.exportProb(BCLconstant.XPRB_MPS, Path.Combine(dir, "e.mps")));
                string lp = File.ReadAllText(Path.Combine(dir, "m.lp")), mps = File.ReadAllText(Path.Combine(dir, "m.mps"));
                Assert.Equal(mps, File.ReadAllText(Path.Combine(dir, "e.mps")));
                Assert.Contains("max: +3 x +2 y;", lp);
                Assert.Contains("c2: +x +3 y <= 6;", lp);
                Assert.Contains("int y;", lp);
                Assert.Contains(" L  c1", mps);
                Assert.Contains("    RHS       c1        4.0000000000   c2        6.0000000000", mps);
                x.setDir(BCLconstant.XPRB_UP);
                y.setDir(BCLconstant.XPRB_PR, 5);
                p.setRealFmt("%g");
                // A null name writes the directives under the problem name with .lst.
                Assert.Equal(0, p.writeDir(null));
                Assert.Equal("UP x\nPR y 5\n", File.ReadAllText(Path.Combine(dir, "m.lst")));
                Assert.Equal(0, p.loadMat());
                // loadMat builds the matrix and directives without solving, so the solution flag
                // is clear.
                Assert.Equal(BCLconstant.XPRB_GEN | BCLconstant.XPRB_DIR, p.getProbStat());
                Assert.Equal(new[] { 0, 1, 1 }, new[] { x.getColNum(), y.getColNum(), c2.getRowNum() });
                Assert.Contains("c1: +x +y <= 4;", File.ReadAllText(Path.Combine(dir, "m.mat")));
            }
            Directory.Delete(dir, true);
        }
    }
}
