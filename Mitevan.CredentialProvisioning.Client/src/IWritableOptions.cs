using Microsoft.Extensions.Options;

namespace Mitevan.CredentialProvisioning.Client;

/// <summary>
/// Options of one settings section that can also be saved back to the settings file, per user or
/// for every user of the machine.
/// </summary>
public interface IWritableOptions<T> : IOptionsSnapshot<T> where T : class, new()
{
    /// <summary>Saves the current value.</summary>
    void Update(bool perUser = true);

    /// <summary>Applies the changes to the saved section (or the current value) and saves it.</summary>
    void Update(bool perUser, Action<T> applyChanges);

    /// <summary>Applies the changes to <paramref name="obj"/> and saves it.</summary>
    void Update(T obj, bool perUser = true, Action<T>? applyChanges = null);
}
