// Stand-in for System.Data.OleDb (a Windows component that does nothing elsewhere): the members the scale sync
// repositories call, handing the statements on to SQL Server through Microsoft.Data.SqlClient. The OLE DB connection
// string (Provider=SQLOLEDB;Data Source=...;Initial Catalog=...;User ID=...;Password=...) maps to SqlClient's, and
// the positional ? markers become named parameters in their order.
using System.Data.Common;
using System.Text;
using Microsoft.Data.SqlClient;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDisposable
    {
        internal SqlConnection Connection { get; }

        public OleDbConnection(string connectionString)
        {
            var oleDb = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var sql = new SqlConnectionStringBuilder { Encrypt = false };
            foreach (string key in oleDb.Keys)
            {
                string value = oleDb[key].ToString()!;
                switch (key.ToLowerInvariant())
                {
                    case "provider": break;
                    case "use encryption for data": sql.Encrypt = bool.Parse(value); break;
                    case "integrated security": sql.IntegratedSecurity = value.Equals("SSPI", StringComparison.OrdinalIgnoreCase) || bool.Parse(value); break;
                    default: sql[key] = value; break;
                }
            }
            Connection = new SqlConnection(sql.ConnectionString);
        }

        public void Open() => Connection.Open();

        public void Dispose() => Connection.Dispose();
    }

    public sealed class OleDbCommand : IDisposable
    {
        private readonly string _commandText;
        private readonly OleDbConnection _connection;

        public OleDbParameterCollection Parameters { get; } = new();

        public OleDbCommand(string commandText, OleDbConnection connection)
        {
            _commandText = commandText;
            _connection = connection;
        }

        public int ExecuteNonQuery()
        {
            using var command = _connection.Connection.CreateCommand();
            var text = new StringBuilder();
            int marker = 0;
            bool quoted = false;
            foreach (char c in _commandText)
            {
                if (c == '\'') quoted = !quoted;
                if (c == '?' && !quoted) text.Append("@p").Append(marker++);
                else text.Append(c);
            }
            command.CommandText = text.ToString();
            for (int i = 0; i < marker; i++)
                command.Parameters.AddWithValue("@p" + i, Parameters[i] ?? DBNull.Value);
            return command.ExecuteNonQuery();
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Values bound by position; the names are only labels, as in OLE DB.
    /// </summary>
    public sealed class OleDbParameterCollection
    {
        private readonly List<object?> _values = new();

        public object? this[int index] => _values[index];

        public void AddWithValue(string name, object? value) => _values.Add(value);
    }
}
