namespace ZSZenithSync.Processor.Services;

/// <summary>
/// Lists pending export files and imports one file at a time.
/// </summary>
public interface ITicketService
{
    Dictionary<int, string> LoadFiles();
    bool ProcessFile(string ficheiro);
}
