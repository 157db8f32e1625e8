/*
 * Serves a user's own credential keys and can derive per-credential AES keys from them. GetAll
 * narrows the owner's keys by update time and scope. For the Credential scope it fills each key's
 * placeholder pattern with the credential's data values and runs AN10922 diversification on a copy
 * of the key. Clone copies a stored key under a new name and saves it.
 */
using Mitevan.CredentialProvisioning.Core.Crypto;
using Mitevan.CredentialProvisioning.Core.Models;
using Mitevan.CredentialProvisioning.Server.Data;
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.EntityFrameworkCore;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Crud service for credential keys.
/// </summary>
public class CredentialKeyService(ILogger<CredentialKeyService> logger, CredentialProvisioningContext dbContext)
    : OwnedCrudService<CredentialKey>(logger, dbContext.Keys, dbContext), ICredentialKeyService
{
    /// <summary>
    /// Get all credential keys for a specific user.
    /// </summary>
    public IEnumerable<CredentialKey> GetAll(string userId, CredentialKeyScope? scope = null,
        DateTime? updatedAfter = null, IEnumerable<CredentialDataValue>? data = null)
    {
        // Starts from the keys owned by userId; the filters below are added to this query, which
        // only runs when enumerated.
        var q = GetAllQueryable(userId);

        if (updatedAfter.HasValue)
        {
            // Strictly later: a key updated exactly at updatedAfter is left out.
            q = q.Where(k => k.LastUpdate > updatedAfter);
        }

        if (scope.HasValue)
        {
            q = q.Where(k => k.Scope == scope);
        
            if (scope == CredentialKeyScope.Credential)
            {
                // Diversifying needs the credential's data values, so a missing list throws rather
                // than giving an empty result.
                ArgumentNullException.ThrowIfNull(data, nameof(data));
            
                var keys = new List<CredentialKey>();

                // when scope is credential, get keys and diversify them
                foreach (var key in q)
                {
                    try
                    {
                        // Works on a copy so the derived value is not set on the queried entity;
                        // the Id is assigned to the copy so callers can see which key it came
                        // from.
                        var k = key.Clone() as CredentialKey;
                        if (k is not null)
                        {
                            k.Id = key.Id;
                            // Keys whose KeyStoreType is not "database" are returned as copies
                            // with their value unchanged.
                            if (key.KeyStoreType == "database")
                            {
                                _logger.LogDebug("Getting diversified key `{Id}`.", key.Id);
                                k.Value = DiversifyKey(key.KeyType, key.Value, key.ScopeDiversifier, data);
                            }
                            keys.Add(k);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing key is logged and left out, so the other keys are still
                        // returned.
                        _logger.LogError(ex, "Error diversifying key `{Id}`.", key.Id);
                    }
                }
                
                // Unlike the result below, this list is not ordered by name.
                return keys;
            }
        }

        return q.OrderBy(k => k.Name);
    }
    
    /// <summary>
    /// Returns null, not the base value, when no diversifier is built or the key type is not aes128
    /// or aes256; the caller puts that null into the key's value.
    /// </summary>
    private string? DiversifyKey(string keyType, string baseValue, string? divPattern, IEnumerable<CredentialDataValue> data)
    {
        var diversifier = ComputeDiversifier(divPattern, data);
        if (String.IsNullOrEmpty(diversifier))
        {
            _logger.LogWarning($"Diversifier is empty, skipping key diversification and return empty value.");
            return null;
        }
        _logger.LogDebug("Using diversifier `{Diversifier}`", diversifier);
        if (keyType != "aes128" && keyType != "aes256")
        {
            _logger.LogError($"Key diversification at Credential Scope is only supported for AES keys.");
            return null;
        }
        if (String.IsNullOrEmpty(baseValue))
        {
            // when this diversified key is requested, return a zero key if the key value is not set.
            baseValue = "00000000000000000000000000000000";
        }
        return AN10922KeyDiversification.Diversify(baseValue, diversifier);
    }

    /// <summary>
    /// Replaces each {FieldName} placeholder with that field's value, e.g. "{Uid}:{Site}" with
    /// Uid=04A1 and Site=7 gives "04A1:7"; unmatched placeholders stay as written, and a null
    /// pattern gives an empty string.
    /// </summary>
    private static string ComputeDiversifier(string? divPattern, IEnumerable<CredentialDataValue> data)
    {
        if (divPattern == null)
        {
            return String.Empty;
        }
        var res = divPattern;
        foreach (var c in data)
        {
            res = res.Replace($"{{{c.DataField.Name}}}", c.Value);
        }

        return res;
    }
    
    /// <inheritdoc />
    public async Task<Guid?> Clone(Guid keyId)
    {
        var original = await Get(keyId);
        if (original is null)
        {
            return null;
        }

        var clone = original.Clone() as CredentialKey;
        // Clears the copied Id so Create receives a key without the original's identity.
        clone!.Id = Guid.Empty;
        clone.Name = "Copy of " + clone.Name;

        await Create(clone);
        // Saves here, so Clone persists by itself; the Id returned is read after the save.
        await _dbContext.SaveChangesAsync();
        
        return clone.Id;
    }
}
