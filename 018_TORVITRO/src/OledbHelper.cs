/*
 * Runs single OLE DB commands, opening a fresh connection for each call and closing it when the
 * call returns. Every member connects with ConnectionStringLocalTransaction, and Prepare is the
 * one place that opens the connection and builds the command.
 */
using System.Data;
using System.Data.OleDb;

namespace TORVITRO
{
    /// <summary>
    /// The OLE DB twin of SqlHelper, for DatabaseConnection set to OLE DB: the members API and Hash call.
    /// </summary>
    abstract class OledbHelper
    {
        public static string ConnectionString = "";
        /// <summary>
        /// Copies ConnectionString only once, when the class is initialised, so a later change to
        /// ConnectionString does not reach this field; set this field itself.
        /// </summary>
        public static string ConnectionStringLocalTransaction = ConnectionString;

        /// <summary>
        /// Tests the connection.
        /// </summary>
        public static bool OpenConnection()
        {
            // Any failure to open, whatever the exception, becomes false.
            try
            {
                using (OleDbConnection conn = new OleDbConnection(ConnectionStringLocalTransaction))
                {
                    conn.Open();
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static int ExecuteNonQuery(CommandType cmdType, string cmdText)
        {
            using (OleDbConnection conn = new OleDbConnection(ConnectionStringLocalTransaction))
            {
                return Prepare(conn, cmdType, cmdText).ExecuteNonQuery();
            }
        }

        public static object ExecuteScalar(CommandType cmdType, string cmdText)
        {
            using (OleDbConnection conn = new OleDbConnection(ConnectionStringLocalTransaction))
            {
                return Prepare(conn, cmdType, cmdText).ExecuteScalar();
            }
        }

        public static DataTable ExecuteDataTable(CommandType cmdType, string cmdText)
        {
            DataTable table = new DataTable();
            using (OleDbConnection conn = new OleDbConnection(ConnectionStringLocalTransaction))
            {
                // Fill runs on the connection Prepare has already opened; the rows are copied into
                // the table before the using block closes it.
                new OleDbDataAdapter(Prepare(conn, cmdType, cmdText)).Fill(table);
            }
            return table;
        }

        private static OleDbCommand Prepare(OleDbConnection conn, CommandType cmdType, string cmdText)
        {
            // Callers must pass a closed connection, because Open on one that is already open
            // throws InvalidOperationException.
            conn.Open();
            return new OleDbCommand(cmdText, conn) { CommandType = cmdType };
        }
    }
}
