namespace BCL
{
    /// <summary>
    /// A simple common ancestor class for all Xpress BCL exceptions.
    /// </summary>
    public class BCLExceptions : System.ApplicationException
    {
        public BCLExceptions(string message) 
            : base(message) {}
    }

    /// <summary>
    /// An exception for a relation type that is not supported.
    /// </summary>
    public class UnsupportedRelationTypeException : BCLExceptions
    {
        /// <summary>
        /// The relation type text goes into the message as given; a null value leaves an empty
        /// slot, because string concatenation treats null as empty.
        /// </summary>
        public UnsupportedRelationTypeException(string ctrType) 
            : base("The relation type '" + ctrType + "' is not supported by MIROMEX Xpress") {}
    }

    /// <summary>
    /// An exception for errors reported by the native layer.
    /// </summary>
    public class XPRBexception : BCLExceptions
    {
        public XPRBexception(string message)
            : base(message) {}
    }
}
