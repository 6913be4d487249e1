using System;
using System.IO;

namespace SolteNor.Helpers
{
    /// <summary>
    /// Writes to the console and to a daily file, starting a new file once the current one reaches
    /// 5 MB.
    /// </summary>
    static class Logging
    {
        private static Type my_type = typeof(Logging);
        private static string app_namespace = my_type.Namespace;
        private static FileStream fs;
        private static StreamWriter sw;
        /// <summary>
        /// 5 * 1024 * 1024 bytes.
        /// </summary>
        private const long DEFAULT_LOG_SIZE = 5242880;
        private const string DEFAULT_LOG_FNAME = "soltenor_";
        private const string DEFAULT_LOG_FEXT = ".log";
        internal static string DEFAULT_LOG_FPATH = "./";

        internal static void Initialise()
        {
            try
            {
                if (!AppConfig.logging_enabled) return;
                string LogPath = DEFAULT_LOG_FPATH;
                if (AppConfig.logging_location != null && AppConfig.logging_location != "")
                {
                    // Adds a separator so the file name joins onto the directory.
                    LogPath = AppConfig.logging_location + @"//";
                    if (!Directory.Exists(LogPath)) Directory.CreateDirectory(LogPath);
                }

                // The file name holds the date when it is opened, so a run that passes midnight
                // keeps writing to the earlier day's file until it is reopened.
                fs = new FileStream(LogPath + DEFAULT_LOG_FNAME + DateTime.Now.ToString("ddMMyyyy") + DEFAULT_LOG_FEXT, FileMode.Append, FileAccess.Write);
                // Checked before the writer exists, so a full file is closed and reopened at once.
                // Append mode reopens the same file, so the size stays above the limit.
                CheckLogSize();
                sw = new StreamWriter(fs);
            }
            catch (Exception x)
            {
                Error(x.Message);
            }
        }

        internal static void Write(string message)
        {
            try
            {
                WriteLogMessage(app_namespace + "  : INFO : " + message);
            }
            catch (Exception x)
            {
                Error(x.Message);
            }
        }

        internal static void Performance(string method_name, double elapsed_time)
        {
            try
            {
                WriteLogMessage(app_namespace + " : PERF : " + method_name + " execution time = " + elapsed_time.ToString());
            }
            catch (Exception x)
            {
                Error(x.Message);
            }
        }

        /// <summary>
        /// An exception here calls Error again, so a logging failure that keeps happening can
        /// recurse.
        /// </summary>
        internal static void Error(string message)
        {
            try
            {
                WriteLogMessage(app_namespace + " : ERROR! : " + message);
            }
            catch (Exception x)
            {
                Error(x.Message);
            }
        }

        private static void WriteLogMessage(string message)
        {
            try
            {
                Console.WriteLine(message);
                // Runs before every line, so at the size limit the file is closed and reopened
                // each time.
                CheckLogSize();
                if (fs != null && sw != null && message.Length > 0)
                {
                    sw.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + message);
                    sw.Flush();
                }
            }
            catch (Exception x)
            {
                Error(x.Message);
            }
        }

        internal static void Close()
        {
            try
            {
                if (sw != null && fs != null)
                {
                    sw.Close();
                    fs.Close();
                }
            }
            catch (Exception x)
            {
                Error(x.Message);
            }
        }

        internal static void CheckLogSize()
        {
            try
            {
                // Reopening uses the same date-based name, so the same full file is reopened in
                // append mode rather than replaced.
                if (fs != null && fs.Length >= DEFAULT_LOG_SIZE)
                {
                    Close();
                    Initialise();
                }
            }
            catch (Exception x)
            {
                Error(x.Message);
            }
        }
    }
}
