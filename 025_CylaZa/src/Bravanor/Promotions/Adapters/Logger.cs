/*
 * Single shared text logger for promotion runs, writing timestamped lines to a daily file under a
 * relative logs folder. Every method first checks _logs, which is readonly and false as shown, so
 * no file is opened and nothing is written.
 */
using System;
using System.IO;

namespace Bravanor.Promotions.Adapters
{
    public class Logger
    {
        private const string _folder = "logs\\Promoções\\";

        #region Objeto agregado

        /// <summary>
        /// Created together with the type, so the constructor tries to open the file when Instance
        /// is first used.
        /// </summary>
        private static readonly Logger _instance = new();
        private readonly bool _logs = false;
        private StreamWriter _logWriter;

        private Logger()
        {
            StartLogFile();
        }

        #endregion

        public static Logger Instance => _instance;

        public void DoStart()
        {
            StartLogFile();
        }

        public void DoFinalize()
        {
            // Flushes and closes the writer, after which DoStart has to open a file again before
            // further lines are written.
            if (!_logs) return;
            _logWriter.Flush();
            _logWriter.Close();
        }

        public void Log(string text)
        {
            if (!_logs) return;
            // An IOException while writing is swallowed, so that kind of failure does not reach
            // the caller.
            try
            {
                _logWriter?.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} - {text}");
            }
            catch (IOException)
            {
            }
        }

        public void Log(int promotion, string text)
        {
            if (!_logs) return;
            try
            {
                _logWriter?.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} - Promoção: {promotion} - {text}");
            }
            catch (IOException)
            {
            }
        }

        private void StartLogFile()
        {
            if (!_logs) return;

            var logFilename = $"log_{DateTime.Now:yyyy-MM-dd}.log";
            var completeName = Path.Combine(_folder, logFilename);

            if (!Directory.Exists(_folder))
            {
                Directory.CreateDirectory(_folder);
            }

            try
            {
                // Appends to the day's file, and if opening it throws an IOException, a new file
                // whose name is also stamped with the time is opened instead.
                _logWriter = new StreamWriter(completeName, true);
            }
            catch (IOException)
            {
                logFilename = $"log_{DateTime.Now:yyyy-MM-dd-HHmmss}.log";
                completeName = Path.Combine(_folder, logFilename);
                _logWriter = new StreamWriter(completeName, true);
            }
        }
    }
}
