namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
///     Dynamic match type for template or device resources.
///     The best match will be used.
/// </summary>
public enum DynamicMatchType
{
    /// <summary>
    ///     Match by resource ID. Priority is low.
    /// </summary>
    ById,

    /// <summary>
    ///     Match by resource name. Priority is medium.
    /// </summary>
    ByName,

    /// <summary>
    ///     Match by resource tag. Priority is high.
    /// </summary>
    ByTag
}
