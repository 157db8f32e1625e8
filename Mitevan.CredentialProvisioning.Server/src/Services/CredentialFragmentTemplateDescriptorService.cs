/*
 * Base class for descriptor services that build a fragment template's data fields; UseKeys stays
 * false unless a subclass overrides it.
 */
using Mitevan.CredentialProvisioning.Core.Models;

namespace Mitevan.CredentialProvisioning.Server.Services;

public abstract class CredentialFragmentTemplateDescriptorService
{
    public abstract CredentialDataField[] GenerateFields(CredentialFragmentTemplate template);

    public virtual bool UseKeys { get { return false; } }
}
