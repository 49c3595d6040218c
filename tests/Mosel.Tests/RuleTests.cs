using System;
using System.IO;
using Mosel;
using Xunit;

namespace Mosel.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Exposes a public field and a read-only property, so "dotnet:" names can reach both kinds
        /// of member.
        /// </summary>
        public class Holder
        {
            public TextReader Field;
            public Holder(string reader, string field) { Reader = new StringReader(reader); Field = new StringReader(field); }
            public TextReader Reader { get; }
        }

        [Fact]
        public void ExecParamsString()
        {
            using XPRM x = Licence.Init();
            using XPRMModel m = x.CompileAndLoad(new StringReader(
                "model P\nparameters\n A = \"\"\n XA = 0\n B = false\n Q = \"q\"\nend-parameters\nend-model\n"));
            m.SetExecParam("A", 1);
            // Reset drops the entry completely, leaving an empty string rather than a default.
            m.ResetExecParam("A");
            Assert.Equal("", m.ExecParams);
            m.SetExecParam("XA", 1);
            m.SetExecParam("A", "it's");
            // Numbers are single-quoted. A string containing an apostrophe is double-quoted
            // instead.
            Assert.Equal("XA='1',A=\"it's\"", m.ExecParams);
            m.SetExecParam("B", true);
            m.SetExecParam("A", "a=b");
            m.SetExecParam("Q", null);
            // Setting A again moves it to the end. '=' inside a value is escaped with a backslash,
            // and null becomes ''.
            Assert.Equal("XA='1',B='True',A=\"a\\=b\",Q=''", m.ExecParams);
            m.ResetExecParam("B");
            Assert.Equal("XA='1',A=\"a\\=b\",Q=''", m.ExecParams);
            m.Run();
            Assert.Equal(XPRMRunResult.RT_OK, m.ExecStatus);
            Assert.Equal("a=b", ((XPRMValue)m.FindIdentifier("A")).AsString());
            Assert.Equal(1, ((XPRMValue)m.FindIdentifier("XA")).AsInteger());
            // B was reset before the run, so the model's default false applies.
            Assert.False(((XPRMValue)m.FindIdentifier("B")).AsBoolean());
            Assert.Equal("", ((XPRMValue)m.FindIdentifier("Q")).AsString());
            // Assigning the string directly skips quoting. The non-numeric value makes the run
            // fail.
            m.ExecParams = "XA=oops";
            m.Run();
            Assert.Equal(XPRMRunResult.RT_ERROR, m.ExecStatus);
        }

        [Fact]
        public void BoundNames()
        {
            using XPRM x = Licence.Init();
            var err = new StringWriter();
            x.SetDefaultStream(XPRMStreamType.F_ERROR, err);
            using XPRMModel m = x.CompileAndLoad(new StringReader(
                "model B\ndeclarations\n i, j, k: integer\nend-declarations\ninitializations from \"dotnet:d\"\n i\nend-initializations\n" +
                "initializations from \"dotnet:h.inner.Reader\"\n j\nend-initializations\n" +
                "initializations from \"dotnet:h.Field\"\n k as \"K\"\nend-initializations\nwriteln(i, j, k)\nend-model\n"));
            var outw = new StringWriter();
            m.SetDefaultStream(XPRMStreamType.F_OUTPUT, outw);
            x.Bind("d", new StringReader("i: 1"));
            // The model-level binding of "d" overrides the XPRM-level one, so the first run reads
            // i=7.
            m.Bind("d", new StringReader("i: 7"));
            x.Bind("h", new Holder("j: 1", "K: 3"));
            // "h.inner" is bound as its own name. "h.inner.Reader" resolves to this object's
            // Reader property (j=2), not a member of h.
            x.Bind("h.inner", new Holder("j: 2", ""));
            m.Run();
            m.Unbind("d");
            x.Bind("h", new Holder("j: 1", "K: 5"));
            x.Bind("h.inner", new Holder("j: 4", ""));
            m.Run();
            // The second run falls back to the XPRM binding of "d" (i=1) and reads the rebound
            // holders (j=4, k=5).
            Assert.Equal("723\n145\n", outw.ToString());
            x.Unbind("d");
            m.Run();
            // With neither binding of "d" left, the run ends with an I/O error.
            Assert.Equal(XPRMRunResult.RT_IOERR, m.ExecStatus);
            Assert.Contains("The name 'd' has not been bound", err.ToString());
        }

        [Fact]
        public void CompileErrorCodes()
        {
            using XPRM x = Licence.Init();
            var err = new StringWriter();
            x.SetDefaultStream(XPRMStreamType.F_ERROR, err);
            foreach (var (src, code, msg) in new[] {
                ("model M\nwriteln(1\nend-model\n", XPRMCompileErrorCode.PARSING_FAILED, "(2): ')' expected"),
                ("model M\nwriteln(y)\nend-model\n", XPRMCompileErrorCode.COMPILATION_FAILED, "(2): unknown identifier 'y'") })
            {
                // An empty option string and a MemoryStream are given, so no .bim file is written.
                var e = Assert.Throws<XPRMCompileException>(() => x.Compile("", new StringReader(src), new MemoryStream()));
                Assert.Equal(code, e.GetErrorCode());
                Assert.Contains(msg, err.ToString());
            }
            string ok = Path.Combine(Path.GetTempPath(), "moselok.mos");
            File.WriteAllText(ok, "model M\nend-model\n");
            // The source compiles, but the output directory does not exist, so only the BIM write
            // fails.
            var w = Assert.Throws<XPRMCompileException>(() => x.Compile("", ok, "/nonexistent/dir/m.bim"));
            Assert.Equal(XPRMCompileErrorCode.WRITING_BIM_FAILED, w.GetErrorCode());
        }

        [Fact]
        public void NonAsciiThroughConverters()
        {
            using XPRM x = Licence.Init();
            string head = "model \"Ü\"\nparameters\n S = \"", text = "😀 äöü € 日本";
            // The emoji's high surrogate ends the first 512-character block the reader hands over.
            string value = new string('x', 511 - head.Length) + text;
            using XPRMModel m = x.CompileAndLoad(new StringReader(head + value + "\"\nend-parameters\nwriteln(S, \" ½\")\nend-model\n"));
            var outw = new StringWriter();
            m.SetDefaultStream(XPRMStreamType.F_OUTPUT, outw);
            m.Run();
            // The non-ASCII model name must come back unchanged as well.
            Assert.Equal("Ü", m.Name);
            Assert.Equal(value, ((XPRMValue)m.FindIdentifier("S")).AsString());
            Assert.Equal(value + " ½\n", outw.ToString());
        }
    }
}
