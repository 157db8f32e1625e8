/*
 * Normalises tag lists and maps each tag to a stable HSL colour string.
 */
using System.Linq;

namespace Mitevan.CredentialProvisioning.Server.Shared.Utils;

public static class TagUtils
{
    /// <summary>Trims, removes blanks and case-insensitive duplicates. Returns null when empty.</summary>
    public static string[]? CleanTags(IEnumerable<string>? tags)
    {
        if (tags is null)
        {
            return null;
        }

        // Null and blank entries are dropped before Trim runs. Distinct keeps the first spelling
        // it sees, so [" A", "a"] becomes ["A"].
        var cleaned = tags.Where(t => !string.IsNullOrWhiteSpace(t))
                           .Select(t => t.Trim())
                           .Where(t => !string.IsNullOrWhiteSpace(t))
                           .Distinct(StringComparer.OrdinalIgnoreCase)
                           .ToArray();
        // Input that is empty or all blank returns null, not an empty array.
        return cleaned.Length == 0 ? null : cleaned;
    }

    /// <summary>Deterministic accent colour for a tag (simple hash to a hue).</summary>
    public static string ColorForTag(string tag)
    {
        if (string.IsNullOrEmpty(tag))
        {
            return "hsl(0, 0%, 80%)";
        }

        // Overflow wraps instead of throwing, so long tags still hash.
        unchecked
        {
            var hash = 23;
            foreach (var c in tag)
            {
                hash = hash * 31 + c;
            }

            // For example, "ab" gives 23*31+97=810, then 810*31+98=25208, so the hue is
            // 25208%360=8 and the result is hsl(8,65%,45%).
            var hue = Math.Abs(hash) % 360;
            return $"hsl({hue},65%,45%)";
        }
    }
}
