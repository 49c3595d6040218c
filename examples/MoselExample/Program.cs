using System;
using System.IO;
using Mosel;

// Compiles and runs a small model with data handed over from .NET, then prints the model's
// output and the value of one of its identifiers.
try
{
    using XPRM mosel = XPRM.Init();
    mosel.Bind("prices", new StringReader("Items: [apple pear]\nPrice: [(apple) 0.5 (pear) 0.75]"));
    using XPRMModel model = mosel.CompileAndLoad(new StringReader(
        "model \"Example\"\n" +
        "parameters\n  SHOP = \"corner\"\nend-parameters\n" +
        "declarations\n  Items: set of string\n  Price: array(Items) of real\nend-declarations\n" +
        "initializations from \"dotnet:prices\"\n  Items Price\nend-initializations\n" +
        "writeln(\"Prices at \", SHOP, \": \", Price)\n" +
        "end-model\n"));
    var output = new StringWriter();
    model.SetDefaultStream(XPRMStreamType.F_OUTPUT, output);
    model.SetExecParam("SHOP", "market");
    model.Run();
    Console.Write(output);
    var price = (XPRMArray)model.FindIdentifier("Price");
    Console.WriteLine("Price of a pear: " + price.GetValueAsReal("pear"));
    return model.ExecStatus == XPRMRunResult.RT_OK ? 0 : 1;
}
catch (XPRMLicenseException e)
{
    Console.WriteLine("Licence refused: " + e.Message);
    return 2;
}
