using System;

namespace BCL
{
  /// <summary>
  /// Per-thread stack of invocations. It holds an exception raised inside a native callback until
  /// Dispose rethrows it to the caller.
  /// </summary>
  class DllImportInvocation: IDisposable
  {
    [ThreadStatic]
    static DllImportInvocation localInvocationTLS = null;
    private DllImportInvocation parentInvocation;
    private Exception invocationException;

    internal static DllImportInvocation LocalInvocation
    {
      get
      {
        return localInvocationTLS;
      }
    }

    internal Exception InvocationException
    {
      get
      {
        return invocationException;
      }
      set
      {
        invocationException = value;
      }
    }

    internal DllImportInvocation()
    {
      parentInvocation = localInvocationTLS;
      // Make this invocation current and keep the previous one, so nested calls restore it.
      localInvocationTLS = this;
    }

    ~DllImportInvocation()
    {
      if (localInvocationTLS == this)
      {
        // Restore the parent only if this invocation is still current.
        localInvocationTLS = parentInvocation;
      }
    }

    public void Dispose()
    {
      // Disposal must follow stack order on the same thread.
      if (localInvocationTLS != this)
      {
        throw new XPRBexception("INTERNAL ERROR: disposing of DllImportInvocation when it is not current invocation for thread");
      }
      localInvocationTLS = parentInvocation;
      // Rethrow after popping, so the stack is already consistent when the exception leaves.
      if (invocationException != null)
      {
        throw invocationException;
      }
    }
  }
}
