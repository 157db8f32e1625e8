namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
///     Defines how the production status of a credential is handled when its production finishes.
/// </summary>
public enum CompletionStrategy
{
    /// <summary>
    ///     Calculate the provisioning status from its composing token states.
    /// </summary>
    Default,

    /// <summary>
    ///     Never update the provisioning status. It stays to processing.
    /// </summary>
    Never,

    /// <summary>
    ///     Complete the provisioning status once an action was performed on the credential.
    /// </summary>
    PassIfActionPerformed,

    // The names below are the same strategies as the client names them.
    PassIfAllProduced = Default,
    DoNotComplete = Never
}
