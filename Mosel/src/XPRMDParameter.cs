using System;

namespace Mosel {
    /// <summary>
    /// A wrapper around a declared parameter.
    /// </summary>
	/// <remarks>
    /// To query the value of such a parameter, use the <tt>getValue(XPRMModel)</tt>
    /// function and pass a model.
	/// </remarks>
    internal class XPRMDParameter : XPRMParameter {
        private XPRMModule module;
        private String desc;

        /// <summary>
        /// Create a XPRMDParameter object.
        /// </summary>
        /// <param name="module">Module to which this parameter belongs</param>
        /// <param name="name">Name of the parameter</param>
        /// <param name="desc">Description of parameter</param>
        /// <param name="type">Value of type and structure code in which this parameter is stored</param>
        internal XPRMDParameter(XPRMModule module, String name, string desc, int type) : base(module, name, type) {
            this.module=module;
            this.desc=desc;
        }

        /// <summary>
        /// The implementation of the pattern for accessing the value of this
        /// type (not supported here).
        /// </summary>
        /// <exception cref="XPRMException">This is not supported and will always throw an exception</exception>
        internal override XPRMValue GetValue() {
            throw new XPRMException("Value property is not supported on module parameters");
        }

        /// <summary>
        /// Retrieve the value of this declared parameter (the access is through a module and not a model).
        /// </summary>
        /// <param name="m">A model</param>
        /// <returns>The run-time value of this parameter in the model.</returns>
        /// <exception cref="XPRMException">If the model does not belong to the same XPRM or the run-time returns an error
        /// </exception>
        public override XPRMValue GetValue(XPRMModel m) {
            // The value lives per model, so the model handle and module handle are both passed to
            // the runtime.
            DllImports.XPRMalltypes p;
            int typecode;
            int r=DllImports.XPRMgetdsoparam(m.Reference, module.Reference, Name, out typecode, out p);
            System.GC.KeepAlive(Model);

            if(r!=0)
                throw new XPRMException("Unable to fetch parameter " + Name + " from module "
                    + module.Name + " for this model.");
            // Wrapped as a constant of the returned basic type, regardless of the structure bits
            // in typecode.
            return XPRMValue.MakeValue(m, DllImports.XPRM_TYP(typecode), XPRMVarStruct.CONST, p);
        }

        /// <summary>
        /// The description of the use/meaning of this parameter.
        /// May be the empty string if no such information.
        /// </summary>
        public override string Description { get { return desc; } }

        /// <summary>
        /// Returns a string representation of this type
        /// </summary>
        /// <returns>*class*(user type name (if any)[=value] *flags*type (structure))</returns>
        public override String ToString() {
            // An empty description adds nothing; a non-empty one is quoted. Description must not
            // be null here.
            return String.Format("({2} {3}) {0} {1}", Name, 
                Description.Length>0?"\""+Description+"\"":"", TypeName, StructName);
        }
    }
}
