namespace eCDFObjects.SqlData {
    /// <summary>
    /// Size category of the company, written as flags in the chart of accounts from 2020 on.
    /// </summary>
    public enum ECategorisationEntreprise {
        
        eceNonDefini,
        
        eceDispenseBLPP,
        
        eceGrandeEntreprise,
        
        eceMoyenneEntreprise,
        
        ecePetiteEntreprise,
    }
}
