using System.Text;

/// <summary>
/// An INI file read and written as UTF-8 text: "[section]" lines, then "key=value" lines. Names compare ignoring case
/// and may hold any characters but '=' and ']' ("[Configuração]"). Both scale sync processors compile this file.
/// </summary>
internal class IniFileHelper
{
    private readonly string _fileName;

    public IniFileHelper(string fileName)
    {
        _fileName = fileName;
    }

    private List<string> Lines() => File.Exists(_fileName) ? File.ReadAllLines(_fileName, Encoding.UTF8).ToList() : new List<string>();

    private static bool IsSection(string line, string section) =>
        line.Trim().StartsWith('[') && line.Trim().TrimStart('[').TrimEnd(']').Trim().Equals(section, StringComparison.OrdinalIgnoreCase);

    private static bool IsKey(string line, string key) =>
        line.Contains('=') && line[..line.IndexOf('=')].Trim().Equals(key, StringComparison.OrdinalIgnoreCase);

    // The lines of the section's body: from after its header to the next header.
    private static (int Start, int End) Find(List<string> lines, string section)
    {
        int start = lines.FindIndex(l => IsSection(l, section));
        if (start < 0) return (-1, -1);
        int end = lines.FindIndex(start + 1, l => l.Trim().StartsWith('['));
        return (start + 1, end < 0 ? lines.Count : end);
    }

    public string ReadValue(string section, string key, string defaultValue)
    {
        var lines = Lines();
        var (start, end) = Find(lines, section);
        for (int i = start; i >= 0 && i < end; i++)
            if (IsKey(lines[i], key)) return lines[i][(lines[i].IndexOf('=') + 1)..].Trim();
        return defaultValue;
    }

    public bool WriteValue(string section, string key, string value)
    {
        try
        {
            var lines = Lines();
            var (start, end) = Find(lines, section);
            if (start < 0)
            {
                lines.Add($"[{section}]");
                lines.Add($"{key}={value}");
            }
            else
            {
                int at = lines.FindIndex(start, end - start, l => IsKey(l, key));
                if (at >= 0) lines[at] = $"{key}={value}";
                else lines.Insert(end, $"{key}={value}");
            }
            File.WriteAllLines(_fileName, lines, new UTF8Encoding(false));
            return true;
        }
        catch (IOException)
        {
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
    }
}
