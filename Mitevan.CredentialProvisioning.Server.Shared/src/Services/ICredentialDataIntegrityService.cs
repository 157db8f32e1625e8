/*
 * Reports whether signing is enabled and signs either raw bytes or a credential.
 */
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

public interface ICredentialDataIntegrityService
{
    bool IsEnabled();
    byte[] Sign(byte[] data);
    string Sign(CredentialBase credential);
}
