/*
 * Registers the .NET I/O drivers with Mosel and resolves the names models use to reach bound .NET
 * objects. The constructor gives native code delegates for the shared stream operations, routed to
 * IODrv's static entry points, and for two open functions, then calls mmdotnet_register. Names are
 * looked up in the current model's bindings before the global table. A name may carry a dotted
 * path and a call suffix, which a ValueAccessor resolves starting from the longest bound prefix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Mosel
{
	class mmDotNet
	{
		/// <summary>
		/// Held in fields so the delegates stay reachable while native code keeps function pointers
		/// to them.
		/// </summary>
		IODrv_Generic_Fcns ftbl_common;
		DllImports.mm_iodrv_open ftbl_dotnetraw_open;
		DllImports.mm_iodrv_open ftbl_dotnet_open;

		Hashtable bindings;

		unsafe internal mmDotNet()
		{
			bindings = Hashtable.Synchronized(new Hashtable());

			ftbl_common.close = new DllImports.mm_iodrv_close(IODrv.close);
			ftbl_common.read = new DllImports.mm_iodrv_sync(IODrv.read);
			ftbl_common.write = new DllImports.mm_iodrv_sync(IODrv.write);
			ftbl_common.initfrom = new DllImports.mm_iodrv_initfrom(IODrv.initfrom);
			ftbl_common.initto = new DllImports.mm_iodrv_initto(IODrv.initto);
			
			DllImports.mmdotnet_iodrvs_set_generic_function_pointers(
				ftbl_common.close, 
				ftbl_common.read, 
				ftbl_common.write, 
				ftbl_common.initfrom, 
				ftbl_common.initto
				);

			ftbl_dotnetraw_open = new DllImports.mm_iodrv_open(OpenDotNetRaw);
			ftbl_dotnet_open = new DllImports.mm_iodrv_open(OpenDotNet);

			DllImports.mmdotnet_iodrvs_set_open_function_pointers(ftbl_dotnet_open, ftbl_dotnetraw_open);

			// Runs after both function tables are set; a nonzero result aborts construction.
			int result = DllImports.mmdotnet_register();
			if (result != 0)
			{
				throw new XPRMException("FAILED to register mmdotnet module (mmdotnet_register returned value {0})", result);
			}
		}

		IntPtr OpenDotNet(
			IntPtr ctx,
			ref int mode,
			IntPtr pFname,  // The filename/URL.
			ref int enc)
		{
			try
			{
				string name = AsUtf8.fromUtf8(pFname);

				// The driver's GCHandle pointer becomes the native stream handle. On failure the
				// error is recorded, XPRM_F_SILENT is cleared from mode and IntPtr.Zero is
				// returned; OpenDotNetRaw does the same with IODrv_DotNetRaw.
				return Mosel.IODrv_DotNet.open(this, ctx, ref mode, name).Pointer;
			}
			catch (Exception e)
			{
				DllImports.XPRMnifct_setioerrmsg(ctx, e.Message, 255);
				mode &= ~DllImports.XPRM_F_SILENT;
				return IntPtr.Zero;
			}
		}

		IntPtr OpenDotNetRaw(
			IntPtr ctx,
			ref int mode,
			IntPtr pFname,  // The filename/URL.
			ref int enc)
		{
			try
			{
				string name = AsUtf8.fromUtf8(pFname);

				return Mosel.IODrv_DotNetRaw.open(this, ctx, ref mode, name).Pointer;
			}
			catch (Exception e)
			{
				DllImports.XPRMnifct_setioerrmsg(ctx, e.Message, 255);
				mode &= ~DllImports.XPRM_F_SILENT;
				return IntPtr.Zero;
			}
		}

		internal XPRMModel GetCurrentModel(IntPtr ctx)
		{
			IntPtr mosel_debug_ctx = DllImports.mmdotnet_get_mosel_debug_context(ctx);
			if (mosel_debug_ctx == IntPtr.Zero) return null;

			// The debug context holds a GCHandle pointer to the XPRMModel; zero gives null.
			GCHandle selfHandle = (GCHandle)mosel_debug_ctx;
			return (XPRMModel)selfHandle.Target;
		}

		internal void Bind(string name, object obj)
		{
			bindings[name] = obj;
		}

		internal void Unbind(string name)
		{
			bindings.Remove(name);
		}

		object LookupBoundObjectByName(XPRMModel model, string name)
		{
			object result = null;
			// Model bindings shadow global ones; a name bound to null counts as unbound.
			if (model != null)
			{
				result = model.bindings[name];
			}
			if (result == null)
			{
				result = bindings[name];
			}
			return result;
		}

		internal object GetBoundObject(XPRMModel model, string name, out ValueAccessor acc)
		{
			object result = LookupBoundObjectByName(model, name);

			if (result != null)
			{
				acc = new ValueAccessor_This();
				return result;
			}
			else
			{
				// We didn't find the object. Maybe part of the name can be interpreted as
				// a function call? I.e. MyClass.MyProperty(1,2).

				string methodNamePart = "";
				string functionNamePart = name;
				string accessorName = "";

				// If the function name part names a function call, move it into the
				// method call part.
				int openParenIndex = name.IndexOf('(');
				// The call suffix starts at the first '(': "Obj.A.B(1,2)" gives suffix "(1,2)" and
				// lookup part "Obj.A.B".
				if (openParenIndex > -1)
				{
					methodNamePart = name.Substring(openParenIndex);
					functionNamePart = name.Substring(0, openParenIndex);
				}

				// Drops trailing dotted segments until a prefix is bound. In the example,
				// "Obj.A.B" and "Obj.A" fail, accessorName grows to "B" then "A.B", "Obj" is
				// found, and the accessor gets "A.B(1,2)". If no dot is left, the whole name is
				// reported as unbound.
				while ((result = LookupBoundObjectByName(model, functionNamePart)) == null)
				{
					int dotIndex = functionNamePart.LastIndexOf('.');
					if (dotIndex == -1)
					{
						throw new XPRMException("The name '{0}' has not been bound to a .NET object using XPRM.Bind()", name);
					}
					else
					{
						if (accessorName.Length > 0)
						{
							accessorName = functionNamePart.Substring(dotIndex + 1) + '.' + accessorName;
						}
						else
						{
							accessorName = functionNamePart.Substring(dotIndex + 1);
						}
						functionNamePart = functionNamePart.Substring(0, dotIndex);
					}
				}
				acc = ValueAccessor.Create(result, accessorName + methodNamePart);
			}
			// Returns the bound root object, not the value the path reaches; the overload below
			// applies acc to get that value.
			return result;
		}

		internal object GetBoundObject(XPRMModel model, string name)
		{
			ValueAccessor acc;
			object obj = GetBoundObject(model, name, out acc);
			return acc.GetValue(obj);
		}


	}
}
