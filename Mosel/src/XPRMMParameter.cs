using System;

namespace Mosel {
    /// <summary>
    /// A wrapper around a model parameter.
    /// </summary>
	/// <remarks>For model parameters the module
    /// and the value objects are simply different views of the same
    /// information.</remarks>
    internal class XPRMMParameter : XPRMParameter {
        private XPRMValue val;

        /// <summary>
        /// Throws if the name is unknown, so a model parameter always wraps an existing identifier.
        /// </summary>
        internal XPRMMParameter(XPRMModel model, string name) : this(model, model.FindIdentifier(name)) {}

        private XPRMMParameter(XPRMModel model, XPRMIdentifier id) : base(model, id.Name, id.Type) {
            // The identifier found is itself the value object; the cast fails if it is not an
            // XPRMValue.
            val=(XPRMValue)id;
        }

        /// <summary>
        /// Returns "model parameter"
        /// </summary>
        public override string Description { get { return "model parameter"; } }

        /// <summary>
        /// The implementation of the pattern for accessing the value of this
        /// type.
        /// </summary>
        /// <returns>The run-time value of this parameter.</returns>
        internal override XPRMValue GetValue() { return val; }

        /// <summary>
        /// Accessing the value of the parameter for specified model.
        /// </summary>
        /// <param name="m">A model</param>
        /// <returns>The run-time value of this parameter in the given model.</returns>
        /// <exception cref="XPRMException">If the model does not belong to the same XPRM as this parameter</exception>
        public override XPRMValue GetValue(XPRMModel m) {
            // Reference equality, so only the model this parameter came from is accepted.
            if(m==Model)
               return val;
            else
                throw new XPRMException("This is not a parameter of the specified model.");
        }

        /// <summary>
        /// Always true.
        /// </summary>
        /// <value>Always true for model parameters</value>
        public override bool IsWriteable { get { return true; } }

        /// <summary>
        /// Always true.
        /// </summary>
        /// <value>Always true for model parameters</value>
        public override bool IsReadable { get { return true; } }

        /// <summary>
        /// Returns a string representation of this type
        /// </summary>
        /// <returns>*class*(user type name (if any)[=value] *flags*type (structure))</returns>
        public override String ToString() {
            return String.Format("{0}=({2} {3}) {1}", Name, Value, TypeName, StructName);
        }
    }
}
