using System.Globalization;

namespace PrideVia.Properties;

/// <summary>
/// The texts of the WPF back office in the program's language (Language.Culture): Resources first, then 013's
/// Language texts, then the caller's fallback, then the key itself.
/// </summary>
public static class LocalizedText
{
    public static string Get(string key) => Get(key, key);

    public static string Get(string key, string fallback) =>
        Resources.ResourceManager.GetString(key, Language.Culture) ?? Language.ResourceManager.GetString(key, Language.Culture) ?? fallback;

    public static string Format(string key, params object[] args) => string.Format(Language.Culture ?? CultureInfo.CurrentCulture, Get(key), args);

    public static string FormatCurrency(decimal amount) => amount.ToString("C", Language.Culture ?? CultureInfo.CurrentCulture);
}
