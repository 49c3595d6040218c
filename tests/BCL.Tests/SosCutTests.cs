using System.Collections.Generic;
using System.Linq;
using BCL;
using Xunit;

namespace BCL.Tests
{
    /// <summary>
    /// Each test calls Licence.BeginBehindCheck before building a problem.
    /// </summary>
    public class SosCutTests
    {
        // max 3a + b + 3c  s.t.  a + b + c <= 2,  a, b, c in [0, 1]: without an SOS a = c = 1, objective 6.
        private static XPRBprob Three(out XPRBvar a, out XPRBvar b, out XPRBvar c)
        {
            XPRBprob p = new XPRBprob("sos");
            a = p.newVar("a", BCLconstant.XPRB_PL, 0, 1);
            b = p.newVar("b", BCLconstant.XPRB_PL, 0, 1);
            c = p.newVar("c", BCLconstant.XPRB_PL, 0, 1);
            p.newCtr("sum", a + b + c <= 2);
            p.setObj(3 * a + b + 3 * c);
            p.setSense(BCLconstant.XPRB_MAXIM);
            return p;
        }

        [Fact]
        public void SosChangesTheMipResult()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = Three(out XPRBvar a, out XPRBvar b, out XPRBvar c))
            {
                p.mipOptimize();
                Assert.Equal(6, p.getObjVal(), 6);
                // In an SOS2 at most two variables may be nonzero, and they must be neighbours in
                // the order 1, 2, 3. So a and c cannot both be 1, and the best is b plus one of
                // them: 3 + 1 = 4.
                XPRBsos s = p.newSos("s", BCLconstant.XPRB_S2, 1 * a + 2 * b + 3 * c);
                Assert.Equal(BCLconstant.XPRB_S2, s.getType());
                Assert.Equal(0, s.setDir(BCLconstant.XPRB_PR, 1));
                p.mipOptimize();
                Assert.Equal(BCLconstant.XPRB_MIP_OPTIMAL, p.getMIPStat());
                Assert.Equal(4, p.getObjVal(), 6);
                // b is 1 in every optimum, because without b only one of a and c may be nonzero,
                // which gives 3.
                Assert.Equal(1, b.getSol(), 6);
                Assert.Equal(s.getCRef(), p.getSosByName("s").getCRef());
                // With b removed, a and c become neighbours, so both can be 1 again and the
                // objective goes back to 6.
                Assert.Equal(0, s.delElement(b));
                p.mipOptimize();
                Assert.Equal(6, p.getObjVal(), 6);
                p.delSos(s);
                // After deletion the old handle is invalid, and a lookup by name returns an
                // invalid object rather than throwing.
                Assert.False(s.isValid());
                Assert.False(p.getSosByName("s").isValid());
            }
        }

        [Fact]
        public void SosTypeAllowsOneOrTwoNeighboursInTheOrderOfTheReferenceValues()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = Three(out XPRBvar a, out XPRBvar b, out XPRBvar c))
            {
                // With no arguments the set is of type S1 and is named "S1"; the three addElement
                // forms are used interchangeably.
                XPRBsos s1 = p.newSos();
                s1.addElement(a, 1);
                s1.addElement(2, b);
                s1 += new XPRBexpr(3, c);
                Assert.Equal(new object[] { BCLconstant.XPRB_S1, "S1" }, new object[] { s1.getType(), s1.getName() });
                p.mipOptimize();
                // S1 allows one nonzero variable, so the best is a or c at 1, giving 3.
                Assert.Equal(3, p.getObjVal(), 6);
                Assert.Equal(1, a.getSol() + b.getSol() + c.getSol(), 6);
                p.delSos(s1);
                XPRBsos s2 = p.newSos("order", BCLconstant.XPRB_S2);
                s2.addElement(a, 1);
                s2.addElement(b, 3);
                // Reference values 1, 3, 2 order the set as a, c, b. That makes a and c
                // neighbours, so both may be 1.
                s2.addElement(c, 2);
                p.mipOptimize();
                Assert.Equal(new[] { 6.0, 1, 0, 1 }, new[] { p.getObjVal(), a.getSol(), b.getSol(), c.getSol() }.Select(v => System.Math.Round(v, 6)));
                // Adding c again replaces its reference value, as the printed "c:4" shows. The
                // order becomes a, b, c, which separates a and c, and the objective falls to 4.
                s2.addElement(c, 4);
                p.mipOptimize();
                Assert.Equal(4, p.getObjVal(), 6);
                List<string> msgs = new List<string>();
                p.AddMessageCallback((pr, d, m) => msgs.Add(m), null);
                p.setRealFmt("%g");
                s2.print();
                Assert.Equal(new[] { "order: S2 {a:1, b:3, c:4}\n" }, msgs);
                Assert.Throws<XPRBexception>(() => p.newSos("bad", 5));
            }
        }

        // max x + y  s.t.  x + 2y <= 6,  x, y in [0, 3]: x = 3, y = 1.5, objective 4.5.
        private static XPRBprob TwoVars(out XPRBvar x, out XPRBvar y)
        {
            XPRBprob p = new XPRBprob("cuts");
            x = p.newVar("x", BCLconstant.XPRB_PL, 0, 3);
            y = p.newVar("y", BCLconstant.XPRB_PL, 0, 3);
            p.newCtr("c", x + 2 * y <= 6);
            p.setObj(x + y);
            p.setSense(BCLconstant.XPRB_MAXIM);
            return p;
        }

        [Fact]
        public void AddedCutsAreRowsOfTheNextSolve()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = TwoVars(out XPRBvar x, out XPRBvar y))
            {
                // newCut does not enter the problem, so the next solve still gives the uncut
                // optimum 4.5.
                XPRBcut cut = p.newCut(x + y <= 4, 7);
                Assert.Equal(new[] { 7.0, BCLconstant.XPRB_L, 4 }, new[] { cut.getID(), cut.getType(), cut.getRHS() });
                p.lpOptimize();
                Assert.Equal(4.5, p.getObjVal(), 6);
                Optimizer.XPRSprob op = p.getXPRSprob();
                // Cuts are added inside beginCB/endCB with this problem's own optimizer problem;
                // the second addCuts below shows they are also accepted outside such a bracket.
                p.beginCB(op);
                Assert.Equal(0, p.addCuts(new[] { cut }, 1));
                p.endCB();
                p.lpOptimize();
                Assert.Equal(4, p.getObjVal(), 6);
                // The constant -1 is moved to the right-hand side, so the cut reads y <= 1. With x
                // <= 3 this gives x = 3, y = 1.
                XPRBcut other = p.newCut(3);
                other.addTerm(y);
                other.addTerm(-1.0);
                other.setType(BCLconstant.XPRB_L);
                Assert.Equal(new[] { 1.0, BCLconstant.XPRB_L }, new[] { other.getRHS(), other.getType() });
                p.addCuts(new[] { other }, 1);
                p.lpOptimize();
                Assert.Equal(new[] { 3.0, 1 }, new[] { x.getSol(), y.getSol() }.Select(v => System.Math.Round(v, 6)));
                Assert.Equal(1, p.delCut(cut));
                Assert.False(cut.isValid());
                XPRBexpr e = new XPRBexpr(2 * x);
                // Subtracting e leaves e unchanged.
                other = other - e;
                Assert.Equal("2*x", e.ToString());
            }
        }

        [Fact]
        public void CutModeKeepsGlobalCutsAndCallbacksTakeOnlyTheirOwnOptimizerProblem()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = TwoVars(out XPRBvar x, out XPRBvar y), q = new XPRBprob("other"))
            {
                // setTerm, delTerm and add turn y >= 0.5x into 2y - 2x >= 0, that is y >= x. The
                // name "CUT2" follows the ID set just before.
                XPRBcut cut = p.newCut(y >= 0.5 * x, 1);
                cut.setID(2);
                cut.setTerm(y, 2);
                cut.delTerm(x);
                cut.add(new XPRBexpr(-2, x));
                Assert.Equal("CUT2", cut.ToString());
                p.addCuts(new[] { cut }, 1);
                p.lpOptimize();
                // With y >= x and x + 2y <= 6, the optimum is x = y = 2, objective 4.
                Assert.Equal(new[] { 2.0, 2 }, new[] { x.getSol(), y.getSol() }.Select(v => System.Math.Round(v, 6)));
                // Without cut mode an added cut applies only to the next solve, so the second
                // solve is back at 4.5.
                p.lpOptimize();
                Assert.Equal(4.5, p.getObjVal(), 6);
                // In cut mode 1 the cut stays for both following solves.
                Assert.Equal(0, p.setCutMode(1));
                p.addCuts(new[] { cut }, 1);
                p.lpOptimize();
                p.lpOptimize();
                Assert.Equal(4, p.getObjVal(), 6);
                List<string> msgs = new List<string>();
                p.AddMessageCallback((pr, d, m) => msgs.Add(m), null);
                p.setRealFmt("%g");
                cut.print();
                Assert.Equal(new[] { "CUT2: 2*y - 2*x >= 0\n" }, msgs);
                // beginCB accepts only this problem's own optimizer problem; endCB without a
                // matching beginCB throws; cut mode 9 is rejected; and q does not take a cut made
                // in p.
                Assert.Throws<XPRBexception>(() => p.beginCB(q.getXPRSprob()));
                Assert.Throws<XPRBexception>(() => p.endCB());
                Assert.Throws<XPRBexception>(() => p.setCutMode(9));
                Assert.Throws<XPRBexception>(() => q.addCuts(new[] { cut }, 1));
            }
        }
    }
}
