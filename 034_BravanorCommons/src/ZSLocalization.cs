using Newtonsoft.Json.Linq;

namespace Bravanor.Commons;

/// <summary>
/// Language packs: Languages/{T}.json beside the assembly maps language codes to T's texts; the first entry
/// (Portuguese) answers any code it does not hold.
/// </summary>
public static class ZSLocalization
{
    public static T GetLanguage<T>(string? languageCode, string folder = "")
    {
        if (string.IsNullOrEmpty(folder))
            folder = Path.Combine(AppContext.BaseDirectory, "Languages");
        var packs = JObject.Parse(File.ReadAllText(Path.Combine(folder, typeof(T).Name + ".json")));
        var pack = packs.Properties().FirstOrDefault(p => string.Equals(p.Name, languageCode, StringComparison.OrdinalIgnoreCase))
                   ?? packs.Properties().First();
        return pack.Value.ToObject<T>()!;
    }
}
