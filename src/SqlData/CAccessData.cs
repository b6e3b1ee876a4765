namespace eCDFObjects.SqlData {
    /// <summary>
    /// Base of the data classes: each one gives its connection string and opens a new OLE DB
    /// connection on it.
    /// </summary>
    public abstract class CAccessData {
        
        protected abstract string TheConnectionString();
        
        /// <summary>
        /// The connection is returned closed; the caller opens it and closes it.
        /// </summary>
        protected System.Data.OleDb.OleDbConnection TheNewConnection() {
            return new System.Data.OleDb.OleDbConnection(TheConnectionString());
        }
    }
}
