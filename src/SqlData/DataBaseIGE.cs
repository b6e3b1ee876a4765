namespace eCDFObjects.SqlData {
    /// <summary>
    /// The HFSQL modes of the common and company databases: files in a folder, or client/server.
    /// </summary>
    public enum DataBaseIGE {
        
        dbiHfSqlClassic,
        
        dbiHfSqlCltSrvr,
    }
}
