using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
/// Fragment template.
/// </summary>
/// <remarks>
/// Specifies a credential template fragment template, to be included a given credential template.
/// </remarks>
public class CredentialTemplateFragmentTemplate : ICrudObject
{
    /// <summary>
    /// Instanciates a credential template fragment template.
    /// </summary>
    public CredentialTemplateFragmentTemplate()
    {
        LastUpdate = DateTime.UtcNow;
        Parameters = [];
    }

    #region Properties
    /// <summary>
    /// Identifier.
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Key]
    public Guid Id { get; set; }

    /// <summary>
    /// Credential template's identifier.
    /// </summary>
    /// <remarks>
    /// Empty for the link of a fragment chosen for one credential (dynamic fragment templates):
    /// that link belongs to no credential template.
    /// </remarks>
    [ForeignKey(nameof(CredentialTemplate))]
    public Guid? CredentialTemplateId { get; set; }

    /// <summary>
    /// Credential template.
    /// </summary>
    [JsonIgnore]
    public CredentialTemplate CredentialTemplate { get; set; }

    /// <summary>
    /// Fragment template's identifier.
    /// </summary>
    [ForeignKey(nameof(FragmentTemplate))]
    public Guid FragmentTemplateId { get; set; }

    /// <summary>
    /// Fragment template.
    /// </summary>
    [JsonIgnore]
    public CredentialFragmentTemplate FragmentTemplate { get; set; }

    /// <summary>
    /// Priority (post-calculation order).
    /// </summary>
    /// <value>Lower values indicate higher priority.</value>
    public int Priority { get; set; }

    /// <summary>
    /// Overriden parameters.
    /// </summary>
    /// <remarks>
    /// If the parameter is not overriden, its default value is used.
    /// </remarks>
    public ICollection<CredentialTemplateFragmentTemplateParameter> Parameters { get; set; }

    /// <summary>
    /// Gets the variant code of the fragment template variant.
    /// </summary>
    /// <value>
    /// Variant code of the fragment template variant, calculated using <see cref="CalculateVariantCode"/>.
    /// </value>
    [NotMapped]
    public string VariantCode
    {
        get
        {
            // Returns null when the fragment template is not loaded, and also when no override
            // differs from its default.
            return FragmentTemplate != null ? CalculateVariantCode(FragmentTemplate.Parameters, Parameters) : null;
        }
    }

    /// <summary>
    /// Gets the full set of credential fragment template parameters to be used when instanciating the provisioning
    /// credential template.
    /// </summary>
    /// <value>
    /// Ordered list of parameters to be used when instanciating the provisioning credential template.
    /// </value>
    [NotMapped]
    [JsonIgnore]

    public IEnumerable<CredentialFragmentTemplateParameter> EffectiveParameters
    {
        get
        {
            // Yields one entry per default parameter, in the fragment template's order. An
            // override replaces the value only when it is non-null, and the first override
            // matching the Id wins.
            return FragmentTemplate != null
                ? FragmentTemplate.Parameters
                    .Select(parameter => new CredentialFragmentTemplateParameter
                    {
                        Id = parameter.Id,
                        Name = parameter.Name,
                        Description = parameter.Description,
                        Value = Parameters
                            .FirstOrDefault(p => p.CredentialFragmentTemplateParameterId == parameter.Id)?.Value ??
                            parameter.Value
                    })
                : [];
        }
    }

    /// <summary>
    /// Date of last update.
    /// </summary>
    public DateTime LastUpdate { get; set; }
    #endregion

    /// <summary>
    /// Sets the parameters overriding the fragment template parameters of the credential template fragment template,
    /// given the default values.
    /// </summary>
    /// <remarks>
    /// Only parameters whose name matches a default parameter and whose value differs from the default value are
    /// kept in <see cref="Parameters"/>, linked through
    /// <see cref="CredentialTemplateFragmentTemplateParameter.CredentialFragmentTemplateParameterId"/> to
    /// <see cref="CredentialFragmentTemplateParameter.Id"/>.
    /// </remarks>
    /// <param name="parameters">
    /// The parameter values as expressed as fragment template parameter values.
    /// </param>
    /// <param name="defaults">Defaults for the parameter fragment templates; optional.</param>
    public void SetParameters(IEnumerable<CredentialFragmentTemplateParameter> parameters,
        IEnumerable<CredentialFragmentTemplateParameter>? defaults = null)
    {
        // Without defaults, FragmentTemplate must be loaded. ToDictionary throws on duplicate
        // default names.
        IEnumerable<CredentialFragmentTemplateParameter> effectiveDefaults = defaults ?? FragmentTemplate.Parameters;
        Dictionary<string, CredentialFragmentTemplateParameter> defaultParameters =
            effectiveDefaults.ToDictionary(p => p.Name, p => p, StringComparer.Ordinal);

        // Replaces the whole override list. Unknown names and values equal to the default are
        // discarded. For example, if the default Size is "8" and "8" is passed, nothing is stored.
        Parameters = parameters
            .Where(parameter =>
                defaultParameters.TryGetValue(parameter.Name, out CredentialFragmentTemplateParameter? defaultParameter) &&
                !string.Equals(defaultParameter.Value, parameter.Value, StringComparison.Ordinal))
            .Select(parameter => new CredentialTemplateFragmentTemplateParameter
            {
                Id = Guid.NewGuid(),
                CredentialFragmentTemplateParameterId = defaultParameters[parameter.Name].Id,
                Parameter = defaultParameters[parameter.Name],
                Value = parameter.Value
            })
            .ToList();

        // Updated even when the resulting override list is unchanged.
        LastUpdate = DateTime.UtcNow;
    }

    /// <summary>
    /// Calculates the variant code of a fragment template variant, given its defaults and overriden parameters.
    /// </summary>
    /// <param name="defaults">Default parameter values.</param>
    /// <param name="overrides">Parameters overriding defaults.</param>
    /// <returns>
    /// The variant code, if at least one parameter name/value pair overriding the default actually overrides, otherwise
    /// <c>null</c>.
    /// </returns>
    public static string? CalculateVariantCode(IEnumerable<CredentialFragmentTemplateParameter> defaults,
        IEnumerable<CredentialTemplateFragmentTemplateParameter> overrides)
    {
        // Throws if two defaults share an Id.
        Dictionary<Guid, CredentialFragmentTemplateParameter> defaultParameters =
            defaults.ToDictionary(p => p.Id, p => p);

        // Sorting by name, then value, makes the code independent of the order of the overrides.
        // Overrides equal to their default are excluded, so a no-op override does not change the
        // code.
        var pairs = overrides
            .Where(overrideParameter =>
                defaultParameters.TryGetValue(overrideParameter.CredentialFragmentTemplateParameterId,
                    out CredentialFragmentTemplateParameter? defaultParameter) &&
                !string.Equals(defaultParameter.Value, overrideParameter.Value, StringComparison.Ordinal))
            .Select(overrideParameter => new
            {
                Name = defaultParameters[overrideParameter.CredentialFragmentTemplateParameterId].Name,
                Value = overrideParameter.Value
            })
            .OrderBy(p => p.Name, StringComparer.Ordinal)
            .ThenBy(p => p.Value, StringComparer.Ordinal)
            .ToArray();

        // A template with no effective override returns null instead of the hash of an empty
        // array, so it reads as the plain fragment template.
        if (pairs.Length == 0)
        {
            return null;
        }

        string serialized = JsonSerializer.Serialize(pairs);
        using SHA256 sha256 = SHA256.Create();
        // Produces 64 lowercase hex characters, which are the 32 bytes of the SHA-256 digest of
        // the serialized JSON pairs.
        return BitConverter.ToString(sha256.ComputeHash(Encoding.UTF8.GetBytes(serialized))).Replace("-", string.Empty)
            .ToLowerInvariant();
    }

    /// <summary>
    /// Clones the credential Template fragment template.
    /// </summary>
    /// <returns>Cloned credential template fragment template.</returns>
    public object Clone()
    {
        // Id is not copied and stays the default Guid. The parent template reference is also left
        // for the caller to set.
        return new CredentialTemplateFragmentTemplate()
        {
            CredentialTemplateId = CredentialTemplateId,
            FragmentTemplateId = FragmentTemplateId,
            Parameters = Parameters.Select(p => (CredentialTemplateFragmentTemplateParameter)p.Clone()).ToList(),
            Priority = Priority,
            LastUpdate = DateTime.UtcNow
        };
    }
}
