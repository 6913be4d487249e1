using Microsoft.VisualBasic.FileIO;
using ZSAveryBerkelSync.Processor.Model;
using ZSAveryBerkelSync.Processor.Repository;

namespace ZSAveryBerkelSync.Processor.Services
{
  public interface ITicketService
  {
    Dictionary<int, string> LoadFiles();

    bool ProcessFile(string ficheiro);
  }

  public class TicketService : ITicketService
  {
    private ConfigIni _configIni;
    private IAveryBerkelRegistersRepository _repo;

    public static ITicketService Initialize(ConfigIni configIni)
    {
      return new TicketService
      {
        _configIni = configIni,
        _repo = AveryBerkelRegistersRepository.Initialize(configIni),
      };
    }

    /// <summary>
    /// Keys are 1-based positions in directory order and carry no meaning; subfolders such as the
    /// processed folder are not listed.
    /// </summary>
    public Dictionary<int, string> LoadFiles()
    {
      Dictionary<int, string> dicFiles = new Dictionary<int, string>();

      var directory = new DirectoryInfo(_configIni.PathFiles);

      FileInfo[] files = directory.GetFiles("*.*");
      int i = 1;
      foreach (FileInfo file in files)
      {
        dicFiles.Add(i, file.Name);
        i++;
      }

      return dicFiles;
    }

    /// <summary>
    /// Splits on single spaces with quote handling, so a quoted "2024-01-01 10:00:00" stays one
    /// field; an empty line yields null, and the caller skips it.
    /// </summary>
    private static string[] ParseLine(string line)
    {
      using (var reader = new StringReader(line))
      using (var parser = new TextFieldParser(reader))
      {
        parser.SetDelimiters(new string[] { " " }); // Define spaces as delimiters
        parser.HasFieldsEnclosedInQuotes = true; // Enable handling of quoted fields
        parser.TrimWhiteSpace = true; // Automatically trims leading/trailing spaces

        return parser.ReadFields(); // Reads and splits the line correctly
      }
    }
    public bool ProcessFile(string ficheiro)
    {
      // Carregar o caminho para o ficheiro
      string path = _configIni.PathFiles + "/" + ficheiro;
      // A file still being copied into the folder is held open by its writer: the import waits
      // until the file can be opened alone.
      while (File.Exists(path))
      {
        try { using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None)) break; }
        catch (IOException) { Thread.Sleep(500); }
      }

      // Ler o ficheiro e separar linha a linha
      string[] lines = File.ReadAllLines(path);

      // Counted but never read.
      int linhaAtual = 0;

      // Objecto utilizado para registar registos na nossa tabela
      Ticket? ticketObj = null;

      // Percorrer todas as linhas dentro do ficheiro
      foreach (string linha in lines)
      {
        string[] values = ParseLine(linha);
        if (values == null) continue;
        // A record starting with 59 is a ticket header: field 2 is the ticket number and field 3
        // its timestamp in yyyy-MM-dd HH:mm:ss.
        if (values[0] == "59")
        {
          // Item lines reuse this object and its Operation counter, so each header restarts
          // operations at 0.
          ticketObj = new Ticket();
          ticketObj.TicketNumber = values[2];



          // Obtém a data e converter para DateTime e guardar dentro do objecto para utilizarmos mais à frente
          ticketObj.DataHora = DateTime.ParseExact(values[3], "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);

          // Eliminar todos os registos na nossa tabela para ticket actual
          _repo.DeleteTicket(ticketObj.TicketNumber);
        }
        else if (values[0] == "61")
        {
          // Item lines before any header are skipped.
          if (ticketObj != null)
          {
            ticketObj.Vendor = Int32.Parse(values[21]);
            ticketObj.TypeArticle = Int32.Parse(values[6]);
            if (ticketObj.TypeArticle == 0)
            {
              // Type 0 is sold by weight, with field 11 in thousandths, e.g. 1250 becomes 1.25.
              ticketObj.Qtd = Double.Parse(values[11]) / 1000;
              ticketObj.IsWeight = 1;
              // Commas become dots so a comma-decimal culture still sends a dot-decimal string;
              // the non-weight branch skips this, being whole numbers unless field 11 holds a
              // fraction.
              ticketObj.QuantityReplaced = ticketObj.Qtd.ToString().Replace(",", ".");
            }
            else
            {
              ticketObj.IsWeight = 0;
              ticketObj.Qtd = Double.Parse(values[11]);
              ticketObj.QuantityReplaced = ticketObj.Qtd.ToString();
            }
            ticketObj.Plu = Int32.Parse(values[5]);
            // Field 9 is in hundredths, e.g. 349 becomes 3.49.
            ticketObj.Price = Double.Parse(values[9]) / 100;
            ticketObj.PriceConverted = ticketObj.Price.ToString().Replace(",", ".");


            // Inserir novo registo na nossa tabela para o nosso ticket.
            _repo.InsertRegister(ticketObj);

            // Incrementar operações
            ticketObj.Operation++;
          }
        }
        linhaAtual++;
      }

      // Renomear e mover ficheiros para pasta FicheirosProcessados
      RenameAndMoveFiles(path);

      return true;
    }


    private void RenameAndMoveFiles(string nomeFicheiro)
    {
      string diretorioDeDestino = _configIni.PathFiles + "/FicheirosProcessados";
      string chaveAPesquisar = Path.GetFileName(nomeFicheiro);

      // Ensure the source and destination directories exist
      if (!Directory.Exists(_configIni.PathFiles))
      {
        throw new Exception("Source directory does not exist.");
      }

      if (!Directory.Exists(diretorioDeDestino))
      {
        Directory.CreateDirectory(diretorioDeDestino);
      }

      string arquivoSource = Path.Combine(_configIni.PathFiles, chaveAPesquisar);


      if (File.Exists(arquivoSource))
      {
        string arquivoDestino = Path.Combine(diretorioDeDestino, chaveAPesquisar);
        // Overwrites a file of the same name already in the processed folder.
        File.Move(arquivoSource, arquivoDestino, true);
      }
      else
      {
        throw new Exception($"File '{nomeFicheiro}' not found in '{_configIni.PathFiles}'.");
      }
    }


  }
}
