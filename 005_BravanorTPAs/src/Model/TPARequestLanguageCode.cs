namespace Bravanor.TPAs.Model
{
    /// <summary>
    /// Base of the requests whose terminal texts follow a language (e.g. "PT-pt").
    /// </summary>
    public class TPARequestLanguageCode
    {
        public string? LanguageCode { get; set; }
    }
}
