using System;

namespace Mosel {
    /// <summary>
    /// A wrapper class for XPRM module and model parameters (to be set by
    /// the user to affect the behavior of Mosel programs).
    /// </summary>
    public abstract class XPRMParameter : XPRMTypedIdentifier {
        /// <summary>
        /// Flag bits in the parameter type code, tested by IsReadable and IsWriteable.
        /// </summary>
        internal const int CPAR_READ = 0x1000;
        internal const int CPAR_WRITE = 0x2000;

        /// <summary>
        /// The description of the use/meaning of this parameter.
        /// May be null.
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// Value without a model; XPRMDParameter always throws here, so callers must use
        /// GetValue(XPRMModel).
        /// </summary>
        internal abstract XPRMValue GetValue();

        /// <summary>
        /// Retrieve the value of this parameter from the specified model.
        /// Requires
        /// a <tt>getValue(XPRMModel)</tt> method to be implemented by
        /// derived classes.
        /// </summary>
        /// <param name="m">A model</param>
        /// <returns>The current value of this parameter in the model.</returns>
        /// <exception cref="XPRMException">If the model does not belong to the same XPRM or retrieving the value fails
        /// </exception>
        public abstract XPRMValue GetValue(XPRMModel m);

        internal XPRMParameter(XPRMObject owner, string name, int type) : base(owner, name, type) {}

        /// <summary>
        /// XPRM Structure code - parameters are simple constants.
        /// </summary>
        public override XPRMVarStruct StructCode { get { return XPRMVarStruct.CONST; } }

        /// <summary>
        /// The current value of this global in the XPRM with which this object
        /// was retrieved.  Provided by
        /// inheriting from the XPRMGlobal class which in turn provides the function
        /// <tt>getValue()</tt>.
        /// </summary>
        public virtual XPRMValue Value { get { return GetValue(); } }

        /// <summary>
        /// The parameter is writeable (i.e. can be bound by a bind or a defparam assignment).
        /// </summary>
        /// <value>True if the parameter can have a value assigned by the user, false otherwise.
        /// </value>
        public virtual bool IsWriteable { get { return (Type&CPAR_WRITE)!=0; } }

        /// <summary>
        /// The parameter is readable (i.e. can be accessed from Mosel library code).
        /// </summary>
        /// <value>True if the parameter can be accessed from within libraries in Mosel code
        /// (through XPRMgetICIparam), false otherwise.</value>
        public virtual bool IsReadable { get { return (Type&CPAR_READ)!=0; } }
    }
}
