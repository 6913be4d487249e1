/*
 * Stores ticket lines in table averyberkelregisters through OLE DB. Initialize reads the PathXDL
 * file, decrypts it with key 170, decodes it as UTF-16 and keeps the first line starting with
 * "Provider" as the connection string. ProcessFile calls DeleteTicket when a ticket header starts
 * and InsertRegister once per item line. Each call opens its own connection and disposes it when
 * done.
 */
using System.Data.OleDb;
using ZSAveryBerkelSync.Processor.Helpers;
using ZSAveryBerkelSync.Processor.Model;

namespace ZSAveryBerkelSync.Processor.Repository;

public interface IAveryBerkelRegistersRepository
{
  bool InsertRegister(Ticket ticket);

  bool DeleteTicket(string ticketNumber);
}

public class AveryBerkelRegistersRepository : IAveryBerkelRegistersRepository
{
  private string _connString;
  public static IAveryBerkelRegistersRepository Initialize(ConfigIni config)
  {
    string decryptedStr = ZSDecrypt.DecodeUTF16Bytes(ZSDecrypt.DecryptBytes(File.ReadAllBytes(config.PathXDL), 170));

    return new AveryBerkelRegistersRepository
    {
      _connString = new AveryBerkelRegistersRepository().GetConnectionStringFromUdl(decryptedStr)
    };
  }

  public string GetConnectionStringFromUdl(string udlContent)
  {
    // The text is split only on Environment.NewLine, so content with other line endings stays one
    // line and matches only if it begins with "Provider".
    var lines = udlContent.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

    foreach (var line in lines)
    {
      // For example, lines "[oledb]", a comment, then "Provider=...;Data Source=..." return the
      // third line, trimmed.
      if (line.StartsWith("Provider") && !string.IsNullOrWhiteSpace(line))
      {
        return line.Trim();
      }
    }

    return string.Empty; // Return empty if no valid string is found
  }
  /// <summary>
  /// Each call opens a new connection, and the caller owns it and disposes it.
  /// </summary>
  private OleDbConnection ConnectToDB()
  {
    var objConn = new OleDbConnection(_connString);
    objConn.Open();
    return objConn;
  }

  public bool DeleteTicket(string ticketNumber)
  {
    try
    {
      // Eliminar apenas caso a variável seja maior que 0
      if (!(Int32.TryParse(ticketNumber, out int nTicket) && nTicket > 0))
      {
        // Non-numeric or non-positive numbers such as "0" or "A12" skip the delete and still count
        // as success.
        return true;
      }

      // Abrir conexão
      using (var connection = ConnectToDB())
      {
        // Eliminar todos os registos na nossa base de dados para o nosso ticket actual
        string sqlDelete = "delete from averyberkelregisters where nticket = ?";
        using (OleDbCommand deleteCommand = new OleDbCommand(sqlDelete, connection))
        {
          // OLE DB binds ? placeholders by position, so the name is ignored.
          deleteCommand.Parameters.AddWithValue("@nticket", nTicket);
          deleteCommand.ExecuteNonQuery();
        }
      }

      return true;
    }
    catch (Exception ex)
    {
      // Any failure turns into false; ProcessFile does not check this result.
      return false;
    }
  }

  public bool InsertRegister(Ticket ticket)
  {
    try
    {
      // Cria a conexão
      using (var connection = ConnectToDB())
      {

        // Definir o comando projectado para inserir na nossa tabela o registo com os seus respectivos dados
        using (var command = new OleDbCommand("insert into averyberkelregisters VALUES (?, ?, ?, ?, ?, ?, ?, ?, 0, 0, ?)", connection))
        {
          // The ticket number is sent as the raw string, while DeleteTicket matches on its parsed
          // integer.
          command.Parameters.AddWithValue("@nticket", ticket.TicketNumber);
          command.Parameters.AddWithValue("@operation", ticket.Operation);
          command.Parameters.AddWithValue("@terminal", ticket.Terminal);
          command.Parameters.AddWithValue("@vendor", ticket.Vendor);
          command.Parameters.AddWithValue("@plu", ticket.Plu);
          // Quantity and price go in as text; for weighed items and prices, commas were already
          // replaced by dots.
          command.Parameters.AddWithValue("@quantity", ticket.QuantityReplaced);
          command.Parameters.AddWithValue("@price", ticket.PriceConverted);
          command.Parameters.AddWithValue("@isweight", ticket.IsWeight);
          command.Parameters.AddWithValue("@datahora", ticket.DataHora);
          command.ExecuteNonQuery();
        }

        return true;
      }
    }
    catch (Exception ex)
    {
      // Rethrowing lets an insert failure escape ProcessFile and stop ImportFiles' loop.
      throw;
    }
  }
}
