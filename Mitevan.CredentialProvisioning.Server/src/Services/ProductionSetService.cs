#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared.Models;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
namespace Mitevan.CredentialProvisioning.Server.Services;

public class ProductionSetService : OwnedCrudService<ProductionSet>,
                                    IProductionSetService
{
    public ProductionSetService(ILogger<ProductionSetService> logger,
                                CredentialProvisioningContext dbContext)
        : base(logger, dbContext.ProductionSets, dbContext)
    {
    }

    /// <summary>
    /// Aggregate credential counters for multiple production sets in a single round-trip.
    /// </summary>
    public async Task<IDictionary<Guid, ProductionSetCounts>> GetCredentialCounts(IEnumerable<Guid> prodsetIds)
    {
        // Duplicate ids are removed before the query. Ids with no matching production set are
        // simply absent from the result.
        var ids = prodsetIds.Distinct().ToArray();
        var counters = await _dbContext.ProductionSets
            .Where(ps => ids.Contains(ps.Id))
            .Select(ps => new
            {
                ps.Id,
                Total = ps.Credentials.Count(),
                Completed = ps.Credentials.Count(c => c.State == ProvisioningState.Received),
                Failed = ps.Credentials.Count(c => c.State == ProvisioningState.Failure)
            })
            .ToDictionaryAsync(x => x.Id, x => new ProductionSetCounts
            {
                ProductionSetId = x.Id,
                Total = x.Total,
                Completed = x.Completed,
                Failed = x.Failed
            });
        // The result is returned as a new plain Dictionary built from the query result.
        return counters.ToDictionary(kv => kv.Key, kv => kv.Value);
    }

    /// <summary>
    /// Count credentials grouped by provisioning state for a single production set.
    /// States with no credential are absent from the returned dictionary.
    /// </summary>
    public async Task<IDictionary<ProvisioningState, int>> GetStateCounts(Guid prodsetId)
    {
        // Membership goes through the credential's ProductionSets collection, so a credential
        // shared by several sets counts in each of them.
        var rows = await _dbContext.Credentials
            .Where(c => c.ProductionSets.Any(ps => ps.Id == prodsetId))
            .GroupBy(c => c.State)
            .Select(g => new { State = g.Key, Count = g.Count() })
            .ToListAsync();
        return rows.ToDictionary(x => x.State, x => x.Count);
    }

    /// <summary>
    /// Count boolean-flag credentials (Locked / Initialized / Reviewed) for a production set.
    /// </summary>
    public async Task<(int locked, int initialized, int reviewed)> GetFlagCounts(Guid prodsetId)
    {
        // These are three separate queries, so the counts may reflect slightly different moments
        // if credentials change in between.
        var locked = await _dbContext.Credentials
            .Where(c => c.ProductionSets.Any(ps => ps.Id == prodsetId) && c.Locked)
            .CountAsync();
        var initialized = await _dbContext.Credentials
            .Where(c => c.ProductionSets.Any(ps => ps.Id == prodsetId) && c.Initialized)
            .CountAsync();
        var reviewed = await _dbContext.Credentials
            .Where(c => c.ProductionSets.Any(ps => ps.Id == prodsetId) && c.Reviewed)
            .CountAsync();
        return (locked, initialized, reviewed);
    }

    /// <summary>
    /// Builds a progress time series for a production set: from the production set creation date to the
    /// most recent credential state update, split into <paramref name="pointCount"/> evenly spaced
    /// samples, each one counting how many credentials had reached the "received"/"failure" state at or
    /// before it. The sample points are snapped to a minute/hour/day/month/year boundary so the
    /// chart X axis stays readable.
    /// </summary>
    public async Task<ProductionSetProgressSeries> GetProgressSeries(Guid prodsetId, int pointCount)
    {
        var prodset = await Get(prodsetId, false);
        var series = new ProductionSetProgressSeries();
        if (prodset == null) return series;

        var start = prodset.CreationDate;
        // Project the credentials to a small anonymous type before materializing: only ids,
        // states and dates are needed.
        var credentials = await _dbContext.Credentials
            .Where(c => c.ProductionSets.Any(ps => ps.Id == prodsetId))
            .Select(c => new { c.Id, c.State, c.LastUpdate })
            .ToListAsync();
        // With no credentials, the series runs from creation to the current time and every count
        // is zero.
        var end = credentials.Any() ? credentials.Max(c => c.LastUpdate) : DateTime.UtcNow;

        var span = end - start;
        // The span picks the bucket size: three years or more gives Year, 90 days Month, 2 days
        // Day, 2 hours Hour, and anything shorter Minute. For example, a 100-day span gives Month.
        var granularity = span.TotalDays >= 365 * 3 ? Granularity.Year
                        : span.TotalDays >= 90     ? Granularity.Month
                        : span.TotalDays >= 2      ? Granularity.Day
                        : span.TotalHours >= 2     ? Granularity.Hour
                        : Granularity.Minute;

        var dates = new DateTime[pointCount];
        if (pointCount <= 1 || start == end)
        {
            dates[0] = start;
            for (var i = 1; i < pointCount; i++) dates[i] = end;
        }
        else
        {
            for (var i = 0; i < pointCount; i++)
            {
                var fraction = (double)i / (pointCount - 1);
                // Worked example: a start at 00:00, an end at 10:00 and five points give raw times
                // 00:00, 02:30, 05:00, 07:30 and 10:00. A 10-hour span selects Hour, so these snap
                // to 00:00, 02:00, 05:00 and 07:00, and the last point is then replaced by 10:00.
                var raw = start + TimeSpan.FromTicks((long)((end - start).Ticks * fraction));
                var date = granularity switch
                {
                    Granularity.Year   => new DateTime(raw.Year, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                    Granularity.Month  => new DateTime(raw.Year, raw.Month, 1, 0, 0, 0, DateTimeKind.Utc),
                    Granularity.Day    => raw.Date,
                    Granularity.Hour   => new DateTime(raw.Year, raw.Month, raw.Day, raw.Hour, 0, 0, DateTimeKind.Utc),
                    _                  => new DateTime(raw.Year, raw.Month, raw.Day, raw.Hour, raw.Minute, 0, DateTimeKind.Utc),
                };
                // Ensure strictly increasing points (avoids a flat chart when everything falls in the same bucket).
                if (i > 0 && date <= dates[i - 1]) date = dates[i - 1].AddMinutes(1);
                dates[i] = date;
            }
            // The last point is set to the exact latest update, after snapping, so the final
            // sample counts every credential that is done.
            dates[pointCount - 1] = end;
        }

        var successCounts = new int[pointCount];
        var failureCounts = new int[pointCount];
        for (var i = 0; i < pointCount; i++)
        {
            var date = dates[i];
            // A credential counts only by its current state and its LastUpdate, so one that
            // reached Received and later changed state is not counted at any point. Each sample
            // rescans the list, so the cost is points times credentials.
            successCounts[i] = credentials.Count(c => c.State == ProvisioningState.Received && c.LastUpdate <= date);
            failureCounts[i] = credentials.Count(c => c.State == ProvisioningState.Failure  && c.LastUpdate <= date);
        }
        var combinedCounts = new int[pointCount];
        for (var i = 0; i < pointCount; i++) combinedCounts[i] = successCounts[i] + failureCounts[i];

        series.Dates = dates;
        series.SuccessCounts = successCounts;
        series.FailureCounts = failureCounts;
        series.CombinedCounts = combinedCounts;
        // Hour and Minute share one format because minute buckets also need the hour shown.
        series.DateFormat = granularity switch
        {
            Granularity.Year   => "yyyy",
            Granularity.Month  => "MMM yyyy",
            Granularity.Day    => "MM-dd",
            Granularity.Hour   => "MM-dd HH:mm",
            _                  => "MM-dd HH:mm",
        };
        return series;
    }

    public Task<ProductionSet?> Get(Guid prodsetId,
                               bool withCredentials,
                               bool withProdTokens = false,
                               bool withOwner = false)
    {
        IQueryable<ProductionSet> query = _dbSet
            .Include(productionSet => productionSet.Notifications);

        if (withCredentials)
        {
            // Fragments are loaded together with the credentials, with their template links (the
            // fragments' template ids are read through them).
            query = query.Include(t => t.Credentials).ThenInclude(c => c.Fragments).ThenInclude(f => f.FragmentTemplateLink);
        }
        if (withProdTokens)
        {
            query = query.Include(t => t.ProductionTokens);
        }
        if (withOwner)
        {
            query = query.Include(t => t.Owner).Include(t=>t.Owner.TeamMembers);
        }
        return query.FirstOrDefaultAsync(u => u.Id == prodsetId);
    }

    public override async Task Update(ProductionSet obj)
    {
        // A notification id may appear only once in the set. Duplicates are rejected before
        // anything is saved.
        if (obj.Notifications.Select(n => n.Id).ToHashSet().Count() != obj.Notifications.Count())
        {
            throw new DuplicateIdException("Duplicated notification Id.");
        }

        // A notification with no row yet (a new one has its id already) is inserted.
        foreach (ProductionSetNotification notif in obj.Notifications)
        {
            if (await _dbContext.Set<ProductionSetNotification>().Where(n => n.Id == notif.Id).CountAsync() == 0)
                _dbContext.Entry(notif).State = EntityState.Added;
        }

        await base.Update(obj);
    }

    public override Task<ProductionSet?> Get(Guid objId)
    {
        return this._dbSet.Include(productionSet => productionSet.Notifications)
            .SingleOrDefaultAsync(productionSet => productionSet.Id == objId);
    }

    public async Task<Guid?> Clone(Guid prodsetId)
    {
        // This overload loads notifications only, so credentials are not loaded on the source.
        var obj = await Get(prodsetId);
        if (obj == null)
            return null;
        var clone = obj.Clone() as ProductionSet;
        // The id is cleared so the copy does not carry the source's key.
        clone!.Id = Guid.Empty;
        clone.Name = "Copy of " + clone.Name;
        await Create(clone);
        await _dbContext.SaveChangesAsync();
        return clone.Id;
    }

    /// <summary>
    /// Find the "next" credential to process in a production set.
    /// Usually, it is the next credential from the one given in parameter.
    /// However, we might include the given credential in the result if `included` is true.
    /// Finally, if the `credId` is NULL, it might find the first credential in the set.
    /// It takes into account the order of credentials in a production set.
    /// ...obviously, we skip failed (in provisioning state) and Locked credentials
    /// </summary>
    /// <param name="prodsetId"></param>
    /// <param name="credId"></param>
    /// <returns></returns>
    public async Task<Guid?> GetNextCredentialId(Guid prodsetId,
                                            Guid? credId = null,
                                            bool included = false)
    {
        Guid? nextId = null;
        var prodset = await Get(prodsetId, true);
        // Only Idle, unlocked credentials are candidates, kept in the order of the loaded
        // Credentials collection. If credId is not among them (for example because it is locked or
        // failed), SkipWhile consumes the whole queue and the result is null.
        var queue = prodset?.Credentials
            .Where(c => c.State == ProvisioningState.Idle
                && c.Locked == false);
        if (queue != null)
        {
            if (credId.HasValue)
            {
                // skip all elements of the queue until we reach the given credId.
                queue = queue.SkipWhile(c => c.Id != credId);
                // if `included` is false, skip it too (yes, if we reach it)
                if (!included)
                    queue = queue.Skip(1);
            }
            nextId = queue.FirstOrDefault()?.Id;
        }
        return nextId;
    }

    public async Task AddCredential(Guid prodsetId, Guid credId)
    {
        var prodset = await this.Get(prodsetId, true);
        var cred = await _dbContext.Credentials.FirstOrDefaultAsync(c => c.Id == credId);
        // If either the set or the credential is missing, nothing happens and no error is raised.
        if (prodset != null && cred != null)
        {
            // A locked production set refuses new credentials.
            if (prodset.Locked)
            {
                throw new InvalidOperationException("Production Set is locked.");
            }
            prodset.Credentials.Add(cred);
            _dbContext.ProductionSets.Update(prodset);
            await _dbContext.SaveChangesAsync();
        }
    }

    public async Task DeleteCredential(Guid prodsetId, Guid credId)
    {
        var prodset = await this.Get(prodsetId, true);
        var cred = await _dbContext.Credentials.FirstOrDefaultAsync(c => c.Id == credId);
        if (prodset != null && cred != null)
        {
            prodset.Credentials.Remove(cred);
            _dbContext.ProductionSets.Update(prodset);
            await _dbContext.SaveChangesAsync();
        }
    }

    private enum Granularity
    {
        Year,
        Month,
        Day,
        Hour,
        Minute
    }
}
