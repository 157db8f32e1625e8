/*
 * Gathers the distinct tags a user can see from an optional required list, credential keys,
 * fragment templates and production sets, and returns them sorted. Each source is read inside its
 * own try block, so one failing service only drops that source and the others still contribute.
 */
using Mitevan.CredentialProvisioning.Server.Shared.Services;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mitevan.CredentialProvisioning.Server.Services;

public class TagService : ITagService
{
    protected readonly ILogger<TagService> _logger;
    protected readonly ICredentialKeyService _keyService;
    protected readonly ICredentialFragmentTemplateService _fragmentService;
    protected readonly IProductionSetService _productionSetService;

    public TagService(
        ILogger<TagService> logger,
        ICredentialKeyService keyService,
        ICredentialFragmentTemplateService fragmentService,
        IProductionSetService productionSetService)
    {
        _logger = logger;
        _keyService = keyService;
        _fragmentService = fragmentService;
        _productionSetService = productionSetService;
    }

    public List<string> GetAllTags(string userId, string[]? requiredTags = null)
    {
        // The set is case-insensitive, so "Prod" and "prod" count as one tag and the spelling
        // added first is kept. Required tags are added first, so their spelling wins.
        var tagSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Add required tags first
        if (requiredTags != null)
        {
            foreach (var tag in requiredTags)
            {
                // Null, empty and whitespace-only tags are skipped from every source.
                if (!string.IsNullOrWhiteSpace(tag))
                    tagSet.Add(tag);
            }
        }

        // Collect from CredentialKeys
        try
        {
            // If a source throws partway through, the tags it already added stay in the set.
            var credentialKeys = _keyService.GetAll(userId);
            foreach (var key in credentialKeys)
            {
                if (key.Tags != null)
                {
                    foreach (var tag in key.Tags)
                    {
                        if (!string.IsNullOrWhiteSpace(tag))
                            tagSet.Add(tag);
                    }
                }
            }
        }
        catch { /* Ignore if service fails */ }

        // Collect from Fragments
        try
        {
            var fragments = _fragmentService.GetAll(userId);
            foreach (var fragment in fragments)
            {
                if (fragment.FragmentDescription?.Tags != null)
                {
                    foreach (var tag in fragment.FragmentDescription.Tags)
                    {
                        if (!string.IsNullOrWhiteSpace(tag))
                            tagSet.Add(tag);
                    }
                }
            }
        }
        catch { /* Ignore if service fails */ }

        // Collect from ProductionSets
        try
        {
            var productionSets = _productionSetService.GetAll(userId);
            foreach (var productionSet in productionSets)
            {
                if (productionSet.Tags != null)
                {
                    foreach (var tag in productionSet.Tags)
                    {
                        if (!string.IsNullOrWhiteSpace(tag))
                            tagSet.Add(tag);
                    }
                }
            }
        }
        catch { /* Ignore if service fails */ }

        // OrderBy uses the default string comparer, which is culture-sensitive.
        return tagSet.OrderBy(t => t).ToList();
    }
}
