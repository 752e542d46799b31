/*
 * Holds a promoted artist's URL and Bio text as plain settable properties, both null until
 * assigned, with no checks on either value.
 */
namespace NorvoRa.SerenadeControl {
    public class PromoArtist {

        private string _promoURL = null;
        private string _promoBio = null;
        public PromoArtist() {
        }

        public string URL {
            get {
                return _promoURL;
            }
            set {
                _promoURL = value;
            }
        }

        public string Bio {
            get {
                return _promoBio;
            }
            set {
                _promoBio = value;
            }
        }
    }
}
