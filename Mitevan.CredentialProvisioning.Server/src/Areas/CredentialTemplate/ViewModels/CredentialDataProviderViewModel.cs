using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Properties;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;

/// <summary>
/// The form of a data provider: the fields every provider has. Each provider type adds its own
/// and copies them in Check (form to entity) and Load (entity to form).
/// </summary>
public abstract class CredentialDataProviderViewModel
{
    public Guid? Id { get; set; }

    [Required]
    [Display(Name = nameof(Resources.Name), ResourceType = typeof(Resources))]
    public string Name { get; set; }

    public Guid? CredentialTemplateId { get; set; }

    [Display(Name = nameof(Resources.ExecutionTrigger), ResourceType = typeof(Resources))]
    public DataProviderExecutionTrigger ExecutionTrigger { get; set; }

    [Display(Name = nameof(Resources.ExecutionTriggerParameter), ResourceType = typeof(Resources))]
    public string? ExecutionTriggerParameter { get; set; }

    [Display(Name = nameof(Resources.Priority), ResourceType = typeof(Resources))]
    public int Priority { get; set; }

    public SelectList ExecutionTriggers { get; set; } = new(Enum.GetValues<DataProviderExecutionTrigger>());

    /// <summary>
    /// The name of the provider type shown to the user.
    /// </summary>
    public abstract string Type { get; }

    /// <summary>
    /// Copies the shared fields onto the provider (the derived form has created it when null) and
    /// returns it.
    /// </summary>
    public virtual CredentialDataProvider Check(CredentialDataProvider? provider = null)
    {
        ArgumentNullException.ThrowIfNull(provider);

        provider.Name = Name;
        provider.ExecutionTrigger = ExecutionTrigger;
        provider.ExecutionTriggerParameter = ExecutionTriggerParameter;
        provider.Priority = Priority;
        if (CredentialTemplateId.HasValue)
        {
            provider.CredentialTemplateId = CredentialTemplateId;
        }
        provider.LastUpdate = DateTime.UtcNow;

        return provider;
    }

    public virtual void Load(CredentialDataProvider provider)
    {
        Id = provider.Id;
        Name = provider.Name;
        CredentialTemplateId = provider.CredentialTemplateId;
        ExecutionTrigger = provider.ExecutionTrigger;
        ExecutionTriggerParameter = provider.ExecutionTriggerParameter;
        Priority = provider.Priority;
    }

    /// <summary>
    /// The files under the upload folder, relative to it, for the providers that read a file.
    /// </summary>
    protected static SelectList GetUploadedFiles(Microsoft.Extensions.Options.IOptions<Settings.UploadSettings>? uploadSettings)
    {
        var root = uploadSettings?.Value?.Path;
        var files = !string.IsNullOrEmpty(root) && Directory.Exists(root)
            ? Directory.GetFiles(root, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(root, f)).OrderBy(f => f).ToArray()
            : [];
        return new SelectList(files);
    }
}
