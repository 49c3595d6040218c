using System;

namespace Mosel
{
    /// <summary>
    /// Mosel runtime error
    /// </summary>
    /// <remarks>
    /// An XPRMException can either be created when a Mosel compilation, linking, or execution error occurs, if a new Mosel entity (such as a
    /// Mosel model, an array, etc. etc.) does not satisfy the constraints necessary to create it, or, for XPRMEvalContext.EvalContext and its derivatives,
    /// if there are time-out or other asynchronous errors while the evaluation is running.
    /// </remarks>
    public class XPRMException : System.ApplicationException
    {
        /// <summary>
        /// Constructors are internal, so only this library raises these exceptions; host code can
        /// catch them but not create them.
        /// </summary>
        internal XPRMException(string str) : base(str)
        {
        }

        /// <summary>
        /// The message is built with string.Format, so braces in args are inserted as-is, while a
        /// literal brace in fmt must be doubled.
        /// </summary>
        internal XPRMException(string fmt, params object[] args) : base(string.Format(fmt, args))
        {
        }
    }

    /// <summary>
    /// Mosel runtime error for objects not found.
    /// </summary>
    /// <remarks>
    /// These exceptions are thrown where a lookup of an object by name fails when the object should exist (for example, an identifier that was expected to exist at runtime, or a type that should exist in Mosel).
    /// </remarks>
    public class XPRMNotFoundException : XPRMException
    {
        internal XPRMNotFoundException(string str) : base(str)
        {
        }

        /// <summary>
        /// Formats the message itself and passes the finished string to the single-string base
        /// constructor.
        /// </summary>
        internal XPRMNotFoundException(string fmt, params object[] args) : base(string.Format(fmt, args))
        {
        }
    }

    /// <summary>
    /// Mosel runtime error for type errors.
    /// </summary>
    /// <remarks>
    /// These exceptions are thrown where a function is called with a value of the wrong type, or an object is created of the wrong type (for example, an identifier expecting a
    /// floating-point value where an integer is passed).
    /// </remarks>
    public class XPRMTypeException : XPRMException
    {
        internal XPRMTypeException(string str) : base(str)
        {
        }

        /// <summary>
        /// Formats the message itself and passes the finished string to the single-string base
        /// constructor.
        /// </summary>
        internal XPRMTypeException(string fmt, params object[] args) : base(string.Format(fmt, args))
        {
        }
    }

    /// <summary>
    /// Mosel compile error
    /// </summary>
    /// <remarks>
    /// See XPRMModel.Compile for information on when the XPRMCompileException exception is raised.
    /// </remarks>
    public class XPRMCompileException : XPRMException
    {
        private XPRMCompileErrorCode errcode;
        private string errmsg;

        /// <summary>
        /// The message is kept separately so that GetMessage returns it unchanged, without the
        /// prefix that ToString adds.
        /// </summary>
        internal XPRMCompileException(XPRMCompileErrorCode code, string msg) : base(msg)
        {
            errmsg = msg;
            errcode = code;
        }

        /// <summary>Returns the Mosel compile-error code</summary>
        /// <returns>Error code.</returns>
        public XPRMCompileErrorCode GetErrorCode()
        {
            return errcode;
        }

        /// <summary>
        /// Returns the Mosel compile-error message, consistent with the compiler output.
        /// </summary>
        public string GetMessage()
        {
            return errmsg;
        }

        public override string ToString()
        {
            // Example: code Syntax and message "x" give "Mosel compiler error: Syntax: x".
            return "Mosel compiler error: " + errcode + ": " + errmsg;
        }
    }
}
