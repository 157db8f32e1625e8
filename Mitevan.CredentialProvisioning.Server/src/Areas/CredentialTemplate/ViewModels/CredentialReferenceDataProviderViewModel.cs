/*
 * Edit model for a credential reference provider, which has no settings of its own. Check creates
 * a new CredentialReferenceDataProvider when none is passed and hands it to the base check. Load
 * only delegates to the base.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;

public class CredentialReferenceDataProviderViewModel() : CredentialDataProviderViewModel()
{
  /// <inheritdoc cref="CredentialDataProviderViewModel.Type"/>
  public override string Type => "Credential Reference";

  /// <inheritdoc/>
  public override CredentialDataProvider Check(CredentialDataProvider? provider = null)
  {
    provider ??= new CredentialReferenceDataProvider();
    return base.Check(provider);
  }

  /// <inheritdoc/>
  public override void Load(CredentialDataProvider provider)
  {
    base.Load(provider);
  }
}
