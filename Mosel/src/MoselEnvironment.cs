/*
 * Keeps one process-wide Mosel native environment, shared and reference-counted across every XPRM
 * instance. Register creates it on first use, which initializes the native library and an mmDotNet
 * binder, and increments a counter. Deregister decrements the counter and, at zero, finishes the
 * native library and clears the static instance. Changes to the instance and to the bindings go
 * through the static syncObject lock, which callers reach through SyncObject. Bind and Unbind hand
 * .NET objects to mmDotNet under names.
 */
using System;

namespace Mosel
{
	/// <summary>
	/// Singleton class to represent the Mosel environment.
	/// </summary>
	internal class MoselEnvironment: IDisposable
	{
		private static Object syncObject = new Object();
    private static MoselEnvironment env = null;

    private bool moselInitialized;
    private int xprmCount;
    private mmDotNet mmdotnet;
    private long uniqueBindingNamesCounter;
        
    private MoselEnvironment() 
    {
      moselInitialized = false;
      mmdotnet = null;
      xprmCount = 0;
      if(env != null) throw new XPRMException("Mosel environment already exists!") ;

      // Native init codes 0 and 32 both count as success; any other code raises a license
      // exception built from the native license error message.
      switch(DllImports.XPRMinit()) 
      {
        case  0: case 32:
          moselInitialized = true;
          mmdotnet = new mmDotNet();
          break;
        default:
          throw XPRM.getLicenseError(null);
      }
    }
    
		~MoselEnvironment() { Dispose(false); }

    internal Object SyncObject
    {
      get { return syncObject; }
    }

    internal string MakeUniqueBindingName()
    {
      lock(this)
      {
        // Each call returns a new name because the counter only grows, so bindings made
        // concurrently never collide.
        return "com.torlemex.MoselEnvironment.binding"+(++uniqueBindingNamesCounter);
      }
    }

		/// <summary>
		/// Returns true if the Mosel environment has been initialized otherwise returns false.
		/// </summary>
		/// <seealso cref="Mosel.XPRM"/>
		/// <seealso cref="Mosel.XPRM.Init"/>
		public static bool IsEnvironmentInitialized
		{
      get
      {	
        lock(syncObject)
        {       
          return env!=null && env.IsActive;
        }
      }
		}

    public bool IsActive
    {
      get
      {	
        return moselInitialized;
      }
    }

    public void Dispose () 
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    protected virtual void Dispose(bool disposing) 
    {
      lock(syncObject)
      {
        if(moselInitialized) 
        {
          // If finishing fails, the exception skips the reset below and moselInitialized stays
          // true, so a later Dispose can try again.
          if(DllImports.XPRMfinish()!=0) throw new XPRMException("Unable to free Mosel environment - is a model still running?");
          mmdotnet = null;
        }
        moselInitialized = false;
      }
    }
        
    public void Deregister(XPRM xprm)
    {
      // lock taken by caller... 
      // must cater for inconsistent calls to dispose
      lock(syncObject)
      {
        // The counter guard turns extra Deregister calls after zero into no-ops, so only the last
        // matching call disposes the environment.
        if(xprmCount>0)
        {
          if(--xprmCount==0)
          {        
            Dispose();
            env = null;
          }      
        }
      }
    }

    public static MoselEnvironment Register(XPRM xprm)
    {
      lock(syncObject)
      {
        if(env==null) env = new MoselEnvironment();
        ++env.xprmCount;
        return env;
      }
    }

    internal void Bind(string name, Object obj)
    {
      lock(syncObject)
      {
        mmdotnet.Bind(name,obj);
      }
    }
    internal void Unbind(string name) 
    {
      lock(syncObject)
      {
        if(mmdotnet!=null) mmdotnet.Unbind(name);
      }
    }
	}
}
