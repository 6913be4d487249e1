using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace lorderio.mpos.framework.services.storage
{
    /// <summary>
    /// Where the SDK keeps its data: the folder "mpos" in the user's local application data.
    /// </summary>
    static class DataFolder
    {
        public static string Path(string name)
        {
            string folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "mpos");
            Directory.CreateDirectory(folder);
            return System.IO.Path.Combine(folder, name);
        }
    }

    /// <summary>
    /// The engine's key-value vault, kept in vault.txt (one key=value per line, values Base64).
    /// </summary>
    public static class VaultHelper
    {
        private static readonly object Lock = new object();

        private static Dictionary<string, string> Load(string file) => File.Exists(file)
            ? File.ReadAllLines(file).Where(l => l.Contains("=")).ToDictionary(l => l.Substring(0, l.IndexOf('=')), l => l.Substring(l.IndexOf('=') + 1))
            : new Dictionary<string, string>();

        public static void saveValue(string key, string value)
        {
            lock (Lock)
            {
                string file = DataFolder.Path("vault.txt");
                var values = Load(file);
                values[key] = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value ?? ""));
                File.WriteAllLines(file, values.Select(p => p.Key + "=" + p.Value));
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a key never saved.
        /// </summary>
        public static string getValue(string key)
        {
            lock (Lock)
                return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(Load(DataFolder.Path("vault.txt"))[key]));
        }
    }

    /// <summary>
    /// A data file of the engine's, in the SDK's data folder.
    /// </summary>
    public class FileHandler
    {
        private readonly string _path;

        private FileHandler(string fileName) => _path = DataFolder.Path(Path.GetFileName(fileName));

        public static FileHandler create(string fileName) => new FileHandler(fileName);

        public async Task<bool> WriteAsync(string data)
        {
            using (var writer = new StreamWriter(_path, false))
                await writer.WriteAsync(data);
            return true;
        }

        public async Task<string> ReadAsync()
        {
            if (!File.Exists(_path)) return "";
            using (var reader = new StreamReader(_path))
                return await reader.ReadToEndAsync();
        }
    }
}
