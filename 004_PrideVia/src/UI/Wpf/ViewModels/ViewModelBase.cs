/*
 * Gives view models property change notification. `SetProperty` stores a value and raises
 * `PropertyChanged` with the calling property's name only when default equality finds a
 * difference, and returns whether it changed. `OnPropertyChanged` announces computed properties.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PrideVia.UI.Wpf.ViewModels;

/// <summary>Base class with <see cref="INotifyPropertyChanged"/> support.</summary>
public abstract class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        return true;
    }

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
