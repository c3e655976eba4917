/*
 * Exposes one resource manager for the TaxiTerminal.Properties.Resources resources of this
 * assembly, created on first access, plus a settable culture that this class only stores and
 * returns.
 */
namespace TaxiTerminal.Properties {
    internal class Resources {
        
        private static global::System.Resources.ResourceManager _resMgr;
        private static global::System.Globalization.CultureInfo _resCulture; 
        
        internal Resources() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                // Lazily built on first read and then reused; it is not locked, so two first reads
                // at once could each create one.
                if ((_resMgr == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TaxiTerminal.Properties.Resources", typeof(Resources).Assembly);
                    _resMgr = temp;
                }
                return _resMgr;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                // Null unless something assigns it.
                return _resCulture;
            }
            set {
                _resCulture = value;
            }
        }
    }
}
