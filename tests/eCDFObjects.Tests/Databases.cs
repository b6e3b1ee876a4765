/*
 * Creates a uniquely named folder under the temp directory with a SQLite parameter file. It then
 * makes the common and company stores, either as SQLite files in that folder or as two new MariaDB
 * databases named after it. Commun and Dossier are filled to match, so the code under test reaches
 * the same stores. Param, Comm and Doss each insert one row into their store; Dispose drops the
 * MariaDB databases and deletes the folder.
 */
using System;
using System.Data.Common;
using System.IO;
using eCDFObjects.SqlData;
using Mono.Data.Sqlite;
using MySqlConnector;

namespace eCDFObjects.Tests
{
    /// <summary>
    /// The parameter file, the common database and one company's database, made with the db/
    /// schemas: SQLite files in file mode, MariaDB databases in client/server mode. The MariaDB
    /// login comes from ECDF_TEST_DB_SERVER, _PORT, _USER and _PASSWORD, by default ecdf/ecdf on
    /// this machine's port 3306.
    /// </summary>
    public sealed class Databases : IDisposable
    {
        public const string Analyse = "Compta.wdd";

        public readonly string Folder;
        public readonly string ParamFile;
        public readonly DataBaseIGE Mode;
        public InfosConnectIGE Commun;
        public InfosConnectIGE Dossier;
        private readonly DbConnection param, commun, dossier;

        public Databases(bool _clientserveur = false)
        {
            // The 32 hex digits make the folder, and the database names built from it, unique for
            // each instance.
            Folder = Path.Combine(Path.GetTempPath(), "ecdf_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, "commun"));
            Directory.CreateDirectory(Path.Combine(Folder, "dossier"));
            // The file is SQLite despite its .mdb name, because OleDbConnection opens a Jet data
            // source as SQLite.
            ParamFile = Path.Combine(Folder, "parametres.mdb");
            param = Sqlite(ParamFile, "parametres");
            Commun.LeFichAnaWDD = Analyse;
            Dossier.LeFichAnaWDD = Analyse;
            if (!_clientserveur)
            {
                Mode = DataBaseIGE.dbiHfSqlClassic;
                Commun.ChemnDossier = Path.Combine(Folder, "commun");
                Dossier.ChemnDossier = Path.Combine(Folder, "dossier");
                // Named Compta.db because OleDbConnection looks in the data folder for the
                // analysis file's name with ".db" in place of its extension.
                commun = Sqlite(Path.Combine(Commun.ChemnDossier, "Compta.db"), "commun");
                dossier = Sqlite(Path.Combine(Dossier.ChemnDossier, "Compta.db"), "dossier");
            }
            else
            {
                Mode = DataBaseIGE.dbiHfSqlCltSrvr;
                string suffix = Path.GetFileName(Folder);
                // Passed by ref because InfosConnectIGE is a struct, so MariaDb fills these fields
                // in place.
                commun = MariaDb(ref Commun, suffix + "_commun", "commun");
                dossier = MariaDb(ref Dossier, suffix + "_dossier", "dossier");
            }
        }

        public void Param(string _table, params object[] _values) { Insert(param, _table, _values); }
        public void Comm(string _table, params object[] _values) { Insert(commun, _table, _values); }
        public void Doss(string _table, params object[] _values) { Insert(dossier, _table, _values); }

        private static string Schema(string _name)
        {
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db", _name + ".sql"));
        }

        private static DbConnection Sqlite(string _filename, string _schema)
        {
            // Opened without FailIfMissing, so SQLite creates the file.
            DbConnection connection = new SqliteConnection("Data Source=" + _filename);
            connection.Open();
            Execute(connection, Schema(_schema));
            return connection;
        }

        private static string Setting(string _name, string _default)
        {
            return Environment.GetEnvironmentVariable("ECDF_TEST_DB_" + _name) ?? _default;
        }

        private static DbConnection MariaDb(ref InfosConnectIGE _infos, string _database, string _schema)
        {
            _infos.NomServeurBD = Setting("SERVER", "localhost");
            _infos.NumeroPortBD = Setting("PORT", "3306");
            _infos.LoginSurLaBD = Setting("USER", "ecdf");
            _infos.PasseSurLaBD = Setting("PASSWORD", "ecdf");
            _infos.NomBDDossier = _database;
            // No database is named yet: it is created and made current before the schema runs in
            // it.
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder();
            builder.Server = _infos.NomServeurBD;
            builder.Port = uint.Parse(_infos.NumeroPortBD);
            builder.UserID = _infos.LoginSurLaBD;
            builder.Password = _infos.PasseSurLaBD;
            DbConnection connection = new MySqlConnection(builder.ConnectionString);
            connection.Open();
            Execute(connection, "CREATE DATABASE " + _database);
            connection.ChangeDatabase(_database);
            Execute(connection, Schema(_schema));
            return connection;
        }

        private static void Execute(DbConnection _connection, string _sql)
        {
            using (DbCommand command = _connection.CreateCommand())
            {
                command.CommandText = _sql;
                command.ExecuteNonQuery();
            }
        }

        private static void Insert(DbConnection _connection, string _table, object[] _values)
        {
            using (DbCommand command = _connection.CreateCommand())
            {
                string[] marks = new string[_values.Length];
                for (int i = 0; i < _values.Length; i++)
                {
                    marks[i] = "@p" + i;
                    DbParameter parameter = command.CreateParameter();
                    parameter.ParameterName = marks[i];
                    parameter.Value = _values[i] ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                }
                command.CommandText = "INSERT INTO " + _table + " VALUES (" + string.Join(", ", marks) + ")";
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            param.Close();
            foreach (DbConnection connection in new[] { commun, dossier })
            {
                if (connection is MySqlConnection)
                {
                    // connection.Database is the database made current after it was created, so
                    // each instance drops only its own databases.
                    Execute(connection, "DROP DATABASE " + connection.Database);
                }
                connection.Close();
            }
            // An IOException, such as a file still in use, leaves the folder in place instead of
            // failing the test.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
