using System.Globalization;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.DataProviders;
using Mitevan.CredentialProvisioning.Server.Shared.Services;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Gives the current date and time (UTC with UseUTC, local otherwise) in Format1, or in Format2
/// when Format1 is not a valid format; AddDaysOfYear appends the day of the year on three digits
/// (e.g. "yy" gives "24065" on 5 March 2024).
/// </summary>
public class DateTimeDataProviderExecutionService(DateTimeDataProvider provider, ICredentialService credService, ILogger logger)
    : CredentialDataProviderExecutionService<DateTimeDataProvider>(provider, credService, logger)
{
    private const string FIELD_DATETIME = "DateTime";

    public override Task<string[]> GetFieldNames() => Task.FromResult(new[] { FIELD_DATETIME });

    public override CredentialDataProviderTracker CreateTracker() => new DateTimeDataProviderTracker
    {
        DataProvider = _provider,
        DataProviderId = _provider.Id
    };

    public override async Task Execute(CredentialDataProviderTracker tracker, bool runDry = false)
    {
        if (tracker is DateTimeDataProviderTracker)
        {
            var now = _provider.UseUTC ? DateTime.UtcNow : DateTime.Now;
            var value = Format(now);
            if (!runDry)
            {
                await SetToCredentialValues(tracker, FIELD_DATETIME, value);
            }
        }
    }

    private string Format(DateTime date)
    {
        string value;
        try
        {
            value = date.ToString(_provider.Format1, CultureInfo.InvariantCulture);
        }
        catch (FormatException) when (!string.IsNullOrEmpty(_provider.Format2))
        {
            value = date.ToString(_provider.Format2, CultureInfo.InvariantCulture);
        }

        if (_provider.AddDaysOfYear)
        {
            value += date.DayOfYear.ToString("000", CultureInfo.InvariantCulture);
        }
        return value;
    }
}
