/*
 * Runs the import for a host that supplies a log callback. ImportFiles processes every .dat file
 * currently in the folder, and the file watcher calls it again whenever a .dat file is created
 * there. Watcher events arrive on other threads, so imports started by the watcher are serialised
 * by a lock. Each call rescans the folder, so a file that failed stays to be retried.
 * StartFileWatcher and StopFileWatcher can be called repeatedly, creating and disposing the
 * watcher as needed.
 */
using System;
using System.Collections.Generic;
using ZSZenithSync.Processor.Model;
using ZSZenithSync.Processor.Services;

namespace ZSZenithSync.Processor
{
    public class ZenithProcessor
    {
        private readonly Action<string> _logCallback;
        private ITicketService _ticketService; // Service to process tickets
        private System.IO.FileSystemWatcher _watcher;
        private ConfigIni _configIni;
        private readonly object _importLock = new object(); // Serialises imports triggered by the watcher
        
        public ZenithProcessor(ConfigIni configIni, Action<string> logCallback)
        {
            _logCallback = logCallback; // Set the log callback
            _configIni= configIni; // Set the configuration object
            // TicketService.Initialize reads the XDL file, so its failures are thrown from this
            // constructor instead of being logged.
            _ticketService = TicketService.Initialize(configIni); // Initialize with DB credentials            
        }

        public void ImportFiles()
        {
            try
            {
                // Listing errors, such as a missing folder, are logged instead of thrown.
                Dictionary<int, string> files = _ticketService.LoadFiles();
                // The first exception ends the loop, and the remaining files wait for the next
                // call, which rescans the folder.
                foreach (var file in files)
                {
                    WriteLog("Inicio de importação: " + file.Value);
                    // ProcessFile returns true or throws, so a failure is reported by the catch
                    // below with the exception message.
                    if (_ticketService.ProcessFile(file.Value))
                        WriteLog(file.Value + " importado!");
                    else
                        WriteLog("Erro ao processar ficheiro");
                }
            }
            catch (Exception ex)
            {
                WriteLog($"Erro ao importar ficheiros: {ex.Message}");
            }
        }
        
        /// <summary>
        /// A null callback makes logging a no-op.
        /// </summary>
        private void WriteLog(string message)
        {
            // Invoke the callback with the log message
            _logCallback?.Invoke(message);
        }

        public void StartFileWatcher()
        {
            try
            {
                // The watcher is built once and reused, so a later call only re-enables events.
                if (_watcher == null)
                {
                    // Create FileSystemWatcher
                    _watcher = new System.IO.FileSystemWatcher
                    {
                        Path = _configIni.PathFiles,
                        NotifyFilter = System.IO.NotifyFilters.FileName
                                       | System.IO.NotifyFilters.DirectoryName
                                       | System.IO.NotifyFilters.Attributes
                                       | System.IO.NotifyFilters.Size
                                       | System.IO.NotifyFilters.LastWrite
                                       | System.IO.NotifyFilters.LastAccess
                                       | System.IO.NotifyFilters.CreationTime
                                       | System.IO.NotifyFilters.Security,
                        Filter = "*.dat",
                        EnableRaisingEvents = true,
                        IncludeSubdirectories = false
                    };

                    // Attach event handlers
                    _watcher.Created += OnCreated;
                    _watcher.Error += OnError;
                    _watcher.Changed += OnChanged;
                }

                // This matters on calls after events were turned off; on the first call it is
                // already true.
                _watcher.EnableRaisingEvents = true; // Start monitoring
            }
            catch (Exception ex)
            {
                // An invalid or missing PathFiles ends up here, and no watcher is left running.
                WriteLog("Erro ao iniciar o FileWatcher: " + ex.Message);
            }
        }

        public void StopFileWatcher()
        {
            if (_watcher == null)
                return;

            // Stop monitoring and dispose of the watcher
            _watcher.EnableRaisingEvents = false;
            // Setting the field to null afterwards lets StartFileWatcher build a fresh watcher
            // instead of reusing a disposed one.
            _watcher.Dispose();
            _watcher = null;
        }

        // Event handler for file changes
        private void OnChanged(object sender, System.IO.FileSystemEventArgs e)
        {
        }

        // Event handler for watcher errors
        private void OnError(object sender, System.IO.ErrorEventArgs e)
        {
            var watcherException = e.GetException();
            // GetException can return null, and then nothing is logged.
            if (watcherException != null)
            {
                WriteLog($"Mensagem: {watcherException.Message}");
            }
        }

        // Event handler for file creation
        private void OnCreated(object sender, System.IO.FileSystemEventArgs e)
        {
            // Overlapping creation events wait on the lock, and the later import rescans and finds
            // only the files the earlier one left.
            try
            {
                // Each creation event rescans and imports every .dat file in the folder, not just
                // the new one.
                lock (_importLock)
                    ImportFiles();
            }
            catch (Exception exc)
            {
                WriteLog("Erro ao processar ficheiros: " + exc.Message);
            }
            finally
            {
                // This is logged after every creation event, whether the import succeeded or not.
                WriteLog("Processo finalizado");
            }
        }
        }
}
