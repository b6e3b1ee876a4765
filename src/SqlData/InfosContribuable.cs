namespace eCDFObjects.SqlData {
    /// <summary>
    /// Identifiers of a taxpayer, written for the agent and the declarant of the file.
    /// </summary>
    public struct InfosContribuable {
        
        public string NumeroMAT;
        
        public string NumeroRCS;
        
        public string NumeroTVA;
    }
}
