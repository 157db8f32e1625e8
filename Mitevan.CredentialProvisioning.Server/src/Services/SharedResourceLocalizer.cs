/*
 * Looks up strings for SharedResource from the embedded resource base name through a
 * ResourceManager, implementing IStringLocalizer<SharedResource> by hand. An instance from the
 * public constructor holds no culture, so each lookup follows CultureInfo.CurrentUICulture at that
 * moment. WithCulture returns a copy that shares the same ResourceManager but is fixed to one
 * culture. Both indexers fall back to the key itself when no resource is found.
 */
using System.Collections;
using System.Globalization;
using System.Resources;
using Microsoft.Extensions.Localization;

namespace Mitevan.CredentialProvisioning.Server.Services;

/// <summary>
/// Provides access to shared localization resources.
/// This class is needed because IStringLocalizer&lt;SharedResource&gt; is not automatically
/// registered even though we have a SharedResource.cs file.
/// </summary>
public sealed class SharedResourceLocalizer : IStringLocalizer<SharedResource>
{
    private const string ResourceBaseName = "Mitevan.CredentialProvisioning.Server.Resources.SharedResource";
    private readonly ResourceManager _resourceManager;
    private readonly CultureInfo _culture;

    public SharedResourceLocalizer()
    {
        // Resources are read from the assembly that defines SharedResource, and the culture field
        // stays null here.
        _resourceManager = new ResourceManager(ResourceBaseName, typeof(SharedResource).Assembly);
    }

    private SharedResourceLocalizer(ResourceManager resourceManager, CultureInfo culture)
    {
        _resourceManager = resourceManager;
        _culture = culture;
    }

    public LocalizedString this[string name]
    {
        get
        {
            var culture = _culture ?? CultureInfo.CurrentUICulture;
            var value = _resourceManager.GetString(name, culture);
            // A missing key yields the key as its value with ResourceNotFound set, so a lookup of
            // "Foo" with no entry returns "Foo".
            return new LocalizedString(name, value ?? name, value == null);
        }
    }

    public LocalizedString this[string name, params object[] arguments]
    {
        get
        {
            // The same culture drives both the resource lookup and the number and date formatting
            // of the arguments.
            var culture = _culture ?? CultureInfo.CurrentUICulture;
            var value = _resourceManager.GetString(name, culture);
            // A missing key is its own text (a message given as the key), its arguments applied too.
            return new LocalizedString(name, string.Format(culture, value ?? name, arguments), value == null);
        }
    }

    public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures)
    {
        var culture = _culture ?? CultureInfo.CurrentUICulture;
        // With tryParents, a culture that has no resources of its own falls back through its
        // parents, such as fr-CA to fr to the neutral resources.
        var resourceSet = _resourceManager.GetResourceSet(culture, createIfNotExists: true, tryParents: true);

        if (resourceSet == null)
        {
            return [];
        }

        return resourceSet
            .Cast<DictionaryEntry>()
            .Where(entry => entry.Key is string && entry.Value is string)
            .Select(entry => new LocalizedString((string)entry.Key, (string)entry.Value));
    }

    public IStringLocalizer WithCulture(CultureInfo culture)
    {
        return new SharedResourceLocalizer(_resourceManager, culture);
    }
}
