/*
 * REST API provider tracker that adds nothing to the inherited tracker state.
 */
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.DataProviders
{
    public class RestApiDataProviderTracker : CredentialDataProviderTracker
    {
    }
}
