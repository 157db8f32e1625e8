using Mitevan.CredentialProvisioning.Core.Models;
using System;
using System.Collections.Concurrent;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Holds a parsed project package in memory between the analysis step and the
/// confirmation step of an import, keyed by a draft id.
/// Drafts expire after a fixed lifetime and do not persist across a process restart.
/// </summary>
public sealed class ImportDraftStore
{
    private readonly ConcurrentDictionary<Guid, ImportDraft> _drafts = new();
    /// <summary>
    /// Expiry is checked only on read; drafts that are never read stay in memory until removed or
    /// the process ends.
    /// </summary>
    private static readonly TimeSpan DraftLifetime = TimeSpan.FromMinutes(20);

    public Guid Add(ProjectPackage package, Guid owner, ImportOptions options, string userId)
    {
        var id = Guid.NewGuid();
        // A fresh Guid key per draft, so this never overwrites an existing one.
        _drafts[id] = new ImportDraft(package, owner, options, userId, DateTimeOffset.UtcNow);
        return id;
    }

    public bool TryGet(Guid id, out ImportDraft draft)
    {
        // A draft counts as live while its age is strictly under 20 minutes. An expired or unknown
        // id is removed and reported as missing.
        if (_drafts.TryGetValue(id, out draft) && DateTimeOffset.UtcNow - draft.Created < DraftLifetime)
        {
            return true;
        }

        _drafts.TryRemove(id, out _);
        draft = null!;
        return false;
    }

    public void Remove(Guid id) => _drafts.TryRemove(id, out _);
}

/// <summary>A parsed package awaiting confirmation of the import.</summary>
public sealed record ImportDraft(
    ProjectPackage Package,
    Guid Owner,
    ImportOptions Options,
    string UserId,
    DateTimeOffset Created);
