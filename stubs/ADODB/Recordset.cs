// Stand-in for ADODB's Recordset (a COM library that does not exist on Linux): Open hands the
// command to System.Data.Odbc and keeps the rows it returns in memory.
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Odbc;

namespace ADODB
{
    /// <summary>
    /// Only closed and open are defined here; ADODB's ObjectStateEnum also has connecting,
    /// executing and fetching.
    /// </summary>
    public enum ObjectStateEnum
    {
        adStateClosed = 0,
        adStateOpen = 1
    }

    public class Recordset
    {
        private List<object[]> _rows = new List<object[]>();
        private int _position;

        public int State { get; private set; }

        public Fields Fields { get; private set; }

        public bool EOF
        {
            get { return _position >= _rows.Count; }
        }

        /// <summary>
        /// Runs the command on the ODBC connection string (a Provider=MSDASQL part is dropped).
        /// The recordset stays closed when the command returns no result set.
        /// </summary>
        public void Open(string source, string connectionString)
        {
            // Open takes only a command text and a connection string here; ADODB's Recordset.Open
            // also takes cursor type, lock type and options.
            var builder = new DbConnectionStringBuilder(true) { ConnectionString = connectionString };
            builder.Remove("Provider");
            using (var connection = new OdbcConnection(builder.ConnectionString))
            {
                connection.Open();
                using (var command = new OdbcCommand(source, connection))
                using (var reader = command.ExecuteReader())
                {
                    if (reader.FieldCount == 0)
                    {
                        return;
                    }
                    var fields = new List<Field>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        fields.Add(new Field(this, reader.GetName(i), i));
                    }
                    Fields = new Fields(fields);
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        _rows.Add(row);
                    }
                    State = (int)ObjectStateEnum.adStateOpen;
                }
            }
        }

        public void MoveNext()
        {
            _position++;
        }

        internal object GetValue(int index)
        {
            return _rows[_position][index];
        }
    }

    public class Fields
    {
        private readonly List<Field> _fields;

        internal Fields(List<Field> fields)
        {
            _fields = fields;
        }

        public int Count
        {
            get { return _fields.Count; }
        }

        /// <summary>
        /// Only an int index works here; ADODB's Fields also takes a field name.
        /// </summary>
        public Field this[int index]
        {
            get { return _fields[index]; }
        }
    }

    public class Field
    {
        private readonly Recordset _recordset;
        private readonly int _index;

        internal Field(Recordset recordset, string name, int index)
        {
            _recordset = recordset;
            Name = name;
            _index = index;
        }

        public string Name { get; private set; }

        public object Value
        {
            get { return _recordset.GetValue(_index); }
        }
    }
}
