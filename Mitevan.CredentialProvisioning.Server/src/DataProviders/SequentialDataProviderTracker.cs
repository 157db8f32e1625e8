/*
 * Sequential provider tracker that adds an unsigned Index to the inherited state.
 */
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.DataProviders
{
    public class SequentialDataProviderTracker : CredentialDataProviderTracker
    {
        public ulong Index { get; set; }
    }
}
