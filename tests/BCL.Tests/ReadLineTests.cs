using System.IO;
using System.Text;
using BCL;
using Xunit;

namespace BCL.Tests
{
    public class ReadLineTests
    {
        private static StreamReader Reader(string text)
        {
            return new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(text)));
        }

        [Fact]
        public void ReadsLinesAndArrayLinesOfADataFile()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = new XPRBprob("data"))
            {
                // Lines starting with ! and the text after a ! are skipped; & carries a line on to
                // the next, so 1, 2, 3 read as one line.
                StreamReader r = Reader("! header\nx , 3 , 2.5 ! tail\n1 2 &\n3\n4.5 5.5\n7 8\na b c\n");
                Assert.Equal(3, p.XPRBreadline(r, 200, "{s} , {i} , {g}", out object[] items));
                Assert.Equal(new object[] { "x", 3, 2.5 }, items);
                Assert.Equal(3, p.XPRBreadarrline(r, 200, "{i} ", out int[] ints, 3));
                Assert.Equal(new[] { 1, 2, 3 }, ints);
                // Up to 5 values are asked for, but the line holds 2, which is the count returned.
                Assert.Equal(2, p.XPRBreadarrline(r, 200, "{g} ", out double[] reals, 5));
                Assert.Equal(new[] { 4.5, 5.5 }, reals);
                Assert.Equal(2, p.XPRBreadarrline(r, 200, "{i} ", out object[] objs, 2));
                Assert.Equal(new object[] { 7, 8 }, objs);
                Assert.Equal(3, p.XPRBreadarrline(r, 200, "{s} ", out string[] strs, 3));
                Assert.Equal(new[] { "a", "b", "c" }, strs);
                // At end of input -1 comes back and items is null.
                Assert.Equal(-1, p.XPRBreadline(r, 200, "{s}", out items));
                Assert.Null(items);
            }
        }

        [Fact]
        public void ScanningStopsAtTheFirstMismatchAndRefusesUnknownItems()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = new XPRBprob("scan"))
            {
                // Scanning stops where x fails {i}, returning the one item read.
                Assert.Equal(1, p.XPRBreadline(Reader("5;x\n"), 200, "{i};{i}", out object[] items));
                Assert.Equal(new object[] { 5 }, items);
                // Only the first 3 characters are read, so 12345 yields 123 and the second item is
                // never reached.
                Assert.Equal(1, p.XPRBreadline(Reader("12345 6\n"), 3, "{i} {i}", out items));
                Assert.Equal(new object[] { 123 }, items);
                // An unknown item in the format throws.
                var e = Assert.ThrowsAny<System.Exception>(() => p.XPRBreadline(Reader("1\n"), 200, "{q}", out object[] bad));
                Assert.StartsWith("Unknown item {q}", e.Message);
            }
        }
    }
}
