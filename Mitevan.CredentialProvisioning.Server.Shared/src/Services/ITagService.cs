/*
 * Lists a user's tags, optionally limited by required tags.
 */
using System.Collections.Generic;

namespace Mitevan.CredentialProvisioning.Server.Shared.Services;

public interface ITagService
{
    List<string> GetAllTags(string userId, string[]? requiredTags = null);
}
