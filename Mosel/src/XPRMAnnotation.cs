namespace Mosel
{
    /**
       This class represents the properties attached to classes, sets,
       entities, types, constants, procedures, functions, subroutines and
       model parameters in the Mosel library.
    */
    public class XPRMAnnotation
    {
        /// <summary>
        /// Holds one name/value pair as given; both strings are stored unchanged and never
        /// validated.
        /// </summary>
        internal XPRMAnnotation(string n, string v)
        {
            name=n;
            val=v;
        }

        public string Name { get { return name; } }
        public string Value { get { return val; } }

        public override string ToString()
        {
            // Formats as "name:value", e.g. "doc:cost" for name "doc" and value "cost".
            return string.Format("{0}:{1}", Name, Value);
        }

        string name, val;
    }
}
