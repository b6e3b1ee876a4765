namespace eCDFObjects.SqlData {
    /// <summary>
    /// The debit and credit field ids of one account of a mapped field.
    /// </summary>
    public struct InfosAccountMapping {
        
        public string DebitId;
        
        public string CreditId;
    }
}
