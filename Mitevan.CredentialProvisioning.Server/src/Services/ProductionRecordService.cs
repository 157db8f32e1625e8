/*
 * Stores production records through the inherited CRUD base and, when a hub context is set, pushes
 * a SignalR notification about each new record. CreateAndNotify saves the record first, then finds
 * the owning team in the Credential or ProductionSet table, or takes the caller-supplied owner for
 * deletes. It looks up the acting user's name and sends one message to the privileged group, plus
 * the team's group when an owner is known. Group names are built by the static helpers from target
 * type, action, team and a five-minute time window. The GetAll overloads return queries filtered
 * by user or by target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Contracts;
using Mitevan.CredentialProvisioning.Server.Contracts.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Mitevan.CredentialProvisioning.Server.Services
{
  public class ProductionRecordService(CredentialProvisioningContext dbContext, ILogger<ProductionRecordService> logger, TimeProvider clock, IHubContext<NotificationHub, INotificationClient> hubContext) : CrudService<ProductionRecord>(logger, dbContext.ProductionRecords, dbContext), IProductionRecordService
  {
    /// <summary>
    /// The constructor always assigns this, but CreateAndNotify still checks it for null and skips
    /// all notification work when it is missing.
    /// </summary>
    protected readonly IHubContext<NotificationHub, INotificationClient>? _hubContext = hubContext;

    /// <summary>
    /// Passes no deleted owner, so a Delete record whose target is already gone reaches only the
    /// privileged group.
    /// </summary>
    public async Task<Guid> CreateAndNotify(ProductionRecord record) =>
      await CreateAndNotify(record, null);

    /// <summary>
    /// Persists the record and pushes a real-time notification to the owning team.
    /// Credential/ProductionSet targets are resolved to their team; for Delete records the
    /// target is already gone, so the caller supplies the owner captured before deletion.
    /// </summary>
    public async Task<Guid> CreateAndNotify(ProductionRecord record, Guid? deletedOwnerId)
    {
      // Saving comes before any lookup or send, so the record stays stored even if notifying
      // throws afterwards.
      var id = await Create(record);

      if (_hubContext != null)
      {
        // Resolve the owning team so the notification can be scoped to its members.
        Guid? ownerId = null;
        // Target types are matched case-insensitively against the class names; any other type
        // leaves the owner null and is sent only to the privileged group.
        if (string.Equals(record.TargetType, nameof(Credential), StringComparison.OrdinalIgnoreCase))
          ownerId = await _dbContext.Credentials.Where(c => c.Id == record.TargetId).Select(c => c.OwnerId).SingleOrDefaultAsync();
        else if (string.Equals(record.TargetType, nameof(ProductionSet), StringComparison.OrdinalIgnoreCase))
          ownerId = await _dbContext.ProductionSets.Where(p => p.Id == record.TargetId).Select(p => p.OwnerId).SingleOrDefaultAsync();

        // For Delete, the target is gone - fall back to the owner resolved before deletion.
        if (ownerId == null && record.Action == ProductionRecordAction.Delete && IsTeamScopedTarget(record.TargetType))
          ownerId = deletedOwnerId;

        // The warning is only for Credential or ProductionSet targets; other target types are
        // expected to have no team.
        if (ownerId == null && IsTeamScopedTarget(record.TargetType))
          _logger.LogWarning("No owning team could be resolved for production record {RecordId}; only privileged subscribers will be notified.", id);

        string? userName = null;
        if (!string.IsNullOrEmpty(record.UserId))
          userName = await _dbContext.Users.Where(u => u.Id == record.UserId).Select(u => u.UserName).FirstOrDefaultAsync();

        // The same lease value goes into both group names, so both groups belong to the same time
        // window.
        var lease = GetNotificationLease(clock.GetUtcNow());
        // The privileged group is always included, whether or not an owner was found.
        var notificationGroups = new List<string> { GetNotificationGroup(record.TargetType, record.Action, null, lease) };
        if (ownerId != null)
          notificationGroups.Add(GetNotificationGroup(record.TargetType, record.Action, ownerId, lease));

        await _hubContext.Clients.Groups(notificationGroups).ReceiveNotification(new NotificationMessage
        {
          Title = $"{record.Action} {record.TargetType}",
          Subtitle = userName != null ? "by " + userName : null,
          Message = record.Message,
          Level = GetNotificationLevel(record.Action)
        });
      }

      return id;
    }

    /// <summary>
    /// Maps a production record action to the notification icon/color level.
    /// </summary>
    public static string GetNotificationLevel(ProductionRecordAction action) =>
      action switch
      {
        ProductionRecordAction.Delete => "warning",
        ProductionRecordAction.Reprint => "success",
        _ => "info"
      };

    internal static bool IsTeamScopedTarget(string? targetType) =>
      string.Equals(targetType, nameof(Credential), StringComparison.OrdinalIgnoreCase)
      || string.Equals(targetType, nameof(ProductionSet), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Integer division gives a value that changes every 300 seconds: a time of 1,000,000,000 Unix
    /// seconds gives lease 3,333,333.
    /// </summary>
    public static long GetNotificationLease(DateTimeOffset now) =>
      now.ToUnixTimeSeconds() / 300L;

    /// <summary>
    /// targetType must not be null. Example: Credential, Delete, no team and lease 3,333,333 give
    /// "ProductionRecord;credential;delete;privileged;3333333". A team id is written as 32 hex
    /// digits without hyphens.
    /// </summary>
    public static string GetNotificationGroup(string? targetType, ProductionRecordAction action, Guid? teamId, long lease) =>
      string.Format("ProductionRecord;{0};{1};{2};{3}", targetType!.ToLowerInvariant(), action.ToString().ToLowerInvariant(), teamId?.ToString("N") ?? "privileged", lease);

    public IEnumerable<ProductionRecord> GetAll(string? userId)
    {
      // A null userId applies no filter and returns every record.
      IQueryable<ProductionRecord> query = _dbSet;
      if (userId != null)
        query = query.Where(r => r.UserId == userId);
      return query;
    }

    /// <summary>
    /// A record matches only when both its target type and its target id equal the arguments.
    /// </summary>
    public IEnumerable<ProductionRecord> GetAll(string targetType, Guid targetId) =>
      _dbSet.Where(r => r.TargetType == targetType && r.TargetId == targetId);
  }
}
