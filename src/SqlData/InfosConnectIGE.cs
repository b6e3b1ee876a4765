namespace eCDFObjects.SqlData {
    /// <summary>
    /// Connection settings of an HFSQL database: the analysis file and folder in classic mode, the
    /// server, port, login, password and database name in client/server mode.
    /// </summary>
    public struct InfosConnectIGE {
        
        public string LeFichAnaWDD;
        
        public string ChemnDossier;
        
        public string NomServeurBD;
        
        public string NumeroPortBD;
        
        public string LoginSurLaBD;
        
        public string PasseSurLaBD;
        
        public string NomBDDossier;
    }
}
