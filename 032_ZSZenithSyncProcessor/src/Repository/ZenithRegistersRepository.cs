/*
 * Stores parsed sale lines in the zenithregisters table through OLE DB. Initialize reads the
 * encrypted connection file named by PathXDL, decrypts and decodes it, and keeps its Provider line
 * as the connection string. Each delete or insert then opens its own connection and closes it when
 * done. No transaction spans calls, so rows written before a later failure remain.
 */
using System.Data.OleDb;
using ZSZenithSync.Processor.Helpers;
using ZSZenithSync.Processor.Model;

namespace ZSZenithSync.Processor.Repository
{
    public class ZenithRegistersRepository : IZenithRegistersRepository
    {
        private ConfigIni _config;
        private string _connString;
        
        /// <summary>
        /// Read or decode failures propagate to TicketService.Initialize, so a missing XDL file
        /// stops construction.
        /// </summary>
        public static IZenithRegistersRepository Initialize(ConfigIni config)
        {
            byte[] encryptedBytes = File.ReadAllBytes(config.PathXDL);
            byte[] decryptedBytes = ZSDecrypt.DecryptBytes(encryptedBytes, 0xAA);
            string decryptedString = ZSDecrypt.DecodeUTF16Bytes(decryptedBytes);

            var instance = new ZenithRegistersRepository();
            instance._connString = instance.GetConnectionStringFromUdl(decryptedString);
            
            return instance;
        }
        
        public string GetConnectionStringFromUdl(string udlContent)
        {
            // Splitting on Environment.NewLine expects the running platform's line ending, which
            // is CRLF on Windows.
            var lines = udlContent.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            foreach (var line in lines)
            {
                // The first line that begins with Provider wins. If no line matches, the empty
                // result leaves no usable connection string, and every later Open fails.
                if (line.StartsWith("Provider") && !string.IsNullOrWhiteSpace(line))
                {
                    // líne[] contains the value to use in connecting with database
                    return line.Trim();
                }
            }
            return string.Empty;
        }
        
        private OleDbConnection ConnectToDB()
        {
            // The caller owns the opened connection and disposes it with using.
            OleDbConnection conn = new OleDbConnection(_connString
            );
            conn.Open();
            return conn;
        }

        public bool DeleteTicket(string ticketNumber)
        {
            try
            {
                // Only a positive integer deletes rows: "0042" deletes nticket 42, while "", "abc"
                // or "0" skip the database and still return true.
                if (int.TryParse(ticketNumber, out int ticket) && ticket > 0)
                {
                    using (var conn = ConnectToDB())
                    {
                        string stmt = "delete from zenithregisters "+
                                      "where nticket = ?";

                        using (OleDbCommand cmd = new OleDbCommand(stmt, conn))
                        {
                            // OLE DB binds ? markers by position, so the parameter name is
                            // ignored.
                            cmd.Parameters.AddWithValue("@nticket", ticket);
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // Database errors are reported as false; TicketService ignores this result, so a
                // failed delete does not stop the import.
                return false;
            }
        }


        public bool InsertRegister(Ticket ticket)
        {
            try
            {
                using (var conn = ConnectToDB())
                {
                    string insertStatement = "insert into zenithregisters " +
                                             "VALUES (?, ?, ?, ?, ?, ?, ?, ?, 0, 0, ?)";

                    using (OleDbCommand insertCommand = new OleDbCommand(insertStatement, conn))
                    {
                        // The ticket number is sent as a string here but compared as an integer
                        // when deleting.
                        insertCommand.Parameters.AddWithValue("@nticket", ticket.TicketNumber);
                        insertCommand.Parameters.AddWithValue("@operation", ticket.Operation);
                        insertCommand.Parameters.AddWithValue("@terminal", ticket.Terminal);
                        insertCommand.Parameters.AddWithValue("@vendor", ticket.Vendor);
                        insertCommand.Parameters.AddWithValue("@plu", ticket.Plu);
                        insertCommand.Parameters.AddWithValue("@quantity", ticket.QuantityReplaced);
                        insertCommand.Parameters.AddWithValue("@price", ticket.PriceConverted);
                        insertCommand.Parameters.AddWithValue("@isweight", ticket.IsWeight);
                        insertCommand.Parameters.AddWithValue("@datahora", ticket.DataHora);
                        insertCommand.ExecuteNonQuery();
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Errors are rethrown, so a failed insert aborts ProcessFile before the file is
                // moved.
                throw;
            }
        }
    }
}
