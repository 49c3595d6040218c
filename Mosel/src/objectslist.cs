/*
 * Exposes native Mosel enumerations (identifiers, constants, native types, procedures, I/O
 * drivers, modules, parameters and problem components) as read-only .NET lists. The base class
 * fills its backing ArrayList on first access by calling the subclass's PopulateList, which walks
 * a native iterator until it signals the end. All later reads use that cached snapshot. Named
 * subclasses add lookup by name, mostly a linear scan of the snapshot, and typed indexers that
 * cast the base result. Every PopulateList calls GC.KeepAlive(Model) so the owning model stays
 * reachable while its native reference is in use.
 */
namespace Mosel
{
    using System;
    using System.Collections;

    /**
       Base class of all list-style objects which aggregate objects in a Mosel program.
    */
    public abstract class XPRMObjectsList : XPRMObjectBase, ICollection, IList
    {
        /**
           Whether the list is static. Always true: all evaluations of the
           list produce the same items.
        */
        [Obsolete("XPRMObjectsList data is now always static.")]
        public bool IsStatic { get { return true; } }

        /**
           Has no effect, as the list data is always static.
        */
        [Obsolete("XPRMObjectsList data is now always static.")]
        public void MakeStatic() {}




        /// <summary>
        /// The list is built in a local and assigned only after PopulateList returns. If population
        /// throws, lst stays null and the next access retries instead of caching a partial list.
        /// </summary>
        internal ArrayList DataList {
            get {
                if (lst==null) {
                    ArrayList l=new ArrayList();
                    PopulateList(l);
                    lst=l;
                }
                return lst;
            }
        }
        

        /// <summary>
        /// Null until DataList is first read and never rebuilt after that, so later changes on the
        /// native side are not reflected.
        /// </summary>
        private ArrayList lst;


        /// <summary>
        /// Implementations append items in native iteration order. This runs once per successful
        /// population.
        /// </summary>
        internal abstract void PopulateList(IList lst);


        internal XPRMObjectsList(XPRMObject owner): base(owner)
        {
            lst=null;
        }


        public IEnumerator GetEnumerator() { return DataList.GetEnumerator(); }


        /// <summary>
        /// Reads come from the snapshot, so an out-of-range index throws
        /// ArgumentOutOfRangeException from the ArrayList.
        /// </summary>
        public object this[int i] { get { return DataList[i]; } set { throw new NotSupportedException("Collection is read-only"); } }


        public bool IsFixedSize { get { return true; } }


        public bool IsReadOnly { get { return true; } }


        public int Count { get { return DataList.Count; } }


        /// <summary>
        /// Both delegate to the snapshot and so force population.
        /// </summary>
        public bool IsSynchronized { get { return DataList.IsSynchronized; } }


        public object SyncRoot { get { return DataList.SyncRoot; } }


        public void CopyTo(Array array, int index) { DataList.CopyTo(array, index); }


        public int Add(object o) { 
            throw new NotSupportedException("Collection is read-only");
        }


        public void Insert(int i, object o) { 
            throw new NotSupportedException("Collection is read-only");
        }


        public void Clear() { 
            throw new NotSupportedException("Collection is read-only");
        }


        /// <summary>
        /// Contains and IndexOf throw instead of searching, so callers must enumerate the list or
        /// use a name indexer.
        /// </summary>
        public bool Contains(object o) {
            throw new NotSupportedException("Contains(object) method not supported on XPRMObjectsList collections");
        }


        public int IndexOf(object o) {
            throw new NotSupportedException("IndexOf(object) method not supported on XPRMObjectsList collections");
        }


        public void Remove(object o) {
            throw new NotSupportedException("Collection is read-only");
        }


        public void RemoveAt(int i) {
            throw new NotSupportedException("Collection is read-only");
        }


    }


    /**
       This class represents aggregations of named language objects in Mosel.
       It extends XPRMObjectsList with name-indexing.
     */
    public abstract class XPRMNamedObjectsList: XPRMObjectsList
    {
        internal XPRMNamedObjectsList(XPRMObject owner): base(owner) {}

        /// <summary>
        /// Hides the object indexer with a typed one. The cast throws InvalidCastException if an
        /// item is not XPRMNamed.
        /// </summary>
        public virtual  XPRMNamed this[int i] { get { return (XPRMNamed)base[i]; } }
        

        /// <summary>
        /// Scans with string.Equals, an ordinal case-sensitive comparison, so the first item with a
        /// matching name wins. A null name throws NullReferenceException, and no match throws
        /// XPRMNotFoundException.
        /// </summary>
        public virtual object this[string name] {
            get {
                foreach (XPRMNamed o in this)
                    if (name.Equals(o.Name))
                        return o;
                throw new XPRMNotFoundException("Cannot find item '"+name+"'");
            }
        }
    }


    /**
       Superclass of XPRMIdentifiersOfModel, XPRMAnnotatedIdentifiersOfModel.
     */
    public abstract class XPRMIdentifiers: XPRMNamedObjectsList
    {
        internal XPRMIdentifiers(XPRMObject owner): base(owner) {}

        /// <summary>
        /// Typed views over the base indexers. Name lookup still uses the linear scan unless a
        /// subclass overrides it.
        /// </summary>
        public new virtual XPRMIdentifier this[int i] { get { return (XPRMIdentifier)base[i]; } }

        public new virtual XPRMIdentifier this[string name] { get { return (XPRMIdentifier)base[name]; } }
    }


    /**
       Aggregation of all identifiers of a model.
     */
    class XPRMIdentifiersOfModel: XPRMIdentifiers
    {
        internal XPRMIdentifiersOfModel(XPRMModel m) : base(m) { }
        /// <summary>
        /// The handle is the native cursor, passed by ref. The loop ends when the iterator returns
        /// null or an empty name, and each name is resolved through Model.FindIdentifier.
        /// </summary>
        internal override void PopulateList(IList lst)
        {
            IntPtr handle=IntPtr.Zero;
            string name;
            while(null!=(name=DllImports.XPRMgetnextident(Model.Reference, ref handle)) && name.Length>0) {
                lst.Add(Model.FindIdentifier(name));
            }
            GC.KeepAlive(Model);
        }

        /// <summary>
        /// Asks the model directly, so a lookup by name neither scans nor populates the snapshot.
        /// </summary>
        public override XPRMIdentifier this[string name] { get { return Model.FindIdentifier(name); } }
    }


    /**
       Aggregation of all annotated identifiers of a model.
     */
    class XPRMAnnotatedIdentifiersOfModel: XPRMIdentifiers
    {
        internal XPRMAnnotatedIdentifiersOfModel(XPRMModel m) : base(m) { }
        /// <summary>
        /// Names the model cannot resolve are added as a string constant with value "STRIPPED", so
        /// the list keeps one entry per annotated name.
        /// </summary>
        internal override void PopulateList(IList lst)
        {
            IntPtr handle=IntPtr.Zero;
            string name;
            while(null!=(name=DllImports.XPRMgetnextanident(Model.Reference, ref handle)) && name.Length>0) {
                XPRMIdentifier ident=Model.TryFindIdentifier(name);
                if (ident==null)
                    ident=new XPRMConstantString(Model, name, "STRIPPED");
                lst.Add(ident);
                GC.KeepAlive(Model);
            }
        }
    }


    /**
       Superclass of XPRMConstantsOfModule.
     */
    public abstract class XPRMConstants: XPRMIdentifiers 
    {
        internal XPRMConstants(XPRMObject owner): base(owner) { }

        public new virtual XPRMConstant this[int i] { get { return (XPRMConstant)base[i]; } }

        public new virtual XPRMConstant this[string name] { get { return (XPRMConstant)base[name]; } }
    }


    /**
       Aggregation of all constants of a module.
     */
    class XPRMConstantsOfModule: XPRMConstants
    {
        internal XPRMConstantsOfModule(XPRMModule dso): base(dso) { this.dso=dso; }
        /// <summary>
        /// Each call takes the previous handle and returns the next, with IntPtr.Zero marking the
        /// end. The name, type and value outputs become a value object owned by the module.
        /// </summary>
        internal override void PopulateList(IList lst)
        {
            IntPtr handle=IntPtr.Zero;
            string name;
            int type;
            DllImports.XPRMalltypes value;
            while(IntPtr.Zero!=(handle=DllImports.XPRMgetnextdsoconst(
                            dso.Reference, handle, out name,
                            out type, out value)))
            {
                lst.Add(XPRMValue.MakeValue(dso, name, type, value));
            }
            GC.KeepAlive(Model);
        }

        XPRMModule dso;
    }



    /**
       This class represents all native types of a module.
     */
    public class XPRMNativeTypes: XPRMIdentifiers
    {
        internal XPRMNativeTypes(XPRMModule dso) : base(dso) { this.dso=dso; }
        /// <summary>
        /// Type codes are looked up only when the list has a model; otherwise -1 is stored. The
        /// unsigned meta flags are cast to int.
        /// </summary>
        internal override void PopulateList(IList lst)
        {
            IntPtr handle=IntPtr.Zero;
            string typename;
            uint meta;
            while(IntPtr.Zero!=(handle=DllImports.XPRMgetnextdsotype(
                            dso.Reference, handle, out typename,
                            out meta)))
            {
                int typecode= -1;
                if (Model!=null)
                    typecode=DllImports.XPRMfindtypecode(Model.Reference, typename);
                lst.Add(new XPRMNativeType(dso, typename, typecode, (int)meta));
            }
            GC.KeepAlive(Model);
        }

        XPRMModule dso;
    }


    /**
       Abstract superclass of XPRMProceduresOfModule.
     */
    public abstract class XPRMProcedures: XPRMIdentifiers 
    {
        internal XPRMProcedures(XPRMObject owner): base(owner) { }

        public new virtual XPRMProcedure this[int i] { get { return (XPRMProcedure)base[i]; } }

        public new virtual XPRMProcedure this[string name] { get { return (XPRMProcedure)base[name]; } }
    }


    /**
       List of procedures of a module.
     */
    class XPRMProceduresOfModule: XPRMProcedures
    {
        internal XPRMProceduresOfModule(XPRMModule dso): base(dso) { this.dso=dso; }

        /// <summary>
        /// Each entry carries the parameter count, parameter type string and return type exactly as
        /// the native iterator reports them.
        /// </summary>
        internal override void PopulateList(IList lst)
        {
            IntPtr idp=IntPtr.Zero;
            string name, partyp;
            int returnType, nbpar;
            while(IntPtr.Zero!=(idp=DllImports.XPRMgetnextdsoproc(dso.Reference,
                            idp, out name, out partyp, out nbpar, out returnType)))
            {
                lst.Add(new XPRMProcedure(dso, returnType, name, nbpar, partyp));
            }
            GC.KeepAlive(Model);
        }

        XPRMModule dso;
    }


    /**
        List of IO drivers.
    */
    public class XPRMIODrivers: XPRMIdentifiers
    {
        internal XPRMIODrivers(XPRM xprm) : base(xprm) { dso=null; }
        internal XPRMIODrivers(XPRMModule dso) : base(dso) { this.dso=dso; }
        /// <summary>
        /// The driver iterator is global. For a module's list, drivers reporting a different module
        /// name (or none) are skipped. Without a module, every driver is kept and owned by this
        /// list's Owner.
        /// </summary>
        internal override void PopulateList(IList lst)
        {
            string oname=dso==null? null: dso.Name;
            IntPtr handle=IntPtr.Zero;
            string name, module, title;
            while (IntPtr.Zero!=(handle=DllImports.XPRMgetnextiodrv(handle, 
                            out name, out module, out title)))
            {
                if (dso!=null && !oname.Equals(module))
                    continue;
                lst.Add(new XPRMIODriver(module, name, title, dso==null? Owner: dso));
            }
            GC.KeepAlive(Model);
        }

        public new XPRMIODriver this[int i] { get { return (XPRMIODriver)base[i]; } }

        public new XPRMIODriver this[string name] { get { return (XPRMIODriver)base[name]; } }

        XPRMModule dso;
    }


    /**
        List of modules of an XPRM instance.
    */
    public class XPRMModules: XPRMNamedObjectsList
    {
        internal XPRMModules(XPRMObject owner) : base(owner) { }

        public new XPRMModule this[int i] { get { return (XPRMModule)base[i]; } }

        /// <summary>
        /// Name lookup goes through the XPRM instance's FindModule, while integer indexing reads
        /// the snapshot.
        /// </summary>
        public new virtual XPRMModule this[string name] { get { return XPRM.GetXPRM(Owner).FindModule(name); } }

        /// <summary>
        /// Each native handle becomes a new XPRMModule owned by this list's owner.
        /// </summary>
        internal override void PopulateList(IList lst)
        {
            IntPtr handle=IntPtr.Zero;
            while(IntPtr.Zero!=(handle=DllImports.XPRMgetnextdso(handle)))
            {
                lst.Add(new XPRMModule(handle, Owner));
            }
            GC.KeepAlive(Model);
        }
    }


    /**
       Superclass of XPRMParametersOfModule, XPRMParametersOfModel.
     */
    public abstract class XPRMParameters: XPRMNamedObjectsList
    {
        internal XPRMParameters(XPRMObject owner): base(owner) { }

        public new virtual XPRMParameter this[int i] { get { return (XPRMParameter)base[i]; } }

        /// <summary>
        /// Same scan rules as the named base indexer. The foreach cast throws InvalidCastException
        /// if an item is not a parameter.
        /// </summary>
        public new virtual XPRMParameter this[string name] {
            get {
                foreach (XPRMParameter o in this)
                    if (name.Equals(o.Name))
                        return o;
                throw new XPRMNotFoundException("Cannot find item '"+name+"'");
            }
        }
    }
    

    /**
       Aggregation of all parameters of a module.
     */
    class XPRMParametersOfModule: XPRMParameters
    {
        internal XPRMParametersOfModule(XPRMModule dso): base(dso) { this.dso=dso; }
        /// <summary>
        /// Each parameter keeps the name, description and type reported for the module.
        /// </summary>
        internal override void PopulateList(IList lst)
        {
            IntPtr handle=IntPtr.Zero;
            string name, desc;
            int type;
            while(IntPtr.Zero!=(handle=DllImports.XPRMgetnextdsoparam(dso.Reference,
                            handle, out name, out desc, out type)))
            {
                lst.Add(new XPRMDParameter(dso, name, desc, type));
            }
            GC.KeepAlive(Model);
        }

        XPRMModule dso;
    }


    /**
       Aggregation of all parameters of a model.
     */
    class XPRMParametersOfModel: XPRMParameters
    {
        internal XPRMParametersOfModel(XPRMModel mod) : base(mod) { }
        /// <summary>
        /// The loop stops when the name is null or the iterator sets the handle back to
        /// IntPtr.Zero. A name returned together with a zero handle is therefore not added.
        /// </summary>
        internal override void PopulateList(IList lst)
        {
            IntPtr handle=IntPtr.Zero;
            string name;
            while(null!=(name=DllImports.XPRMgetnextparam(Model.Reference,
                            ref handle)) && handle!=IntPtr.Zero)
            {
                lst.Add(new XPRMMParameter(Model, name));
            }
            GC.KeepAlive(Model);
        }
    }


    /**
       Aggregation of the component types of a problem type.
     */
    public class XPRMProblemComponents: XPRMObjectsList
    {
        internal XPRMProblemComponents(XPRMProblem p): this(p.Model, (int)p.TypeCode) { }
        /// <summary>
        /// typecode is the problem type whose components are enumerated.
        /// </summary>
        internal XPRMProblemComponents(XPRMModel m, int typecode) : base(m) { this.typecode=typecode; }
        internal override void PopulateList(IList lst)
        {
            IntPtr handle=IntPtr.Zero;
            int type;
            while(IntPtr.Zero!=(handle=DllImports.XPRMgetnextpbcomp(Model.Reference,
                            handle, typecode, out type)))
            {
                XPRMNativeType nt;
                // A component type of 0 becomes an "mpproblem" entry with this list's own type
                // code and the fixed flags value 611.
                if (type==0)
                  nt=new XPRMNativeType(Model, "mpproblem", typecode, 611);
                else {
                    DllImports.XPRMalltypes nameProp, flagsProp;
                    // XPRM_TYP(type) is used for the property lookups, while the unmodified type
                    // is stored in the result. Property 1 supplies the flags.
                    DllImports.XPRMgettypeprop(Model.Reference, (int)DllImports.XPRM_TYP(type), DllImports.XPRM_TPROP_NAME, out nameProp);
                    DllImports.XPRMgettypeprop(Model.Reference, (int)DllImports.XPRM_TYP(type), 1, out flagsProp);
                    nt=new XPRMNativeType(Model, nameProp.GetString(), type, flagsProp.integer);
                }
                lst.Add(nt);
            }
            GC.KeepAlive(Model);
        }

        int typecode;
    }
}
