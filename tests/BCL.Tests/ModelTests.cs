using System.Collections.Generic;
using System.Linq;
using BCL;
using Xunit;

namespace BCL.Tests
{
    public class ModelTests
    {
        [Fact]
        public void VariablesOfEveryTypeKeepBoundsAndLimitsAndSolveByTheirType()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = new XPRBprob("vars"))
            {
                XPRBvar x = p.newVar("x"), b = p.newVar("b", BCLconstant.XPRB_BV), n = p.newVar("n", BCLconstant.XPRB_UI, 0, 10);
                XPRBvar pi = p.newVar("pi", BCLconstant.XPRB_PI, 0, 10), sc = p.newVar("sc", BCLconstant.XPRB_SC, 0, 8);
                XPRBvar si = p.newVar("si", BCLconstant.XPRB_SI, 0, 8);
                // Type codes 0 to 5 follow PL, BV, UI, PI, SC, SI.
                Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, new[] { x, b, n, pi, sc, si }.Select(v => v.getType()));
                // A continuous variable without bounds gets 1e20 as its upper bound.
                Assert.Equal(1e20, x.getUB());
                Assert.Equal(1, b.getUB());
                // pi must be integer below its limit 3; sc is 0 or in [2.5, 8]; si is 0 or an
                // integer in [2, 8].
                pi.setLim(3);
                sc.setLim(2.5);
                si.setLim(2);
                Assert.Equal(3, pi.getLim());
                x.setLB(1);
                x.setUB(4);
                Assert.Equal(4, x.getUB());
                // fix sets both bounds, replacing [1, 4].
                x.fix(1.5);
                Assert.Equal(new[] { 1.5, 1.5 }, new[] { x.getLB(), x.getUB() });
                Assert.Equal(0, n.setDir(BCLconstant.XPRB_UP));
                p.newCtr("cn", 2 * n <= 7);
                p.newCtr("cpi", pi <= 2.5);
                p.newCtr("cb", b <= 0.5);
                p.newCtr("csc", sc >= 0.5);
                p.newCtr("csi", si >= 2.2);
                p.setObj(new XPRBexpr(n) + pi + b - sc - si);
                p.setSense(BCLconstant.XPRB_MAXIM);
                // n <= 3.5 gives 3; pi <= 2.5 under limit 3 gives 2; b gives 0; sc >= 0.5 forces
                // 2.5; si >= 2.2 forces 3. Objective 3 + 2 + 0 - 2.5 - 3 = -0.5.
                p.mipOptimize();
                Assert.Equal(new[] { 1.5, 0, 3, 2, 2.5, 3 }, new[] { x, b, n, pi, sc, si }.Select(v => System.Math.Round(v.getSol(), 6)));
                Assert.Equal(-0.5, p.getObjVal(), 6);
                // With limit 2, pi may be continuous above 2, so 2.5 is taken.
                pi.setLim(2);
                p.mipOptimize();
                Assert.Equal(2.5, pi.getSol(), 6);
                // Columns follow creation order, pi being fourth.
                Assert.Equal(3, p.getVarByName("pi").getColNum());
                List<string> msgs = new List<string>();
                p.AddMessageCallback((pr, d, m) => msgs.Add(m), null);
                p.setRealFmt("%g");
                sc.print();
                Assert.Equal(new[] { "sc: SC [0, 8] lim 2.5 = 2.5\n" }, msgs);
            }
        }

        [Fact]
        public void ExpressionsBuildPrintMultiplyAndLiveInContexts()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = new XPRBprob("exprs"))
            {
                XPRBvar x = p.newVar("x"), y = p.newVar("y");
                XPRBexpr e = 2 * x + 3 * y - 4;
                Assert.Equal("2*x + 3*y - 4", e.ToString());
                // Cross terms cancel: (x + y)(x - y) = x^2 - y^2.
                Assert.Equal("1*x*x - 1*y*y", (x + y).mul(x - y).ToString());
                Assert.Equal("9*x*x", (3 * x).sqr().ToString());
                Assert.Equal("1*y*y", y.sqr().ToString());
                // Negation and scaling return new expressions and leave e as it was.
                Assert.Equal("-2*x - 3*y + 4", (-e).ToString());
                Assert.Equal("4*x + 6*y - 8", (e * 2).ToString());
                Assert.Equal("2*x + 3*y - 4", e.ToString());
                Assert.Equal("6*x*y + 1", (new XPRBexpr(2, x, y) * 3 + 1).ToString());
                // A quadratic times a variable would be cubic, so the operator throws.
                Assert.Throws<BCLExceptions>(() => x.sqr() * x);
                XPRBexpr f = new XPRBexpr(x);
                // The chain gives x + 2y + 5, then x set to 4, y dropped, -y added.
                f.addTerm(y, 2).addTerm(5).setTerm(x, 4).delTerm(y).add(new XPRBterm(-1, y));
                Assert.Equal("4*x - 1*y + 5", f.ToString());
                // assign copies f into the target.
                Assert.Equal("4*x - 1*y + 5", new XPRBexpr(0).assign(f).ToString());
                XPRBexpr inContext;
                // Expressions made inside a context are freed when it ends, which zeroes their
                // native handle.
                using (new XPRBexprContext())
                {
                    inContext = x + y;
                    Assert.NotEqual(System.IntPtr.Zero, inContext.expr);
                }
                Assert.Equal(System.IntPtr.Zero, inContext.expr);
                List<string> msgs = new List<string>();
                p.AddMessageCallback((pr, d, m) => msgs.Add(m), null);
                p.setRealFmt("%g");
                e.print();
                (x <= y).print();
                Assert.Equal(new[] { "2*x + 3*y - 4\n", "1*x - 1*y <= 0\n" }, msgs);
            }
        }

        [Fact]
        public void OperatorsBuildRelationsAsLeftMinusRightAgainstZero()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = new XPRBprob("relations"))
            {
                XPRBvar x = p.newVar("x"), y = p.newVar("y");
                XPRBterm t = 2 * x;
                // Each relation is stored as left minus right with the constant moved across: 3 <=
                // x becomes -1*x <= -3. Types are 1 for <=, 2 for >=, 3 for =. Terms print in the
                // order the operands give them.
                var cases = new (XPRBrelation r, int type, string text)[] {
                    (x <= 5, 1, "1*x <= 5"), (x >= y, 2, "1*x - 1*y >= 0"), (x == 2.5, 3, "1*x = 2.5"),
                    (3 <= x, 1, "-1*x <= -3"), (1 >= y, 2, "-1*y >= -1"), (4 == x, 3, "-1*x = -4"),
                    (t <= y, 1, "2*x - 1*y <= 0"), (y >= t, 2, "1*y - 2*x >= 0"), (t == 4, 3, "2*x = 4"),
                    (x + y <= 3 * y - 1, 1, "1*x - 2*y <= -1"), (2 >= x + y, 2, "-1*x - 1*y >= -2"),
                    (t == y + 1, 3, "2*x - 1*y = 1"), (x <= y + 1, 1, "-1*y + 1*x <= 1"), (y + 1 >= t, 2, "1*y - 2*x >= -1"),
                    (XPRBvar.LeEq(x, y), 1, "1*x - 1*y <= 0"), (XPRBexpr.GtEq(x + 1, 2.0), 2, "1*x >= 1"),
                    (XPRBexpr.EqualTo(x + y, t), 3, "-1*x + 1*y = 0"),
                };
                foreach (var c in cases)
                {
                    Assert.Equal(c.text, c.r.ToString());
                    Assert.Equal(c.type, c.r.getType());
                }
                // Only <=, >= and == are supported; != throws.
                Assert.Throws<UnsupportedRelationTypeException>(() => x != y);
                Assert.Throws<UnsupportedRelationTypeException>(() => x + 1 != 2.0);
            }
        }

        [Fact]
        public void ConstraintsKeepTermsTypeRangeAndFlagsAndAreListedAndDeleted()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = new XPRBprob("ctrs"))
            {
                XPRBvar x = p.newVar("x", BCLconstant.XPRB_PL, 0, 10), y = p.newVar("y"), z = p.newVar("z"), b = p.newVar("b", BCLconstant.XPRB_BV);
                XPRBctr c1 = p.newCtr("c1", x + 2 * y <= 4);
                // getCoefficient(null) gives the constant of left minus right, -4 for right-hand
                // side 4.
                Assert.Equal(new[] { 1.0, 4, 2, -4 }, new[] { c1.getType(), c1.getRHS(), c1.getCoefficient(y), c1.getCoefficient(null) });
                c1.addTerm(z, 3);
                c1.setTerm(z, 5);
                Assert.Equal(5, c1.getCoefficient(z));
                c1.delTerm(z);
                c1.addTerm(x, y, 1.5);
                // size counts linear and quadratic terms: with z deleted, x, y and x*y remain.
                Assert.Equal(3, c1.size);
                Assert.Equal(new[] { "1*x", "2*y" }, c1.getTerms().Select(t => t.coeff + "*" + t.var.getName()));
                Assert.Equal(new[] { "1.5*x*y" }, c1.getQTerms().Select(q => q.ToString()));
                Assert.Equal(1.5, c1.getCoefficient(y, x));
                // A range makes the type 4; turning it into >= keeps the lower end 1 as right-hand
                // side.
                c1.setRange(1, 3);
                Assert.Equal(new[] { 4.0, 1, 3 }, new[] { c1.getType(), c1.getRangeL(), c1.getRangeU() });
                c1.setType(BCLconstant.XPRB_G);
                Assert.Equal(1, c1.getRHS());
                c1.setModCut(true);
                c1.setDelayed(true);
                c1.setIncludeVars(true);
                Assert.True(c1.isModCut() && c1.isDelayed() && c1.isIncludeVars());
                // Rows without a name get R1, R2, R3; rows without a relation have type 0.
                XPRBctr c2 = p.newCtr("c2"), c3 = p.newCtr(x + y), c4 = p.newCtr(x), c5 = p.newCtr(z >= 1), c6 = p.newCtr("c6", new XPRBexpr(y));
                c2.addTerm(x);
                c2.addTerm(-2.0);
                c2.setType(BCLconstant.XPRB_L);
                XPRBexpr e = new XPRBexpr(2 * z);
                // c2 is x - 2 <= 0, so its right-hand side is 2; subtracting e adds -2z to c2 and
                // leaves e unchanged.
                c2 = c2 - e;
                Assert.Equal(new object[] { -2.0, "2*z" }, new object[] { c2.getCoefficient(z), e.ToString() });
                Assert.Equal(new[] { 2.0, 0, 0, 2 }, new[] { c2.getRHS(), c3.getType(), c4.getType(), c5.getType() });
                Assert.Equal(new[] { "c1", "c2", "R1", "R2", "R3", "c6" }, p.getCtrs().Select(c => c.getName()));
                Assert.Equal(5, p.delCtr(c6));
                Assert.False(c6.isValid());
                // After deletion the name no longer finds a row, while the other rows are still
                // found.
                Assert.False(p.getCtrByName("c6").isValid());
                Assert.Equal("c2", p.getCtrByName("c2").getName());

                XPRBctr ind = p.newCtr("ind", x <= 2);
                // x <= 2 applies only while b = 1.
                Assert.Equal(0, ind.setIndicator(1, ref b));
                Assert.True(ind.isIndicator());
                Assert.Equal(new object[] { 1, "b" }, new object[] { ind.getIndicator(), ind.getIndVar().getName() });
                p.delCtr(c1);
                p.delCtr(c2);
                p.setObj(x + 20 * b);
                p.setSense(BCLconstant.XPRB_MAXIM);
                // b = 1 caps x at 2: 2 + 20 = 22 beats 10.
                p.mipOptimize();
                Assert.Equal(new[] { 2.0, 1, 22 }, new[] { x.getSol(), b.getSol(), p.getObjVal() }.Select(v => System.Math.Round(v, 6)));
                p.setObj(x + 5 * b);
                // Now x = 10 with b = 0 beats 2 + 5 = 7.
                p.mipOptimize();
                Assert.Equal(new[] { 10.0, 0 }, new[] { x.getSol(), b.getSol() }.Select(v => System.Math.Round(v, 6)));
                ind.setIndicator(0);
                Assert.False(ind.isIndicator());
            }
        }

        [Fact]
        public void IndexSetsNumberTheirElements()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = new XPRBprob("sets"))
            {
                Assert.Equal(0, p.setDictionarySize(BCLconstant.XPRB_DICT_IDX, 512));
                XPRBindexSet s = p.newIndexSet("cities", 2);
                // Adding an existing element returns its index without growing the set; the set
                // grows past its starting size 2.
                Assert.Equal(new[] { 0, 1, 2, 0 }, new[] { s.addElement("a"), s + "b", s.addElement("c"), s.addElement("a") });
                Assert.Equal(3, s.getSize());
                // An unknown element gives -1.
                Assert.Equal(new[] { 1, -1 }, new[] { s.getIndex("b"), s.getIndex("zz") });
                Assert.Equal("c", s.getIndexName(2));
                Assert.Equal("cities", p.getIndexSetByName("cities").ToString());
                // An unnamed set gets I1.
                Assert.Equal(new[] { "I1", "other" }, new[] { p.newIndexSet(4).getName(), p.newIndexSet("other").getName() });
                List<string> msgs = new List<string>();
                p.AddMessageCallback((pr, d, m) => msgs.Add(m), null);
                s.print();
                Assert.Equal(new[] { "cities: {a, b, c}\n" }, msgs);
            }
        }

        [Fact]
        public void NamesAreUniquePerProblemAndKind()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = new XPRBprob("names"), q = new XPRBprob("other"))
            {
                List<string> warnings = new List<string>();
                p.AddErrorCallback((pr, d, num, type, msg) => warnings.Add(type + ":" + msg), null);
                // A duplicate name gets "_1" and a type 0 warning; a null name gets V1.
                XPRBvar a = p.newVar("a"), a2 = p.newVar("a"), v = p.newVar(null), qa = q.newVar("a");
                XPRBctr c = p.newCtr("a", a >= 1);
                p.newIndexSet("a");
                Assert.Equal(new[] { "a", "a_1", "V1" }, new[] { a.getName(), a2.getName(), v.getName() });
                Assert.Equal(new[] { "0:name 'a' is in use, 'a_1' is taken instead" }, warnings);
                // Names are kept apart per problem and per kind, so the constraint and index set
                // named a do not clash with variable a.
                Assert.Equal(a.getCRef(), p.getVarByName("a").getCRef());
                Assert.Equal(qa.getCRef(), q.getVarByName("a").getCRef());
                Assert.Equal(c.getCRef(), p.getCtrByName("a").getCRef());
                Assert.Equal("a", p.getIndexSetByName("a").getName());
                Assert.False(p.getSosByName("a").isValid());
                Assert.False(q.getCtrByName("a").isValid());
                p.delCtr(c);
                // Deleting a constraint frees its name.
                Assert.Equal("a", p.newCtr("a", a <= 2).getName());
            }
        }
    }
}
