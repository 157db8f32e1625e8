/*
 * Holds the persisted shape of a credential template and builds a deep copy of it. Clone first
 * copies the data providers and data fields, recording each original-to-copy pair in a map. It
 * then copies the fragment template links and the dynamic fragment templates. Only once both maps
 * are complete does it rebuild the field links and redirect the dynamic templates' field
 * references, so that the copy's graph points at its own members and not at the source template's.
 */
using Mitevan.CredentialProvisioning.Core.Properties;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
/// Credential template. Specifies the format in which a secure credential (such as a smart card) shall be provisioned.
/// </summary>
public class CredentialTemplate : IOwnedCrudObject
{
    /// <summary>
    /// Starts every navigation collection empty so callers can add to them without null checks, and
    /// stamps the creation time as the last update.
    /// </summary>
    public CredentialTemplate()
    {
        FragmentTemplates = new HashSet<CredentialTemplateFragmentTemplate>();
        DynamicFragmentTemplates = new HashSet<DynamicFragmentTemplate>();
        DataFields = new HashSet<CredentialDataField>();
        DataProviders = new HashSet<CredentialDataProvider>();
        Credentials = new HashSet<Credential>();

        LastUpdate = DateTime.UtcNow;
    }

    #region Properties
    /// <summary>
    /// Identifier.
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Key]
    [Display(Name = nameof(Resources.Identifier), ResourceType = typeof(Resources))]
    public Guid Id { get; set; }

    /// <summary>
    /// Name.
    /// </summary>
    [Required]
    [MaxLength(256)]
    [Display(Name = nameof(Resources.Name), ResourceType = typeof(Resources))]
    public string Name { get; set; }

    /// <summary>
    /// Owner's identifier.
    /// </summary>
    [ForeignKey(nameof(Owner))]
    public Guid OwnerId { get; set; }

    /// <summary>
    /// Owner.
    /// </summary>
    [JsonIgnore]
    [Display(Name = nameof(Resources.Owner), ResourceType = typeof(Resources))]
    public Team Owner { get; set; }

    /// <summary>
    /// Date of last update.
    /// </summary>
    [Display(Name = nameof(Resources.LastUpdate), ResourceType = typeof(Resources))]
    public DateTime LastUpdate { get; set; }

    /// <summary>
    /// Notes.
    /// </summary>
    [Display(Name = nameof(Resources.Notes), ResourceType = typeof(Resources))]
    public string Notes { get; set; }

    /// <summary>
    /// Fragment templates; indicates which fragments shall be inserted and the fragment insertion order.
    /// </summary>
    [JsonConverter(typeof(CredentialTemplateFragmentTemplatesJsonConverter))]
    public virtual ICollection<CredentialTemplateFragmentTemplate> FragmentTemplates { get; set; }

    /// <summary>
    /// Dynamic fragment templates; indicates which fragment description value overrides shall be applied.
    /// </summary>
    public virtual ICollection<DynamicFragmentTemplate> DynamicFragmentTemplates { get; set; }

    /// <summary>
    /// Credential data fields.
    /// </summary>
    /// <remarks>
    /// List of credential data fields to be automatically filled by dynamic credential provisioning processes.
    /// </remarks>
    public virtual ICollection<CredentialDataField> DataFields { get; set; }

    /// <summary>
    /// Credential data providers.
    /// </summary>
    public virtual ICollection<CredentialDataProvider> DataProviders { get; set; }

    /// <summary>
    /// Credentials assigned from this template.
    /// </summary>
    [JsonIgnore]
    public virtual ICollection<Credential> Credentials { get; set; }
    #endregion

    /// <summary>
    /// Clones the credential Template.
    /// </summary>
    /// <returns>Cloned credential template.</returns>
    public object Clone()
    {
        // Builds a new graph instead of copying references so that edits to the clone never alter
        // this template's collections. The identifier is left at its default so that a new one is
        // generated, the owner is kept as it is, and the update time is reset.
        CredentialTemplate result = new CredentialTemplate
        {
            Id = Guid.Empty,
            Name = Name,
            OwnerId = OwnerId,
            Owner = Owner,
            LastUpdate = DateTime.UtcNow,
            Notes = Notes,
            FragmentTemplates = new HashSet<CredentialTemplateFragmentTemplate>(),
            DynamicFragmentTemplates = new HashSet<DynamicFragmentTemplate>(),
            DataFields = new HashSet<CredentialDataField>(),
            DataProviders = new HashSet<CredentialDataProvider>(),
            Credentials = new HashSet<Credential>()
        };

        // Maps each source provider to its copy so the field-link pass can attach copied links to
        // copied providers.
        Dictionary<CredentialDataProvider, CredentialDataProvider> providerMap = [];
        if (DataProviders != null)
        {
            foreach (CredentialDataProvider provider in DataProviders)
            {
                // A provider that is null, not ICloneable, or whose Clone returns another type is
                // skipped and gets no map entry, so no link in the copy is attached to it.
                if ((provider as ICloneable)?.Clone() is not CredentialDataProvider clone)
                {
                    continue;
                }

                // result.Id is still Guid.Empty here, so the navigation reference, not the
                // identifier, is what ties the copy to the new template.
                clone.CredentialTemplate = result;
                clone.CredentialTemplateId = result.Id;
                result.DataProviders.Add(clone);
                providerMap[provider] = clone;
            }
        }

        // Maps each source field to its copy; both the field-link pass and the dynamic-template
        // pass look up copies here.
        Dictionary<CredentialDataField, CredentialDataField> fieldMap = [];
        if (DataFields != null)
        {
            foreach (CredentialDataField field in DataFields)
            {
                // A skipped field gets no map entry, so its links are dropped and dynamic
                // templates that refer to it keep the source field.
                if ((field as ICloneable)?.Clone() is not CredentialDataField clone)
                {
                    continue;
                }

                clone.CredentialTemplate = result;
                clone.CredentialTemplateId = result.Id;
                result.DataFields.Add(clone);
                fieldMap[field] = clone;
            }
        }

        if (FragmentTemplates != null)
        {
            foreach (CredentialTemplateFragmentTemplate ctft in FragmentTemplates)
            {
                // The link's Clone copies FragmentTemplateId, Priority and fresh parameter copies,
                // but not the fragment template navigation, and leaves Id unset.
                CredentialTemplateFragmentTemplate fragmentTemplate = (CredentialTemplateFragmentTemplate)ctft.Clone();
                fragmentTemplate.CredentialTemplate = result;
                fragmentTemplate.CredentialTemplateId = result.Id;

                // The parameter copies still carry the source link's identifier, so each is
                // re-pointed at its new parent link.
                foreach (CredentialTemplateFragmentTemplateParameter p in fragmentTemplate.Parameters)
                {
                    p.CredentialTemplateFragmentTemplate = fragmentTemplate;
                    p.CredentialTemplateFragmentTemplateId = fragmentTemplate.Id;
                }

                result.FragmentTemplates.Add(fragmentTemplate);
            }
        }

        // Dynamic templates are cloned now, but their DataField and DataField2 still reference the
        // source template's fields until the last pass redirects them.
        Dictionary<DynamicFragmentTemplate, DynamicFragmentTemplate> dynamicTemplateMap = [];
        if (DynamicFragmentTemplates != null)
        {
            foreach (DynamicFragmentTemplate dynamicTemplate in DynamicFragmentTemplates)
            {
                if ((dynamicTemplate as ICloneable)?.Clone() is not DynamicFragmentTemplate clone)
                {
                    continue;
                }

                result.DynamicFragmentTemplates.Add(clone);
                dynamicTemplateMap[dynamicTemplate] = clone;
            }
        }

        // Links are rebuilt in a second pass over the source fields because a link joins a field
        // to a provider, and both copies must exist before it can be wired.
        if (DataFields != null)
        {
            foreach (CredentialDataField cdf in DataFields)
            {
                // A field with no copy has nowhere to attach its links.
                if (!fieldMap.TryGetValue(cdf, out CredentialDataField targetField))
                {
                    continue;
                }

                if (cdf.FieldLinks != null)
                {
                    foreach (CredentialDataFieldLink? link in cdf.FieldLinks)
                    {
                        // Null links, and links whose Clone yields no CredentialDataFieldLink, are
                        // skipped.
                        if ((link as ICloneable)?.Clone() is not CredentialDataFieldLink clone)
                        {
                            continue;
                        }

                        clone.DataField = targetField;
                        clone.DataFieldId = targetField.Id;

                        // The link is attached to a provider only when its source provider was
                        // copied; otherwise it is added to the field alone.
                        if (link.DataProvider != null &&
                            providerMap.TryGetValue(link.DataProvider, out CredentialDataProvider targetProvider))
                        {
                            clone.DataProvider = targetProvider;
                            clone.DataProviderId = targetProvider.Id;
                            // Adding the link on both sides keeps the provider's and the field's
                            // link collections consistent within the copied graph.
                            targetProvider.FieldLinks.Add(clone);
                        }

                        targetField.FieldLinks.Add(clone);
                    }
                }
            }
        }

        // With no dynamic templates there is nothing to redirect, and with no copied fields no
        // lookup can succeed.
        if (dynamicTemplateMap.Count > 0 && fieldMap.Count > 0)
        {
            foreach (KeyValuePair<DynamicFragmentTemplate, DynamicFragmentTemplate> pair in dynamicTemplateMap)
            {
                DynamicFragmentTemplate source = pair.Key;
                DynamicFragmentTemplate cloned = pair.Value;

                // For example, if a source dynamic template refers to fields A and B and fieldMap
                // holds A→A' and B→B', the copy ends up referring to A' and B' and their
                // identifiers; a field missing from the map stays as the source reference.
                if (source.DataField != null && fieldMap.TryGetValue(source.DataField, out CredentialDataField targetDataField))
                {
                    cloned.DataField = targetDataField;
                    cloned.DataFieldId = targetDataField.Id;
                }

                if (source.DataField2 != null && fieldMap.TryGetValue(source.DataField2, out CredentialDataField targetDataField2))
                {
                    cloned.DataField2 = targetDataField2;
                    cloned.DataField2Id = targetDataField2.Id;
                }
            }
        }

        return result;
    }
}
