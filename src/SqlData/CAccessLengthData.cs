/*
 * Computes a weighted total of rows in a database file for the given year and the parts selected
 * at construction. Each enabled part maps its document type to a numeric IDTypeDocument and counts
 * matching rows in two queries. The weighted counts are added to a base of 20. Nothing is cached,
 * so each read of NombreDonnees reruns all the queries.
 */
namespace eCDFObjects.SqlData {
    using System;
    
    
    internal class CAccessLengthData : CAccessDataACCESS {
        
        /// <summary>
        /// Compared with each row's DebutValidite and FinValidite. A row counts when its validity
        /// range includes this year.
        /// </summary>
        private readonly int annee;
        
        /// <summary>
        /// Each flag enables one block of queries; with all three false the total is just the base
        /// 20.
        /// </summary>
        private readonly bool ismakerubriquebl;
        
        private readonly bool ismakerubriquepp;
        
        private readonly bool ismakegrandlivre;
        
        /// <summary>
        /// Maps to IDTypeDocument 1, 2 or 3 for the first block. Any other value throws, but only
        /// when ismakerubriquebl is true.
        /// </summary>
        private readonly ETypeDocumentCDF_CAN typedocumentbl;
        
        /// <summary>
        /// Maps to IDTypeDocument 4, 5 or 6 for the second block, with the same throwing rule under
        /// ismakerubriquepp.
        /// </summary>
        private readonly ETypeDocumentCDF_CAN typedocumentpp;
        
        public CAccessLengthData(string _nombddaccess, int _annee, ETypeDocumentCDF_CAN _typdocumentbl, ETypeDocumentCDF_CAN _typdocumentpp, bool _ismakerubbl, bool _ismakerubpp, bool _ismakegrndl) : 
                base(_nombddaccess) {
            annee = _annee;
            typedocumentbl = _typdocumentbl;
            typedocumentpp = _typdocumentpp;
            ismakerubriquebl = _ismakerubbl;
            ismakerubriquepp = _ismakerubpp;
            ismakegrandlivre = _ismakegrndl;
        }
        
        public int NombreDonnees {
            get {
                return GetNombreDonnees();
            }
        }
        
        private int GetNombreDonnees() {
            int itotal = 0;
            int iselect = 0;
            System.Data.OleDb.OleDbDataReader reader;
            System.Data.OleDb.OleDbConnection olecomm = TheNewConnection();
            olecomm.Open();
            try {
                // Base amount that every result includes, even when no part is enabled.
                itotal = 20;
                iselect = 0;
                if (ismakerubriquebl) {
                    switch (typedocumentbl) {
                        case ETypeDocumentCDF_CAN.ecanDocumentComplet:
                            iselect = 1;
                            break;
                        case ETypeDocumentCDF_CAN.ecanDocumentAbrege:
                            iselect = 2;
                            break;
                        case ETypeDocumentCDF_CAN.ecanDocumentSoParFi:
                            iselect = 3;
                            break;
                        default:
                            throw new Exception("L\'option de document n\'est pas défini!");
                    }
                    // Each RUBRIQUE_BILAN row valid in annee adds 5. For example, 40 rows add 200,
                    // giving 220 with the base.
                    System.Data.OleDb.OleDbCommand commdb = new System.Data.OleDb.OleDbCommand(string.Format("SELECT COUNT(*) FROM RUBRIQUE_BILAN WHE" +
                                    "RE (IDTypeDocument = {0}) AND (DebutValidite <= {1}) AND (FinValidite >= {1}) ", iselect, 
                                    annee), olecomm);
                    reader = commdb.ExecuteReader();
                    while (reader.Read()) {
                        if (!reader.IsDBNull(0)) {
                            itotal = (itotal + (5 * reader.GetInt32(0)));
                        }
                    }
                    reader.Close();
                    // This count ignores the year; it counts item rows joined to their sum rows
                    // for the same type id.
                    commdb = new System.Data.OleDb.OleDbCommand(string.Format("SELECT COUNT(*) AS Nombre FROM RUBRIQUE_SUM RS INNER JOIN RU" +
                                    "BRIQUE_SUM_ITEM RSI ON RS.ID = RSI.IDRubriqueSum WHERE (RS.IDTypeDocument = {0}) ", iselect), 
                            olecomm);
                    reader = commdb.ExecuteReader();
                    while (reader.Read()) {
                        if (!reader.IsDBNull(0)) {
                            // Integer division halves the joined count before weighting, so 7
                            // items give 7 / 2 = 3 and add 15.
                            itotal = (itotal + (5 * (reader.GetInt32(0) / 2)));
                        }
                    }
                    reader.Close();
                }
                // Reset so the next block starts with no type id.
                iselect = 0;
                if (ismakerubriquepp) {
                    switch (typedocumentpp) {
                        case ETypeDocumentCDF_CAN.ecanDocumentComplet:
                            iselect = 4;
                            break;
                        case ETypeDocumentCDF_CAN.ecanDocumentAbrege:
                            iselect = 5;
                            break;
                        case ETypeDocumentCDF_CAN.ecanDocumentSoParFi:
                            iselect = 6;
                            break;
                        default:
                            throw new Exception("L\'option de document n\'est pas défini!");
                    }
                    System.Data.OleDb.OleDbCommand commdb = new System.Data.OleDb.OleDbCommand(string.Format("SELECT COUNT(*) FROM RUBRIQUE_BILAN WHE" +
                                    "RE (IDTypeDocument = {0}) AND (DebutValidite <= {1}) AND (FinValidite >= {1}) ", iselect, 
                                    annee), olecomm);
                    reader = commdb.ExecuteReader();
                    while (reader.Read()) {
                        if (!reader.IsDBNull(0)) {
                            itotal = (itotal + (5 * reader.GetInt32(0)));
                        }
                    }
                    reader.Close();
                    commdb = new System.Data.OleDb.OleDbCommand(string.Format("SELECT COUNT(*) AS Nombre FROM RUBRIQUE_SUM RS INNER JOIN RU" +
                                    "BRIQUE_SUM_ITEM RSI ON RS.ID = RSI.IDRubriqueSum WHERE (RS.IDTypeDocument = {0}) ", iselect), 
                            olecomm);
                    reader = commdb.ExecuteReader();
                    while (reader.Read()) {
                        if (!reader.IsDBNull(0)) {
                            itotal = (itotal + (5 * (reader.GetInt32(0) / 2)));
                        }
                    }
                    reader.Close();
                }
                iselect = 0;
                // The third block always uses type id 7 and reads PLAN_COMPTABLE. It weights both
                // counts by 3 and does not halve the joined count.
                if (ismakegrandlivre) {
                    iselect = 7;
                    System.Data.OleDb.OleDbCommand commdb = new System.Data.OleDb.OleDbCommand(string.Format("SELECT COUNT(*) FROM PLAN_COMPTABLE " +
                                    "WHERE (IDTypeDocument = {0}) AND (DebutValidite <= {1}) AND (FinValidite >= {1}) ", iselect, 
                                    annee), olecomm);
                    reader = commdb.ExecuteReader();
                    while (reader.Read()) {
                        if (!reader.IsDBNull(0)) {
                            itotal = (itotal + (3 * reader.GetInt32(0)));
                        }
                    }
                    reader.Close();
                    commdb = new System.Data.OleDb.OleDbCommand(string.Format("SELECT COUNT(*) AS Nombre FROM RUBRIQUE_SUM RS INNER JOIN RU" +
                                    "BRIQUE_SUM_ITEM RSI ON RS.ID = RSI.IDRubriqueSum WHERE (RS.IDTypeDocument = {0}) ", iselect), 
                            olecomm);
                    reader = commdb.ExecuteReader();
                    while (reader.Read()) {
                        if (!reader.IsDBNull(0)) {
                            itotal = (itotal + (3 * reader.GetInt32(0)));
                        }
                    }
                    reader.Close();
                }
            }
            finally {
                // Runs even when a query or an unmapped document type throws, so the connection is
                // closed on every path.
                olecomm.Close();
            }
            return itotal;
        }
    }
}
