/*
 * Declares a distinct tracker type that adds nothing to CredentialDataProviderTracker.
 */
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.DataProviders
{
    public class SoapApiDataProviderTracker : CredentialDataProviderTracker
    {

    }
}
