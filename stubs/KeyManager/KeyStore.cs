// Stand-in for the maker's key manager library (Mitevan.KeyManager.Library, not served): key
// entries with their variants, a file key store that keeps each symmetric entry as a JSON file in
// a folder, and the conversion of an entry into a credential key for the workers.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.KeyManager.Library.KeyStore
{
    public enum KeyEntryClass
    {
        Symmetric
    }

    public abstract class KeyObservable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class KeyEntryId : KeyObservable
    {
        private string _id = string.Empty;
        private string? _label;

        public string Id { get => _id; set => Set(ref _id, value); }
        public string? Label { get => _label; set => Set(ref _label, value); }

        public override bool Equals(object? obj) => obj is KeyEntryId other && other.Id == Id;
        public override int GetHashCode() => Id.GetHashCode();
        public override string ToString() => string.IsNullOrEmpty(Label) ? Id : $"{Label} ({Id})";
    }

    /// <summary>One version of a key: its value in hexadecimal.</summary>
    public class KeyContainer : KeyObservable
    {
        private byte _version;
        private string _key = string.Empty;

        public byte Version { get => _version; set => Set(ref _version, value); }
        public string Key { get => _key; set => Set(ref _key, value); }
    }

    /// <summary>A key type (e.g. AES128) with its key containers.</summary>
    public class KeyEntryVariant : KeyObservable
    {
        public string Name { get; set; } = string.Empty;
        public ObservableCollection<KeyContainer> KeyContainers { get; set; } = new();

        /// <summary>A variant of the named type holding one all-zero key of the given length.</summary>
        public static KeyEntryVariant Create(string name, int keyLength) => new KeyEntryVariant
        {
            Name = name,
            KeyContainers = { new KeyContainer { Key = new string('0', keyLength * 2) } }
        };

        public override string ToString() => Name;
    }

    public class KeyEntry : KeyObservable
    {
        private static readonly (string Name, int Length)[] SymmetricTypes = { ("AES128", 16), ("DES", 8), ("TK-DES", 16), ("3K-DES", 24) };

        private KeyEntryId _identifier = new KeyEntryId();
        private KeyEntryVariant? _variant;

        public KeyEntryId Identifier { get => _identifier; set => Set(ref _identifier, value); }
        public KeyEntryVariant? Variant { get => _variant; set => Set(ref _variant, value); }

        /// <summary>Every variant of the class; the entry's own variant stands in for its type.</summary>
        public IList<KeyEntryVariant> GetAllVariants(KeyEntryClass keClass)
            => SymmetricTypes.Select(t => Variant?.Name == t.Name ? Variant : KeyEntryVariant.Create(t.Name, t.Length)).ToList();
    }
}

namespace Mitevan.KeyManager.Library.Plugin
{
    using Mitevan.KeyManager.Library.KeyStore;

    public abstract class KeyEntryFactory
    {
        public abstract KeyEntry CreateKeyEntry();
    }
}

namespace Mitevan.KeyManager.Library.KeyStore.LCP
{
    using Mitevan.KeyManager.Library.Plugin;

    /// <summary>Creates symmetric entries with a new identifier and an all-zero AES128 key.</summary>
    public class LCPKeyEntryFactory : KeyEntryFactory
    {
        public override KeyEntry CreateKeyEntry() => new KeyEntry
        {
            Identifier = new KeyEntryId { Id = Guid.NewGuid().ToString() },
            Variant = KeyEntryVariant.Create("AES128", 16)
        };
    }

    public static class LCPKeyStore
    {
        /// <summary>
        /// The credential key a worker loads for the entry: the key value travels in the key itself
        /// (store type "database"), under the entry's identifier.
        /// </summary>
        public static CredentialKey CreateCredentialKey(KeyEntryId identifier, KeyEntryVariant? variant, string? keyStoreReference)
        {
            var container = variant?.KeyContainers.FirstOrDefault();
            return new CredentialKey
            {
                Id = Guid.TryParse(identifier.Id, out var id) ? id : Guid.Empty,
                Name = identifier.Label ?? identifier.Id,
                KeyType = variant?.Name,
                KeyStoreType = "database",
                KeyStoreReference = keyStoreReference,
                Value = container?.Key,
                Version = container?.Version,
                Scope = CredentialKeyScope.Template
            };
        }
    }
}

namespace Mitevan.KeyManager.Library.KeyStore.File
{
    using System.IO;

    public class FileKeyStoreProperties
    {
        /// <summary>The folder that holds the key files.</summary>
        public string Fullpath { get; set; } = string.Empty;
    }

    /// <summary>Keeps each entry as "{id}.json" in the folder of its properties.</summary>
    public class FileKeyStore
    {
        public FileKeyStoreProperties Properties { get; set; } = new FileKeyStoreProperties();

        public FileKeyStoreProperties GetFileProperties() => Properties;

        public Task Open()
        {
            Directory.CreateDirectory(Properties.Fullpath);
            return Task.CompletedTask;
        }

        public Task Close(bool secureMemory) => Task.CompletedTask;

        public async Task<IList<KeyEntryId>> GetAll()
        {
            var ids = new List<KeyEntryId>();
            foreach (var file in Directory.GetFiles(GetFolder(), "*.json").OrderBy(f => f))
            {
                var entry = JsonSerializer.Deserialize<KeyEntry>(await System.IO.File.ReadAllTextAsync(file));
                if (entry != null)
                {
                    ids.Add(entry.Identifier);
                }
            }
            return ids;
        }

        public async Task<KeyEntry?> Get(KeyEntryId identifier, KeyEntryClass keClass)
        {
            var path = GetPath(identifier);
            return System.IO.File.Exists(path) ? JsonSerializer.Deserialize<KeyEntry>(await System.IO.File.ReadAllTextAsync(path)) : null;
        }

        public Task Store(KeyEntry keyEntry)
            => System.IO.File.WriteAllTextAsync(GetPath(keyEntry.Identifier), JsonSerializer.Serialize(keyEntry));

        public Task Delete(KeyEntryId identifier, KeyEntryClass keClass)
        {
            var path = GetPath(identifier);
            if (!System.IO.File.Exists(path))
            {
                throw new KeyNotFoundException($"The key entry `{identifier.Id}` does not exist.");
            }
            System.IO.File.Delete(path);
            return Task.CompletedTask;
        }

        private string GetFolder() => Properties.Fullpath;

        private string GetPath(KeyEntryId identifier)
        {
            if (string.IsNullOrEmpty(identifier.Id) || identifier.Id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new ArgumentException($"Invalid key entry identifier `{identifier.Id}`.");
            }
            return Path.Combine(GetFolder(), identifier.Id + ".json");
        }
    }
}
