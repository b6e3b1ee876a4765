// Stand-in for System.Data.OleDb.OleDbParameterCollection (see OleDbConnection.cs): as with OLE
// DB, the names are not used; the values bind to the '?' marks in the order they were added.
using System.Collections.Generic;

namespace System.Data.OleDb
{
    public class OleDbParameterCollection
    {
        private List<object> values = new List<object>();

        internal List<object> Values
        {
            get { return values; }
        }

        public void AddWithValue(string _parametername, object _value)
        {
            values.Add(_value);
        }
    }
}
