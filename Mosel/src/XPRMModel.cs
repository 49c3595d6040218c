using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Linq;

namespace Mosel {

    /// <summary>
    /// A wrapper for a Mosel model (a run time instance of a Mosel program or an already compiled BIM model)
    /// </summary>
    public class XPRMModel : XPRMObjectBase, IDisposable {
        /// <summary>
        /// Native handle of the loaded model; NULL once disposed, which every member that calls
        /// into the runtime checks first.
        /// </summary>
        private IntPtr model;
        private int result;
        private XPRMRunResult execStatus;
        internal System.Collections.Hashtable bindings;
        /// <summary>Parameters for Execution (Obsolete API).</summary>
        public String ExecParams;
        /// <summary>An object implementing debug function</summary>
        public XPRMDebugger Debugger;
        /// <summary>
        /// Weak handle to this wrapper, passed to the runtime as the debugger context so the static
        /// callback can find the model without keeping it alive.
        /// </summary>
        private System.Runtime.InteropServices.GCHandle gch;
        private IList PrivateBoundNames = new System.Collections.ArrayList();
        internal XPRMModel(XPRM mosel, string name, string options, string pass, string privkey, string pubkeys) : base(mosel) {
            // Allocated before loading so the handle exists even if the load throws; the finalizer
            // frees it unconditionally.
            gch=GCHandle.Alloc(this, GCHandleType.Weak);
            bindings=new Hashtable();
            execStatus=XPRMRunResult.RT_OK;
            result=0;
            ExecParams="";
            Debugger=null;

            // "*" is passed as the second argument; a NULL result means nothing was loaded and no
            // native handle needs releasing.
            model=DllImports.XPRMloadmodsec(name, "*", options, pass, privkey, pubkeys);
            if (model==DllImports.NULL)
                throw new XPRMException("Model not found or wrong file format");
        }

        /// <summary>
        /// Wraps a model handle obtained elsewhere; no load happens here, but Dispose will still
        /// unload it.
        /// </summary>
        internal XPRMModel(IntPtr modref, XPRMObject owner) : base(owner) {
            model = modref;
            Debugger=null;
            bindings=new Hashtable();
            gch=GCHandle.Alloc(this, GCHandleType.Weak);
            execStatus=XPRMRunResult.RT_OK;
            result=0;
            ExecParams="";
        }

        /// <summary>
        /// Destructor, decrement reference count for associated DSO.
        /// </summary>
        ~XPRMModel() {
            // The weak handle is freed before Dispose(false) runs, so no debugger callback may
            // arrive after finalization starts.
            gch.Free();
            Dispose(false);
        }

        /// <summary>
        /// Instantiated Xpress-Mosel version
        /// </summary>
        public XPRMVersion Version {
            get { 
                DllImports.XPRMalltypes p=new DllImports.XPRMalltypes();
                DllImports.XPRMgetmodprop(model, DllImports.XPRM_PROP_VERSION, out p);
                // Keeps this object alive until the native call has returned, so the finalizer
                // cannot unload the model mid-call; the same pattern follows every P/Invoke below.
                System.GC.KeepAlive(this);
                return new XPRMVersion(p.integer);
            }
        }

        /// <summary>
        /// <i>Deprecated</i>
        /// </summary>
        /// <returns>
        /// Instantiated XPRM version
        /// </returns>
        [Obsolete("Use Version property instead")]
        public XPRMVersion getVersion() {
            return Version;
        }

        /// <summary>
        /// Get access to the objects that describe the modules that are
        /// imported by this module.
        /// </summary>
        /// <returns>Object that provides access to dependencies</returns>
        public XPRMDependencies dependencies() {
            return new XPRMDependencies(this);
        }

        /// <summary>
        /// Get access to the objects that describe the module requirements
        /// set by this module.
        /// </summary>
        /// <returns>Object providing access to requirements</returns>
        public XPRMRequirements requirements() {
            return new XPRMRequirements(this);
        }

        /// <summary>
        /// Expand a type code into a type description.
        /// </summary>
        /// <param name="typecode">An XPRM type code as supplied by the run time system.</param>
        /// <returns>A XPRMType object corresponding to the type code passed as the first parameter</returns>
        public XPRMTyped ExpandType(int typecode) {
            return MakeType(typecode);
        }

        /// <summary>
        /// Expand a type code into a type description.
        /// </summary>
        /// <param name="TypeCode">A basic data type, as specified in the <see cref="XPRMVarType"/> enumeration</param>
        /// <returns>A XPRMType object corresponding to the type code passed as the first parameter</returns>
        public XPRMTyped ExpandType(XPRMVarType TypeCode) {
            return ExpandType((int)TypeCode);
        }

        /// <summary>
        /// Expand a type code into a type description.
        /// </summary>
        /// <param name="TypeCode">A basic data type, as specified in the <see cref="XPRMVarType"/> enumeration</param>
        /// <param name="StructCode">A structure code, as specified in the <see cref="XPRMVarStruct"/> enumeration</param>
        /// <returns>A XPRMType object corresponding to the type code passed as the first parameter</returns>
        public XPRMTyped ExpandType(XPRMVarType TypeCode, XPRMVarStruct StructCode) {
            // Type and structure codes occupy separate bits, so OR-ing them yields one combined
            // type code.
            return ExpandType((int)TypeCode | (int)StructCode);
        }

        /// <summary>
        /// Return the name of a basic type
        /// </summary>
        /// <param name="type">a basic datatype</param>
        /// <returns>The name of the basic datatype</returns>
        public string GetTypeName(XPRMVarType type) {
            return GetTypeName(type, XPRMVarStruct.CONST);
        }

        /// <summary>
        /// Return the name of a fully specified type
        /// </summary>
        /// <param name="type">a basic datatype</param>
        /// <param name="str">a data structure</param>
        /// <returns>The name of the fully described datatype</returns>
        public string GetTypeName(XPRMVarType type, XPRMVarStruct str) {
            return GetTypeName(this, (int)type | (int)str);
        }

        /// <summary>
        /// Get the name of a (fully described) type
        /// </summary>
        /// <param name="t">the type code of a (fully described) type</param>
        /// <returns>the name of this type</returns>
        public string GetTypeName(int t) {
            return GetTypeName(this, t);
        }

        /// <summary>
        /// Return the name of a fully specified type
        /// </summary>
        /// <param name="model">the model</param>
        /// <param name="type">a basic datatype</param>
        /// <param name="str">a data structure</param>
        /// <returns>The name of the fully described type</returns>
        internal static string GetTypeName(XPRMModel model, XPRMVarType type, XPRMVarStruct str) {
            return GetTypeName(model, (int)type | (int)str);
        }

        /// <summary>
        /// Basic types are named locally; any other type code needs a model to query, and with a
        /// null model a placeholder name is returned instead of throwing.
        /// </summary>
        internal static string GetTypeName(XPRMModel model, int t) {
            switch(DllImports.XPRM_TYP(t)) {
                // Built-in/basic types have names that can be determined easily
                case XPRMVarType.NOT:    return "void";
                case XPRMVarType.INT:    return "integer";
                case XPRMVarType.REAL:   return "real";
                case XPRMVarType.STRING: return "string";
                case XPRMVarType.BOOL:   return "boolean";
                case XPRMVarType.MPVAR:  return "mpvar";
                case XPRMVarType.LINCTR: return "linctr";
                case XPRMVarType.ARRAY:  return "array";
                case XPRMVarType.SET:    return "set";
                default: {
                    // All `real' types are extended types - and these are described by the model;
                    // for `virtual' types (native, user defined) we need to query the model
                    // (at this stage the model better be specified as we are not cheating).
                    if (model != null) {
                        DllImports.XPRMalltypes p;
                        // A non-zero return is a failure.
                        if(DllImports.XPRMgettypeprop(model.Reference, (int)DllImports.XPRM_TYP(t), DllImports.XPRM_TPROP_NAME, out p)!=0) {
                            throw new XPRMException("XPRMgettypeprop failed to get name of type " +((int)DllImports.XPRM_TYP(t)).ToString());
                        }
                        return p.GetString();
                    }
                    return "native unknown type";
                }
            }
        }

        /// <summary>
        /// <i>Deprecated</i>
        /// </summary>
        /// <param name="model">The model</param>
        /// <param name="t">The XPRM type code as supplied by the run time system</param>
        /// <returns>A string describing the type</returns>
        [Obsolete("Use GetTypeName(XPRMVarType) instead")]
        public static string getTypeName(XPRMModel model, int t) {
            return model.GetTypeName(DllImports.XPRM_TYP(t), DllImports.XPRM_STR(t));
        }

        /// <summary>
        /// Return the name of a structure
        /// </summary>
        /// <param name="str">a structure</param>
        /// <returns>The name of the structure</returns>
        public String GetStructName(XPRMVarStruct str) {
            return GetStructName(XPRMVarType.EXTN, str);
        }

        /// <summary>
        /// Return the name of an extended type (i.e. structured/user defined)
        /// </summary>
        /// <param name="type">a basic datatype</param>
        /// <param name="str">a structure</param>
        /// <returns>The name of the fully described type</returns>
        public string GetStructName(XPRMVarType type, XPRMVarStruct str) {
            return GetStructName(this, type, str);
        }

        /// <summary>
        /// Get the name of a structure
        /// </summary>
        /// <param name="model">the model</param>
        /// <param name="str">a data structure</param>
        /// <returns>The name of this data structure</returns>
        internal static String GetStructName(XPRMModel model, XPRMVarStruct str) {
            return GetStructName(model, XPRMVarType.EXTN, str);
        }

        /// <summary>
        /// Get the name of a type built from a basic data type and a structure
        /// </summary>
        /// <param name="model">the model</param>
        /// <param name="type">a basic datatype</param>
        /// <param name="str">a data structure</param>
        /// <returns>The name of this extended type</returns>
        internal static string GetStructName(XPRMModel model, XPRMVarType type, XPRMVarStruct str) {
            switch (str) {
                case XPRMVarStruct.CONST: return "constant";
                case XPRMVarStruct.REF: return "reference";
                case XPRMVarStruct.ARRAY: return "array";
                case XPRMVarStruct.SET: return "set";
                // A procedure structure with no return type is a procedure, otherwise a function.
                case XPRMVarStruct.PROC: return type == XPRMVarType.NOT?"procedure":"function";
                case XPRMVarStruct.MEM: return "memory block";

                // Description of variable not expanded/done with the run time system
                case XPRMVarStruct.UTYP: return "user type";
                case XPRMVarStruct.NTYP: return "native type";
                case XPRMVarStruct.REC: return "record";
                case XPRMVarStruct.PROB: return "problem";
                default: return "unknown structure";
            }
        }

        /// <summary>
        /// <i>Deprecated</i>
        /// </summary>
        /// <param name="s">An XPRM structure code as supplied by the run time system.</param>
        /// <returns>A string describing the type</returns>
        [Obsolete("Use GetStructName(XPRMVarStruct) instead")]
        public static string getStructName(int s) {
            // Passes a null model, which is fine because GetStructName never reads the model.
            return GetStructName(null, DllImports.XPRM_TYP(s), DllImports.XPRM_STR(s));
        }

        internal XPRMTyped MakeType(XPRMVarType type, XPRMVarStruct str) {
            return MakeType((int)type | (int)str);
        }

        /// <summary>
        /// Basic types and array, set, procedure and memory structures are described locally;
        /// everything else is a user or native type whose name and flags must come from the
        /// runtime.
        /// </summary>
        internal XPRMTyped MakeType(int typecode)
        {
            XPRMVarType type = DllImports.XPRM_TYP(typecode);
            XPRMVarStruct str = DllImports.XPRM_STR(typecode);
            if(type == XPRMVarType.NOT || type == XPRMVarType.INT ||
                type == XPRMVarType.REAL || type == XPRMVarType.STRING ||
                type == XPRMVarType.BOOL || type == XPRMVarType.MPVAR ||
                type == XPRMVarType.LINCTR || str == XPRMVarStruct.ARRAY ||
                str == XPRMVarStruct.SET || str == XPRMVarStruct.PROC ||
                str == XPRMVarStruct.MEM)
            {
                // Builtin basic/virtual type
                return new XPRMType(this, type, str);
            }
            else {
                DllImports.XPRMalltypes p=new DllImports.XPRMalltypes();
                // Fully expanded/structured or user-defined type - get name from run time:
                // name may need to be kept for output!
                DllImports.XPRMgettypeprop(Reference, typecode, DllImports.XPRM_TPROP_NAME, out p);
                string name=p.GetString();
                // Find out whether the type is a record?
                DllImports.XPRMgettypeprop(Reference, typecode, DllImports.XPRM_TPROP_EXP, out p);
                int flags=p.integer; // ID flags (CPAR_READ, CPAR_WRITE)
                System.GC.KeepAlive(this);
                return new XPRMUserType(this, name, typecode, flags);
            }
        }

        /// <include file="documentation.xml" path="XPRM/Disposal/method[@name='Dispose']/*" />
        public void Dispose() {
            Dispose(true);
            // The finalizer, which frees the weak handle, no longer runs.
            if (gch.IsAllocated) gch.Free();
            System.GC.SuppressFinalize(this); 
        }

        /// <include file="documentation.xml" path="XPRM/Disposal/method[@name='Dispose' and @param='disposing']/*" />
        protected virtual void Dispose(bool disposing) {
            // Runs under the environment lock so unbinding, removal and unloading cannot
            // interleave with other threads using the same environment.
            XPRM xprm = XPRM.GetXPRM(this);

            MoselEnvironment env=xprm.Environment;
            if(env!=null) {
                lock (env.SyncObject)
                {
                    // Guards against double disposal: the handle is set to NULL at the end, so a
                    // second call does nothing.
                    if(model != DllImports.NULL) {
                        // Remove all public bindings given to mosel and garbage collect the streams.
                        foreach(String s in PrivateBoundNames) {
                            xprm.Unbind(s);
                        }
                        xprm.RemoveModel(this);
                        // The model is only unloaded while the environment is still active;
                        // otherwise only the handle is cleared.
                        if (env != null && env.IsActive) {
                            // A non-zero result throws before the handle is cleared, leaving the
                            // model registered as loaded.
                            if(DllImports.XPRMunloadmod(model) != 0)
                                throw new XPRMException("Failed to unload model - is it still running?");
                        }
                        model = DllImports.NULL;
                    }
                }
            }
        }

        /// <summary>
        /// Is loaded
        /// </summary>
        /// <remarks>True if the model has not been disposed and it not null, false
        /// otherwise.</remarks>
        public bool IsLoaded {
            get {
                return (model != DllImports.NULL);
            }
        }

        internal IntPtr Reference {
            get {
                return model;
            }
        }
        
        /// <summary>
        /// Make the object <tt>obj</tt> with name <tt>name</tt> available to the model.
        /// </summary>
        /// <param name="name">Name of bound data/module</param>
        /// <param name="obj">Data/Module</param>
        public void Bind(String name, Object obj) {
           // Stored on this model only; the entry replaces any earlier object with the same name.
           bindings[name]=obj;
        }

        /// <summary>
        /// Remove the binding to the object with name <tt>name</tt>.
        /// </summary>
        /// <param name="name">Name of bound data/module</param>
        public void Unbind(String name) {
            bindings.Remove(name);
        }

        /// <summary>
        /// Set <tt>val</tt> as value for the execution parameter <tt>name</tt>.
        /// </summary>
        /// <remarks>Possible values for <tt>val</tt> are the same as for any other
        /// binding. Boolean values may be used to set control parameters which
        /// are boolean.</remarks>
        /// <param name="name">Name of execution parameter</param>
        /// <param name="val">Value of the parameter</param>
        public void SetExecParam(String name, Object val) {
            // A null value becomes an empty quoted string ('').
            if(val==null)
                val="";
            // Removes any earlier entry first so a name occurs at most once in ExecParams.
            ResetExecParam(name);
            string vstring=val.ToString();
            // Values containing '=' or a single quote are wrapped in double quotes with '=' and
            // '"' escaped; e.g. a=b becomes "a\=b". Anything else is single-quoted.
            if(vstring.IndexOf("=")>=0 || vstring.IndexOf("'")>=0)
                vstring="\""+vstring.Replace("=","\\=").Replace("\"","\\\"")+"\"";
            else
                vstring="'"+vstring+"'";
            if(ExecParams.Length>0)
                ExecParams+=",";
            ExecParams=ExecParams+name+"="+vstring;
        }


        /// <summary>
        /// Remove execution parameter <tt>name</tt> from the list of
        /// execution parameters.
        /// </summary>
        /// <param name="name">Name of parameter</param>
        public void ResetExecParam(String name) {
            ExecParams=ExecParams.Trim();
            int np=-1;
            // Skips matches inside a longer name, such as "xname=" when removing "name".
            while((np=ExecParams.IndexOf(name+"=",np+1))>0 && !char.IsWhiteSpace(ExecParams[np-1]) && ExecParams[np-1]!=',');
            if(np>=0) {
                if(np==0 || char.IsWhiteSpace(ExecParams[np-1]) || ExecParams[np-1]==',') {
                    // keep beginning of string
                    int p=np+name.Length+1; // pos. following the `='
                    char c;
                    while(char.IsWhiteSpace(c=ExecParams[p])) // Skip blanks
                        p++;
                    // Moves np back over whitespace, the preceding comma and more whitespace, so
                    // np ends on the last character of the previous entry.
                    if(np>0) {
                        np--;
                        while(char.IsWhiteSpace(ExecParams[np]))
                            np--;
                        np--;
                        while(char.IsWhiteSpace(ExecParams[np]))
                            np--;
                    }
                    if(c=='\'') // String value between quotes: skip
                        p=ExecParams.IndexOf('\'',p+1);
                    else if(c=='"') { // String value between quotes: skip
                        // Skips escaped quotes (\") until the closing unescaped double quote is
                        // found.
                        do {
                            p=ExecParams.IndexOf('"',p+1);
                        } while(p>0 && ExecParams[p-1]=='\\');
                    }
                    if(p>0)
                        p=ExecParams.IndexOf(',',p);
                    // No following comma means this was the last entry, so only the earlier prefix
                    // is kept.
                    if(p<0)
                        ExecParams=ExecParams.Substring(0,np>0?np+1:0);
                    else if(np==0)
                        ExecParams=ExecParams.Substring(p+1);
                    else
                        ExecParams=ExecParams.Substring(0,np+1)+ExecParams.Substring(p);
                }
            }
        }

        /// <summary>
        /// Clear the list of execution parameters.
        /// </summary>
        public void ClearExecParams() {
            ExecParams="";
        }

        /// <summary>
        /// Run the module. Use {@link #ExecStatus} to query the
        /// outcome of the execution and {@link #Result} to get the
        /// execution return code (if any).
        /// </summary>
        /// <exception cref="XPRMException">Model has been unloaded or is already running.</exception>
        public void Run() {
            if(model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }

            if(IsRunning) {
                throw new XPRMException("Model is already running.");
            }

            // The callback is passed only when a Debugger is set; the GCHandle lets the static
            // callback recover this instance. The call blocks until the run ends.
            execStatus=DllImports.XPRMdbg_runmod(model, out result, ExecParams,
                    Debugger!=null?debugDelegate:null, (IntPtr)gch);
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Kept in a static field so the delegate given to native code is never garbage collected.
        /// </summary>
        private static DllImports.XPRMDebuggerCallback debugDelegate
                = new DllImports.XPRMDebuggerCallback(Debug);
        /// <summary>
        /// Internal Debugger Callback
        /// </summary>
        /// <param name="dbgctx">Handle of GC managed object</param>
        /// <param name="vmstat">Run time status</param>
        /// <param name="lindex">Line index</param>
        internal static int Debug(IntPtr dbgctx, XPRMRunResult vmstat, int lindex) {
            // The handle is weak, so this relies on the model still being alive during its own
            // run, which Run ensures with KeepAlive.
            XPRMModel m=(XPRMModel)((GCHandle)dbgctx).Target;
            // The line index of the location the debugger returns is handed back to the runtime to
            // tell it where to continue.
            return m.Debugger.Debug(vmstat, new XPRMLocation(m, lindex)).LineIndex;
        }

        /// <summary>
        /// Set a breakpoint at location <tt>l</tt>.
        /// </summary>
        /// <param name="l">The location where to place the breakpoint</param>
        /// <exception cref="XPRMException">Unloaded Model or location belongs to a different model or XPRMdbg_setbrk returned an error</exception>
        public void SetBreakpoint(XPRMLocation l) {
            if(model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }

            // Locations are compared by native handle, so a location from another model, or
            // another wrapper of it, is rejected.
            if(l.Model.Reference != Reference)
                throw new XPRMException("Location does not belong to this model.");
            if(DllImports.XPRMdbg_setbrkp(Reference, l.LineIndex) != 0)
                throw new XPRMException("XPRMdbg_setbrkp returned error code - Are parameters correct?  Was model compiled with -G?");
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Clear breakpoint at location <tt>l</tt>.
        /// </summary>
        /// <param name="l">The location where to clear the breakpoint</param>
        /// <exception cref="XPRMException">Unloaded Model or location belongs to different model or XPRMdbg_clearbrk returned error</exception>
        public void ClearBreakpoint(XPRMLocation l) {
            if(model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }

            if(l.Model.Reference != Reference)
                throw new XPRMException("Location does not belong to this model.");
            if(DllImports.XPRMdbg_clearbrkp(Reference, l.LineIndex) != 0)
                throw new XPRMException("XPRMdbg_clearbrkp returned error code - are parameters correct?");
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Clear all breakpoints in the model.
        /// </summary>
        /// <exception cref="XPRMException">Model unloaded or XPRMdbg_clearbrkp returned an error</exception>
        public void ClearAllBreakpoints() {
            if(model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }

            // Line index -1 means every breakpoint in the model.
            if(DllImports.XPRMdbg_clearbrkp(Reference, -1) != 0)
                throw new XPRMException("XPRMdbg_clearbrkp returned error code - are parameters correct?");
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Set the call stack level on which subsequent backtrace
        /// operations should work.
        /// </summary>
        /// <param name="level">Stack level</param>
        /// <returns>The line after the last line where execution halted on the stack level originally set, or null if not applicable.</returns>
        public XPRMLocation SetStackFrame(int level) {
            int lindex=DllImports.XPRMdbg_setstacklev(Reference, level);
            System.GC.KeepAlive(this);
            // Non-positive indices mean no location applies, so null is returned.
            if(lindex>0)
                return new XPRMLocation(this, lindex);
            return null;
        }

        /// <summary>
        /// Get the location for the specified line index.
        /// </summary>
        /// <param name="lindex">The line index</param>
        /// <returns>The requested location</returns>
        /// <exception cref="XPRMException">Not a valid index, or unloaded model</exception>
        public XPRMLocation GetLocation(int lindex) {
            if(model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }

            if(lindex>=0 && lindex<=LastLineIndex)
                return new XPRMLocation(this, lindex);

            throw new XPRMException("Invalid line index - must be between 0 and "+LastLineIndex);
        }

        /// <summary>
        /// Get the last line index in this model - when used for
        /// locations, this provides us all locations
        /// (LastLineIndex+1 could be used as last line index
        /// to request all subsequent breakpoints).
        /// </summary>
        /// <exception cref="XPRMException">Model unloaded or XPRMdbg_getnblndx returned an error</exception>
        public int LastLineIndex {
            get {
                if(model == DllImports.NULL) {
                    throw new XPRMException("Model has been unloaded.");
                }

                int lastlindex=DllImports.XPRMdbg_getnblndx(model);
                System.GC.KeepAlive(this);
                // Negative values are passed through unchanged; otherwise the count becomes the
                // last valid index, e.g. a count of 10 gives index 9.
                if(lastlindex<0)
                    return lastlindex;
                return lastlindex-1;
            }
        }

        /// <summary>
        /// If the model is running, stop it - otherwise do
        /// nothing.  When the model actually stops, the
        /// <tt>vmstat_stopped</tt> status value will be set,
        /// see {@link #ExecStatus}.
        /// </summary>
        /// <exception cref="XPRMException">Model unloaded</exception>
        public void Stop() {
            if (model == DllImports.NULL)
                throw new XPRMException("Model has been unloaded.");
            DllImports.XPRMstoprunmod(model);
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Check if the model is running.
        /// </summary>
        /// <remarks>Always disregard debugger settings (if/if-not suspended).</remarks>
        /// <returns>True iff running, false otherwise</returns>
        public bool IsRunning {
            get { 
                if(model == DllImports.NULL) {
                    throw new XPRMException("Model has been unloaded.");
                }
                try {
                    // Any value other than 1 counts as not running.
                    return DllImports.XPRMisrunmod(model)==1;
                } finally {
                    System.GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Reset state: execution status is reset to
        /// <tt>vmstat_initial</tt>, execution return code is reset to 0.
        /// This removes all internal locks on the model and is useful for
        /// situations where an internal value has changed during execution.
        /// <p>Note: Does not reset the values of the global data requirements
        /// or imported global parameters/variables.</p>
        /// </summary>
        /// <exception cref="XPRMException">Model unloaded or model is running</exception>
        public void Reset() {
            if(model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }

            if(IsRunning) {
                throw new XPRMException("Cannot reset model currently running");
            }

            // Only ExecParams is cleared locally; bindings and bound stream names stay as they
            // are.
            DllImports.XPRMresetmod(model);
            execStatus=XPRMRunResult.RT_OK;
            result=0;
            ExecParams="";
            System.GC.KeepAlive(this);
        }

        /// <summary>The execution return code (<tt>exit(<i>value</i>)</tt>).</summary>
        /// <remarks>
        /// The semantics is identical to that of UNIX return codes: 0
        /// commonly denotes successful execution, other non-zero values
        /// denote failure.
        /// <p><b>Note:</b> 
        /// on certain UNIX implementations there may be only the lower 8 bits of
        /// the return code available, values outside the range 0-255 may be
        /// misinterpreted as success. </p>
        /// <p>The value of this property is the last value stored by
        /// a call to "<tt>exit(<i>n</i>)</tt>" in the Mosel code. </p>
        /// </remarks>
        public int ExitCode { get { return result; } }

        /// <summary>
        /// <i>Alias for ExitCode</i>
        /// </summary>
        [Obsolete("use ExitCode instead")]
        public int Result { get { return result; } }

        /// <summary>The execution status of the last execution request.</summary>
        public XPRMRunResult ExecStatus { get { return execStatus; } }


        /// <summary>
        /// The status of the problem in the model. This is only meaningful for the
        /// main problem.
        /// </summary>
        /// <exception cref="XPRMException">Model unloaded</exception>
        public XPRMProblemStatus ProblemStatus { get {
            if (model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }
            try {
                // Mask 14 keeps bits 1-3 (the status); bit 0 (solution available) and bits 4-5
                // (validity) are used by the next two properties.
                return (XPRMProblemStatus)(DllImports.XPRMgetprobstat(model) & 14);
            } finally {
                System.GC.KeepAlive(this);
            }
        } }

        /// <summary>
        /// Is a solution available for the identifier selected with
        /// XPRMselectprob(s)?
        /// </summary>
        /// <remarks>This is only meaningful for the
        /// main problem.</remarks>
        /// <exception cref="XPRMException">Model unloaded</exception>
        public bool SolutionAvailable { get {
            if (model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }
            try {
                return (DllImports.XPRMgetprobstat(model) & DllImports.XPRM_PBSOL) != 0;
            } finally {
                System.GC.KeepAlive(this);
            }
        } }

        /// <summary>
        /// Is the problem (for the identifier selected with XPRMselectprob(s))
        /// not known to be faulty?
        /// </summary>
        /// <remarks> Any situation not known to be faulty at present.
        /// <p>This is only meaningful for the
        /// main problem.</p></remarks>
        /// <exception cref="XPRMException">Model unloaded</exception>
        public bool ProblemIsValid { get {
            if (model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }
            try {
                // Valid when neither bit 4 nor bit 5 (mask 48) is set.
                return (DllImports.XPRMgetprobstat(model) & 48) == 0;
            } finally {
                System.GC.KeepAlive(this);
            }
        } }

        /// <summary>
        /// The objective function value for the solution of the problem in the
        /// model for the identifier selected with XPRMselectprob(s).
        /// Result undefined if no solution available.
        /// </summary>
        /// <remarks>This is only meaningful for the main problem.</remarks>
        /// <exception cref="XPRMException">Model unloaded</exception>
        public double ObjectiveValue { get {
            if (model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }
            try {
                return DllImports.XPRMgetobjval(model);
            } finally {
                System.GC.KeepAlive(this);
            }
        } }

        /// <summary>
        /// The name of the module.
        /// </summary>
        /// <exception cref="XPRMException">Model unloaded</exception>
        public String Name { get {
            if(model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }
            DllImports.XPRMalltypes p;
            if(DllImports.XPRMgetmodprop(model, DllImports.XPRM_PROP_NAME, out p)!=0) {
                throw new XPRMException("Unexpected failure getting information using XPRMgetmodprop");
            }
            System.GC.KeepAlive(this);
            return p.GetString();
        } }

        /// <summary>
        /// Any comment text included by the system
        /// when compiling.
        /// </summary>
        /// <exception cref="XPRMException">Model unloaded</exception>
        public string SysComment { get {
            if(model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }
            DllImports.XPRMalltypes p;
            if(DllImports.XPRMgetmodprop(model, DllImports.XPRM_PROP_SYSCOM, out p)!=0) {
                throw new XPRMException("Unexpected failure getting information using XPRMgetmodprop");
            }
            System.GC.KeepAlive(this);
            return p.GetString();
        } }

        /// <summary>
        /// Get the comment text included by
        /// the user in the Mosel program.
        /// </summary>
        /// <exception cref="XPRMException">Model unloaded</exception>
        public string UserComment { get {
            if(model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }
            DllImports.XPRMalltypes p;
            if(DllImports.XPRMgetmodprop(model, DllImports.XPRM_PROP_USRCOM, out p)!=0) {
                throw new XPRMException("Unexpected failure getting information using XPRMgetmodprop");
            }
            System.GC.KeepAlive(this);
            return p.GetString();
        } }

        /// <summary>
        /// The BIM number.
        /// </summary>
        /// <exception cref="XPRMException">Model unloaded</exception>
        public int Number { get {
            if(model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }
            DllImports.XPRMalltypes p;
            if(DllImports.XPRMgetmodprop(model, DllImports.XPRM_PROP_ID, out p)!=0) {
                throw new XPRMException("Unexpected failure getting information using XPRMgetmodprop");
            }
            System.GC.KeepAlive(this);
            return p.integer;
        } }

        /// <summary>
        /// The size of the module in bytes.
        /// </summary>
        /// <exception cref="XPRMException">Model unloaded</exception>
        public ulong Size { get {
            if(model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }
            DllImports.XPRMalltypes p;
            if(DllImports.XPRMgetmodprop(model, DllImports.XPRM_PROP_SIZE, out p)!=0) {
                throw new XPRMException("Unexpected failure getting information using XPRMgetmodprop");
            }
            System.GC.KeepAlive(this);
            return (ulong)p.size;
        } }

        /// <summary>
        /// The last modification date of the module.
        /// </summary>
        /// <exception cref="XPRMException">Model unloaded</exception>
        public System.DateTime Date { get {
            if(model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }
            DllImports.XPRMalltypes p;
            if(DllImports.XPRMgetmodprop(model, DllImports.XPRM_PROP_DATE, out p)!=0) {
                throw new XPRMException("Unexpected failure getting information using XPRMgetmodprop");
            }
            System.GC.KeepAlive(this);
            // The date is read as seconds since 1970-01-01 and produces a DateTime of
            // unspecified kind.
            DateTime datezero=new DateTime(1970, 1, 1);
            return datezero.AddSeconds((ulong)p.size);
        } }

        /// <summary>
        /// Provides access to module internal objects (procedures, globals, variables, communication things etc.)
        /// </summary>
        /// <exception cref="XPRMException">Model unloaded</exception>
        public XPRMIdentifiers Identifiers { get {
            if(model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }
            return new XPRMIdentifiersOfModel(this);
        } }

        /// <summary>
        /// Find the object with name <tt>name</tt> in the module and return a query on
        /// it.  You need to look at the derived objects for Find functions that
        /// avoid the need to cast the return value.
        /// </summary>
        /// <param name="name">The name of an object in the module</param>
        /// <returns>An object describing the requested identifier</returns>
        /// <exception cref="XPRMException">Unloaded Model or unknown ident name or an error while converting value</exception>
        public XPRMIdentifier FindIdentifier(String name) {
            XPRMIdentifier ident=TryFindIdentifier(name);
            if(ident==null) {
                throw new XPRMException("Unknown ident "+name);
            }
            return ident;
        }

        /// <summary>
        /// Find the object with name <tt>name</tt> in the module and return a query on
        /// it.  You need to look at the derived objects for Find functions that
        /// avoid the need to cast the return value.  (Internal call that returns null for an unknown name.)
        /// </summary>
        /// <param name="name">The name of an object in the module</param>
        /// <returns>An object describing the requested identifier</returns>
        internal XPRMIdentifier TryFindIdentifier(String name) {
            if(model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }
            DllImports.XPRMalltypes p;
            int typecode=DllImports.XPRMfindident(model, name, out p);
            System.GC.KeepAlive(this);
            // Type code 0 means the name is unknown; FindIdentifier turns this into an exception.
            if(typecode==0)
                return null;

            switch(DllImports.XPRM_STR(typecode)) {
                case XPRMVarStruct.PROC: {
                    return new XPRMProcedure(this, typecode, p.proc, name);
                }
                case XPRMVarStruct.MEM: {
                    return new XPRMMemBlock(this, name, typecode, p.memblk);
                }
                case XPRMVarStruct.NTYP: {
                    // Most of the parts of native types are already known -
                    // only read the flags to know about restrictions
                    // (e.g. because of licence issues) that the module has on this
                    // type.
                    DllImports.XPRMalltypes prop;
                    // Property 1 of a native type gives its restriction flags.
                    if(DllImports.XPRMgettypeprop(Reference, (int)DllImports.XPRM_TYP(typecode),
                        1, out prop)==0) {
                        return new XPRMNativeType(this, name, (int)(DllImports.XPRM_TYP(typecode)), prop.integer);
                    }
                    else {
                        throw new Exception("Error requesting extended type properties for '" 
                            + name + "' (typecode="+typecode+")");
                    }
                }
                default: {
                    try {
                        return (XPRMIdentifier)XPRMValue.MakeValue(this, name, typecode, p);
                    }
                    catch(Exception e) {
                        throw new XPRMException("Error wrapping identifier '" + name
                            + "': " + e.Message + ", str=" + DllImports.XPRM_STR(typecode)
                            + ",typ=" + DllImports.XPRM_TYP(typecode));
                    }
                }
            }
        }

        /// <summary>
        /// Get the type code of the base type <tt>typenme</tt> in the module
        /// (for later <tt>expand</tt>).
        /// </summary>
        /// <param name="typenme">A typename to access</param>
        /// <returns>An element of the enumeration XPRMVarType corresponding to the named type</returns>
        /// <exception cref="XPRMException">Model unloaded or unknown typename</exception>
        public XPRMVarType FindTypeCode(String typenme) {
            if(model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }
            int t=DllImports.XPRMfindtypecode(model, typenme);
            System.GC.KeepAlive(this);
            if(t<0)
                throw new XPRMException("Unknown typename " + typenme);
            return (XPRMVarType)t;
        }

        /// <summary>
        /// Provides access to the set of parameters that may be set by binding
        /// globals in the module.
        /// </summary>
        public XPRMParameters Parameters { get { return new XPRMParametersOfModel(this); } }

        /// <summary>
        /// Retrieve a set of annotations that match the given prefix and optionally some
        /// specific identifier.
        /// </summary>
        /// <param name="prefix">An annotation might only be returned if it starts with this prefix</param>
        /// <returns>All annotations for the identifier that pass the sieve</returns>
        public XPRMAnnotations GetAnnotations(string prefix)
        {
            return GetAnnotations((string)null, prefix);
        }

        /// <summary>
        /// Retrieve a set of annotations that match the given prefix and optionally some
        /// specific identifier.
        /// </summary>
        /// <param name="ident">The object for which to return annotations</param>
        /// <param name="prefix">An annotation will only be returned if it starts with this prefix</param>
        /// <returns>All annotations for the identifier that pass the sieve</returns>
        public XPRMAnnotations GetAnnotations(XPRMIdentifier ident, string prefix)
        {
            return GetAnnotations(ident.Name, prefix);
        }

        /// <summary>
        /// Retrieve a set of annotations that match the given prefix and optionally some
        /// specific identifier.
        /// </summary>
        /// <param name="ident">The name of a module object for which to return annotations</param>
        /// <param name="prefix">An annotation will only be returned if it starts with this prefix</param>
        /// <returns>All annotations for the identifier that pass the sieve</returns>
        public XPRMAnnotations GetAnnotations(string ident, string prefix)
        {
            // The first call, with no buffer, returns the number of strings; there are two per
            // annotation (name, value), so n is the number of pairs.
            int n=DllImports.XPRMgetannotations(model, ident, prefix, null, 0)/2;
            // The buffer holds name and value pointers alternately, so pair i is at 2i and 2i+1.
            IntPtr[] ptrs=new IntPtr[2*n];
            DllImports.XPRMgetannotations(model, ident, prefix, ptrs, 2*n);
            System.GC.KeepAlive(this);

            string[] annos = AsUtf8.fromUtf8(ptrs);
            return new XPRMAnnotations(System.Linq.Enumerable.Range(0, n)
                .Select(i => new XPRMAnnotation(annos[i*2], annos[i*2+1])).ToArray());
        }

		/// <summary>
		/// This returns all identifiers that have annotations.
		/// </summary>
		/// <returns>List of annotated identifiers</returns>
		public XPRMIdentifiers AnnotatedIdentifiers
		{
			get
			{
				if (model == DllImports.NULL) 
				{
					throw new XPRMException("Model has been unloaded.");
				}
				return new XPRMAnnotatedIdentifiersOfModel(this);
			}
		}

        /// <summary>
        /// Export the current problem to a file.
        /// </summary>
        /// <param name="options">as passed to the exportprob Mosel function</param>
        /// <param name="filename">The name of the file to store exported problem into</param>
        /// <exception cref="XPRMException">Unloaded Model or error in XPRMexportprob</exception>
        public void ExportProblem(String options, String filename) {
            if(model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }

            int r=DllImports.XPRMexportprob(model, options, filename, DllImports.XPRM_KEEPOBJ);
            System.GC.KeepAlive(this);
            // Codes 11 and 13 have their own messages; any other non-zero code is reported as a
            // number.
            if(r==11)
                throw new XPRMException("Unable to export problem - no problem available");
            if(r==13)
                throw new XPRMException("Unable to export problem - I/O error");
            if(r!=0)
                throw new XPRMException("Unable to export problem - XPRMexportprob returned unknown value " + r);
        }

        /// <summary>
        /// Redirect the standard streams to/from files/strings.  
        /// The values of the three parameters are the strings <tt>""</tt> for null
        /// (standard stream name from DSO is used), <tt>"-"</tt> for terminal, the name
        /// of a file or one of the special names <tt>"#null"</tt>, <tt>#int</tt>, <tt>#long</tt>, <tt>#real</tt> or the
        /// name of a bound stream (e.g. "dotnet:name"). 
        /// <p/>
        /// If an external file is opened, it is always
        /// truncated and will be closed (if necessary) during
        /// garbage collection; the file buffer is always flushes (if necessary).
        /// </summary>
        /// <param name="wmd">A value from the enumeration XPRMStreamType</param>
        /// <param name="filename">A file name suitable for entry into a Mosel model</param>
        /// <exception cref="XPRMException">Unloaded Model or XPRMsetdefstream returned an error</exception>
        public void SetDefaultStream(XPRMStreamType wmd, string filename) {
            if(model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }

            if(DllImports.XPRMsetdefstream(model, (int)wmd, filename)!=0)
                throw new XPRMException("Unable to set default stream " + wmd +
                    " to '" + filename + "'");
            System.GC.KeepAlive(this);
        }
        
        /// <summary>
        /// Bind the TextWriter stream <tt>stream</tt> as the stream <tt>wmd</tt> to the module.
        /// This function calls the XPRM method <tt>setdefstream</tt>.
        /// </summary>
        /// <param name="wmd">A value from the enumeration XPRMStreamType</param>
        /// <param name="stream">A text writer stream to bind</param>
        public void SetDefaultStream(XPRMStreamType wmd, System.IO.TextWriter stream) {
            if(model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }

            // The name includes the native handle value and stream kind, so each model and stream
            // has one name; rebinding the same kind reuses it.
            String bindName = string.Format("com.torlemex.XPRM.model-{0}-{1}-stream",
                             model, wmd);
            // Recorded so Dispose can unbind it from the environment.
            PrivateBoundNames.Add(bindName);
            XPRM.GetXPRM(this).Bind(bindName, stream);
            String mosname = "dotnet:" + bindName;

            // The bound stream is named to the runtime through the dotnet: prefix.
            if(DllImports.XPRMsetdefstream(model, (int)wmd, mosname)!=0)
                throw new XPRMException("Unable to set default stream " + wmd +
                    " to '" + mosname + "'");
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Bind the TextReader stream <tt>stream</tt> as the stream <tt>wmd</tt> to the module.
        /// This function calls the XPRM method <tt>setdefstream</tt>.
        /// </summary>
        /// <param name="wmd">A value from the enumeration XPRMStreamType</param>
        /// <param name="stream">A text reader stream to bind</param>
        public void SetDefaultStream(XPRMStreamType wmd, System.IO.TextReader stream) {
            if(model == DllImports.NULL) {
                throw new XPRMException("Model has been unloaded.");
            }

            String bindName = string.Format("com.torlemex.XPRM.model-{0}-{1}-stream",
                             model, wmd);
            PrivateBoundNames.Add(bindName);
            XPRM.GetXPRM(this).Bind(bindName, stream);
            String mosname = "dotnet:" + bindName;

            if(DllImports.XPRMsetdefstream(model, (int)wmd, mosname)!=0)
                throw new XPRMException("Unable to set default stream " + wmd +
                    " to '" + mosname + "'");
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Set the default stream to the main problem.
		/// </summary>
		/// <exception cref="XPRMException">Failed to select problem</exception>
        public void SelectMainProblem()
        {
            // Type code 0 with a null reference selects the main problem.
            if (DllImports.XPRMselectprob(model, 0, IntPtr.Zero) != 0) {
                throw new XPRMException("Failed to select problem");
            }
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Set the default stream to the problem identifier prob.
        /// If null, the main problem is selected.
		/// </summary>
		/// <param name="prob">The problem to select</param>
		/// <exception cref="XPRMException">Failed to select problem</exception>
        public void SelectProblem(XPRMProblem prob)
        {
            if (prob == null) {
                SelectMainProblem();
                return;
            }

            if (DllImports.XPRMselectprob(model, (int)prob.TypeCode, prob.Reference)
                    != 0)
                throw new XPRMException("Failed to select problem");
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Set the default stream to the external problem
        /// identifier prob.
        /// If null, the main problem is selected.
		/// </summary>
		/// <param name="prob">The problem to select</param>
		/// <exception cref="XPRMException">Failed to select problem</exception>
        public void SelectProblem(XPRMExternal prob)
        {
            if (prob == null) {
                SelectMainProblem();
                return;
            }

            if (DllImports.XPRMselectprob(model, (int)prob.TypeCode, prob.Reference)
                    != 0)
                throw new XPRMException("Failed to select problem");
            System.GC.KeepAlive(this);
        }
    }
}
