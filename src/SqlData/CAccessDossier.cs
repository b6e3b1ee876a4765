/*
 * Reads dossier data from the SOCIETE table over connections built by the base class. DossierList
 * loads the codes of the rows with TypePlan 4 on its first read and keeps them for later reads.
 * GetDbDossier looks up a single code on each call, with no caching. It returns the data path or
 * the database name, depending on the database kind. Each query opens its own connection and
 * closes it in a finally block.
 */
namespace eCDFObjects.SqlData {
    using System;
    
    
    public class CAccessDossier : CAccessDataDBXSQL {
        
        /// <summary>
        /// Set after the first successful load, so later DossierList reads return dossierlist
        /// without querying.
        /// </summary>
        private bool bTraitement;
        
        /// <summary>
        /// Stays null when no row matches, so DossierList then returns null rather than an empty
        /// array.
        /// </summary>
        private string[] dossierlist;
        
        public CAccessDossier(DataBaseIGE _dbitype, InfosConnectIGE _icicommdb) : 
                base(_dbitype, _icicommdb) {
            dossierlist = null;
            bTraitement = false;
        }
        
        public string[] DossierList {
            get {
                GetDossierList();
                return dossierlist;
            }
        }
        
        public string GetDbDossier(string _codedossier) {
            string dbdossier = "";
            System.Data.OleDb.OleDbCommand commdb;
            System.Data.OleDb.OleDbConnection olecomm = TheNewConnection();
            olecomm.Open();
            try {
                string sql = "";
                switch (dbitype) {
                    case DataBaseIGE.dbiHfSqlClassic:
                        sql = "SELECT CheminDonnees FROM SOCIETE WHERE (Code = ?)";
                        break;
                    case DataBaseIGE.dbiHfSqlCltSrvr:
                        sql = "SELECT NomDeLaBase FROM SOCIETE WHERE (Code = ?)";
                        break;
                    default:
                        break;
                }
                // An unknown database kind leaves sql empty, so no query runs and the empty string
                // is returned.
                if ((sql != "")) {
                    commdb = new System.Data.OleDb.OleDbCommand(sql, olecomm);
                    // A null code is sent as an empty string.
                    commdb.Parameters.AddWithValue("Code", (object)_codedossier ?? "");
                    System.Data.OleDb.OleDbDataReader reader = commdb.ExecuteReader();
                    // Only the first matching row is used; with no match the result stays the
                    // empty string.
                    if (reader.Read()) {
                        dbdossier = reader.GetString(0);
                    }
                    reader.Close();
                }
            }
            finally {
                olecomm.Close();
            }
            return dbdossier;
        }
        
        private void GetDossierList() {
            if ((bTraitement == false)) {
                System.Data.OleDb.OleDbCommand commdb;
                System.Data.OleDb.OleDbConnection olecomm = TheNewConnection();
                olecomm.Open();
                try {
                    commdb = new System.Data.OleDb.OleDbCommand("SELECT Code FROM SOCIETE WHERE (TypePlan = 4) ORDER BY Code ", olecomm);
                    System.Data.OleDb.OleDbDataReader reader = commdb.ExecuteReader();
                    int itemp = 0;
                    while (reader.Read()) {
                        itemp = (itemp + 1);
                        // The array grows by one slot per row, so three codes give length 3. Zero
                        // rows leave it null.
                        if ((dossierlist == null)) {
                            dossierlist = new string[(itemp)];
                        }
                        else {
                            System.Array.Resize(ref dossierlist, itemp);
                        }
                        dossierlist[(itemp - 1)] = reader.GetString(0);
                    }
                    reader.Close();
                }
                finally {
                    olecomm.Close();
                }
            }
            // Not reached when the query throws, so the next DossierList read tries the load
            // again.
            bTraitement = true;
        }
    }
}
