/*
 * Edit model for the date and time provider. Check writes the UTC flag, both formats and the
 * day-of-year flag onto a DateTimeDataProvider, creating one if none is passed. Load reads the
 * same four values back after the base load.
 */
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Core.Properties;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;

public class DateTimeDataProviderViewModel() : CredentialDataProviderViewModel()
{
  [Display(Name = nameof(UseUTC), ResourceType = typeof(Resources))]
  public bool UseUTC { get; set; }

  /// <summary>
  /// Defaults to "ddMMyyyy"; read as a .NET custom format, that is a two-digit day, a two-digit
  /// month and a four-digit year with no separators.
  /// </summary>
  [Display(Name = "DateTimeFormat1", ResourceType = typeof(Resources))]
  public string? Format1 { get; set; } = "ddMMyyyy";

  [Display(Name = nameof(AddDaysOfYear), ResourceType = typeof(Resources))]
  public bool AddDaysOfYear { get; set; }

  [Display(Name = "DateTimeFormat2", ResourceType = typeof(Resources))]
  public string? Format2 { get; set; }

  /// <inheritdoc cref="CredentialDataProviderViewModel.Type"/>
  public override string Type => "Date / Time";

  /// <inheritdoc/>
  public override CredentialDataProvider Check(CredentialDataProvider? provider = null)
  {
    provider ??= new DateTimeDataProvider();
    // Other provider types skip the copy and go straight to the base check.
    if (provider is DateTimeDataProvider dateTime)
    {
      dateTime.UseUTC = UseUTC;
      dateTime.Format1 = Format1;
      dateTime.AddDaysOfYear = AddDaysOfYear;
      dateTime.Format2 = Format2;
    }
    return base.Check(provider);
  }

  /// <inheritdoc/>
  public override void Load(CredentialDataProvider provider)
  {
    base.Load(provider);
    if (provider is DateTimeDataProvider dateTime)
    {
      UseUTC = dateTime.UseUTC;
      Format1 = dateTime.Format1;
      AddDaysOfYear = dateTime.AddDaysOfYear;
      Format2 = dateTime.Format2;
    }
  }
}
