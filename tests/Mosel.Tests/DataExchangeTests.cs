using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Mosel;
using Xunit;

namespace Mosel.Tests
{
    public class DataExchangeTests
    {
        /// <summary>
        /// W is a property while the others are fields; the raw driver addresses both by name.
        /// </summary>
        public class Row { public string I; public int J; public double V; public double W { get; set; } }
        /// <summary>
        /// A struct, so the driver has to write each filled element back into the array.
        /// </summary>
        public struct Cell { public string I; public int J; public double V, W; }
        public class Src { public XPRMInitializationFrom From { get; set; } }
        public class Data
        {
            public int N; public double R; public string S; public bool B;
            public string[] Names; public IEnumerable<double> Vals; public Dictionary<string, double> Dict;
            public Row[] Rows, Rows2; public Row Rec; public object[] Mixed; public Cell[] Cells, Cells2;
        }

        /// <summary>
        /// Unlike new Row[n], every slot holds a Row, so the driver writes into existing objects.
        /// </summary>
        static Row[] Rows(int n) => Enumerable.Range(0, n).Select(i => new Row()).ToArray();
        static string Show(IEnumerable<Row> rows) => string.Join(" ", rows.Select(r => $"{r.I}/{r.J}/{r.V}/{r.W}"));
        static string Show(IEnumerable<Cell> cells) => Show(cells.Select(c => new Row { I = c.I, J = c.J, V = c.V, W = c.W }));
        static string Val(XPRMModel m, params string[] names) => string.Join(" ", names.Select(n => m.FindIdentifier(n).ToString()));

        // Sends values in the "[ (index) value ... ]" form; "*[]()" stand for the control values.
        static XPRMInitializationFrom Sender(Dictionary<string, object[]> data) => (c, label, type) =>
        {
            if (!data.TryGetValue(label, out object[] vals)) return false;
            foreach (object v in vals)
                if (v is int i) c.Send(i);
                else if (v is double d) c.Send(d);
                else if (v is bool b) c.Send(b);
                else if ("*[]()".Contains((string)v)) c.Send((XPRMInitializeControl)"*[]()".IndexOf((string)v));
                else c.Send((string)v);
            // Flush with true closes the item for this label.
            c.Send(XPRMInitializeControl.Flush, true);
            return true;
        };

        [Fact]
        public void DotNetDriver()
        {
            using XPRM x = Licence.Init();
            using XPRMModel m = x.CompileAndLoad(new StringReader(
                "model DotNet\ndeclarations\n n, k: integer\n s: string\n S: set of string\n L: list of real\n A, B: dynamic array(S) of real\nend-declarations\n" +
                "initializations from \"dotnet:src.From\"\n n s S L A\nend-initializations\ninitializations to \"dotnet:to\"\n n s S L A\nend-initializations\n" +
                "initializations to \"dotnet:text\"\n n A\nend-initializations\ninitializations from \"dotnet:bytes\"\n k as \"n\" B as \"A\"\nend-initializations\nend-model\n"));
            // src is bound on the model, while the other names are bound on the environment;
            // "src.From" reads the From property.
            m.Bind("src", new Src { From = Sender(new() {
                ["n"] = new object[] { 5 }, ["s"] = new object[] { "hé" }, ["S"] = new object[] { "[", "a", "b", "]" },
                ["L"] = new object[] { "[", 0.5, 2, "]" }, ["A"] = new object[] { "[", "(", "a", ")", 1.5, "(", "c", ")", 2, "]" } }) });
            var got = new Dictionary<string, string>();
            x.Bind("to", (XPRMInitializationTo)((label, v) => { got[label] = v.ToString(); return true; }));
            var text = new StringWriter();
            x.Bind("text", text);
            // This stream is read as Mosel text data. "k as n" takes n = 9 from here, not 5 from
            // the earlier block.
            x.Bind("bytes", new MemoryStream(Encoding.UTF8.GetBytes("n: 9\nA: [(b) 4.5]\n")));
            m.Run();
            Assert.Equal(XPRMRunResult.RT_OK, m.ExecStatus);
            Assert.Equal("n=5 s=hé S={a,b,c} L=[0.5,2] A=[(a)=1.5, (c)=2] k=9 B=[(b)=4.5]", Val(m, "n", "s", "S", "L", "A", "k", "B"));
            Assert.Equal("n=5 s=hé S={a,b,c} L=[0.5,2] A=[(a)=1.5, (c)=2]", string.Join(" ", got.Select(kv => kv.Key + "=" + kv.Value)));
            // The TextWriter receives the items in Mosel text format, with string indices quoted.
            Assert.Equal("n: 5\nA: [('a') 1.5 ('c') 2]\n", text.ToString());
        }

        [Fact]
        public void DotNetRawDriver()
        {
            using XPRM x = Licence.Init();
            using XPRMModel m = x.CompileAndLoad(new StringReader(
                "model DotNetRaw\ndeclarations\n n: integer\n S: set of string\n A: array(S) of real\n R: record f: integer; g: string end-record\n Z: dynamic array(S) of real\nend-declarations\n" +
                "initializations from \"dotnetraw:\"\n n as \"d.N\" S as \"d.Names\" A as \"d.Dict(Key, Value)\" R as \"d.Rec(J, I)\"\nend-initializations\n" +
                "initializations to \"dotnetraw:\"\n n as \"e.N\" S as \"e.Names\" A as \"e.Rows(I, V)\" R as \"e.Rec(J, I)\" A as \"e.Cells(I, V)\" Z as \"e.Rows2(I, V)\"\nend-initializations\nend-model\n"));
            // Dict(Key, Value) reads the key and value of each pair. Its key b joins S, so A gets
            // (a) = 0 and (b) = 2.5. Rec(J, I) maps the record fields f and g, in order, to J and
            // I.
            x.Bind("d", new Data { N = 4, Names = new[] { "a" }, Dict = new() { ["b"] = 2.5 }, Rec = new Row { I = "r", J = 7 } });
            // Empty record slots are filled with new records, struct records are stored back, an empty array copies nothing.
            var e = new Data { Names = new string[3], Rows = new Row[2], Rec = new Row(), Cells = new Cell[2], Rows2 = new Row[0] };
            m.Bind("e", e);
            m.Run();
            Assert.Equal(XPRMRunResult.RT_OK, m.ExecStatus);
            Assert.Equal("n=4 S={a,b} A=[(a)=0, (b)=2.5] R={7,r}", Val(m, "n", "S", "A", "R"));
            Assert.Equal("4 a,b, a/0/0/0 b/0/2.5/0 r/7 a/0/0/0 b/0/2.5/0", $"{e.N} {string.Join(",", e.Names)} {Show(e.Rows)} {e.Rec.I}/{e.Rec.J} {Show(e.Cells)}");
        }

        [Fact]
        public void SentValueForms()
        {
            using XPRM x = Licence.Init();
            using XPRMModel m = x.CompileAndLoad(new StringReader(
                "model F\ndeclarations\n b: boolean\n S: set of string\n J: set of integer\n A: array(S) of real\n D: dynamic array(S, J) of integer\n" +
                " R: record f: integer; g: string end-record\nend-declarations\ninitializations from \"dotnet:from\"\n b S A D R\nend-initializations\n" +
                "initializations to \"dotnet:to\"\n b A D R\nend-initializations\nend-model\n"));
            x.Bind("from", Sender(new() {
                ["b"] = new object[] { true }, ["S"] = new object[] { "[", "a", "b", "]" }, ["A"] = new object[] { "[", 1.5, 2.5, "]" },
                ["D"] = new object[] { "[", "(", "a", 1, ")", 10, "(", "c", 2, ")", "*", "(", "c", 3, ")", 30, "]" }, ["R"] = new object[] { "[", "*", "x", "]" } }));
            var got = new Dictionary<string, XPRMValue>();
            x.Bind("to", (XPRMInitializationTo)((label, v) => { got[label] = v; return true; }));
            m.Run();
            Assert.Equal(XPRMRunResult.RT_OK, m.ExecStatus);
            // Positions fill the dense array; the sparse one takes index tuples, whose new values join S and J.
            Assert.Equal("b=True S={a,b,c} J={1,2,3} A=[(a)=1.5, (b)=2.5, (c)=0] D=[(a,1)=10, (c,3)=30] R={0,x}", Val(m, "b", "S", "J", "A", "D", "R"));
            Assert.True(got["b"].AsBoolean());
            Assert.Equal(2.5, ((XPRMArray)got["A"]).GetValueAsReal("b"));
            Assert.Equal(30, ((XPRMArray)got["D"]).GetValueAsInteger("c", 3));
            // 2, because (c,2) was skipped.
            Assert.Equal(2, ((XPRMArray)got["D"]).Size);
            var r = (XPRMRecord)got["R"];
            Assert.Equal("x", r.GetValueAsString(r.Fields["g"]));
        }

        [Fact]
        public void ErrorPaths()
        {
            using XPRM x = Licence.Init();
            var err = new StringWriter();
            // Failures are told apart only by the text written to the error stream.
            x.SetDefaultStream(XPRMStreamType.F_ERROR, err);
            using XPRMModel m = x.CompileAndLoad(new StringReader(
                "model E\nparameters\n F = \"\"\n G = \"null:\"\nend-parameters\ndeclarations\n S: set of string\nend-declarations\n" +
                "initializations from F\n S as \"v\"\nend-initializations\ninitializations to G\n S as \"v\"\nend-initializations\nend-model\n"));
            XPRMInitializationTo boom = (l, v) => throw new InvalidOperationException("boom");
            x.Bind("w", boom);
            // Each case pairs the drivers for F and G with the object bound to "v" and the
            // expected error message. The compiled model is rerun with new parameters each time.
            foreach (var (f, g, v, msg) in new (string, string, object, string)[] {
                ("dotnet:v", "null:", null, "The name 'v' has not been bound"),
                ("dotnet:v", "null:", 42, "object 'v' is of type 'Int32'; dotnet I/O driver can only accept"),
                ("dotnet:v", "null:", boom, "XPRMInitializationTo delegate may only be used within an initialisations-to block"),
                ("dotnet:v", "null:", (XPRMInitializationFrom)((c, l, t) => throw new InvalidOperationException("bang")), "bang in line 'v'"),
                ("dotnet:v", "null:", Sender(new() { ["v"] = new object[] { "[", 1.5, "]" } }), "values sent for an item could not be read"),
                ("dotnetraw:", "dotnet:w", new[] { "a" }, "boom in line 'v'"),
                ("dotnetraw:", "null:", null, "The name 'v' has not been bound"),
                ("dotnetraw:", "null:", 42, "Mosel set can only be initialized from a .NET array or an object implementing IEnumerable"),
                ("dotnetraw:bogus", "null:", new[] { "a" }, "Unrecognised flag 'bogus'") })
            {
                err.GetStringBuilder().Clear();
                // null means the name is unbound rather than bound to null.
                if (v == null) x.Unbind("v");
                else x.Bind("v", v);
                m.ExecParams = $"F='{f}',G='{g}'";
                m.Run();
                Assert.Equal(XPRMRunResult.RT_IOERR, m.ExecStatus);
                Assert.Contains(msg, err.ToString());
            }
            // An empty map makes the delegate answer false for every label.
            x.Bind("v", Sender(new()));
            // A delegate answering false for its label goes on to the next record, and the run goes on.
            m.ExecParams = "F='dotnet:v',G='null:'";
            m.Run();
            Assert.Equal(XPRMRunResult.RT_OK, m.ExecStatus);
            // Outside an initializations block, both drivers refuse to open, throw, and log the
            // message checked below.
            Assert.Throws<XPRMException>(() => m.SetDefaultStream(XPRMStreamType.F_OUTPUT, "dotnet:v"));
            Assert.Contains("XPRMInitializationFrom delegate may only be used within an initialisations-from block", err.ToString());
            Assert.Throws<XPRMException>(() => m.SetDefaultStream(XPRMStreamType.F_OUTPUT, "dotnetraw:"));
            Assert.Contains("dotnetraw: I/O driver may only be used within an initializations block", err.ToString());
        }

        [Fact]
        public void RawScalarsListsAndArrays()
        {
            using XPRM x = Licence.Init();
            using XPRMModel m = x.CompileAndLoad(new StringReader(
                "model R\ndeclarations\n r: real\n s: string\n b: boolean\n L: list of real\n S: set of string\n J: set of integer\n" +
                " D: dynamic array(S, J) of real\n E: array(S, J) of real\nend-declarations\ninitializations from \"dotnetraw:\"\n" +
                " r as \"d.R\" s as \"d.S\" b as \"d.B\" L as \"d.Vals\" D as \"d.Rows(I, J, W)\" E as \"d.Rows(I, J, V)\"\nend-initializations\n" +
                "initializations to \"dotnetraw:\"\n r as \"e.R\" s as \"e.S\" b as \"e.B\" L as \"e.Vals\" D as \"e.Rows(I, J, W)\" E as \"e.Rows2(I, J, V)\"\n" +
                " S as \"e.Cells(I)\" L as \"e.Cells2(V)\"\n" +
                "end-initializations\nend-model\n"));
            x.Bind("d", new Data { R = 0.5, S = "é", B = true, Vals = new List<double> { 3, 1 },
                Rows = new[] { new Row { I = "a", J = 1, V = 1.5, W = 0.5 }, new Row { I = "b", J = 2, V = 2.5, W = 0.25 } } });
            // Vals has 3 slots for 2 list elements, so the last stays 0. Rows2 has room for all 4
            // index tuples of the dense E.
            var e = new Data { Vals = new double[3], Rows = Rows(2), Rows2 = Rows(4), Cells = new Cell[2], Cells2 = new Cell[2] };
            x.Bind("e", e);
            m.Run();
            Assert.Equal(XPRMRunResult.RT_OK, m.ExecStatus);
            Assert.Equal("r=0.5 s=é b=True L=[3,1] S={a,b} J={1,2} D=[(a,1)=0.5, (b,2)=0.25] E=[(a,1)=1.5, (a,2)=0, (b,1)=0, (b,2)=2.5]",
                Val(m, "r", "s", "b", "L", "S", "J", "D", "E"));
            // The sparse array gives its entries, the dense one every index tuple.
            Assert.Equal("0.5 é True 3,1,0 a/1/0/0.5 b/2/0/0.25 a/1/1.5/0 a/2/0/0 b/1/0/0 b/2/2.5/0",
                $"{e.R} {e.S} {e.B} {string.Join(",", e.Vals)} {Show(e.Rows)} {Show(e.Rows2)}");
            // S and L are written as single columns into two struct arrays, which the zip puts
            // side by side.
            Assert.Equal("a/0/3/0 b/0/1/0", Show(e.Cells.Zip(e.Cells2, (c, l) => new Cell { I = c.I, V = l.V })));
        }

        [Fact]
        public void RawFlagsParallelArraysAndUnknownLists()
        {
            using XPRM x = Licence.Init();
            var err = new StringWriter();
            x.SetDefaultStream(XPRMStreamType.F_ERROR, err);
            using XPRMModel m = x.CompileAndLoad(new StringReader(
                "model P\ndeclarations\n K: set of integer\n N: array(K) of string\n S: set of string\n J: set of integer\n P, Q: dynamic array(S, J) of real\n" +
                " T: set of string\n M: list of integer\nend-declarations\ninitializations from \"dotnetraw:noindex\"\n N as \"d.Names\"\nend-initializations\n" +
                "initializations from \"dotnetraw:\"\n [P, Q] as \"d.Rows(I, J, V, W)\" [T, M] as \"d.Mixed\"\nend-initializations\n" +
                "initializations to \"dotnetraw:\"\n N as \"noindex, e.Names\" [P, Q] as \"e.Rows(I, J, V, W)\" [T, M] as \"e.Mixed\" P as \"e.Rows2(I, J, V)\" [P, Q] as \"e.Cells(I, J, V, W)\"\n" +
                "end-initializations\ninitializations to \"dotnetraw:all\"\n P as \"f.Rows2(I, J, V)\" [P, Q] as \"f.Rows(I, J, V, W)\" P as \"e.Rows2(I, J, V)\"\nend-initializations\nend-model\n"));
            x.Bind("d", new Data { Names = new[] { "x", "y", "z" }, Mixed = new object[] { new[] { "s", "t" }, new List<int> { 4, 5 } },
                Rows = new[] { new Row { I = "b", J = 2, V = 2.5, W = 0.25 }, new Row { I = "a", J = 1, V = 1.5, W = 0.5 } } });
            var e = new Data { Names = new string[3], Rows = new Row[2], Rows2 = Rows(2), Mixed = new object[] { new string[2], new int[2] }, Cells = new Cell[2] };
            x.Bind("e", e);
            var f = new Data { Rows = Rows(4), Rows2 = Rows(4) };
            x.Bind("f", f);
            m.Run();
            // S and J follow the row order b, a, not sorted order.
            Assert.Equal("K={1,2,3} N=[(1)=x, (2)=y, (3)=z] S={b,a} J={2,1} P=[(b,2)=2.5, (a,1)=1.5] Q=[(b,2)=0.25, (a,1)=0.5] T={s,t} M=[4,5]",
                Val(m, "K", "N", "S", "J", "P", "Q", "T", "M"));
            // The order in which rows come out is not fixed, so they are sorted before comparing.
            Assert.Equal("x,y,z a/1/1.5/0.5 b/2/2.5/0.25 s,t 4,5 b/2/2.5/0 a/1/1.5/0", string.Join(" ", string.Join(",", e.Names), Show(e.Rows.OrderBy(r => r.I)),
                string.Join(",", (string[])e.Mixed[0]), string.Join(",", (int[])e.Mixed[1]), Show(e.Rows2)));
            Assert.Equal("a/1/1.5/0.5 b/2/2.5/0.25", Show(e.Cells.OrderBy(c => c.I)));
            // With "all" every index tuple of the sets has a row, undefined entries with the default value; e has room for 2 of the 4.
            Assert.Equal("b/2/2.5/0 b/1/0/0 a/2/0/0 a/1/1.5/0 a/1/1.5/0.5 a/2/0/0 b/1/0/0 b/2/2.5/0.25", Show(f.Rows2.Concat(f.Rows.OrderBy(r => r.I + r.J))));
            // The status comes from the last item of the "all" block; the items before it,
            // including those written to f, are already filled.
            Assert.Equal(XPRMRunResult.RT_IOERR, m.ExecStatus);
            Assert.Contains("require at least capacity 4", err.ToString());
        }
    }
}
