/*
 * Connects native Mosel stream callbacks to managed driver objects. Each driver pins itself with a
 * GCHandle whose IntPtr (Pointer) acts as the native stream handle. The static entry points look
 * the driver up by that pointer in CurrentIODrivers and call the matching virtual. Each base
 * virtual throws, so a subclass supports only the operations it overrides. Exceptions are caught
 * and turned into error returns: close, read and write record an I/O error message, while initfrom
 * and initto print a message.
 */
using System;
using System.Collections;
using System.Reflection;

namespace Mosel
{
	abstract class IODrv : IDisposable
	{
		protected mmDotNet mmdotnet;
		protected System.Runtime.InteropServices.GCHandle Handle;

		/// <summary>
		/// Synchronized map from native stream pointer to driver; an unknown pointer gives null
		/// from the indexer.
		/// </summary>
		protected static Hashtable CurrentIODrivers = Hashtable.Synchronized(new Hashtable());

		protected static IODrv GetIODrv(IntPtr ptr)
		{
			return (IODrv)CurrentIODrivers[ptr];
		}

		internal IODrv(mmDotNet mmdn)
		{
			mmdotnet = mmdn;
			// A normal GCHandle keeps this driver alive without any other managed reference until
			// Dispose frees it.
			Handle = System.Runtime.InteropServices.GCHandle.Alloc(this);
		}

		public virtual void Dispose()
		{
			// Free the Handle.
			Handle.Free();
		}

		public virtual IntPtr Pointer
		{
			get 
			{
				return (IntPtr)Handle;
			}
		}

		/// <summary>
		/// Converts any exception from action into an I/O error message on ctx and returns the
		/// caller's errval instead, which is -1 for read and write and 1 for close.
		/// </summary>
		static T withSetioerr<T>(IntPtr ctx, T errval, Func<T> action)
		{
			try
			{
				return action();
			}
			catch (Exception e)
			{
				DllImports.XPRMnifct_setioerrmsg(
					ctx,
					e.Message,
					255
					);
				return errval;
			}
		}
	
		internal static int close(IntPtr ctx, IntPtr stream, int mode)
		{
			return withSetioerr(ctx, 1, () =>
			   {
				   IODrv drv = GetIODrv(stream);
				   // Removed before the instance close disposes the driver, so the pointer is gone
				   // from the map even if close throws.
				   CurrentIODrivers.Remove(stream);
				   return drv.close(ctx, mode);
			   });
		}

		internal virtual int close(IntPtr ctx, int mode)
		{
			Dispose();
			return 0;
		}

		internal static int read(IntPtr ctx, IntPtr stream, byte[] buffer, uint size)
		{
			return withSetioerr(ctx, -1, () =>
			    GetIODrv(stream).read(ctx, buffer, size));
		}
		internal virtual int read(IntPtr ctx, byte[] buffer, uint size)
		{
			throw new XPRMException(String.Format("'read' operations are not supported on stream '{0}'", this.GetType().Name));
		}

		internal static int write(IntPtr ctx, IntPtr stream, byte[] buffer, uint size)
		{
			// The size argument is not forwarded; write implementations use the buffer alone.
			return withSetioerr(ctx, -1, () =>
			    GetIODrv(stream).write(ctx, buffer));
		}
		internal virtual int write(IntPtr ctx, byte[] buffer)
		{
			throw new XPRMException(String.Format("'write' operations are not supported on stream '{0}'", this.GetType().Name));
		}

		internal static unsafe int initfrom(
			IntPtr ctx, 
			IntPtr stream, 
			int nbrec, 
			IntPtr[] labelPtrs, 
			int[] types, 
			IntPtr* pAddrsArray, 
			int* pNbReadArray
			)
		{
			// Unlike read and write, errors here are printed through XPRMnifct_dispmsg. An
			// XPRMException gets a one-line message, and any other exception gets a report with
			// type, message and stack trace; both cases return -1.
			IODrv drv = GetIODrv(stream);
			try
			{
				string[] labels = AsUtf8.fromUtf8(labelPtrs);
				return drv.initfrom(ctx, nbrec, labels, types, pAddrsArray, pNbReadArray);
			}
			catch (XPRMException e)
			{
				DllImports.XPRMnifct_dispmsg(
					ctx,
					String.Format("An error occurred during 'initializations-from' : {0}\n", e.Message)
					);
				return -1;
			}
			catch (Exception e)
			{
				System.IO.StringWriter writer = new System.IO.StringWriter();
				writer.WriteLine("Unexpected exception occurred during initializations-from:");
				writer.WriteLine("Type={0}", e.GetType().Name);
				writer.WriteLine("Message={0}", e.Message);
				writer.WriteLine();
				writer.WriteLine("Stack trace");
				writer.WriteLine("===========");
				writer.WriteLine(e.StackTrace);
				writer.WriteLine();
				DllImports.XPRMnifct_dispmsg(
					ctx,
					writer.ToString()
					);
				return -1;
			}
		}
		internal virtual unsafe int initfrom(
			IntPtr ctx,
			int nbrec,
			string[] labels,
			int[] types,
			IntPtr* adrsArray,
			int* nbreadArray
			)
		{
			throw new XPRMException(String.Format("'initfrom' operations are not supported on stream '{0}'", this.GetType().Name));
		}

		internal static unsafe int initto(
			IntPtr ctx, 
			IntPtr stream,
			int nbrec, 
			IntPtr[] labelPtrs, 
			int[] types, 
			IntPtr* pAddrsArray
			)
		   {
			IODrv drv = GetIODrv(stream);
			try
			{
				string[] labels = AsUtf8.fromUtf8(labelPtrs);
				   return drv.initto(ctx, nbrec, labels, types, pAddrsArray);
			}
			catch (XPRMException e)
			{
				DllImports.XPRMnifct_dispmsg(
					ctx,
					String.Format("An error occurred during 'initializations-to' : {0}\n", e.Message)
					);
				return -1;
			}
			catch (Exception e)
			{
				System.IO.StringWriter writer = new System.IO.StringWriter();
				writer.WriteLine("Unexpected exception occurred during initializations-to:");
				writer.WriteLine("Type={0}", e.GetType().Name);
				writer.WriteLine("Message={0}", e.Message);
				writer.WriteLine();
				writer.WriteLine("Stack trace");
				writer.WriteLine("===========");
				writer.WriteLine(e.StackTrace);
				writer.WriteLine();
				DllImports.XPRMnifct_dispmsg(
					ctx,
					writer.ToString()
					);
				return -1;
			}
		}
		internal virtual unsafe int initto(
			IntPtr ctx, 
			int nbrec, 
			string[] labels, 
			int[] types, 
			IntPtr* pAddrsArray
			)
		{
			throw new XPRMException(String.Format("'initto' operations are not supported on stream '{0}'", this.GetType().Name));
		}
	}
}
