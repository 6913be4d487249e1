/*
 * Holds the program's settings as static properties and fills them from a key=value text file.
 * Load first calls CreateConfigFile, which sets the file path beside the running executable and
 * writes a default file if none is there. Load then reads each line, matches the key without
 * regard to case and converts the value into the matching property. Keys absent from the file keep
 * their property initializers, and an empty value takes a fallback chosen per key in Load. Until
 * Load runs, every property holds only its initializer.
 */
using SolteNor.Helpers;
using System;
using System.IO;

namespace SolteNor
{
	internal static class AppConfig
	{
		private static readonly string app_config_fpath = "alrator/api/";
		private static readonly string app_config_fname = "app.config";

		/// <summary>
		/// Written only when no config file exists yet. Keys not listed here, such as quadanor_port
		/// or till_number, keep the property defaults below.
		/// </summary>
		private const string DEFAULT_CONFIG_FILE =
			"st_comport=" + "\r\n" +
			"st_baudrate=19200" + "\r\n" +
			"quadanor_enabled=true" + "\r\n" +
			"quadanor_url=" + "\r\n" +
			"quadanor_apikey=" + "\r\n" +
			"manage_drawer_kickout=true" + "\r\n" +
			"reconnect_delay_ms=5000" + "\r\n" +
			"reconnect_attempts=5" + "\r\n" +
			"sales_data_location=c:\\temp\\" + "\r\n" +
			"dataminer_enabled=false" + "\r\n" +
			"dataminer_ip=127.0.0.1" + "\r\n" +
			"dataminer_port=8087" + "\r\n" +
			"server_ip=127.0.0.1" + "\r\n" +
			"server_port=9090" + "\r\n" +
			"logging_enabled=true" + "\r\n" +
			"logging_location=" + "\r\n" +
			"logging_retention_days=3" + "\r\n";

		private const char CONFIG_PARAM_SEPERATOR = '=';

		/// <summary>
		/// Empty until CreateConfigFile sets it; Load then reads from this path and writes it into
		/// its log lines.
		/// </summary>
		internal static string app_config_file = "";
		/// <summary>
		/// Load uses this folder as the logging_location when that key is present with an empty
		/// value.
		/// </summary>
		internal static string app_config_folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
		private static string progdata_folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				
		internal static string comport { get; set; } = "";
		internal static int baudrate { get; set; } = 19200;
		internal static bool quadanor_enabled { get; set; } = false;
		internal static string quadanor_scheme { get; set; } = "https";
		internal static string quadanor_url { get; set; } = "";
		internal static string quadanor_apikey { get; set; } = "";
		internal static int quadanor_port { get; set; }
		internal static bool manage_drawer_kickout { get; set; } = true;
		internal static int max_denominations { get; set; } = 15;
		internal static int till_number { get; set; } = 0;
		internal static string till_name { get; set; } = "";
		internal static string till_language { get; set; } = "en";
		internal static string till_currency { get; set; } = "gbp";
		internal static bool logging_enabled { get; set; } = true;
		internal static string logging_location { get; set; } = "";
		internal static int logging_retention_days { get; set; } = 3;
		/// <summary>
		/// The initializer of 3000 applies only when the key is absent; the default file writes
		/// 5000, and an empty value gives 500.
		/// </summary>
		internal static int reconnect_delay_ms { get; set; } = 3000;
		/// <summary>
		/// reconnect_attempts stays 0 and sales_data_location stays null until the file sets them.
		/// </summary>
		internal static int reconnect_attempts { get; set; }
		internal static string sales_data_location { get; set; }
		internal static string server_ip { get; set; } = "";
		internal static int server_port { get; set; } = 0;
		internal static bool dataminer_enabled { get; set; } = false;
		internal static string dataminer_ip { get; set; } = "";
		internal static int dataminer_port { get; set; } = 0;

		internal static void Load()
		{
			// Runs first so that app_config_file holds a path and a file exists to read.
			CreateConfigFile();

			if (app_config_file != "")
			{
				try
				{
					Console.WriteLine("app_config_file " + app_config_file);

					string[] lines = File.ReadAllLines(app_config_file);

					foreach (string l in lines)
					{
						// Echoes each raw line to the console; any line that starts with
						// quadanor_apikey, in any case, is printed with its value masked.
						Console.WriteLine(l.StartsWith("quadanor_apikey", StringComparison.OrdinalIgnoreCase) ? "quadanor_apikey=***" : l);
						// Splits at the first '=' only, so a value may itself contain '='. For
						// example, "quadanor_apikey=ab=c" gives the value "ab=c". Lines without
						// '=' are skipped.
						string[] spl = l.Split(CONFIG_PARAM_SEPERATOR, 2);
						if (spl.Length < 2) { continue; }
						string param = spl[0];
						string value = spl[1];

						// Only the key is lower-cased and neither part is trimmed, so
						// "ST_BaudRate=9600" matches, but "st_baudrate = 9600" reaches no case
						// because its key is "st_baudrate ". Keys that match no case are ignored.
						switch (param.ToLower())
						{
							case "st_comport": comport = value; break;
							// int.Parse and Convert throw on text such as "fast". The catch below
							// then ends the whole read, so lines after the bad one are not
							// applied, while earlier lines stay set.
							case "st_baudrate": baudrate = value == "" ? 0 : int.Parse(value); break;
							// An empty value gives true here and for manage_drawer_kickout and
							// logging_enabled, but false for dataminer_enabled.
							case "quadanor_enabled": quadanor_enabled = value == "" || System.Convert.ToBoolean(value); break;
							case "quadanor_url": quadanor_url = value; break;
							case "quadanor_apikey": quadanor_apikey = value; break;
							case "quadanor_scheme": quadanor_scheme = value; break;
							case "quadanor_port": quadanor_port = value == "" ? 0 : System.Convert.ToInt32(value); break;
							case "manage_drawer_kickout": manage_drawer_kickout = value == "" || Convert.ToBoolean(value); break;
							case "logging_enabled": logging_enabled = value == "" || System.Convert.ToBoolean(value); break;
							case "logging_location": logging_location = value == "" ? app_config_folder : value; break;
							case "logging_retention_days": logging_retention_days = value == "" ? 3 : System.Convert.ToInt32(value); break;
							case "reconnect_delay_ms": reconnect_delay_ms = value == "" ? 500 : int.Parse(value); break;
							case "reconnect_attempts": reconnect_attempts = value == "" ? 5 : int.Parse(value); break;
							case "sales_data_location": sales_data_location = value; break;
							case "server_ip": server_ip = value == "" ? "127.0.0.1" : value; break;
							case "server_port": server_port = value == "" ? 9091 : int.Parse(value); break;
							case "dataminer_enabled": dataminer_enabled = value == "" ? false : Convert.ToBoolean(value); break;
							case "dataminer_ip": dataminer_ip = value; break;
							case "dataminer_port": dataminer_port = value == "" ? 8087 : int.Parse(value); break;
						}
					}
				}
				catch (Exception e)
				{
					Logging.Write("Unable to read appconfig file: " + app_config_file + " " + e.Message);
				}
			}
			else
			{
				Logging.Write("Unable to find app.config file: " + app_config_file);
			}
		}

		private static void CreateConfigFile()
		{
			// The modules\AlraTor folder must already exist, because File.Create does not create
			// folders.
			app_config_file = Path.GetDirectoryName(Environment.ProcessPath) + "\\modules\\AlraTor\\app.config";
			
			// An existing file is never overwritten, so edited values survive restarts; the
			// defaults are written only when the file is missing.
			if (!File.Exists(app_config_file))
			{
				Console.WriteLine("Creating " + app_config_file + " file using default values");

				using (FileStream fs = File.Create(app_config_file))
				{					
					// GetBytes returns only the encoded characters, without a byte order mark.
					byte[] data = new System.Text.UTF8Encoding(true).GetBytes(DEFAULT_CONFIG_FILE);
					fs.Write(data, 0, data.Length);
				}
			}
		}
		
	}
}
