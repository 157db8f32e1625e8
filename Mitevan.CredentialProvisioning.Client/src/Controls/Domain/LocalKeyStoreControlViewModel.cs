/*
 * Backs the local key store screen by holding the key entry currently being edited, the symmetric
 * variants offered for it and the list of stored entry identifiers. The store is resolved from the
 * service provider and may be null, in which case each store call is skipped while the collections
 * are still updated. Store and delete run as dialog commands: each works against the store, then
 * closes the open dialog, and storing also reloads the identifier list and starts a fresh entry.
 * Failures in store, delete and load are logged and shown in the snackbar instead of being thrown
 * to the caller. Dispose closes the store.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Mitevan.CredentialProvisioning.Client.Services;
using Mitevan.KeyManager.Library.KeyStore;
using Mitevan.WpfApp;
using log4net;
using MaterialDesignThemes.Wpf;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Mitevan.CredentialProvisioning.Client.Controls.Domain;

public class LocalKeyStoreControlViewModel : ObservableObject, IDisposable
{
    private static readonly ILog _log =
        LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType!);

    /// <summary>
    /// Guards the Identifiers collection while it is cleared and refilled across awaits.
    /// </summary>
    private readonly object _identifierLock = new();

    private ISnackbarMessageQueue _snackbarMessageQueue;
    private LocalKeyStore? _store;

    private KeyEntry? _keyEntry;

    /// <summary>
    /// The store is opened here and again on each refresh, and a blank entry is created so the edit
    /// form starts with a variant chosen.
    /// </summary>
    public LocalKeyStoreControlViewModel(ISnackbarMessageQueue snackbarMessageQueue, Microsoft.Extensions.DependencyInjection.ServiceProvider services)
    {
        _snackbarMessageQueue = snackbarMessageQueue;
        _store = services.GetService<LocalKeyStore>();

        Identifiers = new ObservableCollection<KeyEntryId>();
        Variants = new ObservableCollection<KeyEntryVariant>();

        _store?.Open();
        KeyEntry = _store?.CreateKeyEntry();
        RefreshVariants();

        StoreKeyEntryCommand =
            new AsyncRelayCommand<KeyEntry>(async (keyEntry) =>
            {
                if (keyEntry != null)
                {
                    await StoreKeyEntry(keyEntry);
                }

                // The dialog closes and the form resets even when the parameter is null or storing
                // failed.
                DialogHost.CloseDialogCommand.Execute(null, null);
                KeyEntry = _store?.CreateKeyEntry();
                RefreshVariants();
            });

        DeleteKeyEntryCommand =
            new AsyncRelayCommand<KeyEntryId>(async (keyEntryId) =>
            {
                if (keyEntryId != null)
                {
                    await DeleteKeyEntry(keyEntryId);
                }

                DialogHost.CloseDialogCommand.Execute(null, null);
            });

        GetLKMCommand = new RelayCommand(() =>
        {
            // UseShellExecute is needed so the address opens in the system's default handler
            // instead of being run as a program.
            var ps = new ProcessStartInfo("https://vendor.example/key-manager/") { UseShellExecute = true, Verb = "open" };
            Process.Start(ps);
        });
    }

    #region Identifiers

    public ObservableCollection<KeyEntryId> Identifiers { get; set; }

    /// <summary>
    /// Clears and reloads Identifiers from the store. Exceptions from the store are not caught
    /// here; StoreKeyEntry catches them when it calls this method.
    /// </summary>
    public async Task RefreshKeyEntries()
    {
        lock (_identifierLock)
        {
            // The wait cursor is only touched on an STA thread, as the UI thread is; other threads
            // skip it.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                Mouse.OverrideCursor = Cursors.Wait;
            }

            Identifiers.Clear();
        }

        try
        {
            if (_store != null)
            {
                await _store.Open();

                foreach (var identifier in await _store.GetAll())
                {
                    lock (_identifierLock)
                    {
                        Identifiers.Add(identifier);
                    }
                }
            }
        }
        finally
        {
            // Running in finally restores the normal cursor even when loading throws.
            lock (_identifierLock)
            {
                if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
                {
                    Mouse.OverrideCursor = null;
                }
            }
        }
    }

    #endregion

    #region Variants

    public ObservableCollection<KeyEntryVariant> Variants { get; set; }

    /// <summary>
    /// Refills Variants with the symmetric variants of the current entry and selects the first one
    /// if none is set; with no entry the list is left as it was, and with no variants Variant stays
    /// null.
    /// </summary>
    public void RefreshVariants()
    {
        if (KeyEntry != null)
        {
            Variants.Clear();
            foreach (var variant in KeyEntry.GetAllVariants(KeyEntryClass.Symmetric))
            {
                Variants.Add(variant);
            }

            KeyEntry.Variant ??= Variants.FirstOrDefault();
        }
    }

    #endregion

    public AsyncRelayCommand<KeyEntryId> DeleteKeyEntryCommand { get; }

    private async Task DeleteKeyEntry(KeyEntryId identifier)
    {
        try
        {
            if (_store != null)
            {
                await _store.Delete(identifier);
            }
            // The identifier is removed from the list even without a store, but not when Delete
            // throws.
            Identifiers.Remove(identifier);
        }
        catch (Exception ex)
        {
            _log.Error("Deleting the Key Entry failed unexpected.", ex);
            _snackbarMessageQueue.EnqueueError(ex);
        }
    }

    public KeyEntry? KeyEntry
    {
        get => _keyEntry;
        set => SetProperty(ref _keyEntry, value, nameof(KeyEntry));
    }

    public AsyncRelayCommand<KeyEntry> StoreKeyEntryCommand { get; }

    private async Task StoreKeyEntry(KeyEntry keyEntry)
    {
        try
        {
            if (_store != null)
            {
                await _store.Store(keyEntry);
            }
            await RefreshKeyEntries();
        }
        catch (Exception ex)
        {
            _log.Error("Creating the Key Entry failed unexpected.", ex);
            _snackbarMessageQueue.EnqueueError(ex);
        }
    }

    /// <summary>
    /// Loads a stored entry into the form; a null identifier does nothing.
    /// </summary>
    public async Task LoadKeyEntry(KeyEntryId? identifier)
    {
        if (identifier != null)
        {
            try
            {
                if (_store != null)
                {
                    KeyEntry = await _store.Get(identifier);

                    var variant = KeyEntry?.Variant;
                    if (variant != null)
                    {
                        // Swaps a listed variant with the same name for the loaded instance, so
                        // the list and KeyEntry.Variant refer to the same object; a variant not
                        // listed yet is appended.
                        var existingVariant = Variants.Where(v => v.Name == variant.Name).FirstOrDefault();
                        if (existingVariant != null)
                        {
                            Variants.Remove(existingVariant);
                        }

                        Variants.Add(variant);
                        KeyEntry!.Variant = variant;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error("Retrieving the Key Entry failed unexpected.", ex);
                _snackbarMessageQueue.EnqueueError(ex);
            }
        }
    }

    public RelayCommand GetLKMCommand { get; }

    public void Dispose()
    {
        _store?.Close();
    }
}
