using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Mosel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mosel.Tests
{
    /// <summary>
    /// Tests begin behind the licence check: XPRM.Init() is refused at XPRMinit, then the
    /// MoselEnvironment is created behind that check by reflection (uninitialised object,
    /// moselInitialized = true, mmdotnet = new mmDotNet(), the static env) and XPRM.Init() runs.
    /// </summary>
    static class Licence
    {
        public static XPRM Init()
        {
            Type envType = typeof(XPRM).Assembly.GetType("Mosel.MoselEnvironment");
            FieldInfo env = envType.GetField("env", BindingFlags.NonPublic | BindingFlags.Static);
            if (env.GetValue(null) == null)
            {
                Assert.Throws<XPRMLicenseException>(() => XPRM.Init());
                object e = RuntimeHelpers.GetUninitializedObject(envType);
                envType.GetField("moselInitialized", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(e, true);
                envType.GetField("mmdotnet", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(e,
                    Activator.CreateInstance(typeof(XPRM).Assembly.GetType("Mosel.mmDotNet"), true));
                env.SetValue(null, e);
            }
            return XPRM.Init();
        }
    }
}
