/*
 * Edit model for a database data provider. Check copies the driver, connection string, query,
 * execution type, record setting, failure flag and parameter count onto a DatabaseDataProvider,
 * then hands it to the base check. Load reverses this after the base load. Drivers and
 * ExecutionTypes offer every enum value as a dropdown choice, so the form and the stored provider
 * share the same set of fields in both directions.
 */
using System.ComponentModel.DataAnnotations;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Core.Properties;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mitevan.CredentialProvisioning.Server.Areas.CredentialTemplate.ViewModels;

public class DatabaseDataProviderViewModel() : CredentialDataProviderViewModel()
{
  [Display(Name = "DatabaseDriver", ResourceType = typeof(Resources))]
  public DatabaseDataProviderDriver Driver { get; set; }

  [Display(Name = nameof(ConnectionString), ResourceType = typeof(Resources))]
  public string? ConnectionString { get; set; }

  [Display(Name = nameof(Query), ResourceType = typeof(Resources))]
  public string? Query { get; set; }

  [Display(Name = nameof(ExecutionType), ResourceType = typeof(Resources))]
  public DatabaseDataProviderExecutionType ExecutionType { get; set; }

  /// <summary>
  /// Nullable, so leaving this field empty stores no value instead of zero.
  /// </summary>
  [Display(Name = nameof(AlwaysRecord), ResourceType = typeof(Resources))]
  public ulong? AlwaysRecord { get; set; }

  [Display(Name = nameof(FailIfNoDataRetrieved), ResourceType = typeof(Resources))]
  public bool FailIfNoDataRetrieved { get; set; }

  [Display(Name = nameof(Parameters), ResourceType = typeof(Resources))]
  public uint Parameters { get; set; }

  public SelectList? Drivers { get; set; } = new(Enum.GetValues<DatabaseDataProviderDriver>());

  public SelectList? ExecutionTypes { get; set; } = new(Enum.GetValues<DatabaseDataProviderExecutionType>());


  /// <inheritdoc cref="CredentialDataProviderViewModel.Type"/>
  public override string Type => "Database";

  /// <inheritdoc/>
  public override CredentialDataProvider Check(CredentialDataProvider? provider = null)
  {
    // A new DatabaseDataProvider is used when the caller passes none. Its fields are filled before
    // base.Check runs, so the base check sees the submitted values.
    provider ??= new DatabaseDataProvider();
    if (provider is DatabaseDataProvider databaseDataProvider)
    {
      databaseDataProvider.Driver = Driver;
      databaseDataProvider.ConnectionString = ConnectionString;
      databaseDataProvider.Query = Query;
      databaseDataProvider.ExecutionType = ExecutionType;
      databaseDataProvider.AlwaysRecord = AlwaysRecord;
      databaseDataProvider.FailIfNoDataRetrieved = FailIfNoDataRetrieved;
      databaseDataProvider.Parameters = Parameters;
    }
    return base.Check(provider);
  }

  /// <inheritdoc/>
  public override void Load(CredentialDataProvider provider)
  {
    base.Load(provider);
    // Only a DatabaseDataProvider has its settings copied back; any other provider leaves the
    // driver, query and the other fields at their current values.
    if (provider is DatabaseDataProvider databaseDataProvider)
    {
      Driver = databaseDataProvider.Driver;
      ConnectionString = databaseDataProvider.ConnectionString;
      Query = databaseDataProvider.Query;
      ExecutionType = databaseDataProvider.ExecutionType;
      AlwaysRecord = databaseDataProvider.AlwaysRecord;
      FailIfNoDataRetrieved = databaseDataProvider.FailIfNoDataRetrieved;
      Parameters = databaseDataProvider.Parameters;
    }
  }
}
