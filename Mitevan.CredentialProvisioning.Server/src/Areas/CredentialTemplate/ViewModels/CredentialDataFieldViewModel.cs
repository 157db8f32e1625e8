/*
 * Holds the values of a credential template's data-field form, with display names taken from the
 * shared Resources; Name is the only required value.
 */
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Properties;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;

/// <summary>
/// Form of a data field; DataType holds the name of a DataFieldType member.
/// </summary>
public class CredentialDataFieldViewModel
{
    public Guid? Id { get; set; }

    public Guid? CredentialTemplateId { get; set; }

    [Required]
    [Display(Name = nameof(Resources.FieldName), ResourceType = typeof(Resources))]
    public string Name { get; set; }

    [Display(Name = nameof(Resources.DataType), ResourceType = typeof(Resources))]
    public string DataType { get; set; }

    [Display(Name = nameof(Resources.DefaultValue), ResourceType = typeof(Resources))]
    public string? DefaultValue { get; set; }

    [Display(Name = nameof(Resources.OverrideRendering), ResourceType = typeof(Resources))]
    public string? OverrideRendering { get; set; }

    [Display(Name = nameof(Resources.AllowUpdateByClient), ResourceType = typeof(Resources))]
    public bool AllowUpdateByClient { get; set; }

    /// <summary>
    /// Filled at construction with the name of every DataFieldType member, so any instance,
    /// including one bound from a post, already has the choice list.
    /// </summary>
    public SelectList DataTypes { get; set; } = new(Enum.GetNames<DataFieldType>().Distinct());
}
