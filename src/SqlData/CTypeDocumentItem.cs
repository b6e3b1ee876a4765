/*
 * Describes one document type by id, category id and label. The id alone is not unique, since
 * CAccessParams uses ids 1 and 2 in both categories.
 */
namespace eCDFObjects.SqlData {
    public class CTypeDocumentItem {
        
        private int id;
        
        private int idcategorie;
        
        private string description;
        
        public int ID {
            get {
                return id;
            }
        }
        
        public int IDCategorie {
            get {
                return idcategorie;
            }
        }
        
        public string Description {
            get {
                return description;
            }
        }
        
        public CTypeDocumentItem(int _id, int _idcategorie, string _description) {
            id = _id;
            idcategorie = _idcategorie;
            description = _description;
        }
        
        /// <summary>
        /// Returns only the label, in the language chosen when CAccessParams built the list.
        /// </summary>
        public override string ToString() {
            return description;
        }
    }
}
