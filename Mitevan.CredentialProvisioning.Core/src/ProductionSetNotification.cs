/*
 * Base for notifications sent about a production set, serialized as polymorphic JSON with one
 * discriminator per delivery kind. By default a notification covers the Completed and Failed
 * provisioning states and carries an empty header dictionary.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Mitevan.CredentialProvisioning.Core.Models;

[JsonPolymorphic(IgnoreUnrecognizedTypeDiscriminators = false, UnknownDerivedTypeHandling = JsonUnknownDerivedTypeHandling.FailSerialization)]
[JsonDerivedType(typeof(EmailProductionSetNotification), EmailProductionSetNotification.DISCRIMINATOR)]
[JsonDerivedType(typeof(RestProductionSetNotification), RestProductionSetNotification.DISCRIMINATOR)]
public abstract class ProductionSetNotification
{
    /// <summary>
    /// Excluded from JSON, so each deserialized notification gets a fresh random Id.
    /// </summary>
    [JsonIgnore]
    public Guid Id { get; set; } = Guid.NewGuid();

    public ProvisioningState[] States { get; set; } =
    [
        ProvisioningState.Completed,
        ProvisioningState.Failed,
    ];
    protected ProductionSetNotification()
    {
        States =
        [
            ProvisioningState.Completed,
            ProvisioningState.Failed,
        ];
    }

    /// <summary>
    /// Headers sent with the notification, by name.
    /// </summary>
    public Dictionary<string, string> Headers { get; set; } = new();

    /// <summary>
    /// The owning set and its key are excluded from JSON, so they stay at their defaults after
    /// deserialization.
    /// </summary>
    [JsonIgnore]
    public Guid ProductionSetId { get; set; }

    [JsonIgnore]
    public ProductionSet ProductionSet { get; set; }
}
