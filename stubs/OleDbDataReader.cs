// Stand-in for System.Data.OleDb.OleDbDataReader (see OleDbConnection.cs): each getter returns the
// engine's value as the type asked, e.g. a COUNT(*) that SQLite and MariaDB give as a 64-bit
// integer for GetInt32, or a date that SQLite keeps as the number yyyyMMdd for GetDateTime.
using System.Data.Common;
using System.Globalization;

namespace System.Data.OleDb
{
    public class OleDbDataReader
    {
        private DbDataReader reader;

        internal OleDbDataReader(DbDataReader _reader)
        {
            reader = _reader;
        }

        public bool Read()
        {
            return reader.Read();
        }

        public bool IsDBNull(int _ordinal)
        {
            return reader.IsDBNull(_ordinal);
        }

        public string GetString(int _ordinal)
        {
            // As with OLE DB, a NULL is no string.
            if (reader.IsDBNull(_ordinal))
            {
                throw new InvalidCastException("La colonne " + _ordinal + " est NULL.");
            }
            return Convert.ToString(reader.GetValue(_ordinal), CultureInfo.InvariantCulture);
        }

        public short GetInt16(int _ordinal)
        {
            return Convert.ToInt16(reader.GetValue(_ordinal), CultureInfo.InvariantCulture);
        }

        public int GetInt32(int _ordinal)
        {
            return Convert.ToInt32(reader.GetValue(_ordinal), CultureInfo.InvariantCulture);
        }

        public bool GetBoolean(int _ordinal)
        {
            return Convert.ToBoolean(reader.GetValue(_ordinal), CultureInfo.InvariantCulture);
        }

        public double GetDouble(int _ordinal)
        {
            return Convert.ToDouble(reader.GetValue(_ordinal), CultureInfo.InvariantCulture);
        }

        public DateTime GetDateTime(int _ordinal)
        {
            object value = reader.GetValue(_ordinal);
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            return DateTime.ParseExact(Convert.ToString(value, CultureInfo.InvariantCulture), "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public void Close()
        {
            reader.Close();
        }
    }
}
