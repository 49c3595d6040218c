using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mosel;
using Xunit;

namespace Mosel.Tests
{
    public class ModelInfoTests
    {
        const string Lp = "model Prod\nuses \"mmlpsolve\"\ndeclarations\n P: mpproblem\n x, y: mpvar\n c1, c2, obj: linctr\nend-declarations\n" +
            "c1 := 2*x + 3*y <= 12\nc2 := x + y <= 5\nobj := x + 2*y + 1\nmaximize(obj)\nwriteln(\"obj \", obj)\nend-model\n";

        static double[] R(params double[] v) => v.Select(d => Math.Round(d, 9)).ToArray();

        class Answers : XPRMDebugger
        {
            public List<int> Lines = new();
            public Queue<Func<XPRMModel, XPRMLocation>> Next = new();
            public XPRMModel Model;
            public XPRMLocation Debug(XPRMRunResult vmstat, XPRMLocation loc)
            {
                // -1 marks a call that is not a break at the current line of the main level
                Lines.Add(vmstat == XPRMRunResult.RT_BREAK && Model.SetStackFrame(0)?.LineIndex == loc.LineIndex ? loc.Line : -1);
                return Next.Count > 0 ? Next.Dequeue()(Model) : XPRMLocation.DBG_CONT;
            }
        }

        [Fact]
        public void ProblemAndSolution()
        {
            using XPRM x = Licence.Init();
            using XPRMModel m = x.CompileAndLoad(new StringReader(Lp));
            // Output is captured in a writer so the printed objective can be compared as text.
            var outw = new StringWriter();
            m.SetDefaultStream(XPRMStreamType.F_OUTPUT, outw);
            m.Run();
            // writeln of a linctr prints its activity, which leaves out the constant: x=0, y=4
            // gives 0 + 2*4 = 8.
            Assert.Equal("obj 8\n", outw.ToString());
            Assert.Equal(XPRMProblemStatus.PB_OPTIMAL, m.ProblemStatus);
            Assert.True(m.SolutionAvailable && m.ProblemIsValid);
            // The objective value includes the constant term: 8 + 1 = 9.
            Assert.Equal(9, m.ObjectiveValue, 9);
            XPRMMPVar vx = ((XPRMValue)m.FindIdentifier("x")).AsMPVar(), vy = ((XPRMValue)m.FindIdentifier("y")).AsMPVar();
            // x=0, y=4. x's reduced cost is 1 - 2 * (2/3) = -1/3, using c1's dual from below.
            Assert.Equal(R(0, 4, -1.0 / 3, 0), R(vx.Solution, vy.Solution, vx.ReducedCost, vy.ReducedCost));
            Assert.Equal((0, 1), (vx.Number, vy.Number));
            XPRMLinCtr c1 = ((XPRMValue)m.FindIdentifier("c1")).AsLinCtr(), c2 = ((XPRMValue)m.FindIdentifier("c2")).AsLinCtr(),
                obj = ((XPRMValue)m.FindIdentifier("obj")).AsLinCtr();
            // Solution is activity minus right-hand side (12-12=0, 4-5=-1). c1's dual is 2/3, the
            // objective's y coefficient over c1's. obj.Solution adds the constant: 8+1=9.
            Assert.Equal(R(12, 0, 0, 2.0 / 3, 4, -1, 1, 0, 8, 9), R(c1.Activity, c1.Solution, c1.Slack, c1.Dual,
                c2.Activity, c2.Solution, c2.Slack, c2.Dual, obj.Activity, obj.Solution));
            // The objective is not a matrix row, so it gets number -1.
            Assert.Equal((0, 1, -1), (c1.Number, c2.Number, obj.Number));
            var P = (XPRMProblem)m.FindIdentifier("P");
            Assert.Equal(new[] { "mpproblem" }, P.Components.Cast<XPRMNativeType>().Select(t => t.Name));
            // Selecting the declared problem P shows its own, unsolved state. SelectMainProblem
            // switches back to the solved one.
            m.SelectProblem(P);
            Assert.Equal(XPRMProblemStatus.PB_UNFINISHED, m.ProblemStatus);
            Assert.Equal(0, m.ObjectiveValue);
            m.SelectMainProblem();
            Assert.Equal(9, m.ObjectiveValue, 9);
            var lp = new StringWriter();
            x.Bind("lp", lp);
            // The "dotnet:lp" target writes LP format into the writer bound as "lp" just above.
            m.ExportProblem("", "dotnet:lp");
            Assert.Contains("max: +x +2 y +1;", lp.ToString());
            Assert.Contains("c1: +2 x +3 y <= 12;", lp.ToString());
            string mps = Path.Combine(Path.GetTempPath(), "prod.mps");
            // Option "m" selects MPS format. The file goes to the shared temp directory.
            m.ExportProblem("m", mps);
            Assert.Contains(" L  c2      \n", File.ReadAllText(mps));
        }

        [Fact]
        public void ModulesAndDrivers()
        {
            using XPRM x = Licence.Init();
            Assert.Equal(new[] { "mmdotnet", "mmlpsolve" }, x.Modules.Cast<XPRMModule>().Select(d => d.Name));
            XPRMModule dn = x.FindModule("mmdotnet");
            Assert.StartsWith("mmdotnet(version=1.0.0, number=-1, nbref=", dn.ToString());
            Assert.EndsWith("libxprmdn-c-helper.so", dn.Path);
            Assert.Equal(new[] { "dotnet", "dotnetraw" }, dn.IODrivers.Cast<XPRMIODriver>().Select(d => d.Name));
            Assert.Equal(new[] { "null:", "tmp:", "cb:", "dotnet:mmdotnet", "dotnetraw:mmdotnet" },
                x.IODrivers.Cast<XPRMIODriver>().Select(d => d.Name + ":" + d.ModuleName));
            XPRMModule lps = x.LoadModule("mmlpsolve");
            Assert.Equal("5.5.2", lps.Version.ToString());
            Assert.Equal(new[] { "maximize(c)", "minimize(c)" }, lps.Procedures.Cast<XPRMProcedure>().Select(p => p.Name + "(" + p.ParameterTypes + ")"));
            Assert.Equal(2, ((XPRMConstant)lps.Constants["LPS_INFEASIBLE"]).Value.AsInteger());
            Assert.Equal("mpproblem", ((XPRMNativeType)lps.Types[0]).Name);
            using XPRMModel m = x.CompileAndLoad(new StringReader(Lp));
            // The model compiled just above holds the only reference to mmlpsolve.
            Assert.Equal(1, lps.NumberOfReferences);
            XPRMParameter status = lps.Parameters["lps_status"];
            Assert.True(status.IsReadable && !status.IsWriteable);
            // Before the first run the status reads -1. After a successful solve it reads 0.
            Assert.Equal(-1, status.GetValue(m).AsInteger());
            m.Run();
            Assert.Equal(0, status.GetValue(m).AsInteger());
            Assert.True(lps.Parameters["lps_iter"].GetValue(m).AsInteger() > 0);
            x.SetModulesPath("/opt/a:/opt/b");
            Assert.Equal("/opt/a:/opt/b", x.GetModulesPath());
            x.SetAutoUnloadModules(true);
            x.FlushModules();
            // Both modules stay listed after the flush, even with auto-unload switched on.
            Assert.Equal(2, x.Modules.Count);
            // Loading an unknown module and finding one fail with different exception types.
            Assert.Throws<XPRMException>(() => x.LoadModule("nomod"));
            Assert.Throws<XPRMNotFoundException>(() => x.FindModule("nomod"));
        }

        [Fact]
        public void Debugger()
        {
            using XPRM x = Licence.Init();
            string src = Path.Combine(Path.GetTempPath(), "dbg.mos");
            File.WriteAllText(src, "model Dbg\ndeclarations\n i: integer\nend-declarations\nprocedure p(a: integer)\nend-procedure\n" +
                "writeln(1)\n\nwriteln(2)\nwriteln(3)\nend-model\n");
            x.Compile(src);
            using XPRMModel m = x.LoadModel(Path.ChangeExtension(src, ".bim"));
            m.SetDefaultStream(XPRMStreamType.F_OUTPUT, "null:");
            Assert.Equal(4, m.LastLineIndex);
            XPRMLocation p = ((XPRMProcedure)m.FindIdentifier("p")).FindLocation();
            Assert.Equal(src + ":5", p.ToString());
            var d = new Answers { Model = m };
            m.Debugger = d;
            m.SetBreakpoint(m.GetLocation(2));
            m.Run();
            Assert.Equal(new[] { 7 }, d.Lines);
            // Once the run has ended there is no stack frame, so this yields null.
            Assert.Null(m.SetStackFrame(0));
            // Index 0 is not a location where a breakpoint is accepted.
            Assert.Throws<XPRMException>(() => m.SetBreakpoint(m.GetLocation(0)));
        }

        [Fact]
        public void Annotations()
        {
            using XPRM x = Licence.Init();
            using XPRMModel m = x.CompileAndLoad(new StringReader("!@doc.title Annotated\nmodel A\ndeclarations\n!@doc.descr the count\n!@doc.unit pieces\n" +
                " N: integer\n K: integer\n!@mc.flush\n S: set of string\nend-declarations\nend-model\n"));
            // K carries no annotation, so it is not listed. S is, because of the mc.flush line
            // placed before it.
            Assert.Equal(new[] { "N", "S" }, m.AnnotatedIdentifiers.Cast<XPRMIdentifier>().Select(i => i.Name));
            // An empty prefix returns every annotation of N.
            Assert.Equal(new[] { "doc.descr=the count", "doc.unit=pieces" },
                m.GetAnnotations(m.FindIdentifier("N"), "").Cast<XPRMAnnotation>().Select(a => a.Name + "=" + a.Value));
            Assert.Equal("Annotated", m.GetAnnotations("doc.")["doc.title"].Value);
        }

        [Fact]
        public void Dependencies()
        {
            using XPRM x = Licence.Init();
            using XPRMModel m = x.CompileAndLoad(new StringReader("model D\nuses \"mmdotnet\", \"mmlpsolve\"\nrequirements\n R: real\n T: set of string\n" +
                "end-requirements\ndeclarations\n i: integer\nend-declarations\nend-model\n"));
            Assert.Equal(new[] { "mmdotnet 1.0.0 False", "mmlpsolve 5.5.2 False" },
                m.dependencies().Cast<XPRMDependency>().Select(d => d.Name + " " + d.Version + " " + d.IsPackage));
            Assert.Equal(new[] { "R", "T" }, m.requirements().Cast<XPRMIdentifier>().Select(i => i.Name));
        }

        [Fact]
        public void MemoryBlocks()
        {
            using XPRM x = Licence.Init();
            using XPRMModel m = x.CompileAndLoad(new StringReader("model M\ndeclarations\n B: memblock(16)\nend-declarations\nend-model\n"));
            // a and b are separate wrappers over the same model block. Each keeps its own byte
            // copy.
            XPRMMemBlock a = (XPRMMemBlock)m.FindIdentifier("B"), b = (XPRMMemBlock)m.FindIdentifier("B");
            Assert.Equal(new byte[16], a.Value);
            a.Value[3] = 42;
            a.Update();
            // Update has pushed a's bytes to the model, but b still shows its old copy until
            // Refresh.
            Assert.Equal(0, b.Value[3]);
            b.Refresh();
            Assert.Equal(42, b.Value[3]);
            Assert.Equal(16, b.Value.Length);
        }

        [Fact]
        public void ProblemStatuses()
        {
            using XPRM x = Licence.Init();
            string head = "model S\nuses \"mmlpsolve\"\ndeclarations\n x, y: mpvar\n c, d, o: linctr\nend-declarations\n";
            // The third case adds d after minimize. The solution stays available, but the problem
            // no longer counts as valid. The two failed solves still count as valid.
            foreach (var (body, status, sol) in new[] {
                ("c := x >= 5\nd := x + y <= 3\no := x + y\nminimize(o)\n", XPRMProblemStatus.PB_INFEASIBLE, false),
                ("c := x - y <= 1\no := x\nmaximize(o)\n", XPRMProblemStatus.PB_UNBOUNDED, false),
                ("c := x + y >= 2\no := x + 3*y\nminimize(o)\nd := x <= 1\n", XPRMProblemStatus.PB_OPTIMAL, true) })
            {
                using XPRMModel m = x.CompileAndLoad(new StringReader(head + body + "end-model\n"));
                m.Run();
                Assert.Equal(XPRMRunResult.RT_OK, m.ExecStatus);
                Assert.Equal(status, m.ProblemStatus);
                Assert.Equal(sol, m.SolutionAvailable);
                Assert.Equal(!sol, m.ProblemIsValid);
            }
        }

        [Fact]
        public void BreakpointAnswers()
        {
            using XPRM x = Licence.Init();
            using XPRMModel m = x.CompileAndLoad(new StringReader("model B\nwriteln(1)\nwriteln(2)\nwriteln(3)\nwriteln(4)\nend-model\n"));
            var outw = new StringWriter();
            m.SetDefaultStream(XPRMStreamType.F_OUTPUT, outw);
            var d = new Answers { Model = m };
            m.Debugger = d;
            m.SetBreakpoint(m.GetLocation(1));
            m.SetBreakpoint(m.GetLocation(3));
            d.Next.Enqueue(_ => XPRMLocation.DBG_STEP);
            m.Run();
            Assert.Equal(new[] { 2, 3, 4 }, d.Lines);
            Assert.Equal("1\n2\n3\n4\n", outw.ToString());
            d.Lines.Clear();
            m.ClearBreakpoint(m.GetLocation(3));
            d.Next.Enqueue(mm => mm.GetLocation(4));
            d.Next.Enqueue(_ => XPRMLocation.DBG_STOP);
            m.Run();
            Assert.Equal(new[] { 2, 5 }, d.Lines);
            Assert.Equal(XPRMRunResult.RT_STOP, m.ExecStatus);
            Assert.Equal("1\n2\n3\n4\n1\n2\n3\n", outw.ToString());
            m.ClearAllBreakpoints();
            d.Lines.Clear();
            m.Run();
            // With no breakpoints set, the debugger is never called.
            Assert.Empty(d.Lines);
        }

        [Fact]
        public void AnnotationPrefixes()
        {
            using XPRM x = Licence.Init();
            using XPRMModel m = x.CompileAndLoad(new StringReader("model A\n!@doc.title T\n!@mc.flush\ndeclarations\n!@doc.descr d\n!@doc.unit u\n" +
                "!@mc.def x\n N: integer\nend-declarations\nend-model\n"));
            foreach (var (ident, prefix, names) in new[] {
                ("N", "doc.", "doc.descr doc.unit"), ("N", null, "doc.descr doc.unit mc.def"), (null, "mc", "mc.flush") })
                Assert.Equal(names, string.Join(" ", m.GetAnnotations(ident, prefix).Cast<XPRMAnnotation>().Select(a => a.Name)));
        }
    }
}
