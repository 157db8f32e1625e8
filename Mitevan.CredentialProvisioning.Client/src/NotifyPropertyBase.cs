using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Mitevan.CredentialProvisioning.Client;

/// <summary>
/// Base class with basic <see cref="INotifyPropertyChanged"/> implementation.
/// </summary>
public abstract class NotifyPropertyBase : INotifyPropertyChanged
{
    /// <inheritdoc/>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Sets the <paramref name="member"/> value, 
    /// calls the <see cref="OnPropertyChanged(string?)"/> method 
    /// and returns <see langword="true"/> if value was set to <paramref name="member"/>,
    /// otherwise returns <see langword="false"/>.
    /// </summary>
    /// <param name="member">Property member value.</param>
    /// <param name="value">New value.</param>
    /// <param name="propertyName">Property name.</param>
    /// <returns><see langword="true"/> if value was set to <paramref name="member"/>, otherwise <see langword="false"/>.</returns>
    protected virtual bool SetProperty<T>(ref T member, T value, [CallerMemberName] string? propertyName = null)
    {
        // Equal values return early, so no PropertyChanged event fires and bindings are not
        // re-notified when a setter receives the value it already holds.
        if (EqualityComparer<T>.Default.Equals(member, value))
        {
            return false;
        }
        // The field is written before the event is raised, so handlers that read the property see
        // the new value.
        member = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    /// <summary>
    /// Notifies the <see cref="PropertyChanged"/> event.
    /// </summary>
    /// <param name="propertyName">Property name.</param>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        // Handlers run synchronously on the thread that set the property.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
