// Stand-in for System.Data.OleDb.OleDbConnection, built only outside Windows, where neither the
// Jet nor the HFSQL OLE DB provider exists and Mono's System.Data.OleDb is not implemented.
// It reads the OLE DB connection string and opens the engine that takes the SQL in its place:
// the Jet file as a SQLite file, HFSQL in file mode as the SQLite file named after the analysis
// file in the data folder, HFSQL client/server as MariaDB (see README).
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;
using MySqlConnector;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        private string connectionstring;
        private DbConnection engine;

        internal DbConnection Engine
        {
            get { return engine; }
        }

        public OleDbConnection(string _connectionstring)
        {
            connectionstring = _connectionstring;
        }

        public void Open()
        {
            DbConnectionStringBuilder oledb = new DbConnectionStringBuilder();
            oledb.ConnectionString = connectionstring;
            string provider = Value(oledb, "Provider").ToLower();
            string source = Value(oledb, "Data Source");
            string catalog = Value(oledb, "Initial Catalog");
            if (provider == "microsoft.jet.oledb.4.0")
            {
                engine = SqliteFile(source);
            }
            else if (provider == "pcsoft.hfsql" && !oledb.ContainsKey("User ID"))
            {
                engine = SqliteFile(Path.Combine(catalog, Path.GetFileNameWithoutExtension(source) + ".db"));
            }
            else if (provider == "pcsoft.hfsql")
            {
                MySqlConnectionStringBuilder mariadb = new MySqlConnectionStringBuilder();
                mariadb.Server = source.Substring(0, source.LastIndexOf(':'));
                mariadb.Port = uint.Parse(source.Substring(source.LastIndexOf(':') + 1));
                mariadb.UserID = Value(oledb, "User ID");
                mariadb.Password = Value(oledb, "Password");
                mariadb.Database = catalog;
                engine = new MySqlConnection(mariadb.ConnectionString);
            }
            else
            {
                throw new InvalidOperationException("Fournisseur OLE DB non disponible : '" + provider + "'");
            }
            engine.Open();
        }

        public void Close()
        {
            if (engine != null)
            {
                engine.Close();
            }
        }

        private static string Value(DbConnectionStringBuilder _builder, string _key)
        {
            object value;
            return _builder.TryGetValue(_key, out value) ? Convert.ToString(value) : "";
        }

        /// <summary>
        /// Like the OLE DB providers, a missing file is an error rather than a new empty database.
        /// </summary>
        private static DbConnection SqliteFile(string _filename)
        {
            SqliteConnectionStringBuilder sqlite = new SqliteConnectionStringBuilder();
            sqlite.DataSource = _filename;
            sqlite.FailIfMissing = true;
            return new SqliteConnection(sqlite.ConnectionString);
        }
    }
}
