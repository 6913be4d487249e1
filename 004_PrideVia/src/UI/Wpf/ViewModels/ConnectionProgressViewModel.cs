namespace PrideVia.UI.Wpf.ViewModels;

/// <summary>Runs the connection while its window is shown, showing the progress text the connection reports.</summary>
public sealed class ConnectionProgressViewModel : ViewModelBase
{
    private readonly Func<IProgress<string>, Task<bool>> _connectAsync;
    private string _status = Properties.LocalizedText.Get("WpfConnecting");

    public ConnectionProgressViewModel(Func<IProgress<string>, Task<bool>> connectAsync)
    {
        _connectAsync = connectAsync;
    }

    public string Status
    {
        get => _status;
        private set => SetProperty(ref _status, value);
    }

    /// <summary>True when the connection succeeded; a failure or an exception gives false.</summary>
    public async Task<bool> StartAsync()
    {
        try
        {
            return await _connectAsync(new Progress<string>(text => Status = text));
        }
        catch (Exception)
        {
            return false;
        }
    }
}
