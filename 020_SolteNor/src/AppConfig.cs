/*
 * Reads a key=value settings file from a fixed folder under the executable's directory into static
 * properties that the rest of the program reads. Load first calls CreateConfigFile, which writes
 * DEFAULT_CONFIG_FILE when the file is missing. Load then reads each line, splits it at its first
 * '=', and matches the key case-insensitively to set one property, converting numbers and booleans
 * with Convert. Empty values fall back to per-key defaults, and unknown keys are ignored. Load
 * must run before the properties are read, since until then they hold their type defaults (null,
 * 0, false).
 */
namespace SolteNor
{
    using System;
    using System.IO;
    using SolteNor.Helpers;

    internal static class AppConfig
    {
        /// <summary>
        /// Resolved from the executable's folder with a Windows-style separator, so the
        /// modules\AlraTor folder must already exist for the file to be created.
        /// </summary>
        static private string CONFIG_FILE = Path.GetDirectoryName(Environment.ProcessPath) + "\\modules\\AlraTor\\app.config";

        /// <summary>
        /// Written verbatim as the new config when none exists; keys must match the switch cases in
        /// Load, and quadanor_scheme and quadanor_port are absent, so they stay unset.
        /// </summary>
        private const string DEFAULT_CONFIG_FILE =
            "st_comport=\r\n" +
            "st_baudrate=19200\r\n" +
            "quadanor_enabled=false\r\n" +
            "quadanor_url=\r\n" +
            "quadanor_apikey=\r\n" +
            "manage_drawer_kickout=true\r\n" +
            "reconnect_delay_ms=5000\r\n" +
            "reconnect_attempts=5\r\n" +
            "sales_data_location=c:\\temp\\\r\n" +
            "dataminer_ip=127.0.0.1\r\n" +
            "dataminer_port=8087\r\n" +
            "server_ip=127.0.0.1\r\n" +
            "server_port=9090\r\n" +
            "logging_enabled=false\r\n" +
            "logging_location=";

        private const char CONFIG_PARAM_SEPERATOR = '=';

        internal static string comport { get; set; }
        internal static int baudrate { get; set; }
        internal static bool quadanor_enabled { get; set; }
        internal static string quadanor_scheme { get; set; }
        internal static int quadanor_port { get; set; }
        internal static string quadanor_url { get; set; }
        internal static string quadanor_apikey { get; set; }
        internal static bool manage_drawer_kickout { get; set; }

        /// <summary>
        /// No case in Load assigns these five, so Load leaves them at whatever values they already
        /// hold.
        /// </summary>
        internal static int max_denominations { get; set; }
        internal static int till_number { get; set; }
        internal static string till_name { get; set; }
        internal static string till_language { get; set; }
        internal static string till_currency { get; set; }

        internal static bool logging_enabled { get; set; }
        internal static string logging_location { get; set; }

        internal static int reconnect_delay_ms { get; set; }
        internal static int reconnect_attempts { get; set; }

        internal static string sales_data_location { get; set; }

        internal static string server_ip { get; set; }
        internal static int server_port { get; set; }

        internal static string dataminer_ip { get; set; }
        internal static int dataminer_port { get; set; }

        /// <summary>
        /// Load config file
        /// </summary>
        internal static void Load()
        {
            // Runs outside the try below, so an exception while creating the file reaches Load's
            // caller instead of being logged. A missing modules\AlraTor folder is one such case.
            CreateConfigFile();

            if (CONFIG_FILE != "")
            {
                try
                {
                    // ReadAllLines loads the whole file first, so lines are handled in order and a
                    // key that appears twice ends with its last value. A conversion failure on any
                    // line, for example st_baudrate=abc or logging_enabled=yes, throws into the
                    // catch below and stops reading, so keys on later lines keep their previous
                    // values.
                    foreach (string line in File.ReadAllLines(CONFIG_FILE))
                    {
                        // Echoes each line to the console, but replaces any line starting with the
                        // API key name so its value is not printed.
                        Console.WriteLine(line.StartsWith("quadanor_apikey", StringComparison.OrdinalIgnoreCase) ? "quadanor_apikey=********" : line);
                        // Split on the first '=' only, so a value that itself contains '=' is kept
                        // whole; lines with no '=' are skipped.
                        string[] param = line.Split(CONFIG_PARAM_SEPERATOR, 2);
                        if (param.Length < 2)
                        {
                            continue;
                        }
                        // Only the key is lower-cased; values keep their case. A key with a space
                        // before the '=' matches no case and is ignored.
                        switch (param[0].ToLower())
                        {
                            case "st_comport":
                                comport                 = param[1];
                                break;

                            case "st_baudrate":
                                // An empty value gives 0 rather than a conversion error.
                                baudrate                = (param[1] == "") ? Convert.ToInt32(0) : Convert.ToInt32(param[1]);
                                break;

                            case "quadanor_enabled":
                                // Convert.ToBoolean accepts only "true" or "false", in any letter
                                // case, and an empty value means false here.
                                quadanor_enabled      = (param[1] == "") ? false : Convert.ToBoolean(param[1]);
                                break;
                            case "quadanor_url":
                                quadanor_url          = (param[1]);
                                break;
                            case "quadanor_apikey":
                                quadanor_apikey       = param[1];
                                break;
                            case "quadanor_scheme":
                                quadanor_scheme       = param[1];
                                break;
                            case "quadanor_port":
                                quadanor_port         = (param[1] == "") ? 0 : Convert.ToInt32(param[1]);
                                break;

                            case "manage_drawer_kickout":
                                // Unlike the other flags, an empty value here turns drawer kickout
                                // on.
                                manage_drawer_kickout   = (param[1] == "") ? true : Convert.ToBoolean(param[1]);
                                break;
                            case "logging_enabled":
                                logging_enabled         = (param[1] == "") ? false : Convert.ToBoolean(param[1]);
                                break;

                            case "logging_location":
                                logging_location        = (param[1] == "") ? "" : param[1];
                                break;

                            case "reconnect_delay_ms":
                                // An empty value gives 500 ms, but the default file writes 5000.
                                // So "reconnect_delay_ms=" yields 500, while a file with no such
                                // line leaves the property at 0.
                                reconnect_delay_ms      = (param[1] == "") ? 500 : Convert.ToInt32(param[1]);
                                break;

                            case "reconnect_attempts":
                                reconnect_attempts      = (param[1] == "") ? 5 : Convert.ToInt32(param[1]);
                                break;

                            case "sales_data_location":
                                sales_data_location     = (param[1]);
                                break;

                            case "server_ip":
                                server_ip               = (param[1] == "") ? "127.0.0.1" : param[1];
                                break;
                            case "server_port":
                                server_port             = (param[1] == "") ? 9090 : Convert.ToInt32(param[1]);
                                break;

                            case "dataminer_ip":
                                dataminer_ip            = (param[1]);
                                break;

                            case "dataminer_port":
                                dataminer_port          = (param[1] == "") ? 8087 : Convert.ToInt32(param[1]);
                                break;
                        }
                    }
                }
                catch(Exception ex)
                {
                    Logging.Write("Unable to read appconfig file " + CONFIG_FILE + " " + ex.Message);
                }
            }
            else
            {
                Logging.Write("Unable to find app.config file " + CONFIG_FILE);
            }
        }

        /// <summary>
        /// Create config file if it doesn't already exist. Create using default config values
        /// </summary>
        private static void CreateConfigFile()
        {
            // Only an absent file is written. An existing file is left as is, even an empty one,
            // and Load then sets nothing from it.
            if (!File.Exists(CONFIG_FILE))
            {
                Console.WriteLine("Creating " + CONFIG_FILE + " file using default values");
                // The using block disposes the stream, which flushes the bytes before Load reads
                // the file back.
                using (FileStream fs = File.Create(CONFIG_FILE))
                {
                    Byte[] filedata = new System.Text.UTF8Encoding(true).GetBytes(DEFAULT_CONFIG_FILE);
                    fs.Write(filedata, 0, filedata.Length);
                }
            }
        }
    }
}
