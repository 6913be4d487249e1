/*
 * Imports the files in the configured folder into the database, and keeps importing as new files
 * appear. The constructor builds the ticket service from the configuration. ImportFiles lists the
 * folder and passes each file name to ProcessFile, logging through the callback. StartFileWatcher
 * watches the folder, and each Created event reruns the whole ImportFiles under _importLock.
 * StopFileWatcher disposes the watcher, so the next start creates a new one.
 */
using ZSAveryBerkelSync.Processor.Helpers;
using ZSAveryBerkelSync.Processor.Model;
using ZSAveryBerkelSync.Processor.Services;

namespace ZSAveryBerkelSync.Processor
{

  public class AveryBerkelProcessor
  {
    private readonly Action<string> _logCallback;
    private ITicketService? _ticketService;
    private FileSystemWatcher? _watcher;
    private ConfigIni _configIni;
    private readonly object _importLock = new object();

    public AveryBerkelProcessor(ConfigIni configIni, Action<string> logCallback)
    {
      // Inicializar objectos necessários à nossa aplicação
      _logCallback = logCallback;
      _configIni = configIni;
      // Building the service also reads and decrypts the PathXDL file, so a missing or unreadable
      // file makes this constructor throw.
      _ticketService = TicketService.Initialize(configIni);
    }

    public void ImportFiles()
    {
      try
      {
        // Carregar ficheiros do caminho especificado
        Dictionary<int, string> listFiles = _ticketService.LoadFiles();

        // Processar cada um dos ficheiros
        foreach (var file in listFiles)
        {
          WriteLog("Inicio de importação: " + file.Value);
          // An exception from ProcessFile goes to the outer catch and ends the loop, so the
          // remaining files wait for the next import.
          bool isImport = _ticketService.ProcessFile(file.Value);
          if (isImport)
          {
            WriteLog(file.Value + " importado!");
          }
          else
          {
            WriteLog("Erro ao processar ficheiro");
          }
        }
      }
      catch (Exception ex)
      {
        WriteLog("Erro ao importar ficheiros: " + ex.Message);
      }
    }

    private void WriteLog(string message)
    {
      _logCallback?.Invoke(message);
    }

    public void StartFileWatcher()
    {
      try
      {
        // Inicializar FileSystemWatcher em relação aos ficheiros a ser importados
        if (_watcher == null)
        {
          // The watch covers only the top level of PathFiles, so subfolders such as
          // FicheirosProcessados are not watched.
          _watcher = new FileSystemWatcher
          {
            Path = _configIni.PathFiles,
            NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName | NotifyFilters.DirectoryName |
                           NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.LastAccess |
                           NotifyFilters.CreationTime | NotifyFilters.Security,
            Filter = "*.*",
            EnableRaisingEvents = true,
            IncludeSubdirectories = false
          };
          _watcher.Created += OnCreated;
          _watcher.Error += OnError;
          _watcher.Changed += OnChanged;
        }

        // When the watcher already exists, it is enabled again here without subscribing its
        // handlers a second time.
        _watcher.EnableRaisingEvents = true;
      }
      catch (Exception ex)
      {
        WriteLog("Erro ao iniciar o FileWatcher: " + ex.Message);
      }
    }


    public void StopFileWatcher()
    {
      // StartFileWatcher must run first; with no watcher, this line dereferences null and throws.
      _watcher.EnableRaisingEvents = false;
      _watcher.Dispose();
      _watcher = null;
    }

    private void OnChanged(object sender, FileSystemEventArgs e)
    {

    }

    private void OnError(object sender, ErrorEventArgs e)
    {

      // Only the message of the exception the watcher reports is logged, for example after an
      // internal buffer overflow.
      var mostrarErro = e.GetException();
      if (mostrarErro != null)
      {
        string nome = mostrarErro.Message;
        WriteLog("Mensagem: " + nome);
      }
    }

    /// <summary>
    /// Runs on a watcher thread; several events in quick succession run ImportFiles one at a
    /// time.
    /// </summary>
    private void OnCreated(object sender, FileSystemEventArgs e)
    {

      try
      {
        // Importar ficheiros para a nossa base de dados
        lock (_importLock)
        {
          ImportFiles();
        }
      }
      catch (Exception ex)
      {
        WriteLog("Erro ao processar ficheiros: " + ex.Message);
      }
      finally
      {
        // This is logged after every Created event, whether the import succeeded or threw.
        WriteLog("Processo finalizado");

      }
    }

  }
}
