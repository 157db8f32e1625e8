/*
 * Supplies one random number per credential. CreateTracker draws the number and stores it on a
 * RandomDataProviderTracker, and Execute later writes it into the credential's GeneratedNumber
 * field. The draw runs under the base class lock. Without AllowDuplicate, CreateTracker collects
 * the numbers this provider has already used, both saved in the database and only added to the
 * context, and redraws until it gets a free one. Execute writes nothing on a dry run or when the
 * tracker holds no number.
 */
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Core.Models.DataProvider;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.DataProviders;
using Mitevan.CredentialProvisioning.Server.Shared.Services;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Draws one random number per credential in [Start, Stop) (a Stop of 0 means no upper bound) and
/// keeps it on the credential's tracker. Without AllowDuplicate a number already drawn for another
/// credential of the provider is drawn again.
/// </summary>
public class RandomDataProviderExecutionService(
    RandomDataProvider provider,
    ICredentialService credService,
    ILogger logger,
    CredentialProvisioningContext dbContext) : CredentialDataProviderExecutionService<RandomDataProvider>(provider, credService, logger)
{
    /// <summary>
    /// This single field name is both reported by GetFieldNames and written by Execute.
    /// </summary>
    private const string FIELD_NUMBER = "GeneratedNumber";

    private readonly CredentialProvisioningContext _dbContext = dbContext;

    public override Task<string[]> GetFieldNames() => Task.FromResult(new[] { FIELD_NUMBER });

    public override CredentialDataProviderTracker CreateTracker()
    {
        // The lock covers reading the used numbers and drawing. The finally block releases it even
        // when the provider is exhausted and throws.
        AcquireLock();
        try
        {
            var random = Random.Shared;
            // When duplicates are allowed, this first draw is kept as is.
            var number = random.NextULong(_provider.Start, _provider.Stop);
            if (!_provider.AllowDuplicate)
            {
                // This is the count of possible numbers, with ulong.MaxValue as the upper end when
                // Stop is 0. For example, Start 10 and Stop 20 give 10, so once ten distinct
                // numbers are used the method throws instead of looping forever.
                var range = (_provider.Stop == 0 ? ulong.MaxValue : _provider.Stop) - _provider.Start;
                var used = GetGeneratedNumbers();
                if ((ulong)used.Count >= range)
                {
                    throw new Exception("The random data provider has no unused number left.");
                }
                // Redraws until a free number comes up, so the expected number of draws grows as
                // the range fills. For example, with 9 of 10 numbers used it takes ten draws on
                // average.
                while (used.Contains(number))
                {
                    number = random.NextULong(_provider.Start, _provider.Stop);
                }
            }

            return new RandomDataProviderTracker
            {
                DataProvider = _provider,
                DataProviderId = _provider.Id,
                GeneratedNumber = number
            };
        }
        finally
        {
            ReleaseLock();
        }
    }

    public override async Task Execute(CredentialDataProviderTracker tracker, bool runDry = false)
    {
        // Trackers of another type, a tracker without a number, and dry runs write nothing.
        if (tracker is RandomDataProviderTracker t && t.GeneratedNumber.HasValue && !runDry)
        {
            await SetToCredentialValues(tracker, FIELD_NUMBER, t.GeneratedNumber.Value);
        }
    }

    /// <summary>
    /// The numbers of the provider's stored trackers and of those added but not yet saved.
    /// </summary>
    private HashSet<ulong> GetGeneratedNumbers()
    {
        // This query runs against the database and sees only saved trackers.
        var stored = _dbContext.CredentialDataProviderTrackers.OfType<RandomDataProviderTracker>()
            .Where(t => t.DataProviderId == _provider.Id && t.GeneratedNumber != null)
            .Select(t => t.GeneratedNumber!.Value)
            .ToList();
        // Local holds the trackers this context tracks, including ones added but not yet saved, so
        // numbers handed out earlier in the same unit of work also count.
        var pending = _dbContext.CredentialDataProviderTrackers.Local.OfType<RandomDataProviderTracker>()
            .Where(t => t.DataProviderId == _provider.Id && t.GeneratedNumber != null)
            .Select(t => t.GeneratedNumber!.Value);
        // A number found in both lists appears once in the set, so Count is the number of distinct
        // used numbers, which is what the range check needs.
        return [.. stored, .. pending];
    }
}
