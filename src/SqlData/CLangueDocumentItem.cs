/*
 * Pairs a language code, FR, DE or EN in CAccessParams, with a display name. ToString yields only
 * the name, so the code has to be read through Code.
 */
namespace eCDFObjects.SqlData {
    public class CLangueDocumentItem {
        
        private string code;
        
        private string description;
        
        public string Code {
            get {
                return code;
            }
        }
        
        public string Description {
            get {
                return description;
            }
        }
        
        public CLangueDocumentItem(string _code, string _description) {
            code = _code;
            description = _description;
        }
        
        public override string ToString() {
            return description;
        }
    }
}
