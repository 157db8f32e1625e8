namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
///     Defines all the potential trigger for a data provider executions.
/// </summary>
public enum DataProviderExecutionTrigger
{
    /// <summary>
    /// Indicates that a credential was allocated.
    /// </summary>
    CredentialAllocated,

    /// <summary>
    ///     Indicates that the credential has missing or invalid data. This trigger is more triggered
    ///     to conjunction with <see cref="CredentialDataProvider.OnError" />.
    /// </summary>
    CredentialProductionFailed,

    /// <summary>
    ///     Indicates that the credential has complete or valid data. This trigger is more triggered
    ///     to conjunction with <see cref="CredentialDataProvider.OnSuccess" />.
    /// </summary>
    CredentialProductionSucceeded,

    /// <summary>
    ///     Indicates that the production record was prepared for the credential data to be filled. This trigger is more
    ///     triggered to conjunction with <see cref="CredentialDataProvider.ExecuteIf" />.
    /// </summary>
    FragmentProductionPrepared,

    /// <summary>
    ///     Indicates that the credential has missing or invalid data. This trigger is more triggered
    ///     to conjunction with <see cref="CredentialDataProvider.OnError" />.
    /// </summary>
    FragmentProductionFailed,

    /// <summary>
    ///     Indicates that the credential has complete or valid data. This trigger is more triggered
    ///     to conjunction with <see cref="CredentialDataProvider.OnSuccess" />.
    /// </summary>
    FragmentProductionSucceeded,

    /// <summary>
    ///     Indicates that the data was updated but the credential is still in progress. This trigger is more triggered
    ///     to conjunction with <see cref="CredentialDataProvider.ExecuteIf" />.
    /// </summary>
    DataFieldUpdated,

    /// <summary>
    ///     Indicates that the credential is queued.
    /// </summary>
    CredentialQueued,

    // The names below are the same triggers as the server fires them.
    OnCreate = CredentialAllocated,
    PostCredentialNotProduced = CredentialProductionFailed,
    PostCredentialProduced = CredentialProductionSucceeded,
    PostFragmentNotProduced = FragmentProductionFailed,
    PostFragmentProduced = FragmentProductionSucceeded,
    OnRecordChanged = DataFieldUpdated,
    OnCredentialStatusChanged = CredentialQueued
}
