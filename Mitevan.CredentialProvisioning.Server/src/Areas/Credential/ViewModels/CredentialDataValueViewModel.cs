/*
 * Holds one named data field value that belongs to a credential, for display and editing, with
 * captions looked up by key in the Core project's resources.
 */
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Areas.Credential.ViewModels;

public class CredentialDataValueViewModel
{
    /// <summary>
    /// Nullable, so an instance can exist without an identifier.
    /// </summary>
    [Display(Name = "Identifier", ResourceType = typeof(Mitevan.CredentialProvisioning.Core.Properties.Resources))]
    public Guid? Id { get; set; }
    
    [Display(Name = "LastUpdate", ResourceType = typeof(Mitevan.CredentialProvisioning.Core.Properties.Resources))]
    public DateTime LastUpdate { get; set; }

    /// <summary>
    /// The caption uses the resource key DataField, not the property name.
    /// </summary>
    [Display(Name = "DataField", ResourceType = typeof(Mitevan.CredentialProvisioning.Core.Properties.Resources))]
    public string Name { get; set; }
        
    [Display(Name = "Value", ResourceType = typeof(Mitevan.CredentialProvisioning.Core.Properties.Resources))]
    public string Value { get; set; }

    public DataFieldType? DataType { get; set; }

    public string? OverrideRendering { get; set; }

    public Guid CredentialId { get; set; }

}
