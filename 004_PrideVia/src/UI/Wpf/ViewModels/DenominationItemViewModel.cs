namespace PrideVia.UI.Wpf.ViewModels;

/// <summary>One denomination on a button: its value, the pieces there are and the pieces picked for an operation.</summary>
public sealed class DenominationItemViewModel : ViewModelBase
{
    private int _count;
    private int _picked;
    private int _status;

    public DenominationItemViewModel(int valueCents, int count, int status = 0)
    {
        ValueCents = valueCents;
        _count = count;
        _status = status;
    }

    public int ValueCents { get; }

    public string ValueText => Properties.LocalizedText.FormatCurrency(ValueCents / 100m);

    public int Count
    {
        get => _count;
        set { if (SetProperty(ref _count, value)) OnPropertyChanged(nameof(Text)); }
    }

    public int Picked
    {
        get => _picked;
        set { if (SetProperty(ref _picked, value)) OnPropertyChanged(nameof(Text)); }
    }

    /// <summary>How the pieces lie in the machine (the inventory's status), for the button's colour.</summary>
    public int Status
    {
        get => _status;
        set => SetProperty(ref _status, value);
    }

    public string Text => Picked > 0 ? $"{ValueText}  {Picked}/{Count}" : $"{ValueText}  {Count}";

    public override string ToString() => Text;
}
