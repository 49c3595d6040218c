namespace Mosel
{
    /// <summary>
    /// Mosel licensing error
    /// </summary>
    /// <remarks>
    /// An error is raised when a license for a required product could not be obtained at runtime.
    /// </remarks>
    public class XPRMLicenseException : XPRMException
    {
        private string errmsg;
        private int errcode;

        /// <summary>
        /// licerr is the Mosel error number; ToString leaves it out when it is 0.
        /// </summary>
        internal XPRMLicenseException(int licerr, string msg) : base(msg)
        {
            errmsg = msg;
            errcode = licerr;
        }
        /// <summary>
        /// Gets the Mosel licensing error number.
        /// </summary>
        /// <value>Mosel error number associated with the problem.</value>
        public int MoselErrorCode
        {
            get
            {
                return errcode;
            }
        }
        /// <summary>
        /// Gets the Mosel licensing error message.
        /// </summary>
        /// <value>Message from Mosel license error.</value>
        public string MoselErrorMessage
        {
            get
            {
                return errmsg;
            }
        }

        public override string ToString()
        {
            if (MoselErrorCode != 0)
                return "Licensing error " + MoselErrorCode + ": " + MoselErrorMessage;
            return "Licensing error: " + MoselErrorMessage;
        }
    }

    /// <summary>
    /// Interface to run-time licensing.
    /// </summary>
    public class XPRMLicense
    {
        /// <summary>Gets the Mosel license message; for debugging/error output only.</summary>
        /// <value>Message returned by licensing call</value>
        public string Message;
        /// <summary>Gets the Mosel license number; for internal use only.</summary>
        /// <value>Number returned by the last licensing request.</value>
        public int Number;
        internal XPRMLicense(int num, string msg)
        {
            Number = num;
            Message = msg;
            // Runs the licensing call at once, and the native call may update Number through the
            // ref parameter.
            DllImports.XPRMlicense(ref Number, Message);
        }

        internal int License()
        {
            // Fixed 1024-byte buffer for the OEM message, which is decoded as UTF-8.
            byte[] mess = new byte[1024];
            int result = DllImports.XPRMlicense_getoemmsg(ref Number, mess);
            Message = AsUtf8.fromUtf8(mess);
            return result;
        }
    }
}
