/*
 * Response carrying a credential fragment together with a string naming its fragment type.
 */
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Contracts.Models;

public class CredentialFragmentResponse
{
    public CredentialFragment Fragment { get; set; }

    public string FragmentType { get; set; }
}
