using System;

namespace Mosel {
    /// <summary>
    /// A wrapper for a module (DSO).
    /// </summary>
	/// <remarks>Normally we do not need to have any
	/// XPRMModule objects in the user program.</remarks>
    public class XPRMModule : XPRMObjectBase, XPRMNamed {
        /// <summary>
        /// Native module handle; it is never checked for NULL here.
        /// </summary>
        private IntPtr dsoref;

        /// <summary>
        /// The owner is the object this module was reached from; property getters keep that owner's
        /// Model alive.
        /// </summary>
        internal XPRMModule(IntPtr dsoref, XPRMObject owner) : base(owner) {
            this.dsoref=dsoref;
        }

        /// <summary>
        /// The name of this module.
        /// </summary>
        /// <exception cref="XPRMException">Failure in XPRMgetdsoprop</exception>
        public string Name {
            get {
                DllImports.XPRMalltypes p;
                if(DllImports.XPRMgetdsoprop(dsoref, 0, out p)!=0) {
                    throw new XPRMException("FAILED to get information using XPRMgetdsoprop");
                }
                // Keeps the owning model, not this wrapper, alive across the native call.
                System.GC.KeepAlive(Model);
                return p.GetString();
            }
        }

        /// <summary>
        /// The BIM number of the module or -1 if unknown.
        /// </summary>
        /// <exception cref="XPRMException">Failure in XPRMgetdsoprop</exception>
        public int Number {
            get {
                DllImports.XPRMalltypes p;
                if(DllImports.XPRMgetdsoprop(dsoref, 1, out p)!=0) {
                    throw new XPRMException("FAILED to get information using XPRMgetdsoprop");
                }
                System.GC.KeepAlive(Model);
                return p.integer;
            }
        }

        /// <summary>
        /// Mosel version that generated the module or 0 if unknown.
        /// </summary>
        /// <exception cref="XPRMException">Failure in XPRMgetdsoprop</exception>
        public XPRMVersion Version {
            get {
                DllImports.XPRMalltypes p;
                if(DllImports.XPRMgetdsoprop(dsoref, 2, out p)!=0) {
                    throw new XPRMException("FAILED to get information using XPRMgetdsoprop");
                }
                System.GC.KeepAlive(Model);
                return new XPRMVersion(p.integer);
            }
        }

        /// <summary>
        /// The number of references that the run time counts for this module.
        /// </summary>
        /// <exception cref="XPRMException">Failure in XPRMgetdsoprop</exception>
        public int NumberOfReferences {
            get {
                DllImports.XPRMalltypes p;
                if(DllImports.XPRMgetdsoprop(dsoref, 6, out p)!=0) {
                    throw new XPRMException("FAILED to get information using XPRMgetdsoprop");
                }
                System.GC.KeepAlive(Model);
                return p.integer;
            }
        }

        /// <summary>
        /// The certificate used by the module or an empty string if unknown.
        /// </summary>
        /// <exception cref="XPRMException">Failure in XPRMgetdsoprop</exception>
        public string Certificate {
            get {
                DllImports.XPRMalltypes p;
                if(DllImports.XPRMgetdsoprop(dsoref, 3, out p)!=0) {
                    throw new XPRMException("FAILED to get information using XPRMgetdsoprop");
                }
                System.GC.KeepAlive(Model);
                return p.GetString();
            }
        }

        /// <summary>
        /// The path of the module on the file system.
        /// </summary>
        /// <exception cref="XPRMException">Failure in XPRMgetdsoprop</exception>
        public string Path {
            get {
                DllImports.XPRMalltypes p;
                if(DllImports.XPRMgetdsoprop(dsoref, 8, out p)!=0) {
                    throw new XPRMException("FAILED to get information using XPRMgetdsoprop");
                }
                System.GC.KeepAlive(Model);
                return p.GetString();
            }
        }

        /// <summary>
        /// The initialisation priority of the module.
        /// </summary>
        /// <remarks>Initialisations are performed by increasing priority values.</remarks>
        /// <exception cref="XPRMException">Failure in XPRMgetdsoprop</exception>
        public int Priority {
            get {
                DllImports.XPRMalltypes p;
                if(DllImports.XPRMgetdsoprop(dsoref, 10, out p)!=0) {
                    throw new XPRMException("FAILED to get information using XPRMgetdsoprop");
                }
                System.GC.KeepAlive(Model);
                return p.integer;
            }
        }

        internal IntPtr Reference {
            get {
                return dsoref;
            }
        }

        /// <summary>
        /// Provides access to procedures of the module.
        /// </summary>
        public XPRMProcedures Procedures {
            get { return new XPRMProceduresOfModule(this); }
        }

        /// <summary>
        /// Provides access to constants of the module.
        /// </summary>
        public XPRMConstants Constants {
            get {
                return new XPRMConstantsOfModule(this);
            }
        }

        /// <summary>
        /// Provides access to types of the module.
        /// </summary>
        public XPRMNativeTypes Types {
            get { return new XPRMNativeTypes(this); }
        }

        /// <summary>
        /// Provides access to parameters of the module.
        /// </summary>
        public XPRMParameters Parameters {
            get { return new XPRMParametersOfModule(this); }
        }

        /// <summary>
        /// Provides access to the I/O drivers of the module.
        /// </summary>
        public XPRMIODrivers IODrivers {
            get { return new XPRMIODrivers(this); }
        }

        /// <summary>
        /// Returns a string representation of this module and its properties
        /// </summary>
        public override string ToString()
        {
            // Evaluates five properties, so a failing runtime query makes ToString throw.
            return String.Format("{0}(version={1}, number={2}, nbref={3}, certif={4})",
                Name, Version, Number, NumberOfReferences, Certificate);
        }
    }
}
