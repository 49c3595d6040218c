/*
 * Public entry point to Mosel: each instance registers with the shared MoselEnvironment when
 * constructed and deregisters on Dispose, so the native library stays initialized while any
 * instance is registered. It compiles and loads models through native calls and records loaded
 * models in a synchronized table of weak GCHandles keyed by native reference, so models can be
 * found by reference without being kept alive. Stream and TextReader overloads bind the .NET
 * object under a unique name, pass "dotnet:" plus that name as a path, and unbind in a finally
 * block. Most members check env to reject use after disposal.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;

namespace Mosel
{
  public class XPRM : XPRMObject, IDisposable
  {
    /// <summary>
    /// Set to null once Dispose has deregistered; the env==null checks throughout treat that as
    /// disposed.
    /// </summary>
    private MoselEnvironment env;
    /// <summary>
    /// Key is the model's native Reference and value is a weak GCHandle, so an entry does not stop
    /// its model from being collected.
    /// </summary>
    private Hashtable models;
    /// <summary>
    /// Holds each callback created here so it stays referenced until DestroyIOCallback removes it.
    /// </summary>
    private IList/*<XPRMIOCallback>*/ ioCallbacks;

    internal XPRM() 
    { 
      models = Hashtable.Synchronized(new Hashtable());
      ioCallbacks = ArrayList.Synchronized(new ArrayList());
      // Each construction adds one to the shared counter; only Dispose takes it back off.
      env = MoselEnvironment.Register(this);
    }
    
    // cleanup
    ~XPRM() { Dispose(false); }
    /// <summary>
    /// Dispose of object and deallocate resources
    /// </summary>
    public void Dispose() 
    { 
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing) 
    {
      // EndLicensing sits in the finally block, so the licensing bracket is closed even if model
      // disposal or deregistration throws.
      BeginLicensing();
      try
      {
        // Uses the same static lock as Register and Deregister, so disposal cannot interleave with
        // another instance creating or releasing the environment; after env is cleared it locks on
        // this instance instead.
        lock(env!=null?env.SyncObject:this)
        { 
          // Enumerates a copy of the values, so the table can change while models are being
          // disposed.
          foreach(GCHandle h in new ArrayList(models.Values))
          {
            XPRMModel m = null;
            // A weak handle's target is null once its model has been collected; such entries are
            // skipped.
            if(h.IsAllocated) m = (XPRMModel)h.Target;
            if(m!=null) m.Dispose();
          }
            
          if(env!=null)
          {
            bool ok = false;
            // If Deregister throws during an explicit Dispose, re-registering restores the count
            // it had already decremented. The exception then propagates past the line below, so
            // env stays set and Dispose can be called again. The finalizer path does not
            // re-register.
            try { env.Deregister(this); ok = true; }
            finally
            {
              if(!ok && disposing) env = MoselEnvironment.Register(this);
            }
            // Reached only when deregistration succeeded; from then on every env check reports
            // this object as disposed.
            env = null;
          }
        }
      }
      finally
      {
        EndLicensing();
      }
    }

    /// <summary>
    /// Initializes a new XPRM instance and reserve a Mosel environment.
    /// </summary>
    public static XPRM Init() 
    { 
      return new XPRM();
    }

    /* implement the XPRMObject interface */ 
    public XPRMObject Owner
    {
      get { return this; }
    }
    /* implement the XPRMObject interface */ 
    public XPRMModel Model
    {
      get { return null; }
    }

    /// <summary>
    /// Follows Owner links until the object's exact runtime type is XPRM, whose Owner is itself.
    /// Every chain passed in must end at an XPRM.
    /// </summary>
    internal static XPRM GetXPRM(XPRMObject o)
    {
      while(o.GetType() != typeof(XPRM)) o = o.Owner;
      return (XPRM)o;
    }

    internal MoselEnvironment Environment
    {
      get { return env; } 
    }

    /// <summary>
    /// Returns true if the Mosel environment has been initialized otherwise returns false.
    /// </summary>
    /// <seealso cref="Mosel.XPRM"/>
    /// <seealso cref="Mosel.XPRM.Init"/>
    public static bool IsEnvironmentInitialized
    {
       get { return MoselEnvironment.IsEnvironmentInitialized; }
    }


    /// <summary>
    /// Returns an XPRM license object. 
    /// </summary>
    /// <param name="path">Path to licence file.</param>
    /// <returns>A new XPRMLicense object.</returns>
    public static XPRMLicense License(string path) 
    { 
        return new XPRMLicense(0, path);
    }
    /// <summary>
    /// Create and return an XPRM license object. The 'num' parameter allows multiple licences within the same license file. 
    /// </summary>
    /// <param name="num">number</param>
    /// <param name="path">path</param>
    /// <returns>A new XPRMLicense object</returns>
    public static XPRMLicense License(int num, string path) 
    { 
        return new XPRMLicense(num, path);
    }

    /// <summary>
    /// Set the License Connection
    /// </summary>
    /// <param name="lic">The XPRM License to use</param>
    /// <returns>The return code of the licensing call (0 or 16)</returns>
    public static int License(XPRMLicense lic) 
    {
        // Codes 0 and 16 are both accepted and returned to the caller; any other code throws with
        // the license's Message as prefix.
        int rc = lic.License();
        switch (rc)
        {
        case 0:
        case 16:
            break;
        default:
            throw getLicenseError(lic.Message);
        }

        return rc;
    }

    internal static XPRMLicenseException getLicenseError(string prefix)
    {
        // A null or empty prefix becomes ""; otherwise " - " joins it to the native text, so "abc"
        // yields "abc - " followed by the message.
        if(String.IsNullOrEmpty(prefix)) prefix = "";
        else prefix += " - ";

        // The array is zero-filled and only Length-1 bytes are offered, so the last byte stays
        // zero after the call. The native return code becomes the exception's code.
        byte[] buf = new byte[1024]; int rc = DllImports.XPRMgetlicerrmsg(buf,buf.Length-1);
        string s = AsUtf8.fromUtf8(buf);
        return new XPRMLicenseException(rc,prefix+s);
    }

    public static bool BeginLicensing() 
    {
      int done;
      if(DllImports.XPRMbeginlicensing(out done)!=0) 
        throw new XPRMLicenseException(-1,"Unexpected failure from XPRMbeginlicensing");

      // Returns true when the native call sets done to nonzero; Dispose above ignores this result.
      return done!=0;
    }
    public static void EndLicensing() 
    {
      if(DllImports.XPRMendlicensing()!=0) 
        throw new XPRMLicenseException(-1,"Unexpected failure within XPRMendlicensing");
    }

    public XPRMModel LoadModel(String name) 
    { 
        return LoadModel(name, null, null, null, null);
    }
    public XPRMModel LoadModel(Stream src) 
    { 
        return LoadModel(src, null, null, null, null);
    }

    public XPRMModel LoadModel(string name, string options, string pass, string privkey, string pubkeys) 
    {
      if(env==null) throw new XPRMException("XPRM object has already been disposed"); 

      XPRMModel model = new XPRMModel(this,name,options,pass,privkey,pubkeys);
      // Hashtable.Add throws ArgumentException if an entry already exists for this Reference;
      // stale entries are removed only by FindModel and RemoveModel.
      models.Add(model.Reference, GCHandle.Alloc(model,GCHandleType.Weak));

      return model;
    }
    
    public XPRMModel LoadModel(Stream src, string options, string pass, string privkey, string pubkeys) 
    {
      // The source stream is bound only while the model loads and is unbound right afterwards, so
      // it must be fully read during the load.
      string nm = env.MakeUniqueBindingName();

      Bind(nm,src);
      try
      { 
        return LoadModel("dotnet:"+nm,options,pass,privkey,pubkeys);
      }
      finally 
      { 
        Unbind(nm); 
      }
    }

    internal XPRMModel FindModel(IntPtr modref) 
    { 
      // Returns null when no entry exists. An entry whose model was collected or is no longer
      // loaded has its handle freed and is removed, and null is returned.
      object o = models[modref];
      if(o==null) return null;

      GCHandle h = (GCHandle)o;
      XPRMModel m = null;

      if(h.IsAllocated) m = (XPRMModel)h.Target;

      if(m==null || !m.IsLoaded)
      { 
        if(h.IsAllocated) h.Free();
        models.Remove(modref); 
        m = null;
      }

      return m;
    }
    internal void RemoveModel(XPRMModel model) 
    {
      // An entry is removed when its target is gone or is this same model. If a different live
      // model holds the same non-NULL reference, an exception is thrown and the entry is kept.
      GCHandle h = (GCHandle)models[model.Reference];

      XPRMModel m = null;
      if(h.IsAllocated) m = (XPRMModel)h.Target;

      if(m==null || m==model) 
      {
        if(h.IsAllocated) h.Free();
        models.Remove(model.Reference);
      }
      else if(m!=null && model.Reference!=DllImports.NULL)
        throw new XPRMException("ERROR: Model reference {0} associated with a different model object - please contact MIROMEX Support",model.Reference);
    }

    /// <summary>
    /// The shorter overloads fill missing arguments with null and funnel into the overloads below;
    /// the one taking string source and string destination makes the native call.
    /// </summary>
    public void Compile(string src) { Compile(null,src); }
    public void Compile(string options, string src) { Compile(options,src,(string)null); }
    public void Compile(string options, string src, string dest) { Compile(options,src,dest,null); }
    public void Compile(string options, string src, Stream dest) { Compile(options,src,dest,null); }
    public void Compile(string options, TextReader src, Stream dest) { Compile(options,src,dest,null); }
    public void Compile(string options, Stream src, Stream dest) { Compile(options,src,dest,null); }
    public void Compile(string options, string src, Stream dest, string comm) { Compile(options,src,dest,comm,null,null,null); }
    public void Compile(string options, string src, Stream dest, string comm, string pass, string privkey, string pubkeys) 
    { 
      // Only the destination stream is bound here; the source is passed on as a path string
      // unchanged.
      string nm = env.MakeUniqueBindingName();

      Bind(nm,dest);
      try
      { 
        Compile(options,src,"dotnet:"+nm,comm,pass,privkey,pubkeys);
      }
      finally 
      { 
        Unbind(nm); 
      }
    }
    public void Compile(string options, TextReader src, Stream dest, string comm) { Compile(options,src,dest,comm,null,null,null); }
    public void Compile(string options, TextReader src, Stream dest, string comm, string pass, string privkey, string pubkeys) 
    { 
      // Binds the reader as source, then calls the string-source Stream-destination overload,
      // which binds the destination as well, so two bindings exist during compilation.
      string nm = env.MakeUniqueBindingName();

      Bind(nm,src);
      try
      { 
        Compile(options,"dotnet:"+nm,dest,comm,pass,privkey,pubkeys);
      }
      finally 
      { 
        Unbind(nm); 
      }
    }
    public void Compile(string options, Stream src, Stream dest, string comm) { Compile(options,src,dest,comm,null,null,null); }
    public void Compile(string options, Stream src, Stream dest, string comm, string pass, string privkey, string pubkeys) 
    {
      // Same pattern as the TextReader overload: source bound here, destination bound by the
      // overload that is called.
      string nm = env.MakeUniqueBindingName();

      Bind(nm,src);
      try
      { 
        Compile(options,"dotnet:"+nm,dest,comm,pass,privkey,pubkeys);
      }
      finally 
      { 
        Unbind(nm);
      }
    }

    public void/*throws XprmLicenseException, XprmCompileException*/ Compile(string options, string src, string dest, string comm) 
    {
      Compile(options,src,dest,comm,null,null,null);
    }
    public void/*throws XprmLicenseException, XprmCompileException*/ Compile(string options, string src, string dest, string comm, string pass, string privkey, string pubkeys) 
    {
      if(env==null) throw new XPRMException("XPRM object has already been disposed");

      // Native codes map as follows: 0 returns, 1 parsing failed, 2 compilation failed, 3 writing
      // the BIM output failed, 4 is a license exception, and anything else is a generic
      // XPRMException.
      int ret = DllImports.XPRMcompmodsec(options,src,dest,comm,pass,privkey,pubkeys);

      switch(ret)
      {
      case 1: 
        throw new XPRMCompileException(XPRMCompileErrorCode.PARSING_FAILED,
                                               string.Format("Parsing '{0}' to '{1}' failed - check Mosel error stream for more details",src,dest));

      case 2: 
        throw new XPRMCompileException(XPRMCompileErrorCode.COMPILATION_FAILED,
                                               string.Format("Compiling '{0}' to '{1}' failed - check Mosel error stream for more details",src,dest));

      case 3: 
        throw new XPRMCompileException(XPRMCompileErrorCode.WRITING_BIM_FAILED,
                                               string.Format("Writing of BIM file '{0}' failed - check Mosel error stream for more details",dest));

      case 4:
        throw new XPRMLicenseException(0,"Mosel compiler not authorized");

      default:
        throw new XPRMException("Unexpected value '"+ret+"' returned from XPRMcompmod - check Mosel error stream as it may contain more details");

      case 0:
        return;
      }
    }

    public XPRMModel CompileAndLoad(string src) 
    {
        return CompileAndLoad(null, src);
    }
    public XPRMModel CompileAndLoad(string options, string src) 
    {
      // The compiled BIM goes into a MemoryStream bound under a unique name. The stream is rewound
      // and loaded through the Stream overload, which binds it again under a second name; the
      // first binding is released in finally.
      string nm = env.MakeUniqueBindingName();
      MemoryStream bimlib = new MemoryStream();
      
      Bind(nm,bimlib);
      try
      { 
        Compile(options,src,"dotnet:"+nm);
        bimlib.Seek(0,SeekOrigin.Begin);
        return LoadModel(bimlib);
      }
      finally 
      { 
        Unbind(nm); 
      }
    }
    public XPRMModel CompileAndLoad(TextReader src) 
    {
        return CompileAndLoad(null, src);
    }
    public XPRMModel CompileAndLoad(string options, TextReader src) 
    {
      // No binding here: the TextReader-to-Stream Compile overload binds both ends itself, and
      // comm is passed as an empty string.
      MemoryStream bimlib = new MemoryStream();

      Compile(options,src,bimlib,"");

      bimlib.Seek(0,SeekOrigin.Begin);

      return LoadModel(bimlib);
    }


    public void SetAutoUnloadModules( bool yesno ) 
    {
      if(env==null) throw new XPRMException("XPRM object has already been disposed");
      // The boolean is passed to the native call as 1 or 0.
      DllImports.XPRMautounloaddso(yesno?1:0);
    }
    public void FlushModules() 
    {
      if(env==null) throw new XPRMException("XPRM object has already been disposed");
      DllImports.XPRMflushdso();
    }
    public void SetModulesPath(string paths) 
    {
      if(env==null) throw new XPRMException("XPRM object has already been disposed");
      DllImports.XPRMsetdsopath(paths);
    }
    public string GetModulesPath() 
    {
      if(env==null) throw new XPRMException("XPRM object has already been disposed");

      // max is doubled before the first call, so buffers of 2048, 4096, 8192 and so on are tried
      // while the native call returns 1. Any other nonzero code throws.
      int max = 1024, rc;
      byte[] b;
      do 
      { max *= 2; b = new byte[max]; rc = DllImports.XPRMgetdsopath(b,b.Length-1); } while(rc==1); 
      if(rc!=0) throw new XPRMException(String.Concat("Error code '",rc,"' returned by XPRMgetdsopath"));

      return AsUtf8.fromUtf8(b);
    }

    public XPRMModule LoadModule(String moduleName) 
    { 
      if(env==null) throw new XPRMException("XPRM object has already been disposed");
      
      IntPtr dso = DllImports.XPRMpreloaddso(moduleName);
      // A NULL handle from the native preload means the module could not be loaded.
      if(dso==DllImports.NULL) throw new XPRMException("Unable to load module "+moduleName);

      return new XPRMModule(dso,this); 
    }

    public XPRMModules Modules 
    {
      get
      {
        if(env==null) throw new XPRMException("XPRM object has already been disposed");
        // A new XPRMModules wrapper is created on each access.
        return new XPRMModules(this);
      }
    }

    public XPRMModule FindModule(String moduleName) 
    { 
      if(env==null) throw new XPRMException("XPRM object has already been disposed");
      IntPtr dso = DllImports.XPRMfinddso(moduleName);
      // Unlike FindModel for models, a missing module throws XPRMNotFoundException rather than
      // returning null.
      if(dso!=DllImports.NULL) return new XPRMModule(dso,this);

      throw new XPRMNotFoundException("The module '"+moduleName+"' was not found; it either does not exist or exists but is not loaded.");
    }

    public void SetLocaleDir(String dirName) 
    {
      if(env==null) throw new XPRMException("XPRM object has already been disposed");
      DllImports.XPRMsetlocaledir(dirName);
    }
    public string GetLocaleDir() 
    {
      if(env==null) throw new XPRMException("XPRM object has already been disposed");
      return DllImports.XPRMgetlocaledir();
    }

    public string WorkDir
    {
      get
      {
        if(env==null) throw new XPRMException("XPRM object has already been disposed");
        return DllImports.XPRMgetdefworkdir();
      }
      set
      {
        if(env==null) throw new XPRMException("XPRM object has already been disposed");
        DllImports.XPRMsetdefworkdir(value);
      }
    }

    public void RemoveTmpDir() 
    {
      if(env==null) throw new XPRMException("XPRM object has already been disposed");
      if(DllImports.XPRMremovetmpdir()!=0) throw new XPRMException("Unable to remove Mosel temporary directory");
    }
    public string ExpandPath(string path) 
    {
      if(env==null) throw new XPRMException("XPRM object has already been disposed");
      byte[] b = new byte[1024];
      // Uses a fixed 1024-byte buffer with no retry and the NOCHK mode; any nonzero result is
      // reported as a failure.
      if(DllImports.XPRMpathcheck(path,b,b.Length-1,(int)XPRM_RCHK.NOCHK)!=0) throw new XPRMException("Unable to expand local path");

      return AsUtf8.fromUtf8(b);
    }

    public XPRMIODrivers IODrivers 
    {
      get
      {
        if(env==null) throw new XPRMException("XPRM object has already been disposed");
        return new XPRMIODrivers(this);
      }
    }

    public XPRMVersion GetVersion()
    {
        return GetVersion(XPRMVersionType.MOSEL);
    }
    public XPRMVersion GetVersion(XPRMVersionType whichone)
    {
      if(env==null) throw new XPRMException("XPRM object has already been disposed");
      // The version type is passed to the native call as its integer value.
      return new XPRMVersion(DllImports.XPRMgetversions((int)whichone));
    }


    // I/O directed to C# callbacks
    public string CreateIOCallback(XPRMIOCallbackOutputText cb) { return CreateIOCallback(cb,this); }
    /// <summary>
    /// The object defaults to this XPRM in the one-argument overloads. The string returned by GetCB
    /// is the handle later passed to DestroyIOCallback.
    /// </summary>
    public string CreateIOCallback(XPRMIOCallbackOutputText cb, object obj) 
    { 
      XPRMIOCallback x = new XPRMIOCallback(this,cb,obj);
      ioCallbacks.Add(x);

      return x.GetCB();
    }

    public string CreateIOCallback(XPRMIOCallbackOutput cb) { return CreateIOCallback(cb,this); }
    public string CreateIOCallback(XPRMIOCallbackOutput cb, object obj)
    {
      XPRMIOCallback x = new XPRMIOCallback(this,cb,obj);
      ioCallbacks.Add(x);

      return x.GetCB();
    }

    public string CreateIOCallback(XPRMIOCallbackInput cb) { return CreateIOCallback(cb,this); }
    public string CreateIOCallback(XPRMIOCallbackInput cb, object obj)
    {
      XPRMIOCallback x = new XPRMIOCallback(this,cb,obj);
      ioCallbacks.Add(x);

      return x.GetCB();
    }

    public void DestroyIOCallback(string cbstr) 
    {
      // Returns straight after Remove, so the list is never enumerated after it has been changed.
      // Unknown names are ignored. The lock keeps other threads from adding during the walk.
      lock(ioCallbacks.SyncRoot)
      foreach(XPRMIOCallback cb in ioCallbacks)
      {
        // Matching compares the GetCB string with the one the caller received from
        // CreateIOCallback.
        if(cb.GetCB().Equals(cbstr)) 
        {
          ioCallbacks.Remove(cb);
          return;
        }
      }
    }

    public void SetDefaultStream(XPRMStreamType wmd, string filename)
    {
      if(env==null) throw new XPRMException("XPRM object has already been disposed");
      // A NULL model handle is passed. On failure the message depends on models.Count, which still
      // counts entries for models that have been collected.
      if(DllImports.XPRMsetdefstream(DllImports.NULL,(int)wmd,filename)!=0)
      {
        if(models.Count>0)
        {
            throw new XPRMException("Unable to set default stream "+wmd.ToString()+" to '"+filename+"' - cannot set default stream while models exist");
        }
        else
        {
            throw new XPRMException("Unable to set default stream "+wmd.ToString()+" to '"+filename+"'");
        }
      }
    }
    /// <summary>
    /// The " " argument is never read; it only selects the private three-argument overload below.
    /// </summary>
    public void SetDefaultStream(XPRMStreamType wmd, TextWriter stream) { SetDefaultStream(wmd," ",stream); }
    public void SetDefaultStream(XPRMStreamType wmd, TextReader stream) { SetDefaultStream(wmd," ",stream); }

    void SetDefaultStream(XPRMStreamType wmd, string dummy, object obj)
    {
      string objref;
      // Each stream type maps to a fixed binding name, so every call for a given type reuses that
      // name. The line-buffered output type shares "stdout" with plain output.
      switch (wmd)
      {
      case XPRMStreamType.F_INPUT: 
        objref = "stdin"; break;
      case XPRMStreamType.F_OUTPUT:
      case XPRMStreamType.F_OUTPUT_LINEBUF:
        objref = "stdout"; break;
      case XPRMStreamType.F_ERROR:
        objref = "stderr"; break;
      default: 
        throw new XPRMException("UNKNOWN strream type {0}", wmd);
      }
      // The binding is not removed here, because the default stream keeps referring to "dotnet:"
      // plus this name after the call returns.
      Bind(objref,obj);
      SetDefaultStream(wmd,"dotnet:"+objref);
    }

    public void Bind(string name, object obj)
    {
      if(env==null) throw new XPRMException("XPRM object has already been disposed");
      env.Bind(name,obj);
    }
    public void Unbind(string name)
    {
      // Reads the field once into a local so a concurrent Dispose that nulls the field cannot
      // cause a null dereference between the check and the call.
      MoselEnvironment env = this.env;
      if(env!=null) env.Unbind(name);
    } 
  }

  /// <summary>
  /// Groups the native I/O driver delegates: close, read and write (both using the sync signature),
  /// initfrom and initto.
  /// </summary>
  internal struct IODrv_Generic_Fcns 
  {
    public DllImports.mm_iodrv_close    close;
    public DllImports.mm_iodrv_sync     read;
    public DllImports.mm_iodrv_sync     write;
    public DllImports.mm_iodrv_initfrom initfrom;
    public DllImports.mm_iodrv_initto   initto;
  };
}

namespace Mosel
{
  internal enum XPRM_RCHK
  {
    READ   = 0,
    WRITE  = 2,
    /// <summary>
    /// NOCHK is the mode ExpandPath passes to the native path check.
    /// </summary>
    NOCHK  = 1
  };
  
  // Important constants
  [Flags]
  internal enum XPRMStorageState
  {
    /// <summary>
    /// Flag bits sit at positions 17 and 18: GRP_DYN is 0x20000 and GRP_GEN is 0x40000. The zero
    /// values are defaults, and ARR_SPARSE (3&lt;&lt;17 = 0x60000) equals GRP_DYN|GRP_GEN.
    /// </summary>
    GRP_FIX = 0, GRP_DYN = 1 << 17,
    GRP_RNG = 0, GRP_GEN = 1 << 18,
    ARR_DENSE = 0, ARR_SPARSE = 3 << 17
  }


  // ==============================================================
  // Remote Debugging Support 
  // ==============================================================
  
  public interface/*RemoteDebuggerInterface*/ XPRMDebugger
  {
    /// <summary>
    /// Receives the current run status and location and returns a location.
    /// </summary>
    XPRMLocation Debug(XPRMRunResult vmstat, XPRMLocation loc);
  };

  /// <summary>
  /// Error codes reported by XPRMCompileException for failures during model compilation.
  /// </summary>
  public enum XPRMCompileErrorCode
  {
    /// <summary>
    /// These values match the native return codes 1 to 3 that Compile turns into
    /// XPRMCompileException.
    /// </summary>
    PARSING_FAILED = 1,
    COMPILATION_FAILED = 2,
    WRITING_BIM_FAILED = 3
  };
  
  
  // ---------------------------------------------------------------------- Mosel

  /// <summary>
  /// Indicate the type of an XPRMObject
  /// </summary>
  public interface XPRMObject
  {
    /// <summary>
    /// Returns the owner of this XPRMObject
    /// </summary>
    XPRMObject Owner { get; }
    /// <summary>
    /// Returns the model to which the XPRMObject belongs
    /// </summary>
    XPRMModel Model { get; }
  }
  
  public interface/*Typed*/ XPRMTyped
  {
    /// <summary>
    /// The integer Type is also exposed split into TypeCode and StructCode, each with a name.
    /// </summary>
    int Type { get; }
    XPRMVarType TypeCode { get; }
    string TypeName { get; }
    XPRMVarStruct StructCode { get; }
    string StructName { get; }
  };
  
  public enum XPRMVarType
  {
    /// <summary>
    /// After NOT=0 the values count up: INT=1, REAL=2, STRING=3, BOOL=4, MPVAR=5, LINCTR=6,
    /// ARRAY=7, SET=8. EXTN is 4095 (0xFFF), which stays below the 0x1000 multiples used by
    /// XPRMVarStruct.
    /// </summary>
    NOT = 0, INT, REAL, STRING, BOOL, MPVAR, LINCTR, ARRAY, SET, EXTN = 4095,
    /// <summary>Other names for NOT: no type, and the return type of a procedure.</summary>
    None = NOT, NO = NOT, NBY = NOT
  };

  public enum XPRMVarStruct
  {
    /// <summary>
    /// Each structure code is a multiple of 0x1000, from CONST=0 to PROB=0xB000, so it occupies
    /// bits above the range XPRMVarType uses.
    /// </summary>
    CONST=0*0x1000, REF=1*0x1000  , ARRAY=2*0x1000, SET=3*0x1000, LIST=4*0x1000, PROC=5*0x1000,
    UNION=6*0x1000, MEM=7*0x1000, UTYP=8*0x1000, NTYP=9*0x1000, REC=10*0x1000, PROB=11*0x1000,
    /// <summary>Other names for CONST: a plain scalar.</summary>
    NO=CONST, SCALAR=CONST
  };
  
  // ------------------------ MODEL

  public enum XPRMInitializeControl
  {
    /// <summary>
    /// Flush is 127 and Skip is 0; the members after Skip count up from it, so OpenList=1,
    /// CloseList=2, OpenIndices=3 and CloseIndices=4.
    /// </summary>
    Flush=127
  , Skip=0
  , OpenList
  , CloseList
  , OpenIndices
  , CloseIndices
  }

  public interface/*Named*/ XPRMNamed  
  {
    string Name { get; }
  }

  /// <summary>
  /// An identifier of a model or module: named and typed.
  /// </summary>
  public interface XPRMIdentifier : XPRMObject, XPRMNamed, XPRMTyped
  {
  }
  
  // ---------------------------------------------- Mosel versions/contexts

  /// <summary>
  /// Result returned by XPRMModel.Run()
  /// </summary>
  public enum XPRMRunResult
  { 
    /// <summary>
    /// Values are explicit and not contiguous; RT_STOP=128 is set apart from the rest.
    /// </summary>
    RT_OK=0, RT_INSTR=1, RT_MATHERR=3, RT_UNKN_PF=5, RT_UNKN_SYS=9, RT_PROB=10, RT_ERROR=11, RT_EXIT=12, RT_IOERR=13, RT_BREAK=14, RT_NIFCT=15, 
    RT_NULL=16, RT_LICERR=17, RT_STOP=128
  };
  
  public enum XPRMProblemStatus 
  {
    /// <summary>
    /// The status values are at most 10 and fit in the low four bits, while PB_MODIFIED=16 and
    /// PB_OBJ_MODIFIED=32 are separate single bits above them.
    /// </summary>
    PB_SOLUTION=1, PB_OPTIMAL=2, PB_UNFINISHED=4,  PB_INFEASIBLE=6, PB_UNBOUNDED=8, 
    PB_OTHER=10, PB_MODIFIED=16, PB_OBJ_MODIFIED=32
  };
  
  // ------------------------ XPRM

  /// <summary>
  /// Use the getVersion method to return information about each component of Xpress Mosel
  /// </summary>
  public enum XPRMVersionType 
  {  
    /// <summary>
    /// Mosel - getVersion(XPRM.Mosel) returns information about Mosel.
    /// </summary>
    MOSEL = 0, 
    /// <summary>
    /// BIMLIB - getVersion(XPRM.BIM) returns information about BIMLIB (Mosel's thread safe run-time library).
    /// </summary>
    BIM = 1, 
    /// <summary>
    /// NI - getVersion(XPRM.NI) returns information about the Mosel Native Interface (a library for extending Mosel using the C programming language).
    /// </summary>
    NI = 2
  };

  /// <summary>
  /// Use XPRMStreamType to specify certain input/output (IO) streams available in Mosel
  /// </summary>
  public enum XPRMStreamType 
  {
    /// <summary>
    /// standard input. Typically this is the keyboard, but within a Graphical User Interface (GUI) it may have a different meaning
    /// </summary>
    F_INPUT = 0,
    /// <summary>
    /// standard output. Typically this is the screen, but within a Graphical User Interface (GUI) it may have a different meaning 
    /// </summary>
    F_OUTPUT = 2, 
    /// <summary>
    /// similar to F_OUTPUT but must follow line buffering conventions
    /// </summary>
    F_OUTPUT_LINEBUF = F_OUTPUT+16,  
    /// <summary>
    /// standard error. This is always the screen 
    /// </summary>
    F_ERROR = 8  
  };

}
