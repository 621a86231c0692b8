// Stand-in for ADO's Recordset, which is COM and doesn't exist here: the members the GetGot library
// calls, reading the query's rows through Microsoft.Data.Sqlite. NULL reads as DBNull, as in ADO.
using Microsoft.Data.Sqlite;
using System.Collections.Generic;

namespace ADODB
{
    public class Field
    {
        public object Value { get; set; }
    }

    public class Recordset
    {
        private List<Dictionary<string, Field>> _rows = new List<Dictionary<string, Field>>();
        private int _position;

        public bool EOF => _position >= _rows.Count;

        public Dictionary<string, Field> Fields => _rows[_position];

        public void Open(string Source, string ActiveConnection)
        {
            using (SqliteConnection connection = new SqliteConnection(ActiveConnection))
            {
                connection.Open();

                SqliteCommand cmd = connection.CreateCommand();
                cmd.CommandText = Source;

                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Here fields are looked up by name case-sensitively, unlike ADO, whose
                        // field names match regardless of case.
                        Dictionary<string, Field> row = new Dictionary<string, Field>();

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            row[reader.GetName(i)] = new Field { Value = reader.GetValue(i) };
                        }

                        _rows.Add(row);
                    }
                }
            }
        }

        public void MoveFirst()
        {
            _position = 0;
        }

        public void MoveNext()
        {
            _position++;
        }

        public void Close()
        {
            _rows.Clear();
        }
    }
}
