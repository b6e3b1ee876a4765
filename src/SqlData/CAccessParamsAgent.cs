/*
 * Reads the agent's Matricule, RegistreCom, NumeroTVA and PrefixeCDF from the first row of
 * PARAMS_INTRASTAT and keeps them. Each property calls GetParamsList before returning its field.
 * The first read of any property runs the query, and later reads reuse the stored values.
 */
namespace eCDFObjects.SqlData {
    internal class CAccessParamsAgent : CAccessDataDBXSQL {
        
        /// <summary>
        /// Set once a load completes; a throwing query leaves it false, so the next property read
        /// queries again.
        /// </summary>
        private bool traitement;
        
        private string agentnummat;
        
        private string agentnumrcs;
        
        private string agentnumtva;
        
        private string agentprefix;
        
        internal CAccessParamsAgent(DataBaseIGE _dbitype, InfosConnectIGE _datadb) : 
                base(_dbitype, _datadb) {
            traitement = false;
        }
        
        internal string AgentNumMat {
            get {
                GetParamsList();
                return agentnummat;
            }
        }
        
        internal string AgentNumRCS {
            get {
                GetParamsList();
                return agentnumrcs;
            }
        }
        
        internal string AgentNumTVA {
            get {
                GetParamsList();
                return agentnumtva;
            }
        }
        
        internal string AgentPrefix {
            get {
                GetParamsList();
                return agentprefix;
            }
        }
        
        private void GetParamsList() {
            if ((traitement == false)) {
                System.Data.OleDb.OleDbDataReader reader;
                System.Data.OleDb.OleDbConnection olecomm = TheNewConnection();
                olecomm.Open();
                try {
                    // Cleared before the query so that an empty table yields empty strings rather
                    // than null.
                    agentnummat = "";
                    agentnumrcs = "";
                    agentnumtva = "";
                    agentprefix = "";
                    System.Data.OleDb.OleDbCommand commdb = new System.Data.OleDb.OleDbCommand("SELECT Matricule, RegistreCom, NumeroTVA, PrefixeCDF FROM PARAMS_INTRASTAT ", 
                            olecomm);
                    reader = commdb.ExecuteReader();
                    // Only the first row is used; any further rows are ignored.
                    if (reader.Read()) {
                        agentnummat = reader.GetString(0);
                        agentnumrcs = reader.GetString(1);
                        agentnumtva = reader.GetString(2);
                        agentprefix = reader.GetString(3);
                    }
                    reader.Close();
                }
                finally {
                    olecomm.Close();
                }
            }
            traitement = true;
        }
    }
}
