/*
 * Wraps a file-based key store kept in the configuration location, either per user or per machine,
 * and creates its entries through the LCP key entry factory. Open must run before any read or
 * write. On first run, when the store directory does not exist yet, Open creates the directory and
 * stores a default "SAM Unlock Key" entry under a fixed identifier before opening the store.
 * Lookups and deletions cover symmetric keys only.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.KeyManager.Library.KeyStore;
using Mitevan.KeyManager.Library.KeyStore.File;
using Mitevan.KeyManager.Library.KeyStore.LCP;
using Mitevan.KeyManager.Library.Plugin;
using Mitevan.SharedServices;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Mitevan.CredentialProvisioning.Client.Services;

public class LocalKeyStore
{
    public LocalKeyStore()
    {
        _store = new FileKeyStore()
        {
            Properties = new FileKeyStoreProperties()
            {
                Fullpath=PermanentConfig<SharedServices.MaintenancePlan>.GetConfigFilePath("KeyStore", MitevanAppInfo.Instance.PerUserInstallation ?? true)
            }
        };
        _keFactory = new LCPKeyEntryFactory();
    }

    public async Task Open()
    {
        // The full path is treated as a directory, and its absence is what marks a first run.
        if (!Directory.Exists(_store.GetFileProperties().Fullpath))
        {
            Directory.CreateDirectory(_store.GetFileProperties().Fullpath);
            await PopulateDefaultKeys();
        }
        await _store.Open();
    }

    private async Task PopulateDefaultKeys()
    {
        var saturnKey = _keFactory.CreateKeyEntry();
        saturnKey.Identifier.Id = "3259c153-9446-431e-84ed-f109a8f0b265";
        saturnKey.Identifier.Label = "SAM Unlock Key";
        await Store(saturnKey);
    }

    public Task<IList<KeyEntryId>> GetAll()
    {
        return _store.GetAll();
    }

    public async Task<CredentialKey?> GetCredentialKey(KeyEntryId identifier)
    {
        var entry = await Get(identifier);
        if (entry == null)
        {
            // A missing entry yields null instead of a credential key.
            return null;
        }
        // Only the entry's identifier and variant are carried over into the credential key.
        return LCPKeyStore.CreateCredentialKey(entry.Identifier, entry.Variant, null);
    }

    public Task<KeyEntry?> Get(KeyEntryId identifier)
    {
        return _store.Get(identifier, KeyEntryClass.Symmetric);
    }

    public Task Delete(KeyEntryId identifier)
    {
        return _store.Delete(identifier, KeyEntryClass.Symmetric);
    }

    public Task Close()
    {
        return _store.Close(true);
    }

    public KeyEntry CreateKeyEntry()
    {
        return _keFactory.CreateKeyEntry();
    }

    public Task Store(KeyEntry keyEntry)
    {
        return _store.Store(keyEntry);
    }

    private FileKeyStore _store;
    private KeyEntryFactory _keFactory;
}
