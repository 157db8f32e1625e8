/*
 * Hands out consecutive numbers for a sequential data provider and writes them into credentials as
 * the GeneratedId field. Under the base class lock, CreateTracker first resets the provider when
 * the configured period has rolled over or the limit was passed. It then reserves the current
 * index by post-incrementing LatestIndex and records LatestDate. Execute later turns a tracker's
 * index into Start + index × Step and stores it, failing once that number exceeds Stop.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.DataProviders;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.Extensions.Logging;
using DataProvider = Mitevan.CredentialProvisioning.Core.Models.DataProvider;

namespace Mitevan.CredentialProvisioning.Server.Services;

#pragma warning disable CS1591 // XML documentation comment missing


public class SequentialDataProviderExecutionService(DataProvider.SequentialDataProvider provider, ICredentialService credService, ILogger logger) : CredentialDataProviderExecutionService<DataProvider.SequentialDataProvider>(provider, credService, logger)
{
    private const string FIELD_GENID = "GeneratedId";

    /// <summary>
    /// GeneratedId is the only field this provider fills.
    /// </summary>
    public override Task<string[]> GetFieldNames() => Task.FromResult(new string[] { FIELD_GENID });

    public override CredentialDataProviderTracker CreateTracker()
    {
        // The lock covers the reset check, the index reservation and the date update, so
        // concurrent callers do not read the same LatestIndex.
        AcquireLock();

        // UTC is used both for the comparison and for the stored LatestDate, so periods roll over
        // at UTC boundaries.
        var date = DateTime.UtcNow;

        if (_provider.ResetStrategy == DataProvider.SequentialResetStrategy.PerYear)
        {
            if (_provider.LatestDate.Year != date.Year)
            {
                _provider.Reset();
                _logger.LogInformation("Sequential data provider index set to 0 on PerYear reset strategy.");
            }
        }

        if (_provider.ResetStrategy == DataProvider.SequentialResetStrategy.PerMonth)
        {
            if (_provider.LatestDate.Year != date.Year || _provider.LatestDate.Month != date.Month)
            {
                _provider.Reset();
                _logger.LogInformation("Sequential data provider index set to 0 on PerMonth reset strategy.");
            }
        }

        if (_provider.ResetStrategy == DataProvider.SequentialResetStrategy.PerDay)
        {
            if (_provider.LatestDate.Year != date.Year || _provider.LatestDate.DayOfYear != date.DayOfYear)
            {
                _provider.Reset();
                _logger.LogInformation("Sequential data provider index set to 0 on PerDay reset strategy.");
            }
        }

        if (_provider.ResetStrategy == DataProvider.SequentialResetStrategy.PerHour)
        {
            // Year, day of year and hour together identify an hour, so the counter restarts on the
            // first call in each new UTC hour.
            if (_provider.LatestDate.Year != date.Year || _provider.LatestDate.DayOfYear != date.DayOfYear || _provider.LatestDate.Hour != date.Hour)
            {
                _provider.Reset();
                _logger.LogInformation("Sequential data provider index set to 0 on PerHour reset strategy.");
            }
        }

        // OnLimit applies only when Stop is positive, and it checks the number the pending index
        // would produce. For example, with Start 1, Step 1 and Stop 100, a LatestIndex of 100
        // gives 101, so the provider is reset before this call takes its index.
        if (_provider.ResetStrategy == DataProvider.SequentialResetStrategy.OnLimit && _provider.Stop > 0)
        {
            var number = GetNumber(_provider.LatestIndex);

            // Limit reached, resetting at 0.
            if (number > _provider.Stop)
            {
                _provider.Reset();
                _logger.LogInformation("Sequential data provider index set to 0 on OnLimit reset strategy.");
            }
        }

        // The post-increment gives the tracker the current index and leaves the provider holding
        // the next one.
        var tracker = new SequentialDataProviderTracker
        {
            DataProvider = _provider,
            DataProviderId = _provider.Id,
            Index = _provider.LatestIndex++
        };

        _provider.LatestDate = date;

        ReleaseLock();

        return tracker;
    }

    public override async Task Execute(CredentialDataProviderTracker tracker, bool runDry = false)
    {
        if (tracker is SequentialDataProviderTracker t)
        {
            // Stop 0 means no limit. Without an OnLimit reset, an index past the end throws here;
            // for example, Start 1, Step 1 and Stop 100 fail from index 100 onward. A dry run
            // checks the limit but writes nothing.
            var number = GetNumber(t.Index);

            if (_provider.Stop == 0 || number <= _provider.Stop)
            {
                if (!runDry)
                    await SetToCredentialValues(tracker, FIELD_GENID, number);
            }
            else
                throw new Exception("The sequential data provider reached the end.");
        }
    }

    /// <summary>
    /// Start plus index times Step, e.g. Start 1000, Step 5 and index 3 give 1015.
    /// </summary>
    protected ulong GetNumber(ulong index) => _provider.Start + index * _provider.Step;
}
#pragma warning restore CS1591 // XML documentation comment missing
