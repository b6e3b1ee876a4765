/*
 * Supplies the OLE DB connection string for a database file opened through the Jet 4.0 provider,
 * with the file path given at construction.
 */
namespace eCDFObjects.SqlData {
    public abstract class CAccessDataACCESS : CAccessData {
        
        private string nombddaccess;
        
        protected CAccessDataACCESS(string _nombddaccess) {
            nombddaccess = _nombddaccess;
        }
        
        protected override string TheConnectionString() {
            return string.Format("Provider=microsoft.jet.oledb.4.0;Data Source={0};", nombddaccess);
        }
    }
}
