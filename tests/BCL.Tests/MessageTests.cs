using System.Collections.Generic;
using System.Linq;
using BCL;
using Xunit;

namespace BCL.Tests
{
    public class MessageTests
    {
        [Fact]
        public void MessagesErrorsAndDeletedVariablesReachTheCallbacksAndErrorsThrow()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = new XPRBprob("msgs"))
            {
                List<string> msgs = new List<string>(), errs = new List<string>(), dels = new List<string>();
                XPRBMessageCallback mcb = (pr, d, m) => msgs.Add(m);
                XPRBErrorCallback ecb = (pr, d, num, type, m) => errs.Add(num + "/" + type + ":" + m);
                XPRBDelVarCallback dcb = (pr, d, v, link) => dels.Add(new XPRBvar(v).getName());
                p.AddMessageCallback(mcb, null);
                // printF returns the number of characters written, 5 for "hello", and -1 for null.
                Assert.Equal(5, p.printF("hello"));
                Assert.Equal(-1, p.printF(null));
                p.RemoveMessageCallback(mcb);
                // Removing a callback twice does not throw.
                p.RemoveMessageCallback(mcb);
                p.printF("after removal\n");
                Assert.Equal(new[] { "hello" }, msgs);

                p.AddErrorCallback(ecb, null);
                // Error control 0 makes the failing call return 1; control 1 makes it throw. The
                // error callback sees both.
                p.setErrCtrl(0);
                Assert.Equal(1, p.setSense(7));
                p.setErrCtrl(1);
                XPRBexception ex = Assert.Throws<XPRBexception>(() => p.setSense(7));
                Assert.Equal("invalid sense 7", ex.Message);
                Assert.Equal(new[] { "2/1:invalid sense 7", "2/1:invalid sense 7" }, errs);
                p.RemoveErrorCallback(ecb);
                p.RemoveErrorCallback(ecb);
                // An unknown name gives an invalid variable, and using it throws.
                Assert.Equal("invalid variable", Assert.Throws<XPRBexception>(() => p.getVarByName("none").getName()).Message);
                // The failed setSense calls leave the sense at its default.
                Assert.Equal(BCLconstant.XPRB_MINIM, p.getSense());

                p.AddDelVarCallback(dcb, null);
                p.newVar("a");
                p.newVar("b");
                p.reset();
                // reset reports each variable to the callback, in creation order.
                Assert.Equal(new[] { "a", "b" }, dels);
                p.RemoveDelVarCallback(dcb);
                p.RemoveDelVarCallback(dcb);
                p.newVar("c");
                p.reset();
                Assert.Equal(2, dels.Count);
            }
        }

        [Fact]
        public void CallbacksAreDispatchedEachWithItsDataUntilRemoved()
        {
            Licence.BeginBehindCheck();
            using (XPRBprob p = new XPRBprob("dispatch"))
            {
                List<string> got = new List<string>();
                XPRBMessageCallback a = (pr, d, m) => got.Add("a" + d + m + (pr == p.getCRef()));
                XPRBMessageCallback b = (pr, d, m) => got.Add("b" + d + m);
                XPRBErrorCallback e = (pr, d, num, type, m) => got.Add("e" + d + type);
                p.AddMessageCallback(a, 1);
                p.AddMessageCallback(b, 2);
                // Adding the same delegate again replaces its data instead of adding a second
                // call, so a runs once with 3. The sort keeps the check free of dispatch order.
                p.AddMessageCallback(a, 3);
                p.printF("!");
                Assert.Equal(new[] { "a3!True", "b2!" }, got.OrderBy(s => s));
                got.Clear();
                p.MessageCallbacks -= a;
                p.printF("?");
                // += registers with no data, so d prints empty.
                p.MessageCallbacks += a;
                p.MessageCallbacks -= b;
                p.printF("-");
                Assert.Equal(new[] { "b2?", "a-True" }, got);
                got.Clear();
                p.ErrorCallbacks += e;
                // The first duplicate v reaches only the error callback, as a type 0 warning; once
                // that is removed, the next duplicate's warning goes to the message callbacks.
                p.AddErrorCallback(e, 4);
                p.newVar("v");
                p.newVar("v");
                p.RemoveErrorCallback(e);
                p.newVar("v");
                // With a removed no message callback is left, so "unseen" is not recorded.
                p.MessageCallbacks -= a;
                p.printF("unseen\n");
                Assert.Equal(new[] { "e40", "a?3 Warning: name 'v' is in use, 'v_2' is taken instead\nTrue" }, got);
            }
        }
    }
}
