namespace BCL
{
    /// <summary>
    /// Utility class to disambiguite constructors of <c>XPRB</c>.
    /// </summary>
    public class XPRBVersion {

        public XPRBVersion(int number) {
            Number = number;
        }

        public XPRBVersion(int maj, int min, int rel) {
            Number = BCL.DllImports.XPRB_MKVER(maj, min, rel);
        }

        /// <summary>
        /// The three getters read Number as major*1000000 + minor*1000 + release, for example
        /// 46001002 gives 46.1.2, so minor and release each stay within 0 to 999.
        /// </summary>
        public int Major { get { return  Number / 1000000;     } }
        public int Minor { get { return (Number % 1000000)/1000; } }
        public int Release { get { return  Number % 1000; } }

        public override string ToString() {
            return Major.ToString() + "." + Minor.ToString() + "." + Release.ToString();
        }

        /// <summary>
        /// The opaque integer number representing the version.
        /// </summary>
        public int Number;
    }
}
