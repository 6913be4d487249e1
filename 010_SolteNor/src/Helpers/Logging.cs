/*
 * Sends log lines to the console and, once logging is enabled and Initialise has opened a file,
 * also to a timestamped file, raising LogEvent for each file line. Write, Performance and Error
 * differ only in the level tag placed before the message, and all three go through
 * WriteLogMessage. WriteLogMessage first checks the file size and rolls over to a new file at the
 * limit, deleting old .log files along the way. Before Initialise, and after Close, lines reach
 * the console only.
 */
namespace SolteNor.Helpers
{
    internal static class Logging
    {
        private static Type my_type = typeof(Logging);
        private static string app_namespace = my_type.Namespace;
        internal static EventHandler<string> LogEvent;
        internal static string DEFAULT_LOG_FPATH = AppConfig.app_config_folder;

        static FileStream fs;
        static StreamWriter sw;
        /// <summary>
        /// 5 × 1024 × 1024 = 5242880 bytes, checked before every write.
        /// </summary>
        const long DEFAULT_LOG_SIZE = 5242880;
        const string DEFAULT_LOG_FNAME = "soltenor_";
        const string DEFAULT_LOG_FEXT = ".log";

        internal static void Initialise()
        {
            try
            {
                if (AppConfig.logging_enabled)
                {
                    // A non-empty logging_location replaces the default folder, and stays in
                    // effect for later rollovers.
                    if (AppConfig.logging_location.Length > 0)
                    {
                        DEFAULT_LOG_FPATH = AppConfig.logging_location;
                    }
                    // The name carries the opening time to the second (soltenor_, 14 digits,
                    // .log); with FileMode.Append, a rollover within the same second reopens and
                    // extends the same file.
                    fs = new FileStream(DEFAULT_LOG_FPATH + "/" + DEFAULT_LOG_FNAME + DateTime.Now.ToString("ddMMyyyyHHmmss") + DEFAULT_LOG_FEXT, FileMode.Append, FileAccess.Write);
                    sw = new StreamWriter(fs);
                }
            }
            catch (Exception ex)
            {
                // On failure fs stays null, so later lines go to the console only.
                Error(ex.Message);
            }
        }

        internal static void Write(string message)
        {
            try
            {
                string strMessage = " : " + app_namespace + "  : INFO : " + message;
                WriteLogMessage(strMessage);
            }
            catch (Exception ex)
            {
                Error(ex.Message);
            }
        }

        internal static void Performance(string method_name, double elapsed_time)
        {
            try
            {
                string strMessage = " : " + app_namespace + " : PERF : " + method_name + " execution time = " + elapsed_time.ToString();
                WriteLogMessage(strMessage);
            }
            catch (Exception ex)
            {
                Error(ex.Message);
            }
        }

        internal static void Error(string message)
        {
            try
            {
                string strMessage = " : " + app_namespace + " : ERROR! : " + message;
                WriteLogMessage(strMessage);
            }
            catch (Exception ex)
            {
                // A failure here goes to the console rather than back into Error, which would
                // repeat the failing path.
                Console.WriteLine(ex.Message);
            }
        }

        static void WriteLogMessage(string message)
        {
            try
            {
                Console.WriteLine(message);
                // Checked before writing, so after a rollover the current line lands in the new
                // file.
                CheckLogSize();
                if (fs != null && sw != null)
                {
                    if (message.Length > 0)
                    {
                        // LogEvent fires only while a file is open and the line is non-empty; its
                        // text lacks the date prefix added below.
                        LogEvent?.Invoke(null, message);
                        sw.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + message);
                        // Flushing each line keeps the file current if the process stops abruptly.
                        sw.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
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
            catch (Exception ex)
            {
                Error(ex.Message);
            }
            finally
            {
                // Cleared even if closing failed, so later writes stop touching the old file.
                sw = null;
                fs = null;
            }
        }

        internal static void CheckLogSize()
        {
            try
            {
                if (fs != null)
                {
                    if (fs.Length >= DEFAULT_LOG_SIZE)
                    {
                        // Close the full file, prune old files, then open a new file under a new
                        // timestamped name.
                        Close();
                        CheckLogRetentionPeriod();
                        Initialise();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        internal static void CheckLogRetentionPeriod()
        {
            Console.WriteLine("CheckLogRetentionPeriod()");
            try
            {
                string logFolder = DEFAULT_LOG_FPATH;
                int logRetentionDays = AppConfig.logging_retention_days;

                string[] logFiles = Directory.GetFiles(logFolder);

                foreach (string logFile in logFiles)
                {
                    DateTime lastWriteTime = File.GetLastWriteTime(logFile);
                    // Any path containing .log qualifies, whatever its prefix; with 7 retention
                    // days, a file last written 8 days ago is deleted and one written 6 days ago
                    // is kept.
                    if (logFile.Contains(DEFAULT_LOG_FEXT))
                    {
                        if (lastWriteTime < DateTime.Now.AddDays(-logRetentionDays))
                        {
                            File.Delete(logFile);
                            Console.WriteLine("File.Delete = " + logFile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Error(ex.Message);
            }
        }

    }
}
