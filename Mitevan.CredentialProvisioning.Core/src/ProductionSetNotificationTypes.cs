/*
 * Concrete notification kinds whose DISCRIMINATOR values name them in JSON. The REST kind also
 * carries a request configuration, which starts as a default instance.
 */
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;

namespace Mitevan.CredentialProvisioning.Core.Models;

public sealed class EmailProductionSetNotification : ProductionSetNotification
{
    public const string DISCRIMINATOR = "email";
}

public sealed class RestProductionSetNotification : ProductionSetNotification
{
    public const string DISCRIMINATOR = "rest";

    public RestApiRequestConfiguration Request { get; set; } = new();
}
