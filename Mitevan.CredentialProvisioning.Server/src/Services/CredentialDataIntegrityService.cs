using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Settings;
using Mitevan.CredentialProvisioning.Server.Shared;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.Extensions.Options;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Service that provides file, stream and memory data integrity through signature.
/// </summary>
public class CredentialDataIntegrityService : WorkerCredentialDataIntegrity, ICredentialDataIntegrityService
{
    protected readonly ILogger<CredentialDataIntegrityService> _logger;
    protected readonly IOptions<CredentialDataIntegritySettings> _integritySettings;

    /// <summary>
    /// Populates a new instance of the <see cref="CredentialDataIntegrityService"/> class.
    /// </summary>
    public CredentialDataIntegrityService(ILogger<CredentialDataIntegrityService> logger, IOptions<CredentialDataIntegritySettings> integritySettings)
    {
        _logger = logger;
        _integritySettings = integritySettings;

        // Keys are loaded only when signing is enabled. An empty key setting leaves that key
        // unloaded rather than failing construction.
        if (_integritySettings.Value.Enabled)
        {
            var privateKey = _integritySettings.Value.GetPrivateKey();
            if (!string.IsNullOrEmpty(privateKey))
            {
                LoadPrivateKey(privateKey);
            }

            // A private key holds its public key; importing the public key after it would leave
            // a key that cannot sign.
            var publicKey = _integritySettings.Value.GetPublicKey();
            if (string.IsNullOrEmpty(privateKey) && !string.IsNullOrEmpty(publicKey))
            {
                LoadPublicKey(publicKey);
            }
        }
    }

    /// <inheritdoc/>
    public override bool IsEnabled()
    {
        // Both must hold: the setting is on and the base has what it needs, which presumably means
        // a loaded key.
        return _integritySettings.Value.Enabled && base.IsEnabled();
    }

    /// <inheritdoc/>
    public new string? Sign(CredentialBase credential)
    {
        // When disabled this returns null instead of a signature, so callers must accept an
        // unsigned credential.
        if (!_integritySettings.Value.Enabled)
        {
            return null;
        }

        return base.Sign(WorkerCredentialBase.FromServerCredential(credential));
    }

    /// <inheritdoc/>
    byte[] ICredentialDataIntegrityService.Sign(byte[] data)
    {
        // Unlike the credential overload, this one does not check the Enabled setting before
        // signing.
        return base.Sign(data);
    }
}
