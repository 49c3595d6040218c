using System;
using BCL;

// A small MIP as a caller writes it: maximise 5a + 4b + 3c subject to three capacity
// constraints, with a, b and c integer; it prints the status, the objective and the values.
// Without a licence it stops where XPRB refuses to start.
class Program
{
    static int Main()
    {
        try
        {
            using (XPRB bcl = new XPRB())
            using (XPRBprob p = new XPRBprob("example"))
            {
                XPRBvar a = p.newVar("a", BCLconstant.XPRB_UI, 0, 10);
                XPRBvar b = p.newVar("b", BCLconstant.XPRB_UI, 0, 10);
                XPRBvar c = p.newVar("c", BCLconstant.XPRB_UI, 0, 10);
                p.newCtr("wood", 2 * a + 3 * b + c <= 5);
                p.newCtr("steel", 4 * a + b + 2 * c <= 11);
                p.newCtr("hours", 3 * a + 4 * b + 2 * c <= 8);
                p.setObj(5 * a + 4 * b + 3 * c);
                p.setSense(BCLconstant.XPRB_MAXIM);
                p.mipOptimize();
                Console.WriteLine("MIP status {0}, objective {1}", p.getMIPStat(), p.getObjVal());
                foreach (XPRBvar v in new[] { a, b, c })
                    Console.WriteLine("{0} = {1}", v.getName(), v.getSol());
            }
            return 0;
        }
        catch (Exception e)
        {
            Console.WriteLine("Stopped: " + e.Message);
            return 1;
        }
    }
}
