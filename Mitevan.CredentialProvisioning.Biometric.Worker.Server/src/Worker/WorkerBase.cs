using System.Collections.Concurrent;
using System.Text.Json;
using Mitevan.CredentialProvisioning.Core.Contexts;
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Worker;

/// <summary>
/// A worker's templates, keys and queue of credentials, and the production of a queued
/// credential. Derived workers say how a template becomes a context and which process runs it.
/// </summary>
public abstract class WorkerBase<T> where T : class
{
    private class StoredTemplate
    {
        public long? Revision { get; set; }
        public T Content { get; set; } = default!;
        public ConcurrentDictionary<string, CredentialFragmentTemplateParameter[]> Variants { get; set; } = new();
    }

    private class QueueItem
    {
        public string TemplateId { get; set; } = string.Empty;
        public string? VariantCode { get; set; }
        public WorkerCredentialBase Credential { get; set; } = default!;
    }

    private readonly ConcurrentDictionary<string, StoredTemplate> _templates = new();
    private readonly ConcurrentDictionary<string, QueueItem> _queue = new();
    private readonly ConcurrentDictionary<Guid, CredentialKey> _keys = new();
    private string? _templateRepository;

    /// <summary>
    /// Serializer settings for stored templates; the host sets the ones it uses on the wire.
    /// </summary>
    public JsonSerializerOptions JsonOptions { get; set; } = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Folder where loaded templates are kept as {id}.json; the ones already there are loaded
    /// when it is set.
    /// </summary>
    public string? TemplateRepository
    {
        get => _templateRepository;
        set
        {
            _templateRepository = value;
            if (string.IsNullOrEmpty(value)) return;
            Directory.CreateDirectory(value);
            foreach (var file in Directory.GetFiles(value, "*.json"))
            {
                var stored = JsonSerializer.Deserialize<StoredTemplate>(File.ReadAllText(file), JsonOptions);
                if (stored?.Content != null)
                    _templates[Path.GetFileNameWithoutExtension(file)] = stored;
            }
        }
    }

    /// <summary>
    /// Keys loaded into the worker, by identifier.
    /// </summary>
    public IReadOnlyDictionary<Guid, CredentialKey> Keys => _keys;

    protected abstract CredentialContext<T> CreateCredentialContext(string templateId, T template, IList<WorkerCredentialBase> credentials);

    protected abstract CredentialProcess<T> CreateProcess();

    /// <summary>
    /// True when the template is loaded, at the given revision when one is given.
    /// </summary>
    public bool HasTemplate(string templateId, long? revision = null)
    {
        return _templates.TryGetValue(templateId, out var stored) && (revision == null || stored.Revision == revision);
    }

    public bool HasTemplateVariant(string templateId, string variantCode)
    {
        return _templates.TryGetValue(templateId, out var stored) && stored.Variants.ContainsKey(variantCode);
    }

    public string[] GetTemplates() => _templates.Keys.ToArray();

    /// <summary>
    /// Loads the template under its identifier, replacing another revision of it. Gives false,
    /// loading nothing, when this revision is already there.
    /// </summary>
    public bool LoadTemplate(string templateId, T template, long? revision = null)
    {
        if (_templates.TryGetValue(templateId, out var existing) && existing.Revision == revision)
            return false;
        var stored = new StoredTemplate { Revision = revision, Content = template };
        _templates[templateId] = stored;
        Save(templateId, stored);
        return true;
    }

    /// <summary>
    /// Stores the parameters of a variant of a loaded template; false when the template is not
    /// loaded or the variant already is.
    /// </summary>
    public bool LoadTemplateVariant(string templateId, string variantCode, CredentialFragmentTemplateParameter[] parameters)
    {
        if (!_templates.TryGetValue(templateId, out var stored) || !stored.Variants.TryAdd(variantCode, parameters))
            return false;
        Save(templateId, stored);
        return true;
    }

    public bool LoadKeys(IEnumerable<CredentialKey> keys)
    {
        foreach (var key in keys)
            _keys[key.Id] = key;
        return true;
    }

    /// <summary>
    /// Queues a credential for a loaded template (and variant, when given); null when either is
    /// unknown.
    /// </summary>
    public string? AddToQueue(string templateId, WorkerCredentialBase credential, string? variantCode = null)
    {
        if (!HasTemplate(templateId) || (!string.IsNullOrEmpty(variantCode) && !HasTemplateVariant(templateId, variantCode!)))
            return null;
        credential.Data ??= new System.Dynamic.ExpandoObject();
        var itemId = Guid.NewGuid().ToString();
        _queue[itemId] = new QueueItem { TemplateId = templateId, VariantCode = variantCode, Credential = credential };
        return itemId;
    }

    public WorkerCredentialBase? GetFromQueue(string templateId, string itemId)
    {
        return _queue.TryGetValue(itemId, out var item) && item.TemplateId == templateId ? item.Credential : null;
    }

    public bool DeleteFromQueue(string templateId, string itemId)
    {
        return GetFromQueue(templateId, itemId) != null && _queue.TryRemove(itemId, out _);
    }

    /// <summary>
    /// Runs a new process over the queued credential with its template; the credential's data
    /// then holds what the process produced. False when the template or item is unknown.
    /// </summary>
    public async Task<bool> Produce(string templateId, string itemId, DeviceContext? device = null)
    {
        var credential = GetFromQueue(templateId, itemId);
        if (credential == null || !_templates.TryGetValue(templateId, out var stored))
            return false;
        var process = CreateProcess();
        process.CredentialContext = CreateCredentialContext(templateId, stored.Content, new List<WorkerCredentialBase> { credential });
        await process.Run(device!);
        return true;
    }

    private void Save(string templateId, StoredTemplate stored)
    {
        if (!string.IsNullOrEmpty(_templateRepository))
            File.WriteAllText(Path.Combine(_templateRepository, templateId + ".json"), JsonSerializer.Serialize(stored, JsonOptions));
    }
}
