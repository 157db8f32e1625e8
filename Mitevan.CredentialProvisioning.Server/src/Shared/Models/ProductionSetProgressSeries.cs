namespace Mitevan.CredentialProvisioning.Server.Shared.Models;

using System;

/// <summary>
/// Cumulative progress series for a production set: each entry counts the number of credentials
/// that had a <c>Received</c>/<c>Failure</c> state update at or before the corresponding point in time.
/// The arrays share the same indices.
/// </summary>
public class ProductionSetProgressSeries
{
    /// <summary>Sampled points in time, from creation date to the latest state update.</summary>
    public DateTime[] Dates { get; set; } = Array.Empty<DateTime>();

    /// <summary>Cumulative number of credentials that reached the <c>Received</c> state.</summary>
    public int[] SuccessCounts { get; set; } = Array.Empty<int>();

    /// <summary>Cumulative number of credentials that reached the <c>Failure</c> state.</summary>
    public int[] FailureCounts { get; set; } = Array.Empty<int>();

    /// <summary>Cumulative number of credentials that are completed or failed.</summary>
    public int[] CombinedCounts { get; set; } = Array.Empty<int>();

    /// <summary>Suggested X axis date/time format string (e.g. "MM-dd", "MMM yyyy"), based on the chosen granularity.</summary>
    public string DateFormat { get; set; } = "MM-dd";
}
