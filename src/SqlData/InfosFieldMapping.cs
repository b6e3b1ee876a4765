namespace eCDFObjects.SqlData {
    using System.Collections.Generic;
    
    
    /// <summary>
    /// A field of the filing mapped by hand, with the accounts that feed it.
    /// </summary>
    public struct InfosFieldMapping {
        
        public string FieldId;
        
        public List<InfosAccountMapping> AccountMapList;
    }
}
