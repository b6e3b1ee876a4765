// Stand-in for System.Data.OleDb.OleDbCommand (see OleDbConnection.cs): hands the SQL, unchanged,
// to the engine that the connection opened, with the values of Parameters bound to its '?' marks
// in order. A date goes to SQLite as the number yyyyMMdd, the form its files keep dates in.
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbCommand
    {
        private string commandtext;
        private OleDbConnection connection;
        private OleDbParameterCollection parameters;

        public OleDbParameterCollection Parameters
        {
            get { return parameters; }
        }

        public OleDbCommand(string _commandtext, OleDbConnection _connection)
        {
            commandtext = _commandtext;
            connection = _connection;
            parameters = new OleDbParameterCollection();
        }

        public OleDbDataReader ExecuteReader()
        {
            DbCommand command = connection.Engine.CreateCommand();
            command.CommandText = commandtext;
            foreach (object value in parameters.Values)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.Value = (value is DateTime && connection.Engine is SqliteConnection)
                    ? (object)int.Parse(((DateTime)value).ToString("yyyyMMdd", CultureInfo.InvariantCulture)) : value;
                command.Parameters.Add(parameter);
            }
            return new OleDbDataReader(command.ExecuteReader());
        }
    }
}
