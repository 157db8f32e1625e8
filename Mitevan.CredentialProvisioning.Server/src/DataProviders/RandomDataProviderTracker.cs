/*
 * Random provider tracker that adds a nullable GeneratedNumber, which stays null until a value is
 * assigned.
 */
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.DataProviders
{
    public class RandomDataProviderTracker : CredentialDataProviderTracker
    {
        public ulong? GeneratedNumber { get; set; }
    }
}
