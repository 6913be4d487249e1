using System.Globalization;
using System.Windows.Input;

namespace PrideVia.UI.Wpf.ViewModels;

/// <summary>
/// View model for a numeric picker dialog.
/// </summary>
public sealed class NumberPickerViewModel : ViewModelBase
{
    private readonly decimal _maximumDecimal;
    private readonly int _maximumInteger;
    private readonly bool _isDecimal;

    private string _displayAmount;
    private double _sliderValue;
    private decimal _decimalValue;
    private int _integerValue;
    /// <summary>
    /// Manual entry always starts from "0", not from the constructor value or the slider, so the
    /// first digit pressed replaces the shown amount instead of extending it.
    /// </summary>
    private string _buffer = "0";

    /// <summary>
    /// Initializes a decimal instance.
    /// </summary>
    public NumberPickerViewModel(string title, string caption, decimal value, decimal maximum)
    {
        Title = title;
        Caption = caption;
        _isDecimal = true;
        _maximumDecimal = maximum;
        _decimalValue = value;
        _displayAmount = value.ToString("F2", CultureInfo.CurrentCulture);
        // The slider starts full only when the value equals a positive maximum; any other value,
        // including one in between, leaves it at 0.
        _sliderValue = maximum > 0 && value == maximum ? 4 : 0;
        AddCharacterCommand = new Commands.RelayCommand(AddCharacter, null);
    }

    /// <summary>
    /// Initializes an integer instance.
    /// </summary>
    public NumberPickerViewModel(string title, string caption, int value, int maximum)
    {
        Title = title;
        Caption = caption;
        _isDecimal = false;
        _maximumInteger = maximum;
        _integerValue = value;
        _displayAmount = value.ToString(CultureInfo.CurrentCulture);
        _sliderValue = maximum > 0 && value == maximum ? 4 : 0;
        AddCharacterCommand = new Commands.RelayCommand(AddCharacter, null);
    }

    /// <summary>
    /// Gets the title.
    /// </summary>
    public string Title { get; }

    /// <summary>
    /// Gets the caption.
    /// </summary>
    public string Caption { get; }

    /// <summary>
    /// Gets the accept text.
    /// </summary>
    public string AcceptText => Properties.LocalizedText.Get("WpfAccept");

    /// <summary>
    /// Gets the cancel text.
    /// </summary>
    public string CancelText => Properties.LocalizedText.Get("WpfCancel");

    /// <summary>
    /// Gets whether the numeric keypad accepts decimal separators.
    /// </summary>
    public bool IsDecimal => _isDecimal;

    /// <summary>
    /// Gets whether the picker has a positive maximum.
    /// </summary>
    public bool HasMaximum => _isDecimal ? _maximumDecimal > decimal.Zero : _maximumInteger > 0;

    /// <summary>
    /// Gets the amount shown in manual-entry mode.
    /// </summary>
    public string DisplayAmount
    {
        get => _displayAmount;
        private set => SetProperty(ref _displayAmount, value);
    }

    /// <summary>
    /// Gets or sets the 0-4 slider selection.
    /// </summary>
    public double SliderValue
    {
        get => _sliderValue;
        set
        {
            // An unchanged slider value returns early, so a typed amount is not overwritten.
            if (!SetProperty(ref _sliderValue, value))
            {
                return;
            }

            if (_isDecimal)
            {
                // The slider moves in quarters of the maximum: with a maximum of 200.00, position
                // 3 gives 150.00.
                _decimalValue = ((decimal)value * _maximumDecimal) / 4;
                DisplayAmount = _decimalValue.ToString("F2", CultureInfo.CurrentCulture);
            }
            else
            {
                // The cast truncates: with a maximum of 10, position 1 gives 2, not 2.5.
                _integerValue = (int)((decimal)value * _maximumInteger / 4);
                DisplayAmount = _integerValue.ToString(CultureInfo.CurrentCulture);
            }
        }
    }

    /// <summary>
    /// Gets the decimal value.
    /// </summary>
    public decimal DecimalValue => _decimalValue;

    /// <summary>
    /// Gets the integer value.
    /// </summary>
    public int IntegerValue => _integerValue;

    /// <summary>
    /// Gets the add-character command.
    /// </summary>
    public ICommand AddCharacterCommand { get; }

    /// <summary>
    /// Appends or deletes one character from manual entry.
    /// </summary>
    public void AddCharacter(object parameter)
    {
        if (parameter is not string value || string.IsNullOrEmpty(value))
        {
            return;
        }

        // The decimal key inserts the current culture's separator, so the buffer parses with the
        // same culture below.
        var separator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
        switch (value)
        {
            case "DEL":
                // Deleting the last remaining character resets the entry to "0" rather than
                // leaving it empty.
                _buffer = _buffer.Length <= 1 ? "0" : _buffer[..^1];
                break;

            case ".":
                if (!_isDecimal)
                {
                    return;
                }

                if (!_buffer.Contains(separator, StringComparison.Ordinal))
                {
                    _buffer += separator;
                }
                break;

            default:
                if (value.Length != 1 || value[0] < '0' || value[0] > '9')
                {
                    return;
                }

                var separatorIndex = _buffer.IndexOf(separator, StringComparison.Ordinal);
                // At most two digits after the separator: "1.2" gives 3 - 1 = 2 and takes another
                // digit; "1.23" gives 4 - 1 = 3, so further digits are ignored.
                if (separatorIndex >= 0 && _buffer.Length - separatorIndex > 2)
                {
                    return;
                }

                // Replacing a lone "0" avoids leading zeros; "0" followed by a separator is kept.
                var candidate = _buffer == "0" ? value : _buffer + value;
                if (!_isDecimal && !int.TryParse(candidate, NumberStyles.Integer, CultureInfo.CurrentCulture, out _))
                {
                    return;
                }

                _buffer = candidate;
                break;
        }

        if (_isDecimal)
        {
            _decimalValue = decimal.Parse(_buffer, CultureInfo.CurrentCulture);
            DisplayAmount = _decimalValue.ToString("F2", CultureInfo.CurrentCulture);
        }
        else
        {
            _integerValue = int.Parse(_buffer, CultureInfo.CurrentCulture);
            DisplayAmount = _integerValue.ToString(CultureInfo.CurrentCulture);
        }
    }
}
