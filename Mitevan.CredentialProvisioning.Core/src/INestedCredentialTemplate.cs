namespace Mitevan.CredentialProvisioning.Core.Models;

/// <summary>
/// A template object that refers to another credential template through an optional foreign key.
/// </summary>
public interface INestedCredentialTemplate : ICrudObject
{
    /// <summary>
    ///     Unique identifier of the foreign <see cref="CredentialTemplate" />.
    /// </summary>
    public Guid? CredentialTemplateId { get; set; }

    /// <summary>
    ///     Foreign <see cref="CredentialTemplate" />.
    /// </summary>
    public CredentialTemplate? CredentialTemplate { get; set; }
}
