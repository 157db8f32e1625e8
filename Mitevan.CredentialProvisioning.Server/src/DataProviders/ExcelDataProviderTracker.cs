/*
 * Excel provider tracker that adds an integer Index to the inherited state.
 */
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.DataProviders
{
    public class ExcelDataProviderTracker : CredentialDataProviderTracker
    {
        public int Index { get; set; }
    }
}
