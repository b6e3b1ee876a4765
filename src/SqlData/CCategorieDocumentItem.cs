/*
 * Read-only pair of a category id and its label; ToString returns the label alone, so displaying
 * an item shows only its text.
 */
namespace eCDFObjects.SqlData {
    public class CCategorieDocumentItem {
        
        /// <summary>
        /// 1 or 2 for the items CAccessParams.CategorieDocsList creates.
        /// </summary>
        private int id;
        
        private string description;
        
        public int ID {
            get {
                return id;
            }
        }
        
        public string Description {
            get {
                return description;
            }
        }
        
        public CCategorieDocumentItem(int _id, string _description) {
            id = _id;
            description = _description;
        }
        
        public override string ToString() {
            return description;
        }
    }
}
