/*
 * Writes timestamped INFO, PERF and ERROR lines to the console and, when logging is enabled, to a
 * dated file that rolls over to a numbered sibling at 5 MB. Initialise opens the file,
 * WriteLogMessage checks the size before each line, and CheckLogSize closes the file and reopens
 * through Initialise once the limit is reached. The file and writer streams are static and shared
 * by every caller in the process.
 */
using System;
using System.IO;

namespace SolteNor.Helpers
{
    static class Logging
    {
        private static Type my_type = typeof(Logging);
        private static string app_namespace = my_type.Namespace;
        private static FileStream fs;
        private static StreamWriter sw;
        /// <summary>
        /// 5242880 bytes is 5 × 1024 × 1024, the size at which a file counts as full.
        /// </summary>
        private const long DEFAULT_LOG_SIZE = 5242880;
        private const string DEFAULT_LOG_FNAME = "soltenor_";
        private const string DEFAULT_LOG_FEXT = ".log";
        internal static string DEFAULT_LOG_FPATH = "./";

        internal static void Initialise()
        {
            try
            {
                // When logging is disabled, fs and sw are never set, so CheckLogSize does nothing
                // and every later message goes to the console only.
                if (!AppConfig.logging_enabled) return;
                string LogPath = DEFAULT_LOG_FPATH;
                if (AppConfig.logging_location != null && AppConfig.logging_location != "")
                {
                    // Two slashes are appended to the configured location, and the file name is
                    // joined directly after them.
                    LogPath = AppConfig.logging_location + @"//";
                    if (!Directory.Exists(LogPath)) Directory.CreateDirectory(LogPath);
                }

                // The base name is the prefix followed by the day, month and four-digit year with
                // no separators, so all of one day's files share the same base.
                string LogFile = LogPath + DEFAULT_LOG_FNAME + DateTime.Now.ToString("ddMMyyyy");
                string LogName = LogFile + DEFAULT_LOG_FEXT;
                // Example: if soltenor_<date>.log and soltenor_<date>_1.log are both at or above
                // 5242880 bytes, the loop stops at soltenor_<date>_2.log, which may be new or
                // partly filled.
                for (int i = 1; File.Exists(LogName) && new FileInfo(LogName).Length >= DEFAULT_LOG_SIZE; i++)
                    LogName = LogFile + "_" + i + DEFAULT_LOG_FEXT;
                // FileMode.Append creates the file if it is absent and writes from its end, so a
                // partly filled file keeps its earlier lines.
                fs = new FileStream(LogName, FileMode.Append, FileAccess.Write);
                // A full file is passed over for the next numbered one, so the opened file starts
                // below the limit.
                CheckLogSize();
                sw = new StreamWriter(fs);
            }
            catch (Exception x)
            {
                // If the very first call fails, fs and sw stay null and WriteLogMessage writes to
                // the console only.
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
        /// WriteLogMessage handles its own failures without calling Error, so a logging failure
        /// does not recurse.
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
                // The console line is written before any file check, so it appears even when file
                // logging is off or has failed.
                Console.WriteLine(message);
                // Runs before every line, so at the size limit a new file is started.
                CheckLogSize();
                if (fs != null && sw != null && message.Length > 0)
                {
                    // The timestamp is joined to the message with no separator; the message
                    // already begins with the namespace and level.
                    sw.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + message);
                    sw.Flush();
                }
            }
            catch (Exception x)
            {
                // Failures here are reported to the console only, and a failure of that write is
                // swallowed, so nothing propagates to the caller.
                try { Console.WriteLine(x.Message); } catch (Exception) { }
            }
        }

        internal static void Close()
        {
            try
            {
                // Close does not null the fields, so a later write still passes the null check;
                // CheckLogSize replaces both fields through Initialise right after calling Close.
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
                // Reopening passes over full files of the same date, so a new numbered file is
                // started rather than the full one reopened.
                if (fs != null && fs.Length >= DEFAULT_LOG_SIZE)
                {
                    Close();
                    Initialise();
                }
            }
            catch (Exception x)
            {
                try { Console.WriteLine(x.Message); } catch (Exception) { }
            }
        }
    }
}
