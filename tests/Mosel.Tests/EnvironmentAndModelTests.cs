using System;
using System.IO;
using System.Linq;
using System.Text;
using Mosel;
using Xunit;

namespace Mosel.Tests
{
    public class EnvironmentAndModelTests
    {
        /// <summary>
        /// exit(N) ends every run with RT_EXIT and exit code N; the output is "N=&lt;N&gt;
        /// T=&lt;T&gt;" on one line.
        /// </summary>
        const string Small = "model \"Small\"\nversion 2.3.4\nparameters\n N = 3\n T = \"abc\"\nend-parameters\nwrite(\"N=\", N)\nwriteln(\" T=\", T)\nexit(N)\nend-model\n";

        /// <summary>
        /// All tests share one directory under the system temp path, so file names must differ
        /// between tests.
        /// </summary>
        static string Temp(string name) => Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "moseltests")).FullName, name);

        [Fact]
        public void Environment()
        {
            // The test requires that no environment is open when it starts. A plain XPRM.Init
            // fails with a licence error and leaves it closed.
            Assert.False(XPRM.IsEnvironmentInitialized);
            var e = Assert.Throws<XPRMLicenseException>(() => XPRM.Init());
            Assert.Contains("grants none", e.Message);
            Assert.False(XPRM.IsEnvironmentInitialized);
            using (XPRM x = Licence.Init())
            {
                Assert.True(XPRM.IsEnvironmentInitialized);
                // A second Init while the environment is open gives another handle. Disposing that
                // handle leaves the environment open until the outer one is disposed.
                XPRM y = XPRM.Init();
                y.Dispose();
                Assert.True(XPRM.IsEnvironmentInitialized);
            }
            Assert.False(XPRM.IsEnvironmentInitialized);
        }

        [Fact]
        public void Licensing()
        {
            using XPRM x = Licence.Init();
            XPRMLicense lic = XPRM.License(Temp("lic.dat"));
            Assert.Equal(0, lic.Number);
            var e = Assert.Throws<XPRMLicenseException>(() => XPRM.License(lic));
            Assert.Contains("grants none", e.Message);
            Assert.Throws<XPRMLicenseException>(() => XPRM.License(XPRM.License(2, Temp("lic.dat"))));
            Assert.False(XPRM.BeginLicensing());
            XPRM.EndLicensing();
        }

        [Fact]
        public void Compile()
        {
            using XPRM x = Licence.Init();
            string src = Temp("compile.mos");
            File.WriteAllText(src, Small);
            // Deleted so that the size check reads the .bim that Compile(src) writes next to the
            // source in this run.
            File.Delete(Temp("compile.bim"));
            x.Compile(src);
            x.Compile("", src, Temp("compile2.bim"));
            var fromFile = new MemoryStream();
            x.Compile("", src, fromFile);
            var fromReader = new MemoryStream();
            x.Compile("", new StringReader(Small), fromReader);
            var fromStream = new MemoryStream();
            x.Compile("", new MemoryStream(Encoding.UTF8.GetBytes(Small)), fromStream);
            // Only lengths are compared.
            Assert.Equal(File.ReadAllBytes(Temp("compile.bim")).Length, File.ReadAllBytes(Temp("compile2.bim")).Length);
            Assert.True(fromReader.Length > 0 && fromStream.Length == fromReader.Length);
            // Compiling leaves the stream at the end of the written data, so it is rewound before
            // loading.
            fromStream.Position = 0;
            using XPRMModel m = x.LoadModel(fromStream);
            Assert.Equal("Small", m.Name);
            var bad = Assert.Throws<XPRMCompileException>(() => x.Compile("", new StringReader("model M\nwriteln(y)\nend-model\n"), new MemoryStream()));
            Assert.Equal(XPRMCompileErrorCode.COMPILATION_FAILED, bad.GetErrorCode());
        }

        [Fact]
        public void Load()
        {
            using XPRM x = Licence.Init();
            string src = Temp("load.mos"), bim = Temp("load.bim");
            File.WriteAllText(src, Small);
            x.Compile("-g", src, bim, "user text");
            // Not in a using, because the test disposes it itself to check IsLoaded.
            XPRMModel a = x.LoadModel(bim);
            using XPRMModel b = x.LoadModel(new MemoryStream(File.ReadAllBytes(bim)));
            using XPRMModel c = x.CompileAndLoad(src);
            using XPRMModel d = x.CompileAndLoad(new StringReader(Small));
            Assert.Equal("Small", a.Name);
            Assert.Equal("2.3.4", a.Version.ToString());
            // Model numbers follow load order: b is loaded one after a, and d three after.
            Assert.Equal(new[] { a.Number + 1, a.Number + 3 }, new[] { b.Number, d.Number });
            Assert.Equal("user text", a.UserComment);
            Assert.Contains("load.mos", a.SysComment);
            // The system comment records both the source file name and the compile options.
            Assert.Contains("-g", a.SysComment);
            Assert.Equal((ulong)new FileInfo(bim).Length, a.Size);
            Assert.True(Math.Abs((DateTime.UtcNow - a.Date).TotalMinutes) < 5);
            Assert.Equal("", d.UserComment);
            Assert.True(a.IsLoaded);
            a.Dispose();
            Assert.False(a.IsLoaded);
            // A source file cannot be loaded as a model.
            Assert.Throws<XPRMException>(() => x.LoadModel(src));
        }

        [Fact]
        public void Run()
        {
            using XPRM x = Licence.Init();
            using XPRMModel m = x.CompileAndLoad(new StringReader(Small));
            var outw = new StringWriter();
            m.SetDefaultStream(XPRMStreamType.F_OUTPUT, outw);
            m.Run();
            Assert.Equal(XPRMRunResult.RT_EXIT, m.ExecStatus);
            Assert.Equal(3, m.ExitCode);
            // Execution parameters persist across runs until reset. A value containing '=' passes
            // unchanged.
            m.SetExecParam("N", 7);
            m.SetExecParam("T", "x=y");
            m.Run();
            // Result holds the same value as ExitCode, here 7.
            Assert.Equal(7, m.Result);
            Assert.Equal("N=3 T=abc\nN=7 T=x=y\n", outw.ToString());
            m.ResetExecParam("N");
            m.Run();
            Assert.Equal(3, m.ExitCode);
            m.ClearExecParams();
            // Reset clears the exit code to 0 and the status to RT_OK.
            m.Reset();
            Assert.Equal(0, m.ExitCode);
            Assert.Equal(XPRMRunResult.RT_OK, m.ExecStatus);
            bool running = false;
            // The callback runs on the first output and stops the model from inside the run.
            // exit(N) is never reached, so the exit code stays 0.
            string cb = x.CreateIOCallback((XPRMModel mm, object o, string s) => { running = mm.IsRunning; mm.Stop(); });
            m.SetDefaultStream(XPRMStreamType.F_OUTPUT, cb);
            m.Run();
            Assert.True(running);
            Assert.False(m.IsRunning);
            Assert.Equal(XPRMRunResult.RT_STOP, m.ExecStatus);
            Assert.Equal(0, m.ExitCode);
        }

        [Fact]
        public void Streams()
        {
            using XPRM x = Licence.Init();
            var err = new StringWriter();
            x.SetDefaultStream(XPRMStreamType.F_ERROR, err);
            string file = Temp("streams.txt");
            x.SetDefaultStream(XPRMStreamType.F_OUTPUT, file);
            x.SetDefaultStream(XPRMStreamType.F_INPUT, new StringReader(""));
            // A TextWriter cannot serve as input; the error text checked at the end names it
            // 'stdin'.
            Assert.Throws<XPRMException>(() => x.SetDefaultStream(XPRMStreamType.F_INPUT, new StringWriter()));
            using XPRMModel m = x.CompileAndLoad(new StringReader(Small));
            m.Run();
            x.SetDefaultStream(XPRMStreamType.F_OUTPUT, "");
            Assert.Equal("N=3 T=abc\n", File.ReadAllText(file));
            var text = new StringBuilder();
            XPRMModel seen = null;
            string cbText = x.CreateIOCallback((XPRMModel mm, object o, string s) => { seen = mm; text.Append(s); });
            m.SetDefaultStream(XPRMStreamType.F_OUTPUT, cbText);
            m.SetExecParam("N", 4);
            m.Run();
            Assert.Same(m, seen);
            Assert.Equal("N=4 T=abc\n", text.ToString());
            var bytes = new MemoryStream();
            string cbBytes = x.CreateIOCallback((XPRMModel mm, object o, byte[] b) => bytes.Write(b, 0, b.Length), bytes);
            m.SetDefaultStream(XPRMStreamType.F_OUTPUT, cbBytes);
            m.Run();
            Assert.Equal("N=4 T=abc\n", Encoding.UTF8.GetString(bytes.ToArray()));
            // "null:" discards the output; the run still ends with RT_EXIT.
            m.SetDefaultStream(XPRMStreamType.F_OUTPUT, "null:");
            m.Run();
            Assert.Equal(XPRMRunResult.RT_EXIT, m.ExecStatus);
            var outw = new StringWriter();
            m.SetDefaultStream(XPRMStreamType.F_OUTPUT, outw);
            m.SetDefaultStream(XPRMStreamType.F_INPUT, new StringReader(""));
            // A TextReader cannot serve as output.
            Assert.Throws<XPRMException>(() => m.SetDefaultStream(XPRMStreamType.F_OUTPUT, new StringReader("")));
            m.Run();
            Assert.Equal("N=4 T=abc\n", outw.ToString());
            byte[] src = Encoding.UTF8.GetBytes(Small.Replace("Small", "FromCallback"));
            int sent = 0;
            // The callback returns at most 16 bytes, or max if smaller, per call. Once everything
            // is sent it returns an empty array, after which compilation completes.
            string cbIn = x.CreateIOCallback((XPRMModel mm, object o, uint max) =>
            {
                byte[] part = src.Skip(sent).Take((int)Math.Min(max, 16)).ToArray();
                sent += part.Length;
                return part;
            });
            var bim = new MemoryStream();
            x.Compile("", cbIn, bim);
            bim.Position = 0;
            using XPRMModel fromCb = x.LoadModel(bim);
            Assert.Equal("FromCallback", fromCb.Name);
            // Every callback created above is destroyed.
            foreach (string cb in new[] { cbText, cbBytes, cbIn }) x.DestroyIOCallback(cb);
            Assert.Contains("Object 'stdin' is a TextWriter; this cannot be opened for reading", err.ToString());
            Assert.Contains("is a TextReader; this cannot be opened for writing", err.ToString());
        }

        [Fact]
        public void Identifiers()
        {
            using XPRM x = Licence.Init();
            string data = Temp("identifiers.dat");
            File.WriteAllText(data, "i: 4\nI: [a b]\nJ: [1 2]\nA: [(a) 1.5 (b) 2.5]\nD: [(a 1) 10 (b 2) 20]\nL: [3 1 2]\nu: [0.5 'v']\nr: [7]\ny: 'z'\n");
            using XPRMModel m = x.CompileAndLoad(new StringReader(
                "model Ids\nparameters\n N = 3\n R = 1.5\nend-parameters\ndeclarations\n C = 5\n i: integer\n I: set of string\n J: set of integer\n" +
                " A: array(I) of real\n D: dynamic array(I, J) of integer\n L: list of integer\n T = record a: real; b: string end-record\n" +
                " u: T\n r: record f: integer end-record\n y: any\nend-declarations\nprocedure p(a: integer, b: string)\nend-procedure\n" +
                "procedure p(a: real)\nend-procedure\nfunction f(v: real): real\n returned := v\nend-function\n" +
                "initializations from \"" + data + "\"\n i I J A D L u r y\nend-initializations\nend-model\n"));
            m.SetExecParam("N", 8);
            m.Run();
            Assert.Equal(XPRMRunResult.RT_OK, m.ExecStatus);
            // Identifiers are listed in declaration order: parameters first, then declarations,
            // then subroutines. The overloads of p appear once.
            Assert.Equal(new[] { "N", "R", "C", "i", "I", "J", "A", "D", "L", "u", "r", "y", "p", "f" }, m.Identifiers.Cast<XPRMIdentifier>().Select(v => v.Name));
            // N shows the execution parameter 8, not its default 3.
            Assert.Equal(new[] { "N=(integer constant) 8", "R=(real constant) 1.5" }, m.Parameters.Cast<XPRMParameter>().Select(p => p.ToString()));
            Assert.Equal(5, ((XPRMValue)m.FindIdentifier("C")).AsInteger());
            Assert.Equal(4, ((XPRMValue)m.FindIdentifier("i")).AsInteger());
            var I = (XPRMSet)m.FindIdentifier("I");
            Assert.Equal(new[] { "a", "b" }, I.GetValuesAsStrings());
            // Set indices start at 1, so "b" is 2.
            Assert.Equal(2, I.GetIndex("b"));
            Assert.Throws<XPRMException>(() => I.GetIndex("c"));
            Assert.True(I.IsDynamic && !I.IsRange);
            var A = (XPRMArray)m.FindIdentifier("A");
            Assert.False(A.IsDynamic);
            Assert.Equal(2.5, A.GetValueAsReal("b"));
            Assert.Equal("A=[(a)=1.5, (b)=2.5]", A.ToString());
            var D = (XPRMArray)m.FindIdentifier("D");
            Assert.True(D.IsDynamic);
            Assert.Equal(2, D.Dim);
            Assert.Equal(2, D.Size);
            // TEIndices lists only the defined entries, while Indices lists every tuple of the
            // index sets; both use positions within the sets.
            Assert.Equal(new[] { "1,1", "2,2" }, D.TEIndices.Cast<int[]>().Select(t => string.Join(",", t)));
            Assert.Equal(new[] { "1,1", "1,2", "2,1", "2,2" }, D.Indices.Cast<int[]>().Select(t => string.Join(",", t)));
            // An undefined entry of the sparse array reads as 0.
            Assert.Equal(0, D.GetValueAsInteger("a", 2));
            Assert.Equal(20, D.GetValueAsInteger("b", 2));
            Assert.Equal("(b,2)", D.IndexToString(new[] { 2, 2 }));
            Assert.Equal("L=[3,1,2]", m.FindIdentifier("L").ToString());
            var u = (XPRMRecord)m.FindIdentifier("u");
            Assert.Equal(new[] { "a", "b" }, u.Fields.Cast<XPRMRecordField>().Select(f => f.Name));
            Assert.Equal("v", u.GetValueAsString(u.Fields["b"]));
            Assert.Equal("r={7}", m.FindIdentifier("r").ToString());
            var y = (XPRMUnion)m.FindIdentifier("y");
            Assert.Equal("z", y.Value.AsString());
            Assert.Equal(new[] { 1, 2, 3, 4 }, y.CompTypes);
            var p = (XPRMProcedure)m.FindIdentifier("p");
            Assert.Equal("p=procedure(2 parameters with types:is)", p.ToString());
            // The overloads of p are chained through Next, which ends in null.
            Assert.Equal("r", p.Next().ParameterTypes);
            Assert.Null(p.Next().Next());
            Assert.Equal("real", ((XPRMProcedure)m.FindIdentifier("f")).ReturnTypeName);
            var T = (XPRMUserType)m.ExpandType((int)m.FindTypeCode("T"));
            Assert.Equal("T", T.Name);
            Assert.Equal(XPRMVarStruct.REC, T.StructCode);
            Assert.Equal(2, T.Fields.Count);
            Assert.Equal("T", m.GetTypeName(u.Type));
            Assert.Equal("integer", m.GetTypeName(m.FindTypeCode("integer")));
            Assert.Throws<XPRMException>(() => m.FindTypeCode("nope"));
            Assert.Throws<XPRMException>(() => m.FindIdentifier("nope"));
        }

        [Fact]
        public void PathsAndVersions()
        {
            using XPRM x = Licence.Init();
            string old = x.WorkDir, dir = Path.GetDirectoryName(Temp("x"));
            try
            {
                x.SetLocaleDir("/opt/locale");
                Assert.Equal("/opt/locale", x.GetLocaleDir());
                // WorkDir is normalised, so "./" and "sub/.." disappear.
                x.WorkDir = dir + "/./sub/..";
                Assert.Equal(dir, x.WorkDir);
                // Relative paths expand against WorkDir, with ".." resolved.
                Assert.Equal(dir + "/b.mos", x.ExpandPath("a/../b.mos"));
                File.WriteAllText(Path.Combine(dir, "b.mos"), Small);
                File.Delete(Path.Combine(dir, "b.bim"));
                // A relative source compiles from WorkDir and writes its .bim there.
                x.Compile("b.mos");
                Assert.True(File.Exists(Path.Combine(dir, "b.bim")));
                // "tmp:" names a file in a temporary directory that RemoveTmpDir deletes as a
                // whole.
                string tmp = x.ExpandPath("tmp:t.txt");
                File.WriteAllText(tmp, "t");
                x.RemoveTmpDir();
                Assert.False(Directory.Exists(Path.GetDirectoryName(tmp)));
            }
            finally
            {
                // Restored even when an assertion fails, because the version checks below come
                // after the try.
                x.WorkDir = old;
            }
            Assert.Equal("1.2.0", x.GetVersion().ToString());
            Assert.Equal(new[] { 1000000, 1001000 }, new[] { x.GetVersion(XPRMVersionType.BIM).Number, x.GetVersion(XPRMVersionType.NI).Number });
        }
    }
}
