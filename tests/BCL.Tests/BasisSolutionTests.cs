using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BCL;
using Xunit;

namespace BCL.Tests
{
    public class BasisSolutionTests
    {
        /// <summary>
        /// Rounded to 6 places so solver round-off does not break the exact array comparisons.
        /// </summary>
        private static double[] Sols(params XPRBvar[] v) => v.Select(x => System.Math.Round(x.getSol(), 6)).ToArray();

        // max x + y  s.t.  x + y <= 4,  x, y in [0, 4]: x = 4, y = 0 and x = 0, y = 4 are both optimal;
        // lp_solve left alone ends at x = 0, y = 4.
        private static XPRBprob Tie(out XPRBvar x, out XPRBvar y)
        {
            XPRBprob p = new XPRBprob("basis");
            x = p.newVar("x", BCLconstant.XPRB_PL, 0, 4);
            y = p.newVar("y", BCLconstant.XPRB_PL, 0, 4);
            p.newCtr("c", x + y <= 4);
            p.setSense(BCLconstant.XPRB_MAXIM);
            return p;
        }

        [Fact]
        public void SavedBasisStartsTheNextSolve()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = Tie(out XPRBvar x, out XPRBvar y))
            {
                // With y weighted 0.5, x = 4, y = 0 is the only optimum (4 against 2), so the
                // saved basis sits at that vertex.
                p.setObj(x + 0.5 * y);
                p.lpOptimize();
                XPRBbasis b = p.saveBasis();
                Assert.True(b.isValid());
                p.setObj(x + y);
                // Without a loaded basis the tie ends at x = 0, y = 4.
                p.lpOptimize();
                Assert.Equal(new[] { 0.0, 4 }, Sols(x, y));
                // loadBasis returns 0 when the basis is taken; the next solve then starts at x =
                // 4, which is already optimal for the tie.
                Assert.Equal(0, p.loadBasis(b));
                p.lpOptimize();
                Assert.Equal(new[] { 4.0, 0 }, Sols(x, y));
                // The copy stays usable after the basis it was made from is disposed.
                XPRBbasis shared = new XPRBbasis(b);
                b.Dispose();
                Assert.False(b.isValid());
                p.loadBasis(shared);
                p.lpOptimize();
                Assert.Equal(new[] { 4.0, 0 }, Sols(x, y));
                shared.reset();
                Assert.False(shared.isValid());
            }
        }

        [Fact]
        public void BasisIsUsedOnceAndOnlyWhileTheMatrixFits()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = Tie(out XPRBvar x, out XPRBvar y))
            {
                // No basis exists before the first solve, so saving one throws.
                Assert.Throws<XPRBexception>(() => p.saveBasis());
                p.setObj(x + 0.5 * y);
                p.lpOptimize();
                XPRBbasis b = p.saveBasis();
                p.setObj(x + y);
                p.loadBasis(b);
                // The loaded basis serves this solve only; the second solve starts afresh and ends
                // at the default y = 4.
                p.lpOptimize();
                p.lpOptimize();
                Assert.Equal(new[] { 0.0, 4 }, Sols(x, y));
                // Adding column z after loading gives the matrix three columns against a
                // two-column basis, so the basis is not applied.
                p.loadBasis(b);
                XPRBvar z = p.newVar("z", BCLconstant.XPRB_PL, 0, 1);
                p.lpOptimize();
                Assert.Equal(new[] { 0.0, 4, 0 }, Sols(x, y, z));
            }
        }

        // max x + y  s.t.  x + y <= 1,  x, y binary: x = 1 or y = 1; lp_solve left alone takes y = 1.
        [Fact]
        public void SolutionsHoldValuesAndStartTheMip()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = new XPRBprob("sols"))
            {
                XPRBvar x = p.newVar("x", BCLconstant.XPRB_BV), y = p.newVar("y", BCLconstant.XPRB_BV);
                p.newCtr("c", x + y <= 1);
                p.setObj(x + y);
                p.setSense(BCLconstant.XPRB_MAXIM);
                p.mipOptimize();
                Assert.Equal(new[] { 0.0, 1 }, Sols(x, y));
                // A solution holds only the variables set in it, and size counts them.
                XPRBsol s = p.newSol();
                s.setVar(x, 1);
                s.setVar(y, 0);
                Assert.Equal(new double?[] { 2, 1, 0 }, new double?[] { s.size, s.getVar(x), s.getVar(y) });
                s.delVar(y);
                // Dropping y leaves size 1 and getVar(y) null, so print lists only x.
                Assert.Equal(new double?[] { 1, null }, new double?[] { s.size, s.getVar(y) });
                List<string> msgs = new List<string>();
                p.AddMessageCallback((pr, d, m) => msgs.Add(m), null);
                p.setRealFmt("%g");
                s.print();
                Assert.Equal(new[] { "x = 1\n" }, msgs);
                // The start solution serves the next MIP solve only; the solve after it returns to
                // y = 1.
                p.addMIPSol(s, "start");
                p.mipOptimize();
                Assert.Equal(new[] { 1.0, 0 }, Sols(x, y));
                p.mipOptimize();
                Assert.Equal(new[] { 0.0, 1 }, Sols(x, y));
                // Values go by column number, here 2 of them, and serve one solve like addMIPSol.
                Assert.Equal(0, p.loadMIPSol(new double[] { 1, 0 }, 2));
                p.mipOptimize();
                Assert.Equal(new[] { 1.0, 0 }, Sols(x, y));
                // x = 1, y = 1 breaks x + y <= 1, so this start is not taken and the default y = 1
                // stays.
                s.setVar(y, 1);
                p.addMIPSol(s);
                p.mipOptimize();
                Assert.Equal(new[] { 0.0, 1 }, Sols(x, y));
                // Deleting the solution from the problem invalidates the handle.
                p.delSol(s);
                Assert.False(s.isValid());
            }
        }

        [Fact]
        public void SolutionFilesWrittenReadBack()
        {
            Licence.BeginBehindCheck();
            string dir = Directory.CreateTempSubdirectory("bclsol").FullName, f = Path.Combine(dir, "s");
            using (XPRBprob p = Tie(out XPRBvar x, out XPRBvar y))
            {
                XPRBctr c = p.getCtrByName("c");
                p.setObj(2 * x + y);
                p.lpOptimize();
                // Only writeSol is given a full file name; the .slx and .prt files read below get
                // their extension from the writer.
                p.writeBinSol(f);
                p.writeSlxSol(f);
                p.writeSol(f + ".txt");
                // Set before the print file so the objective reads as 8.
                p.setRealFmt("%g");
                p.writePrtSol(f);
                Assert.Contains("C x 4\n", File.ReadAllText(f + ".slx"));
                Assert.Contains("R c 4 0 ", File.ReadAllText(f + ".txt"));
                Assert.Contains("Objective value: 8\n", File.ReadAllText(f + ".prt"));
                p.setObj(x + 2 * y);
                p.lpOptimize();
                Assert.Equal(new[] { 0.0, 4 }, Sols(x, y));
                // Reading back restores x = 4, y = 0 and row activity 4; the objective is the
                // current x + 2y at that point: 4.
                p.readBinSol(f);
                Assert.Equal(new[] { 4.0, 0, 4 }, Sols(x, y).Append(c.getAct()));
                Assert.Equal(4, p.getObjVal(), 6);
                // A file naming only y reads x as 0.
                File.WriteAllText(f + "2.slx", "NAME basis\nC y 1.5\n");
                p.readSlxSol(f + "2");
                Assert.Equal(new[] { 0.0, 1.5 }, Sols(x, y));
                p.readSlxSol(f);
                Assert.Equal(new[] { 4.0, 0 }, Sols(x, y));
                // Reading an .slx file as binary throws and leaves the problem without a solution.
                Assert.Throws<XPRBexception>(() => p.readBinSol(f + ".slx"));
                Assert.Equal(0, p.getProbStat() & BCLconstant.XPRB_SOL);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void IisOfAnInfeasibleProblemListsItsConstraints()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = new XPRBprob("iis"))
            {
                XPRBvar x = p.newVar("x", BCLconstant.XPRB_PL, 0, 10), y = p.newVar("y", BCLconstant.XPRB_PL, 0, 10);
                // With y >= 0, x >= 3 breaks x + y <= 1, so y's bound joins the IIS and "free"
                // stays out.
                p.newCtr("lo", x >= 3);
                p.newCtr("free", y <= 5);
                p.newCtr("hi", x + y <= 1);
                p.lpOptimize();
                Assert.Equal(BCLconstant.XPRB_LP_INFEAS, p.getLPStat());
                Assert.Equal(1, p.getNumIIS());
                ArrayList vars = new ArrayList(), ctrs = new ArrayList(), soss = new ArrayList();
                p.getIIS(vars, ctrs);
                Assert.Equal(new[] { "lo", "hi" }, ctrs.Cast<XPRBctr>().Select(c => c.getName()));
                Assert.Equal(new[] { "y" }, vars.Cast<XPRBvar>().Select(v => v.getName()));
                ctrs.Clear();
                // getIIS appends: vars was not cleared, so it now holds y twice.
                p.getIIS(vars, ctrs, soss);
                // Only one IIS exists; the call for number 2 leaves ctrs at 2.
                p.getIIS(null, ctrs, 2);
                Assert.Equal(new object[] { 2, 2, 0 }, new object[] { vars.Count, ctrs.Count, soss.Count });
            }
        }

        [Fact]
        public void IisHoldsTheBoundsAndRowsItNeedsAndNothingWhenFeasible()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = new XPRBprob("iisrules"))
            {
                XPRBvar x = p.newVar("x", BCLconstant.XPRB_UI, 0, 2), y = p.newVar("y", BCLconstant.XPRB_PL, -5, 2);
                XPRBvar z = p.newVar("z", BCLconstant.XPRB_PL, 0, 1);
                XPRBctr eq = p.newCtr("eq", x + y == 6), ge = p.newCtr("ge", z >= 0.5);
                ArrayList vars = new ArrayList(), ctrs = new ArrayList();
                // getIIS needs no prior solve. x + y reaches at most 2 + 2 = 4 < 6, so eq and both
                // variables form the IIS.
                p.getIIS(vars, ctrs);
                Assert.Equal(new[] { "eq" }, ctrs.Cast<XPRBctr>().Select(c => c.getName()));
                Assert.Equal(new[] { "x", "y" }, vars.Cast<XPRBvar>().Select(v => v.getName()));
                // As x + y <= 6 the row holds; z in [0, 1] cannot reach the range [2, 3].
                eq.setType(BCLconstant.XPRB_L);
                ge.setRange(2, 3);
                vars.Clear();
                ctrs.Clear();
                p.getIIS(vars, ctrs);
                Assert.Equal(new[] { "ge" }, ctrs.Cast<XPRBctr>().Select(c => c.getName()));
                Assert.Equal(new[] { "z" }, vars.Cast<XPRBvar>().Select(v => v.getName()));
                ge.setRange(0, 1);
                vars.Clear();
                ctrs.Clear();
                // Once feasible there is no IIS and the lists stay empty.
                Assert.Equal(0, p.getNumIIS());
                p.getIIS(vars, ctrs);
                Assert.Equal(new[] { 0, 0 }, new[] { vars.Count, ctrs.Count });
            }
        }

        // max 3x + 3y - x^2 - xy - y^2  s.t.  x + y <= 1.5: x = y = 0.75, objective 2.8125, dual 0.75.
        [Fact]
        public void QuadraticObjectiveIsSolvedAndQuadraticTermsEvaluated()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = new XPRBprob("qp"))
            {
                XPRBvar x = p.newVar("x"), y = p.newVar("y");
                // A row with no relation only evaluates x*y: 0.75 * 0.75 = 0.5625.
                XPRBctr c = p.newCtr("c", x + y <= 1.5), q = p.newCtr("q", x * y);
                p.setObj(3 * x + 3 * y - x.sqr() - x * y - y.sqr());
                p.setSense(BCLconstant.XPRB_MAXIM);
                Assert.Equal(0, p.lpOptimize());
                Assert.Equal(BCLconstant.XPRB_LP_OPTIMAL, p.getLPStat());
                // x lies inside its bounds, so its reduced cost is 0.
                Assert.Equal(new[] { 0.75, 0.75, 2.8125, 0.75, 0.5625, 0 },
                    new[] { x.getSol(), y.getSol(), p.getObjVal(), c.getDual(), q.getAct(), x.getRCost() }.Select(v => System.Math.Round(v, 6)));
                Assert.Equal(new[] { "1*x*y" }, q.getQTerms().Select(t => t.ToString()));
                // Argument order does not matter: the term is stored as x*y.
                Assert.Equal(1, q.getCoefficient(y, x));
                // Min (x-1)^2 + (y-2)^2 on x + y = 1.5 gives x = 0.25, y = 1.25, objective 0.5625
                // + 0.5625 = 1.125, dual 2(0.25 - 1) = -1.5.
                p.setObj(x.sqr() + y.sqr() - 2 * x - 4 * y + 5);
                p.setSense(BCLconstant.XPRB_MINIM);
                // With no integer variables mipOptimize solves the quadratic problem as it stands.
                p.mipOptimize();
                Assert.Equal(new[] { 0.25, 1.25, 1.125, -1.5 }, new[] { x.getSol(), y.getSol(), p.getObjVal(), c.getDual() }.Select(v => System.Math.Round(v, 6)));
                // 0.25 * 1.25 = 0.3125.
                Assert.Equal(0.3125, (x * y).getSol(), 6);
                // An integer variable with a quadratic objective makes mipOptimize throw, and LP
                // export of this problem throws as well.
                y.setType(BCLconstant.XPRB_UI);
                Assert.Throws<XPRBexception>(() => p.mipOptimize());
                Assert.Throws<XPRBexception>(() => p.exportProb(BCLconstant.XPRB_LP, Path.Combine(Path.GetTempPath(), "qp")));
            }
        }
    }
}
