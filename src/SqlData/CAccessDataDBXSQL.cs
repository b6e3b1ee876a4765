/*
 * Builds an OLE DB connection string from a template picked by the database kind, filled from the
 * connection details passed to the constructor.
 */
namespace eCDFObjects.SqlData {
    public abstract class CAccessDataDBXSQL : CAccessData {
        
        /// <summary>
        /// Derived classes read this to pick their SQL per database kind, as CAccessDossier does.
        /// </summary>
        protected DataBaseIGE dbitype;
        
        private InfosConnectIGE icidbinfos;
        
        protected CAccessDataDBXSQL(DataBaseIGE _dbitype, InfosConnectIGE _icidbinfos) {
            dbitype = _dbitype;
            icidbinfos = _icidbinfos;
        }
        
        /// <summary>
        /// The first switch picks the template and the second fills it. For the classic kind,
        /// LeFichAnaWDD fills {0} and ChemnDossier fills {1}. For the client-server kind, the
        /// server, port, login, password and database name fill {0} to {4}. Any other kind yields
        /// an empty string from both switches.
        /// </summary>
        protected override string TheConnectionString() {
            string tmp0;
            string tmp1;
            switch (dbitype) {
                case DataBaseIGE.dbiHfSqlClassic:
                    tmp0 = "Provider=PCSoft.HFSQL;Data Source={0};Initial Catalog={1};Extended Properties=Language=ISO-8859-1";
                    break;
                case DataBaseIGE.dbiHfSqlCltSrvr:
                    tmp0 = "Provider=PCSoft.HFSQL;Data Source={0}:{1};User ID={2};Password={3};Initial Catalog={4}";
                    break;
                default:
                    tmp0 = "";
                    break;
            }
            string lpConnectionString = tmp0;
            switch (dbitype) {
                case DataBaseIGE.dbiHfSqlClassic:
                    tmp1 = string.Format(lpConnectionString, icidbinfos.LeFichAnaWDD, icidbinfos.ChemnDossier);
                    break;
                case DataBaseIGE.dbiHfSqlCltSrvr:
                    tmp1 = string.Format(lpConnectionString, icidbinfos.NomServeurBD, icidbinfos.NumeroPortBD, icidbinfos.LoginSurLaBD, icidbinfos.PasseSurLaBD, icidbinfos.NomBDDossier);
                    break;
                default:
                    tmp1 = "";
                    break;
            }
            string result = tmp1;
            return result;
        }
    }
}
